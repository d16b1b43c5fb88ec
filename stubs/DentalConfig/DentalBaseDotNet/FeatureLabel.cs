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
    ManifoldProblems = 1 << 4,
    SelfIntersectionProblems = 1 << 5,
    HoleBoundaryProblems = 1 << 6,
    UnexpectedWhispyRegion = 1 << 7,
    PlotterDownEvenTheContourMayBeUnclosed = 1 << 8,
    IsVertexProhibited = 1 << 9,
    MarginLineEvaluationAndFalseFeatureLabels = 1 << 10,
    SpacerError = 1 << 11,
    Spacer = 1 << 12,
    BoundaryMarker = 1 << 13,
    UndercutArea = 1 << 14,
    DebugMarker = 1 << 15,
    PontifierClearance = 1 << 16,
    FixedBlockGeometryExceedsMinimumRemainder = 1 << 17,
    TriangleNormals = 1 << 18,
    Unknown = 1 << 19,
    MarginLine = 1 << 20,
    AlignedMargin = 1 << 21,
    MarginLinePreferredEnabled = 1 << 22,
}
