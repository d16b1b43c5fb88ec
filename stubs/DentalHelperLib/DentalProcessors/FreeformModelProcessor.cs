// Stand-in for the CAD host's DentalProcessors.FreeformModelProcessor: the processor that freeforms the model (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformModelProcessor : FreeformProcessor
    {
    }
}
