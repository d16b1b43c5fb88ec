// Stand-in for the CAD host's DentalConfig.MathUtils.MathExtensions: generic number helpers.
namespace DentalConfig.MathUtils;

public static class MathExtensions
{
    public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        => value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
}
