// Stand-in for the CAD host's DentalBaseDotNet.OnViewerFreeformMovementEventHandler: one step of a freeform drag of an object.
namespace DentalBaseDotNet
{
    public delegate void OnViewerFreeformMovementEventHandler(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent);
}
