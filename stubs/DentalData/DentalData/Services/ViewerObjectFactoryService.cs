// Stand-in for the CAD host's DentalData.Services.ViewerObjectFactoryService.
namespace DentalData.Services;

public class ViewerObjectFactoryService : IViewerObjectFactoryService
{
}
