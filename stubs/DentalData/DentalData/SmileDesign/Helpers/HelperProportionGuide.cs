// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperProportionGuide, the smile design proportion guide.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperProportionGuide : Helper
{
    public HelperProportionGuide() { }

    public HelperProportionGuide(ProportionGuideLibrary.ProportionGuide guide, Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(scene, origin, orientation, deleted, syncOrientation)
    {
        Guide = guide;
    }

    public HelperProportionGuide(string proportionGuide, Scene scene, Vec3 center, Vec3 orientation, Matrix4 viewOrientation) : base(scene)
    {
        ProportionGuide = proportionGuide;
        Center = center;
        Orientation = orientation;
        ViewOrientation = viewOrientation;
    }

    // The library guide the helper shows.
    public ProportionGuideLibrary.ProportionGuide Guide { get; }

    public string ProportionGuide { get; set; }
    public Vec3 Orientation { get; set; }
    public Matrix4 ViewOrientation { get; set; }
    public double Scale { get; private set; } = 1;

    public void SetScale(double scale) => Scale = scale;
}
