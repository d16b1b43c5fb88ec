// Stand-in for the CAD host's DentalProcessors.FixationGuideExtractGingivaContactSurfaceForStaticJawProcessor (extracts a gingiva contact surface).
namespace DentalProcessors
{
    public class FixationGuideExtractGingivaContactSurfaceForStaticJawProcessor : ExtractViewerObjectFromOtherViewerObjectProcessor
    {
    }
}
