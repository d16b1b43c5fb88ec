// Stand-in for the CAD host's DentalHelperLib.IntersectionCurveObjectTag: marks a viewer object as a cut's intersection curve.
namespace DentalHelperLib;

public class IntersectionCurveObjectTag
{
}
