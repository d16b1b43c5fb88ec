// Stand-in for the CAD host's DentalProcessors.AdaptProstheticBaseForMergedTeethProcessor (host processor).
using DentalHelperLib;

namespace DentalProcessors
{
    public class AdaptProstheticBaseForMergedTeethProcessor : IProcessor
    {
    }
}
