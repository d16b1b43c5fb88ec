// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperCurve: a smile curve helper of a given width and height.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperCurve : Helper
{
    public HelperCurve(Scene scene, Vec3 origin, Matrix4 orientation, double width, double height, SyncOrientationMethod syncOrientation, HelperDeleted deleted) : base(scene, origin, orientation, deleted, syncOrientation)
    {
        Width = width;
        Height = height;
    }

    // The form the treatment images file restores (the saved helper's centre, direction and view orientation).
    public HelperCurve(Scene scene, Vec3 center, Vec3 orientation, double width, double height, double widthMax, Matrix4 viewOrientation, double splineScaling) : base(scene, center, viewOrientation, null, null)
    {
        Width = width;
        Height = height;
        WidthMax = widthMax;
        SplineScaling = splineScaling;
    }

    public double Width { get; }

    public double Height { get; }

    public double WidthMax { get; set; }

    public double SplineScaling { get; set; }
}
