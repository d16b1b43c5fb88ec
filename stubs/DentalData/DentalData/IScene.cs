// Stand-in for the CAD host's DentalData.IScene.
using DentalBaseDotNet;

namespace DentalData;

public interface IScene
{
    List<ViewerObject> ViewerObjects { get; }
}
