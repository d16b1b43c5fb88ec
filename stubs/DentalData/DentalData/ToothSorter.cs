// Stand-in for the CAD host's DentalData.ToothSorter: tooth order along the jaw (FDI numbers).
namespace DentalData;

public static class ToothSorter
{
    /// <summary>All FDI tooth numbers from the upper right molar round to the lower right molar.</summary>
    public static List<int> AllToothNumbers { get; } =
        Enumerable.Range(1, 8).Reverse().Select(i => 10 + i).Concat(Enumerable.Range(1, 8).Select(i => 20 + i))
        .Concat(Enumerable.Range(1, 8).Reverse().Select(i => 30 + i)).Concat(Enumerable.Range(1, 8).Select(i => 40 + i)).ToList();

    private static int Position(Tooth t) => AllToothNumbers.IndexOf(t.ToothNumber);

    public static int SortTeethAlongJawCompare(Tooth a, Tooth b) => Position(a).CompareTo(Position(b));

    public static int SortTeethAlongJawCompare(int a, int b) => (Position(a), a / 10 > 2).CompareTo((Position(b), b / 10 > 2));

    public static List<Tooth> GetSortedTeethAlongJaw(IEnumerable<Tooth> teeth) => teeth.OrderBy(Position).ToList();

    /// <summary>The teeth of the bridge (a part shared by several teeth) the tooth belongs to; null when there is none.</summary>
    public static List<Tooth> FindBridge(Tooth tooth, bool includePontics)
        => tooth.Parts.Where(p => p.Teeth.Count > 1).Select(p => GetSortedTeethAlongJaw(p.Teeth)).FirstOrDefault();

    // A tooth number of the tooth scheme.
    public static bool VALID_TOOTH_NUMBER(int toothNumber) => AllToothNumbers.Contains(toothNumber);

    // The bridges the teeth belong to.
    public static List<List<Tooth>> FindBridges(List<Tooth> teeth, bool includePontics)
        => teeth.Select(t => FindBridge(t, includePontics)).Where(b => b != null).ToList();

    // The bridges the teeth belong to, each once; parts of the ignored types (such as bone and gingiva, which span all
    // teeth) join no bridge.
    public static List<List<Tooth>> FindBridges(List<Tooth> teeth, bool includePontics, bool viaConnectors, IEnumerable<ToothPartType> ignoredPartTypes)
    {
        var ignored = ignoredPartTypes?.ToList() ?? new List<ToothPartType>();
        var bridges = new List<List<Tooth>>();
        foreach (var tooth in teeth)
        {
            var bridge = tooth.Parts.Where(p => p.Teeth.Count > 1 && !ignored.Contains(p.PartType)).Select(p => GetSortedTeethAlongJaw(p.Teeth)).FirstOrDefault();
            if (bridge != null && !bridges.Any(b => b.SequenceEqual(bridge)))
                bridges.Add(bridge);
        }
        return bridges;
    }

    // The bridges the teeth belong to, with their pontics.
    public static List<List<Tooth>> FindBridges(List<Tooth> teeth) => FindBridges(teeth, true);

    // From the patient's right (quadrants 1 and 4) to the left (quadrants 2 and 3); upper before lower at one position.
    public static void SortTeethAlongJaw(List<Tooth> teeth) => teeth.Sort(SortTeethAlongJawCompare);

    // The runs of neighbouring teeth among the given ones (sorted along the jaw), leaving out teeth of the given
    // reconstruction types; connector flags and other reconstruction types do not split a run.
    public static List<List<Tooth>> FindPossibleBridgesIgnoringAnyConnectorFlagsOrReconstructionTypes(List<Tooth> teeth, bool sameJawOnly, ReconstructionTypeCollection excludedTypes)
    {
        var sorted = teeth.Where(t => excludedTypes == null || !excludedTypes.Contains(t.ReconstructionType)).ToList();
        SortTeethAlongJaw(sorted);
        var bridges = new List<List<Tooth>>();
        foreach (var tooth in sorted)
        {
            if (bridges.Count > 0 && bridges[^1][^1].IsNeighbor(tooth, sameJawOnly))
                bridges[^1].Add(tooth);
            else
                bridges.Add(new List<Tooth> { tooth });
        }
        return bridges;
    }

    public static void SortTeethAlongJaw(List<int> teeth) =>
        teeth.Sort((a, b) => (Position(a), a / 10 > 2).CompareTo((Position(b), b / 10 > 2)));

    public static int TOOTH_NUMBER_TO_EXTENDED(int toothNumber) => ToothExtensions.TOOTH_NUMBER_TO_EXTENDED(toothNumber);

    // Parts go by their first tooth, in the same order as the teeth.
    public static void SortTeethAlongJaw(List<ToothPart> parts) =>
        parts.Sort((a, b) => SortTeethAlongJawCompare(a.Tooth?.ToothNumber ?? 0, b.Tooth?.ToothNumber ?? 0));

    private static int Position(int tooth) => tooth / 10 is 1 or 4 ? -(tooth % 10) : tooth % 10;
    // The index of each part in its bridge, counted along the jaw by the part's first tooth.
    public static Dictionary<ToothPart, int> GetElementIndicesInBridge(List<ToothPart> parts)
    {
    var sorted = parts.OrderBy(p => p.Tooth == null ? int.MaxValue : Position(p.Tooth)).ToList();
    return parts.ToDictionary(p => p, p => sorted.IndexOf(p));
    }
}
