// Stand-in for the CAD host's DentalData tooth helpers.
namespace DentalData;

public static class ToothExtensions
{
    public static IEnumerable<Tooth> TeethSharedWith(this IEnumerable<Tooth> teeth, IEnumerable<Tooth> other) => teeth.Intersect(other);

    /// <summary>A number that sorts tooth numbers along the jaw.</summary>
    public static int TOOTH_NUMBER_TO_EXTENDED(this int toothNumber) => ToothSorter.AllToothNumbers.IndexOf(toothNumber);

    public static bool? IsUpperNumber(this int toothNumber) => Tooth.IsUpperNumber(toothNumber);

    public static ToothPartTypeCollection Join(this ToothPartTypeCollection a, params ToothPartType[] b) => new(a.Concat(b).Distinct());
    public static ToothPartTypeCollection Join(this ToothPartTypeCollection a, IEnumerable<ToothPartType> b) => new(a.Concat(b).Distinct());
    public static ToothPartTypeCollection Minus(this ToothPartTypeCollection a, IEnumerable<ToothPartType> b) => new(a.Except(b));
}
