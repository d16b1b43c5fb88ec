// Stand-in for the CAD host's DentalHelperLib.RenderEffectDrawMode: how render effects (SollaDor) are drawn.
namespace DentalHelperLib
{
    public enum RenderEffectDrawMode
    {
        SollaDorDrawMode,
        None,
        Default,
        NormalMode,
    }
}
