// Stand-in for the CAD host's DentalHelperLib.BarDesignHelper.
using DentalData;

namespace DentalHelperLib;

public static class BarDesignHelper
{
    /// <summary>A split bar curve can be drawn on a tooth that has one of the denture parts the curve is drawn on.</summary>
    public static bool SplitBarDesignCurveDrawingCouldBePossibleWithCurrentParts(Tooth tooth)
        => tooth.GetAllPartsByType(ToothPartTypeCollection.SplitDentureInputPartsForCurve).Count > 0;
}
