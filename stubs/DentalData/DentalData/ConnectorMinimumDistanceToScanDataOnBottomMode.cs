// Stand-in for the CAD host's DentalData.ConnectorMinimumDistanceToScanDataOnBottomMode; callers compare by order (above
// the unavailable value the setting exists, from On it is enabled). Callers use two sets of names for the same values.
namespace DentalData;

public enum ConnectorMinimumDistanceToScanDataOnBottomMode
{
    Default = -1,
    Undefined = Default,
    UnAvailableForThisCase = 0,
    NotPossible = UnAvailableForThisCase,
    Off = 1,
    Disabled = Off,
    On = 2,
    Enabled = On,
}
