// Stand-in for the CAD host's DentalHelperLib.RotationControl, the rotation handles shown on a scene.
using DentalBaseDotNet;

namespace DentalHelperLib;

public class RotationControl
{
    // The handle objects this control put into the scene.
    public List<ViewerObject> ViewerObjectsOwnedByRotationControl()
    {
        return new List<ViewerObject>();
    }
}
