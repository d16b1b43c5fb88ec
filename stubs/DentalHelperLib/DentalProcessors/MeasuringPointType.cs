// Stand-in for the CAD host's DentalProcessors.MeasuringPointType, the kind of a measuring point.
namespace DentalProcessors
{
    public enum MeasuringPointType
    {
        Registration
    }
}
