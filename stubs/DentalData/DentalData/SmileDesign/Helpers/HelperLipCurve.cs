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

    // The photo the curve is drawn on.
    public Image2DPart Image { get; }

    public SplineCurveDrawingInterface GetSpline() => spline;
}
