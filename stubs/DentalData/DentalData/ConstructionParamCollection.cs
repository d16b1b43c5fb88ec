// Stand-in for the CAD host's DentalData.ConstructionParamCollection.
namespace DentalData;

public class ConstructionParamCollection : List<ConstructionParam>
{
}
