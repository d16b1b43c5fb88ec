// Stand-in for the CAD host's DentalProcessors.MergePartsToWaxupProcessor: merges parts into the waxup (named by callers
// only as the processor a part was built with).
using DentalHelperLib;

namespace DentalProcessors
{
    public class MergePartsToWaxupProcessor : IProcessor
    {
    }
}
