// Stand-in for the CAD host's HelperOnTheFlyFreeforming.OnTheFlyAntagonistInfoType.
namespace HelperOnTheFlyFreeforming;

public enum OnTheFlyAntagonistInfoType
{
    Static,
    DynamicSurface
}
