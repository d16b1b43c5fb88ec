// Stand-in for the CAD host's DentalProcessors.BiteSplintMultiToothSegmentationProcessor, the tooth segmentation of a bite splint.
namespace DentalProcessors
{
    public class BiteSplintMultiToothSegmentationProcessor : MultiToothSegmentationProcessor
    {
    }
}
