// Stand-in for the CAD host's DentalProcessors.SurgicalGuideExtractGingivaContactSurfaceForMovingJawProcessor (extracts a gingiva contact surface).
namespace DentalProcessors
{
    public class SurgicalGuideExtractGingivaContactSurfaceForMovingJawProcessor : ExtractViewerObjectFromOtherViewerObjectProcessor
    {
    }
}
