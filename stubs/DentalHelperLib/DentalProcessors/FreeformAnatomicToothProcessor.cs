// Stand-in for the CAD host's DentalProcessors.FreeformAnatomicToothProcessor: the processor that freeforms anatomic teeth (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformAnatomicToothProcessor : FreeformProcessor
    {
    }
}
