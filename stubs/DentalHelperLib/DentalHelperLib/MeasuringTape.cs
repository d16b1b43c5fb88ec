// Stand-in for the CAD host's DentalHelperLib.MeasuringTape: the measuring tape shown in the scene (its font setting).
namespace DentalHelperLib;

public class MeasuringTape
{
    // Whether the tapes' text keeps its size when the view is zoomed in.
    public static bool IgnoreZoomInFontSize { get; set; }
}
