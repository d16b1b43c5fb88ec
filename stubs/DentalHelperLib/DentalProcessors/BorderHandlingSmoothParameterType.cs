// Stand-in for the CAD host's DentalProcessors.BorderHandlingSmoothParameterType (how part borders are smoothed).
namespace DentalProcessors
{
    public enum BorderHandlingSmoothParameterType
    {
        AllParameters,
    }
}
