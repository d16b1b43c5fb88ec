// Stand-in for the CAD host's DentalData.BiteSplintToothTrimBottomMode: how the bottom of a bite splint tooth is trimmed (values above
// zero trim along a curve; none: not set).
namespace DentalData
{
    public enum BiteSplintToothTrimBottomMode
    {
        Undefined = 0,
        none = Undefined,
        Flat = -1,
        SplineCurve = 1,
        trimCutBySpline = SplineCurve,
    }
}
