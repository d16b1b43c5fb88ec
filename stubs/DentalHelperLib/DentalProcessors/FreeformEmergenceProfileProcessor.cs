// Stand-in for the CAD host's DentalProcessors.FreeformEmergenceProfileProcessor: the processor that freeforms emergence profiles (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformEmergenceProfileProcessor : FreeformProcessor
    {
    }
}
