// Stand-in for the CAD host's HelperOnTheFlyFreeforming.OnTheFlyMode_DynamicAntagonistType.
namespace HelperOnTheFlyFreeforming;

public enum OnTheFlyMode_DynamicAntagonistType
{
    JawMotionArticulator,
    ProjectedOcclusionArticulator
}
