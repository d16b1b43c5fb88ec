// Stand-in for the CAD host's DentalProcessors.FixationGuideExtractGingivaContactSurfaceProcessor (extracts a gingiva contact surface).
namespace DentalProcessors
{
    public class FixationGuideExtractGingivaContactSurfaceProcessor : ExtractViewerObjectFromOtherViewerObjectProcessor
    {
    }
}
