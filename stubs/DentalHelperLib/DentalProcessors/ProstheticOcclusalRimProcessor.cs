// Stand-in for the CAD host's DentalProcessors.ProstheticOcclusalRimProcessor: builds occlusal rims and merges a gothic arch tracer into the
// bite template (the computation is the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProstheticOcclusalRimProcessor : IProcessor
    {
        // Thrown by the host when a merge of rim and tracer fails.
        public class MergeException : Exception
        {
            public MergeException(string message) : base(message) { }
        }

        public bool? RunOnLowerJaw { get; set; }

        // No merge is computed here: the bite template top stays as it is.
        public static void MergeGothicArchTracer(ToothPart mergedBiteTemplateTop, ToothPart gothicArchTracerOpaqueBiteTemplate,
            ToothPart gothicArchTracerModelBiteRimSupport, AsyncOperationWatchDog watchDog)
        {
        }

        // No placement check is computed here, so no issue is found and no visualizer is made.
        public bool CheckForGothicArchTracerPlacementHasIssues(ToothPart jawGuideComputationMesh, ToothPart gatOpaqueBiteRimSupport,
            ToothPart gatBiteRimSupport, ToothPart occlusalRim, double thicknessForGothicArchTracer, out ViewerObject issueVisualizer,
            out bool minThicknessDiscrepancyDetected, out bool pinOccurenceDiscrepancyDetected, AsyncOperationWatchDog watchDog)
        {
            issueVisualizer = null;
            minThicknessDiscrepancyDetected = false;
            pinOccurenceDiscrepancyDetected = false;
            return false;
        }
    }
}
