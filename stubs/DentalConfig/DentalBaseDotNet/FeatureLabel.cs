// Stand-in for the CAD host's DentalBaseDotNet.FeatureLabel.
namespace DentalBaseDotNet;

public enum FeatureLabel
{
    None,
    NONE = None,
    Gaps,
    InnerCervicalFaceSpline = 1 << 0,
    OuterCervicalFaceSpline = 1 << 1,
    InnerCervicalFaceSplineAutomaticCervicalTrackingMode = 1 << 2,
    ImportedMarginLabelPointOutsideToothTop = 1 << 3,
    Unknown = 1 << 4,
    MarginLine = 1 << 5,
    AlignedMargin = 1 << 6,
    MarginLinePreferredEnabled = 1 << 7,
}
