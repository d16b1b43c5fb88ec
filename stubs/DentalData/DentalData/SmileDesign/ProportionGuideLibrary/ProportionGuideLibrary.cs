// Stand-in for the CAD host's DentalData.SmileDesign.ProportionGuideLibrary.ProportionGuideLibrary: the proportion guides
// the host loads from its library files (none are loaded here).
namespace DentalData.SmileDesign.ProportionGuideLibrary;

public class ProportionGuideLibrary
{
    public static List<ProportionGuide> Library { get; } = new();
}
