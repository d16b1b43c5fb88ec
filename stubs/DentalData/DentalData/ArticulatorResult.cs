// Stand-in for the CAD host's DentalData.ArticulatorResult.
namespace DentalData;

public class ArticulatorResult
{
    // The range image of the lower jaw's movement against the upper jaw.
    public DentalBaseDotNet.ViewerObject DynamicImprintRangeImage { get; set; }
}
