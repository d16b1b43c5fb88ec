// Stand-in for the CAD host's DentalProcessors.SmileDesignMultiToothSegmentationProcessor, the segmentation step of the smile design.
namespace DentalProcessors
{
    public class SmileDesignMultiToothSegmentationProcessor : MultiToothSegmentationProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.SmileDesign.SmileDesignMultiToothSegmentationProcessorControl";
    }
}
