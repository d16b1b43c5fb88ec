// Stand-in for the CAD host's DentalData.Services.IToothPartFactoryService.
namespace DentalData.Services;

public interface IToothPartFactoryService
{
    ToothPart CreateToothPart(ToothPartType type, IScene scene, string fileName = null);
}
