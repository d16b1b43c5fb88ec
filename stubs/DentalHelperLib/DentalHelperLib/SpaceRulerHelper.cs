// Stand-in for the CAD host's DentalHelperLib.SpaceRulerHelper, which finds the parts a space ruler or thickness measures between.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public static class SpaceRulerHelper
    {
        public enum Mode
        {
            Anatomic,
        }

        // The bottom part types a merged part's distance is measured to; the host's part type table is absent, so none.
        public static ToothPartTypeCollection GetAccordingTestPartTypeCollectionForDistanseToAntagonist(ToothPart mergedPart) => null;

        // Whether the bottom types are looked for among merged parts' sources only.
        public static bool SearchInMergedPartSourceOnly(ToothPartTypeCollection bottoms) => false;

        // The parts the thickness of the given part is measured against; no geometry kernel here, so none are found.
        public static List<ObjectPartInfo> DetermineThicknessInput(ObjectPartInfo part, out ToothPart antagonist, Mode mode)
        {
            antagonist = null;
            return new List<ObjectPartInfo>();
        }
    }
}
