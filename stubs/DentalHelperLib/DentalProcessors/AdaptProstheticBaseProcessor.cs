// Stand-in for the CAD host's DentalProcessors.AdaptProstheticBaseProcessor: adapts a total prosthesis' base to its teeth (the adaptation is the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public static class AdaptProstheticBaseProcessor
    {
        // Adapts the base again against the merged bridges of the given teeth; nothing is adapted here.
        public static void AdaptProstheticBaseAgainAgainstMergedBridges(List<Tooth> teethWithMergedParts, ToothPart prostheticBase, List<ToothPart> modifiedSavedParts, AsyncOperationWatchDog watchDog, ToothProcessorException processorException, int parallelCount)
        {
        }
    }
}
