// Stand-in for the CAD host's DentalProcessors.FreeformBiteSplintProcessor: the processor that freeforms the bite splint (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformBiteSplintProcessor : FreeformProcessor
    {
        public bool IgnoreCollisionDetection { get; set; }
    }
}
