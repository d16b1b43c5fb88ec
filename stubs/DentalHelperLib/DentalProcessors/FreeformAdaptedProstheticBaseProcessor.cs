// Stand-in for the CAD host's DentalProcessors.FreeformAdaptedProstheticBaseProcessor (host processor).
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformAdaptedProstheticBaseProcessor : IProcessor
    {
    }
}
