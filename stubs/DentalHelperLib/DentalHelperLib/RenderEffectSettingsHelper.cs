// Stand-in for the CAD host's RenderEffectSettingsHelper: reads a part's render effect and puts the colour parameters of render effect settings onto an object.
using DentalBaseDotNet;

namespace DentalHelperLib;

public static class RenderEffectSettingsHelper
{
    // The settings of the part's current render effect; the effect's parameters are the host's, only its name is known here.
    public static RenderEffectSettings.RenderEffectSettings GetRenderEffectSettings(DentalData.ToothPart part) => new RenderEffectSettings.RenderEffectSettings { RenderEffectName = part?.ToothColorRenderEffectName };

    public static void SetRenderEffectSettings(ViewerObject viewerObject, RenderEffectSettings.RenderEffectSettings settings, bool setEffectName)
    {
        foreach (var parameter in settings.ColorParameters)
            viewerObject.SetRenderEffectParameter(parameter.ShortName, parameter.TypedValue);
    }
}
