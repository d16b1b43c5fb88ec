// Stand-in for the CAD host's DentalProcessors.SurgicalGuideMergeFixationGuideProcessor: the merge step of a fixation guide.
namespace DentalProcessors
{
    public class SurgicalGuideMergeFixationGuideProcessor : SurgicalGuideMergePartsProcessor
    {
    }
}
