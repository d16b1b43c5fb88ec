// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperPlaneVertical: a smile design helper plane.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperPlaneVertical : Helper
{
    public HelperPlaneVertical(Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(scene, origin, orientation, deleted, syncOrientation) { }
}
