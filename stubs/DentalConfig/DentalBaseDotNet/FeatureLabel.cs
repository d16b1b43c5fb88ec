// Stand-in for the CAD host's DentalBaseDotNet.FeatureLabel.
namespace DentalBaseDotNet;

public enum FeatureLabel
{
    None,
    NONE = None,
    InnerCervicalFaceSpline = 1 << 0,
    OuterCervicalFaceSpline = 1 << 1,
    InnerCervicalFaceSplineAutomaticCervicalTrackingMode = 1 << 2,
    ImportedMarginLabelPointOutsideToothTop = 1 << 3,
}
