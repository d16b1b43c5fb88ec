// Stand-in for the CAD host's DentalBaseDotNet.MinMaxDouble: a range of doubles.
namespace DentalBaseDotNet
{
    public class MinMaxDouble
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }
}
