// Stand-in for the CAD host's DentalBaseDotNet.ArrowObject, an arrow shown in the scene.
namespace DentalBaseDotNet;

public class ArrowObject : ViewerObject
{
}
