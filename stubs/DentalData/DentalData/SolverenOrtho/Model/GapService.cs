// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.GapService: tooth gap rules of the ortho Rx form.
namespace DentalData.SolverenOrtho.Model;

public static class GapService
{
    // Whether both teeth next to the given one along the jaw are among the given tooth numbers.
    public static bool HasBothNeighbors(int toothNumber, IReadOnlyCollection<int> toothNumbers)
    {
        var all = ToothSorter.AllToothNumbers;
        int i = all.IndexOf(toothNumber);
        if (i <= 0 || i >= all.Count - 1)
            return false;
        return toothNumbers.Contains(all[i - 1]) && Tooth.IsUpperNumber(all[i - 1]) == Tooth.IsUpperNumber(toothNumber)
            && toothNumbers.Contains(all[i + 1]) && Tooth.IsUpperNumber(all[i + 1]) == Tooth.IsUpperNumber(toothNumber);
    }

    // The host measures the gap from the tooth geometry, which is not here: no gap.
    public static double GetOrthoGapDistance(OrthoGapMode mode, Tooth tooth) => 0;
}
