// Stand-in for the CAD host's DentalBaseDotNet.WeightFunction: a brush's weight over its radius.
namespace DentalBaseDotNet
{
    public class WeightFunction
    {
        public double Radius { get; private set; }

        public double MaxDistance { get; private set; }

        public static WeightFunction equalDistribution(double radius, double maxDistance)
        {
            return new WeightFunction { Radius = radius, MaxDistance = maxDistance };
        }
    }
}
