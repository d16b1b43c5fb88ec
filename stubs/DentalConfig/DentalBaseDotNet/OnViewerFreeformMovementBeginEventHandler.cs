// Stand-in for the CAD host's DentalBaseDotNet.OnViewerFreeformMovementBeginEventHandler: a freeform move of an object starts; a handler may cancel it.
namespace DentalBaseDotNet
{
    public delegate void OnViewerFreeformMovementBeginEventHandler(ViewerObject vobj, ref bool cancelFreeforming, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent);
}
