// Stand-in for the CAD host's DentalData.Utils.MeshGeometryHashWithMatrixForToothPartList: hashes of parts' meshes with
// their matrices, and the parts two such lists disagree on.
namespace DentalData.Utils;

public static class MeshGeometryHashWithMatrixForToothPartList
{
    // One entry per part (its mesh hash with its placement), sorted by the part's description.
    public static List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> GetSortedMeshGeometryHashWithMatrixListForToothPartList(List<ToothPart> parts)
        => (parts ?? new List<ToothPart>())
            .Select(p => new KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>(p, p.GetMeshGeometryHashWithMatrix(false)))
            .OrderBy(e => e.Key.GetPartDescription())
            .ToList();

    // "MismatchedParts": parts in only one of the lists; "ChangedParts": parts in both whose hash or matrix differ.
    public static Dictionary<string, List<string>> CompareSortedMeshGeometryHashWithMatrixLists(List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> oldList,
        List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> newList)
    {
        oldList ??= new();
        newList ??= new();
        var result = new Dictionary<string, List<string>> { ["MismatchedParts"] = new(), ["ChangedParts"] = new() };
        foreach (var entry in oldList.Where(o => newList.All(n => n.Key != o.Key)).Concat(newList.Where(n => oldList.All(o => o.Key != n.Key))))
            result["MismatchedParts"].Add(entry.Key.GetPartDescription());
        foreach (var entry in newList)
        {
            var old = oldList.FirstOrDefault(o => o.Key == entry.Key);
            if (old.Key != null && !Equals(old.Value, entry.Value))
                result["ChangedParts"].Add(entry.Key.GetPartDescription());
        }
        return result;
    }
}
