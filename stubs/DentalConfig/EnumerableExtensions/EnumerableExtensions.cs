// Stand-in for the CAD host's collection helpers (EnumerableExtensions.EnumerableExtensions).
namespace EnumerableExtensions
{
    public static class EnumerableExtensions
    {
        // The first item matching the predicate, or null when none does.
        public static T? FirstOrNull<T>(this IEnumerable<T> source, Func<T, bool> predicate) where T : struct
        {
            foreach (var item in source)
                if (predicate(item))
                    return item;
            return null;
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        // Awaits the action for each item of a copy of the source, so the action may change the source.
        public static async Task ForeachSafeAsync<T>(this IEnumerable<T> source, Func<T, Task> action)
        {
            foreach (var item in source.ToList())
                await action(item);
        }

        // The items, or none for null.
        public static IEnumerable<T> GetOrDefault<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        // The only item (matching the predicate, if given); null when there is none or more than one.
        public static T FindSingleItemOnlyOrNull<T>(this IEnumerable<T> source, Func<T, bool> predicate = null) where T : class
        {
            var items = (predicate == null ? source : source.Where(predicate)).Take(2).ToList();
            return items.Count == 1 ? items[0] : null;
        }

        // Each value that occurs more than once, listed once.
        public static List<T> GetDuplicates<T>(this IEnumerable<T> source) => source.GroupBy(item => item).Where(group => group.Count() > 1).Select(group => group.Key).ToList();

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class => source.Where(item => item != null);
    }
}
