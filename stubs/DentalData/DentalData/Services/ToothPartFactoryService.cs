// Stand-in for the CAD host's DentalData.Services.ToothPartFactoryService: a tooth part of the type in the scene; the mesh file is not read.
namespace DentalData.Services;

public class ToothPartFactoryService : IToothPartFactoryService
{
    public ToothPart CreateToothPart(ToothPartType type, IScene scene, string fileName = null)
        => new ToothPart(type) { Scene = scene as Scene };
}
