// Stand-in for the CAD host's DentalData.A2BPartTypeHelper: groups of tooth part types.
namespace DentalData;

public static class A2BPartTypeHelper
{
    public static bool IsRootType(ToothPartType type) => type == ToothPartType.Root;
}
