// Stand-in for the CAD host's HelperOnTheFlyFreeforming.InstantAnatomicToothMorphing_AdaptationOptions.
namespace HelperOnTheFlyFreeforming;

public enum InstantAnatomicToothMorphing_AdaptationOptions
{
    NoAdaptation,
    StandardMorphing,
    RemoveOnlyPenetrating
}
