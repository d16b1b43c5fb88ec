// Stand-in for the CAD host's DentalData.SmileDesign.Helpers.HelperProportionGuide, the smile design proportion guide.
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

    public ProportionGuide ProportionGuide { get; }
}
