// Stand-in for the CAD host's DentalBaseDotNet.TextIDs: the ids of the host's localized texts (members are added as callers come into the build).
namespace DentalBaseDotNet
{
    public enum TextIDs
    {
        eProcessFinish,
        eExportedSummaryInJsonText,
        eFreeformDesignerStackedGuidesIntersectionLogic,
        eIntersectingStackedGuidesDesignErrorOccured,
        eIntersectingStackedGuidesFixed,
        eTeethCollisionWarning,
    }
}
