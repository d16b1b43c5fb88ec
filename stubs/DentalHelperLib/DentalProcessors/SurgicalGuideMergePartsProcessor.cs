// Stand-in for the CAD host's DentalProcessors.SurgicalGuideMergePartsProcessor: the merge step of a surgical guide.
namespace DentalProcessors
{
    public class SurgicalGuideMergePartsProcessor : MergePartsProcessor
    {
        // Whether a fixation guide is made (held).
        public bool IsFixationGuideCase { get; set; }

        // The parts merged into the fixation guide (held).
        public List<DentalData.ToothPart> PartsToMergeInFixationGuide { get; set; }

        // Whether the case has two scans (held).
        public bool IsDualScanCase { get; set; }

        // The host turns the camera to the guide; nothing is shown here.
        public void AlignCameraBeforeMerging()
        {
        }

        // Parts not joined to the guide are found by the host's mesh kernel: none here.
        public bool HasAndHighlightDetachedParts() => false;

        public void DeleteDetachedPartsHighlighter()
        {
        }
        // Shows or hides the guide's base mesh: the host's rendering, nothing is shown here.
        public void ShowSurgicalGuideBaseMesh(bool show)
        {
        }

        // The merge control hosts the surgical guide merges too (it handles their guide-specific steps).
        public override string ControlTypeName => "DentalProcessorControls.MergePartsProcessorControl";
    }
}
