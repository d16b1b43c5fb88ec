// Stand-in for the CAD host's DentalData.SmileDesign.ProportionGuideLibrary.ProportionGuide: a tooth width proportion guide of the library.
namespace DentalData.SmileDesign.ProportionGuideLibrary;

public class ProportionGuide
{
    // The guide's name in the library.
    public string Name { get; set; }
}
