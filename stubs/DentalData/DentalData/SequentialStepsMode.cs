// Stand-in for the CAD host's DentalData.SequentialStepsMode: how a control offers its sequential correction steps.
namespace DentalData;

public enum SequentialStepsMode
{
    Hide
}
