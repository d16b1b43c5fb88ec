// Stand-in for the CAD host's DentalProcessors.ProstheticToothOversizeGenerator: makes the oversize surfaces of full denture teeth.
using DentalData;

namespace DentalProcessors
{
    public static class ProstheticToothOversizeGenerator
    {
        // Whether oversize surfaces will be made after merging; the host's rules are absent: not known (null).
        public static bool? WillOversizeSurfacesProbablyBeGeneratedAfterMerging(Tooth tooth) => null;
    }
}
