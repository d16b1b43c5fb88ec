// Stand-in for the CAD host's DentalBaseDotNet.SplineCurveDrawingInterface (a spline curve drawn in the viewer).
namespace DentalBaseDotNet
{
    public class SplineCurveDrawingInterface : ViewerObject
    {
    }
}
