// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformScanbasedProcessor: the processor that freeforms the scan-based surgical guide (the kernel is the host's).
namespace DentalProcessors
{
    public class SurgicalGuideFreeformScanbasedProcessor : SurgicalGuideFreeformProcessorBase
    {
    }
}
