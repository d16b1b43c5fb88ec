namespace Welnodor.ThirdPartyConnector.Common.EnumerableExtensions;

public static class EnumerableExtensionMethods
{
    /// <summary>
    /// A null source counts as empty, so this never throws on null; Any() reads at most one
    /// element.
    /// </summary>
    public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();
}
