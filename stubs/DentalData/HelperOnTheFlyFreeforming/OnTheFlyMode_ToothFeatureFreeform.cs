// Stand-in for the CAD host's HelperOnTheFlyFreeforming.OnTheFlyMode_ToothFeatureFreeform.
namespace HelperOnTheFlyFreeforming;

public enum OnTheFlyMode_ToothFeatureFreeform
{
    Off,
    ROI,
    ROILarge,
    Feature
}
