// Stand-in for the CAD host's RenderEffectSettingsHelper: puts the colour parameters of render effect settings onto an object.
using DentalBaseDotNet;

namespace DentalHelperLib;

public static class RenderEffectSettingsHelper
{
    public static void SetRenderEffectSettings(ViewerObject viewerObject, RenderEffectSettings.RenderEffectSettings settings, bool setEffectName)
    {
        foreach (var parameter in settings.ColorParameters)
            viewerObject.SetRenderEffectParameter(parameter.ShortName, parameter.TypedValue);
    }
}
