// Stand-in for the CAD host's DentalData.ArticulatorResult.
namespace DentalData;

public class ArticulatorResult
{
    public bool CreatedByAutoArticulator { get; set; }
    public List<DentalBaseDotNet.Matrix4> MovementTransformations { get; set; }
    // Whether the dynamic imprint was taken for the upper jaw; null when not known.
    public bool? IsDynamicImprintRangeImageOfUpperJaw { get; set; }
    // The range image of the lower jaw's movement against the upper jaw.
    public DentalBaseDotNet.ViewerObject DynamicImprintRangeImage { get; set; }
}
