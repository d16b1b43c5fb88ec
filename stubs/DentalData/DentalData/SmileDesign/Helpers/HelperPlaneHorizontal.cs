// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperPlaneHorizontal: a smile design helper plane.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperPlaneHorizontal : Helper
{
    public HelperPlaneHorizontal(Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(scene, origin, orientation, deleted, syncOrientation) { }
}
