// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperProportionGuide, the smile design proportion guide.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperProportionGuide : ViewerObject
{
    public Vec3 Center { get; set; }
}
