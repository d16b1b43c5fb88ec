// Stand-in for the CAD host's DentalData.MinMaxDoubleNullable: a range whose bounds may each be unset.
namespace DentalData
{
    public struct MinMaxDoubleNullable
    {
        public MinMaxDoubleNullable(double? min, double? max)
        {
            Min = min;
            Max = max;
        }

        public double? Min { get; set; }
        public double? Max { get; set; }

        public override string ToString() => FormattableString.Invariant($"{Min};{Max}");
    }
}
