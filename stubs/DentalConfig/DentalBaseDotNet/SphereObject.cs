// Stand-in for the CAD host's DentalBaseDotNet.SphereObject, a marker object of a viewer.
namespace DentalBaseDotNet
{
    public class SphereObject : ViewerObject
    {
        public SphereObject(object viewerOrScene) : base(viewerOrScene) { }
    }
}
