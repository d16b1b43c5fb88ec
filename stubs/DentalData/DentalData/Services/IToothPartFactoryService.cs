// Stand-in for the CAD host's DentalData.Services.IToothPartFactoryService.
namespace DentalData.Services;

public interface IToothPartFactoryService
{
    ToothPart CreateToothPart(ToothPartType type, Scene scene, string fileName = null);
}
