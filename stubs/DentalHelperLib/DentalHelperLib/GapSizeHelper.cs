// Stand-in for the CAD host's DentalHelperLib.Helper (its gap size check between the parts to merge), as GapSizeHelper: a type
// DentalHelperLib.Helper would clash with DentalData.SmileDesign.Helpers.Helper in the files that import both namespaces.
using Point = System.Windows.Point;
using DentalData;

namespace DentalHelperLib
{
    public static class GapSizeHelper
    {
        // The text and title of the last gap size finding.
        public static string GapSizeInfoToShow { get; set; }
        public static string GapSizeInfoToShowHead { get; set; }

        // Whether the gaps between the parts at the selected points stay within the threshold; measuring them is the host's
        // geometry kernel, so no gap over the threshold is found here.
        public static bool CheckGapSizeThreshold(Jaw jaw, IList<Point> selectedPoints, bool ignoreGapCriterion, bool onlyCollectInfo = false) => true;
    }
}
