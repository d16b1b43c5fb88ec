// Stand-in for the CAD host's DentalProcessors.SurgicalGuideFreeformMergedFixationGuideProcessor: freeform editing of a merged fixation guide.
using DentalHelperLib;

namespace DentalProcessors
{
    public class SurgicalGuideFreeformMergedFixationGuideProcessor : IProcessor
    {
    }
}
