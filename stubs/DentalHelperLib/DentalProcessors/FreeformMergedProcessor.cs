// Stand-in for the CAD host's DentalProcessors.FreeformMergedProcessor: the freeforming of merged parts.
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformMergedProcessor : FreeformProcessor
    {
    }
}
