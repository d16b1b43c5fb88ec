// Stand-in for the CAD host's DentalData.ConstructionParamCollection.
namespace DentalData;

public class ConstructionParamCollection : List<ConstructionParam>
{
    // The model builder's parameters; none of them is among the stood-in parameters.
    public static ConstructionParamCollection ModelBuilderParams => new();
}
