// Stand-in for the CAD host's DentalData.ModelBuilderNextStepSelection, the way the model builder continues.
namespace DentalData;

public enum ModelBuilderNextStepSelection
{
    Quick,
    Custom
}
