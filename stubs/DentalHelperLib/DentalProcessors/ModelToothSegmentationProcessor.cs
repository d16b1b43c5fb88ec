// Stand-in for the CAD host's DentalProcessors.ModelToothSegmentationProcessor, the model builder step that cuts a tooth out of the model scan.
namespace DentalProcessors
{
    public class ModelToothSegmentationProcessor : ToothSegmentationProcessor
    {
    }
}
