// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformMergedProcessor: the processor that freeforms the merged surgical guide (the kernel is the host's).
namespace DentalProcessors
{
    public class SurgicalGuideFreeformMergedProcessor : SurgicalGuideFreeformProcessorBase
    {
        public bool HasIntersectionWithDesignedBottom() => false;

        public void ResolveIntersectionsOfStackedGuides(DentalBaseDotNet.AsyncOperationWatchDog watchDog)
        {
        }

        public void AdaptMergedGuidesToStackedGuides(DentalHelperLib.AsyncAwaitHelper asyncAwaitHelper)
        {
        }

        // Whether the guide was adapted to the model.
        public bool WasAdaptToModel { get; set; }

        // Whether the protected areas may be freeformed.
        public bool FreeformingOfProtectedAreas { get; private set; }

        public void ToggleFreeformingOfProtectedAreas(bool allow) => FreeformingOfProtectedAreas = allow;
    }
}
