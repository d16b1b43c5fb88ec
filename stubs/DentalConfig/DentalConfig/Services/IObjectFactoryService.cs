// Stand-in for the CAD host's DentalConfig.Services.IObjectFactoryService.
namespace DentalConfig.Services;

public interface IObjectFactoryService
{
    object Create(Type type);
}
