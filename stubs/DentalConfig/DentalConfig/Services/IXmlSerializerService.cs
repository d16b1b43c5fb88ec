// Stand-in for the CAD host's DentalConfig.Services.IXmlSerializerService.
namespace DentalConfig.Services;

public interface IXmlSerializerService
{
    T Deserialize<T>(string fileName);
}
