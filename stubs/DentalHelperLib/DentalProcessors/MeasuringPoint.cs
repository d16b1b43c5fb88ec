// Stand-in for the CAD host's DentalProcessors.MeasuringPoint, one measuring point of the measuring points processor.
using DentalBaseDotNet;

namespace DentalProcessors
{
    public class MeasuringPoint
    {
        public MeasuringPointType Type { get; set; }
        public bool? Selected { get; set; }
        public double Value0 { get; set; }
        public Vec3 RegistrationTarget { get; set; }
    }
}
