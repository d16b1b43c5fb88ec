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

    public double Width { get; }

    public double Height { get; }
}
