// Stand-in for the CAD host's DentalData.ToothSorter: orders FDI tooth numbers along the dental arch.
namespace DentalData;

public static class ToothSorter
{
    // From the patient's right (quadrants 1 and 4) to the left (quadrants 2 and 3); upper before lower at one position.
    public static void SortTeethAlongJaw(List<int> teeth) =>
        teeth.Sort((a, b) => (Position(a), a / 10 > 2).CompareTo((Position(b), b / 10 > 2)));

    private static int Position(int tooth) => tooth / 10 is 1 or 4 ? -(tooth % 10) : tooth % 10;
}
