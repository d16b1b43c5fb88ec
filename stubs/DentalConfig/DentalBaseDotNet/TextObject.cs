// Stand-in for the CAD host's DentalBaseDotNet.TextObject, a marker object of a viewer.
namespace DentalBaseDotNet
{
    public class TextObject : ViewerObject
    {
        public TextObject(object viewerOrScene) : base(viewerOrScene) { }
    }
}
