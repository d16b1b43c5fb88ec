// Stand-in for the CAD host's DentalProcessors.SurgicalGuideExtractGingivaContactSurfaceForStaticJawProcessor (extracts a gingiva contact surface).
namespace DentalProcessors
{
    public class SurgicalGuideExtractGingivaContactSurfaceForStaticJawProcessor : ExtractViewerObjectFromOtherViewerObjectProcessor
    {
    }
}
