// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperProportionGuide: the smile design proportion guide.
using DentalBaseDotNet;
using DentalData.SmileDesign.ProportionGuideLibrary;

namespace DentalData.SmileDesign.Helpers;

public class HelperProportionGuide : Helper
{
    public HelperProportionGuide() { }

    public HelperProportionGuide(ProportionGuide proportionGuide, Scene scene, Vec3 origin, Matrix4 orientation, HelperDeleted deleted, SyncOrientationMethod syncOrientation) : base(scene, origin, orientation, deleted, syncOrientation)
    {
        ProportionGuide = proportionGuide;
    }

    // The form the treatment images file restores (the saved helper's centre, direction and view orientation).
    public HelperProportionGuide(string proportionGuide, Scene scene, Vec3 center, Vec3 orientation, Matrix4 viewOrientation) : base(scene, center, viewOrientation, null, null)
    {
        ProportionGuide = new ProportionGuide { Name = proportionGuide };
    }

    public ProportionGuide ProportionGuide { get; }

    public double Scale { get; private set; } = 1;

    public void SetScale(double scale) => Scale = scale;
}
