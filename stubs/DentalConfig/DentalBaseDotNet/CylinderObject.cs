// Stand-in for the CAD host's DentalBaseDotNet.CylinderObject, a marker object of a viewer.
namespace DentalBaseDotNet
{
    public class CylinderObject : ViewerObject
    {
        public CylinderObject(object viewerOrScene) : base(viewerOrScene) { }
    }
}
