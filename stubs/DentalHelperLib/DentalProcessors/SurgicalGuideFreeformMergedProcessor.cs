// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformMergedProcessor: the processor that freeforms the merged surgical guide (the kernel is the host's).
namespace DentalProcessors
{
    public class SurgicalGuideFreeformMergedProcessor : SurgicalGuideFreeformProcessorBase
    {
    }
}
