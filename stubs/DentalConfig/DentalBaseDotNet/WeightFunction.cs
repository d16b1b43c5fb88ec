// Stand-in for the CAD host's DentalBaseDotNet.WeightFunction: the fall-off of a freeform brush.
namespace DentalBaseDotNet
{
    public class WeightFunction
    {
        public double RadiusOfInfluence { get; private set; }

        public double Strength { get; private set; }

        public double InnerExponent { get; private set; }

        public double OuterExponent { get; private set; }

        public double MaxDistance { get; private set; }

        public static WeightFunction equalDistribution(double radiusOfInfluence, double maxDistance)
        {
            return new WeightFunction { RadiusOfInfluence = radiusOfInfluence, MaxDistance = maxDistance };
        }

        public static WeightFunction smoothDistribution(double radiusOfInfluence, double strength, double innerExponent, double outerExponent)
        {
            return new WeightFunction { RadiusOfInfluence = radiusOfInfluence, Strength = strength, InnerExponent = innerExponent, OuterExponent = outerExponent };
        }

        public WeightFunction CreateManipulatedStrength(double strength)
        {
            var copy = (WeightFunction)MemberwiseClone();
            copy.Strength = strength;
            return copy;
        }

        public WeightFunction CreateManipulatedRadiusOfInfluence(double radius)
        {
            var copy = (WeightFunction)MemberwiseClone();
            copy.RadiusOfInfluence = radius;
            return copy;
        }
    }
}
