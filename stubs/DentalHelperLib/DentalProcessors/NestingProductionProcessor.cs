// Stand-in for the CAD host's DentalProcessors.NestingProductionProcessor (host processor).
using DentalHelperLib;

namespace DentalProcessors
{
    public class NestingProductionProcessor : IProcessor
    {
    }
}
