// Stand-in for the CAD host's DentalHelperLib.IMeasurableSecondarySceneView: a secondary view that shows copies of the space ruler's markers.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public interface IMeasurableSecondarySceneView
    {
        Scene SceneSecondary { get; }

        // Raised when the view wants the space ruler to refresh its markers.
        event EventHandler SpaceRulerMarkerUpdateNeeded;

        ViewerObject GetSecondary(ViewerObject primaryObject);

        // Shows a copy of the main scene's object in this view and returns the copy.
        ViewerObject AddObject(ViewerObject primary);

        // A point of the main scene in this view's coordinates.
        Vec3 GetSecondaryCoordinate(Vec3 primary);

        // Called after the main scene's markers were created anew.
        void PostMarkerUpdate(List<ViewerObject> markers);
    }
}
