// Stand-in for the CAD host's DentalProcessors.FreeformScanDataProcessor: the processor that freeforms scan data (the kernel is the host's).
namespace DentalProcessors
{
    public class FreeformScanDataProcessor : FreeformProcessor
    {
    }
}
