// Stand-in for the CAD host's DentalBaseDotNet.ViewerObject (an object shown in the 3D viewer).
namespace DentalBaseDotNet
{
    public class ViewerObject
    {
    }
}
