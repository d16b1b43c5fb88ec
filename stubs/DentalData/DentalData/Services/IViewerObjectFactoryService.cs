// Stand-in for the CAD host's DentalData.Services.IViewerObjectFactoryService.
namespace DentalData.Services;

public interface IViewerObjectFactoryService
{
}
