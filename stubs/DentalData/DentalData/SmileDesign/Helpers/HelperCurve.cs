// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperCurve, a smile design helper curve of a given width and height.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperCurve : Helper
{
    public HelperCurve(Scene scene, Vec3 origin, Matrix4 orientation, double width, double height, SyncOrientationMethod syncOrientation, HelperDeleted deleted) : base(scene, origin, orientation, deleted, syncOrientation)
    {
        Width = width;
        Height = height;
    }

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

    public Vec3 Orientation { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public double WidthMax { get; set; }
    public Matrix4 ViewOrientation { get; set; }
    public double SplineScaling { get; set; }
}
