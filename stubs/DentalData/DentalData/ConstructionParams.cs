// Stand-in for the CAD host's DentalData.ConstructionParams: named construction parameters.
namespace DentalData;

public static class ConstructionParams
{
    public const ConstructionParam CROWN_GEN_STYLE_INDEX = ConstructionParam.CROWN_GEN_STYLE_INDEX;
}
