// Stand-in for the CAD host's DentalData.ToothList: a list of teeth.
namespace DentalData
{
    public class ToothList : List<Tooth>
    {
        public ToothList(IEnumerable<Tooth> teeth) : base(teeth)
        {
        }

        public ToothList()
        {
        }

        // The teeth of the first list that are also in the second.
        public static IEnumerable<Tooth> TeethSharedWith(IEnumerable<Tooth> teeth, IEnumerable<Tooth> other) => teeth.Intersect(other);

        // The tooth numbers as shown to the user, e.g. "11, 12".
        public static string ToothNumbersForDisplay(IEnumerable<Tooth> teeth) => string.Join(", ", teeth.Select(t => t.ToothNumberForDisplay));

        // The numbers of the teeth as shown to the user, sorted along the jaw when asked.
        // The numbers of teeth that never moved in an ortho setup (the list the caller chose), in jaw order.
        public static string ToothNumbersForDisplay(IEnumerable<Tooth> teeth, bool? neverMovedOnly) => ToothNumbersForDisplay(teeth, true);

        public static string ToothNumbersForDisplay(IEnumerable<Tooth> teeth, bool sorted)
            => ToothNumbersForDisplay(sorted ? ToothSorter.GetSortedTeethAlongJaw(teeth) : teeth);

        // The tooth numbers as shown to the user, sorted when asked.
        public static string ToothNumbersForDisplay(IEnumerable<int> toothNumbers, bool sorted)
            => string.Join(", ", (sorted ? toothNumbers.OrderBy(n => n) : toothNumbers).Select(n => DentalConfig.I18nProvider.GetToothNumberForDisplay(n)));

        /// <summary>Whether both lists hold the same teeth (in any order).</summary>
        // The tooth numbers joined for a file name, e.g. "11_12", sorted when asked.
        public static string ToothNumbersForFileNames(IEnumerable<Tooth> teeth, bool sorted = false)
        {
            var numbers = teeth.Select(t => t.ToothNumber);
            return string.Join("_", sorted ? numbers.OrderBy(n => n) : numbers);
        }

        // The numbers of the parts' teeth as shown to the user, each once, sorted along the jaw when asked.
        public static string ToothNumbersForDisplay(IEnumerable<ToothPart> parts, bool sorted = false)
        {
            var teeth = parts.SelectMany(p => p.Teeth).Distinct();
            return string.Join(", ", (sorted ? ToothSorter.GetSortedTeethAlongJaw(teeth) : teeth).Select(t => t.ToothNumberForDisplay));
        }

        public static bool AreEqual(List<Tooth> a, List<Tooth> b)
            => a != null && b != null && a.Count == b.Count && a.All(b.Contains) && b.All(a.Contains);
        // The teeth of the parts, each once.
        public ToothList(IEnumerable<ToothPart> parts) : base(parts.SelectMany(p => p.Teeth).Distinct())
        {
        }

        // The tooth numbers joined with commas, e.g. "11,12", sorted along the jaw when asked.
        public static string ToothNumbersCommaseparated(IEnumerable<Tooth> teeth, bool sorted) => string.Join(",", (sorted ? ToothSorter.GetSortedTeethAlongJaw(teeth) : teeth).Select(t => t.ToothNumber));
        public string ToothNumbersForFileNames(bool sorted) => ToothNumbersForFileNames(this, sorted);
    }
}
