// Stand-in for the CAD host's DentalConfig.MathUtils number helpers.
namespace DentalConfig.MathUtils;

public static class DoubleExtensions
{
    public static bool IsAlmostZero(this double value, double epsilon) => Math.Abs(value) <= epsilon;
    public static double Clamp(this double value, double min, double max) => Math.Clamp(value, min, max);
}
