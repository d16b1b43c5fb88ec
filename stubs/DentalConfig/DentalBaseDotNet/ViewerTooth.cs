// Stand-in for the CAD host's DentalBaseDotNet.ViewerTooth: the viewer object of a tooth part (its mesh and meta data in the viewer).
namespace DentalBaseDotNet;

public class ViewerTooth : ViewerObject
{
    public ViewerTooth() { }
    public ViewerTooth(object viewerOrScene) : base(viewerOrScene) { }
}
