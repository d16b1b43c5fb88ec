// Stand-in for the CAD host's HelperOnTheFlyFreeforming.OnTheFlyMode_Scaling.
namespace HelperOnTheFlyFreeforming;

public enum OnTheFlyMode_Scaling
{
    Off,
    ScalingActive
}
