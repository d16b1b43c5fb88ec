// Stand-in for the CAD host's DentalProcessors.MultiToothManualSegmentationProcessor, the segmentation the user does by hand.
using DentalData;

namespace DentalProcessors
{
    public class MultiToothManualSegmentationProcessor : MultiToothSegmentationProcessor
    {
        // Whether the user applied the skip action to the tooth by hand.
        public bool SkippingWizardStep_ActionApplied(Tooth tooth) => SkippingWizardStep_IsActive(tooth);
    }
}
