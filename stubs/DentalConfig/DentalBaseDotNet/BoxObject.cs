// Stand-in for the CAD host's DentalBaseDotNet.BoxObject (a box shown in the viewer).
namespace DentalBaseDotNet
{
    public class BoxObject : ViewerObject
    {
    }
}
