// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformScanbasedProcessor: the processor that freeforms the scan-based surgical guide (the kernel is the host's).
namespace DentalProcessors
{
    public class SurgicalGuideFreeformScanbasedProcessor : SurgicalGuideFreeformProcessorBase
    {
        // Recalculating the scan-based guide's surface is the host's geometry kernel; nothing is recalculated here.
        public void RecalculateSurface(DentalData.ToothPart part, DentalBaseDotNet.AsyncOperationWatchDog watchDog)
        {
        }
    }
}
