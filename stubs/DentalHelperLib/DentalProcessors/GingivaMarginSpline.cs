// Stand-in for the CAD host's DentalProcessors.GingivaMarginSpline: the gingiva margin line of a tooth part.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public static class GingivaMarginSpline
    {
        // The tooth's gingiva part for the margin line.
        public static ToothPart FindCorrespondingGingivaMeshForToothPartForGingivaLine(Tooth tooth, ToothPart toothPart, object options)
            => tooth?.GetPartByType(ToothPartTypeCollection.GingivasSegmentedOrOrthoPlanSegmentedOrGingivaDesign);

        // Labelling the margin where the gingiva mesh cuts the part is the host kernel's: nothing is labelled.
        public static RetVal SetGingivaMarginFeatureLabelByGingivaMeshIntersection(Tooth tooth, ToothPart toothPart, ToothPart gingiva, FeatureLabel inner, FeatureLabel outer)
            => RetVal.NOT_INITIALIZED;

        // The gingiva parts of the teeth of the parts (from the segmentation or the design), one per gingiva mesh.
        public static List<ToothPart> FindCorrespondingGingivaMeshForToothPartsForGingivaLine(IEnumerable<ToothPart> toothParts, bool isGingivaFromSegmentation)
            => toothParts.Select(p => p.Tooth?.GetPartByType(isGingivaFromSegmentation ? ToothPartTypeCollection.GingivasSegmentedOrOrthoPlanSegmentedOrGingivaDesign : ToothPartTypeCollection.GingivasSegmentedOrOrthoPlanSegmentedOrGingivaDesign))
                .Where(g => g != null).Distinct().ToList();
    }
}
