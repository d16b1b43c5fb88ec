// Stand-in for the CAD host's DentalProcessors.FixationGuideExtractGingivaContactSurfaceForMovingJawProcessor (extracts a gingiva contact surface).
namespace DentalProcessors
{
    public class FixationGuideExtractGingivaContactSurfaceForMovingJawProcessor : ExtractViewerObjectFromOtherViewerObjectProcessor
    {
    }
}
