// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformProcessorBase: the processor that base of the surgical guide freeform steps (the kernel is the host's).
namespace DentalProcessors
{
    public class SurgicalGuideFreeformProcessorBase : FreeformProcessor
    {
    }
}
