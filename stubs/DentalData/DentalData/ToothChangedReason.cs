// Stand-in for the CAD host's DentalData.ToothChangedReason: why a tooth part changed (members are added as callers come into the build).
namespace DentalData
{
    [Flags]
    public enum ToothChangedReason
    {
        None = 0,
        VisibilityGroupNameChanged = 1 << 0,
        WasCopied = 1 << 1,
        IsComparisonValueChangedComparing = 1 << 2,
        DataUnloadedReason = 1 << 3,
        MissingConnectionDataLoadedReason = 1 << 4,
        Visibility = 1 << 5,
        Geometry = 1 << 6,
        ShowTeeth = 1 << 7,
        ToothPositionChanged = 1 << 8,
    }
}
