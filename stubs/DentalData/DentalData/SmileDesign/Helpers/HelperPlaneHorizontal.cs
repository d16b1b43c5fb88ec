// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperPlaneHorizontal: a smile design helper plane.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperPlaneHorizontal : Helper
{
    public HelperPlaneHorizontal(Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(scene, origin, orientation, deleted, syncOrientation) { }

    // The form the treatment images file restores (the saved helper's centre, direction and view orientation).
    public HelperPlaneHorizontal(Scene scene, Vec3 center, Vec3 orientation, Matrix4 viewOrientation) : base(scene, center, viewOrientation, null, null) { }

    public double Scale { get; private set; } = 1;

    public void SetScale(double scale) => Scale = scale;
}
