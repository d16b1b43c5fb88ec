// Stand-in for the CAD host's DentalData.EntityType: the kind of a scene entity; callers cast it to ToothPartType.
namespace DentalData;

public enum EntityType : long
{
    LOWER = ToothPartType.LOWER,
}
