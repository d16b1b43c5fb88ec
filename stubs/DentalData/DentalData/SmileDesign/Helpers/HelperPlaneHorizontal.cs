// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperPlaneHorizontal, a smile design helper plane.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperPlaneHorizontal : ToothPart
{
    public HelperPlaneHorizontal(Scene scene, Vec3 center, Vec3 orientation, Matrix4 viewOrientation) : base(scene)
    {
        Center = center;
        Orientation = orientation;
        ViewOrientation = viewOrientation;
    }

    public Vec3 Center { get; set; }
    public Vec3 Orientation { get; set; }
    public Matrix4 ViewOrientation { get; set; }
    public double Scale { get; private set; } = 1;

    public void SetScale(double scale) => Scale = scale;
}
