// Stand-in for the CAD host's DentalProcessors.AbutmentCuttingProcessor (host processor).
using DentalHelperLib;

namespace DentalProcessors
{
    public class AbutmentCuttingProcessor : IProcessor
    {
    }
}
