// Stand-in for the CAD host's DentalProcessors.BorderHandlingFillParameterType (how part borders are filled).
namespace DentalProcessors
{
    public enum BorderHandlingFillParameterType
    {
        Default,
    }
}
