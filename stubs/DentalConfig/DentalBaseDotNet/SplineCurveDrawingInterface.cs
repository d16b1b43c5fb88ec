// Stand-in for the CAD host's DentalBaseDotNet.SplineCurveDrawingInterface.
namespace DentalBaseDotNet;

public class SplineCurveDrawingInterface
{
}
