// Stand-in for the CAD host's DentalBaseDotNet.OnViewerCameraChangedByUserInputEvent: the user changed the view of a viewer.
namespace DentalBaseDotNet
{
    public delegate void OnViewerCameraChangedByUserInputEvent(Viewer viewer);
}
