// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperProportionGuide, the smile design proportion guide.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.Helpers;

public class HelperProportionGuide : ToothPart
{
    public HelperProportionGuide() { }

    public HelperProportionGuide(string proportionGuide, Scene scene, Vec3 center, Vec3 orientation, Matrix4 viewOrientation) : base(scene)
    {
        ProportionGuide = proportionGuide;
        Center = center;
        Orientation = orientation;
        ViewOrientation = viewOrientation;
    }

    public string ProportionGuide { get; set; }
    public Vec3 Orientation { get; set; }
    public Matrix4 ViewOrientation { get; set; }
    public double Scale { get; private set; } = 1;

    public void SetScale(double scale) => Scale = scale;

    public Vec3 Center { get; set; }
}
