// Stand-in for the CAD host's DentalConfig.MathUtils number helpers.
namespace DentalConfig.MathUtils;

public static class DoubleExtensions
{
    public static bool IsAlmostZero(this double value, double epsilon) => Math.Abs(value) <= epsilon;
    public static double Clamp(this double value, double min, double max) => Math.Clamp(value, min, max);

    // The value cut (not rounded) to the decimals, e.g. 12.349 with 2 decimals gives "12.34".
    public static string ToStringFloorDecimals(this double value, int decimals)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            return value.ToString();
        decimal factor = (decimal)Math.Pow(10, decimals);
        return (Math.Floor((decimal)value * factor) / factor).ToString("F" + decimals);
    }
}
