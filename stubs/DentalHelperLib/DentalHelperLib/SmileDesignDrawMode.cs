// Stand-in for the CAD host's DentalHelperLib.SmileDesignDrawMode: how the smile design overlay is drawn.
namespace DentalHelperLib
{
    public enum SmileDesignDrawMode
    {
        Off,
        Final,
        None,
        Default,
        NormalMode,
    }
}
