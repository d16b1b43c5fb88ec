// Stand-in for the CAD host's DentalProcessors.FreeformMergedProcessor: the freeforming of merged parts.
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformMergedProcessor : FreeformProcessor
    {
        // The merged parts the finalization updated besides the edited ones.
        public List<DentalData.ToothPart> AdditionalMergedPartsThatWereUpdatedInFinalizeAction { get; } = new List<DentalData.ToothPart>();
    }
}
