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

    public List<Vec3> GetControlPoints() => spline.ControlPoints;

    // The width (x) and height (y) of the upper or lower lip line in the curve's view: the spread of the control points
    // above (upper) or below (lower) the curve's centre.
    public Vec3 GetDimensions(bool upper)
    {
        List<Vec3> points = spline.ControlPoints.Select(p => ViewRotation.MultDirMatrix(p - Center)).Where(p => upper ? p.y >= 0 : p.y <= 0).ToList();
        if (points.Count == 0)
            return Vec3.Zero;
        return new Vec3(points.Max(p => p.x) - points.Min(p => p.x), upper ? points.Max(p => p.y) : points.Min(p => p.y), 0);
    }
}
