// Stand-in for the CAD host's DentalProcessors.VirtualToothExtractionProcessor: removes a tooth virtually from the scan.
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualToothExtractionProcessor : IProcessor
    {
    }
}
