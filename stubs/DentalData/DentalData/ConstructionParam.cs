// Stand-in for the CAD host's DentalData.ConstructionParam.
namespace DentalData;

public enum ConstructionParam
{
    PartCantBeSplit,
}
