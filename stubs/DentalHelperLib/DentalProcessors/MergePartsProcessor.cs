// Stand-in for the CAD host's DentalProcessors.MergePartsProcessor (host processor).
using DentalData;

namespace DentalProcessors
{
    public class MergePartsProcessor
    {
        // Removes overlapping vertices from the part's mesh: host mesh kernel, nothing is changed here.
        public static void CleanupVertexOverlaps(ToothPart part) { }
    }
}
