// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperPlaneFree: a smile design helper plane.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperPlaneFree : Helper
{
    public HelperPlaneFree(Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(scene, origin, orientation, deleted, syncOrientation) { }
}
