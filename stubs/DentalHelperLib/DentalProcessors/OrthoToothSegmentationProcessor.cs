// Stand-in for the CAD host's DentalProcessors.OrthoToothSegmentationProcessor, the tooth segmentation of orthodontic planning.
namespace DentalProcessors
{
    public class OrthoToothSegmentationProcessor : MultiToothSegmentationProcessor
    {
    }
}
