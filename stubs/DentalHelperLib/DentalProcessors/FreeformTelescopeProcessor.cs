// Stand-in for the CAD host's DentalProcessors.FreeformTelescopeProcessor: the processor that freeforms telescopes (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformTelescopeProcessor : FreeformProcessor
    {
    }
}
