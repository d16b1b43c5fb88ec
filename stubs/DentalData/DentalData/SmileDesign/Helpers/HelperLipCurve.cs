// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperLipCurve, the lip outline drawn on a smile photo.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperLipCurve : ToothPart
{
    private readonly SplineCurveDrawingInterface spline;

    public HelperLipCurve(Scene scene, Image2DPart image) : base(scene)
    {
        Image = image;
        spline = new SplineCurveDrawingInterface(scene, true, true, 0) { Viewer = scene };
    }

    public HelperLipCurve(Scene scene, Image2DPart image, Vec3 center, Vec3 orientation, double width, Matrix4 viewRotation, List<Vec3> controlPoints, List<Vec3> lipPoints) : base(scene)
    {
        Image = image;
        Center = center;
        Orientation = orientation;
        Width = width;
        ViewRotation = viewRotation;
        spline = new SplineCurveDrawingInterface(scene, true, false, 0);
        controlPoints?.ForEach(p => spline.AddControlPoint(p, viewRotation.MultDirMatrix(Vec3.AxisZ)));
    }

    // The photo the curve is drawn on.
    public Image2DPart Image { get; }

    public Vec3 Center { get; set; }
    public Vec3 Orientation { get; set; }
    public double Width { get; set; }
    public Matrix4 ViewRotation { get; set; }

    public SplineCurveDrawingInterface GetSpline() => spline;
}
