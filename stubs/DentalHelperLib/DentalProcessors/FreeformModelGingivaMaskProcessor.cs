// Stand-in for the CAD host's DentalProcessors.FreeformModelGingivaMaskProcessor: the processor that freeforms the model's gingiva mask (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformModelGingivaMaskProcessor : FreeformProcessor
    {
    }
}
