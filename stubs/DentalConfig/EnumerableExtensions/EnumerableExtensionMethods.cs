// Stand-in for the CAD host's EnumerableExtensions helpers.
namespace EnumerableExtensions;

public static class EnumerableExtensionMethods
{
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
}
