// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperCurve, a smile design helper curve.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperCurve : ToothPart
{
    public HelperCurve(Scene scene, Vec3 center, Vec3 orientation, double width, double height, double widthMax, Matrix4 viewOrientation, double splineScaling) : base(scene)
    {
        Center = center;
        Orientation = orientation;
        Width = width;
        Height = height;
        WidthMax = widthMax;
        ViewOrientation = viewOrientation;
        SplineScaling = splineScaling;
    }

    public Vec3 Center { get; set; }
    public Vec3 Orientation { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double WidthMax { get; set; }
    public Matrix4 ViewOrientation { get; set; }
    public double SplineScaling { get; set; }
}
