// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperPlaneFree, a smile design helper plane.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperPlaneFree : ToothPart
{
    public HelperPlaneFree(Scene scene, Vec3 center, Vec3 orientation, Matrix4 viewOrientation) : base(scene)
    {
        Center = center;
        Orientation = orientation;
        ViewOrientation = viewOrientation;
    }

    public Vec3 Center { get; set; }
    public Vec3 Orientation { get; set; }
    public Matrix4 ViewOrientation { get; set; }
}
