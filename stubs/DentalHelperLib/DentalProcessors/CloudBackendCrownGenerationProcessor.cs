// Stand-in for the CAD host's DentalProcessors.CloudBackendCrownGenerationProcessor, the processor of the AI crown generation
// step: its values are held; the per-tooth marks it keeps for the host's wizard are stored on the parts and teeth;
// unlocking an AI crown (a licence-bound operation of the host) is refused.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalServices;

namespace DentalProcessors
{
    public class CloudBackendCrownGenerationProcessor : IProcessor
    {
        private const string SkipKey = "CloudCrownGenerationSkipCrownGenerationProcessor";

        public string SubmitStyle { get; set; }
        public CloudBasedCrownGenerationProxy CloudBasedCrownGenerationProxy { get; set; }
        public bool IgnoreIntercollision { get; set; }

        // The auto articulator processor that applied a tilt project while the step ran.
        public object UsedAutoArticulatorProcessor { get; set; }

        public void SetCloudCrownGenerationSkipCrownGenerationProcessor(ToothPart part, Tooth tooth, bool skip = true)
            => part.SetMeshData_Int(SkipKey, skip ? 1 : 0);

        // The teeth whose step should not take high priority while their crowns are still calculated.
        public HashSet<Tooth> TeethAvoidingHighPriorityWhileCalculating { get; } = new();

        public void SetCloudCrownGenerationAvoidHighPriorityWhileCalculatingCrownGenerationProcessor(Tooth tooth, bool avoid)
        {
            if (avoid) TeethAvoidingHighPriorityWhileCalculating.Add(tooth); else TeethAvoidingHighPriorityWhileCalculating.Remove(tooth);
        }

        // Restores the skip marks of the undo backup; no backup holds any here.
        public void UndoActionCloudRestoreCrownGenerationSkipCrownGenerationProcessor()
        {
        }

        // Unlocking a locked AI crown needs the host's licence: refused.
        public RetVal UnlockAICrownDueToAccept(ToothPart part) => RetVal.NOT_INITIALIZED;

        // Set when the caller already checked the cloud backend and the crown generation instance.
        public bool IgnoreCloudBackendAndInstanceChecks { get; set; }

        // Whether crowns may be generated (the cloud backend is not forbidden and is online; with strict, also enabled); the licence-bound part is the host's and refuses here.
        public static bool IsCrownGenAllowedAndPossible(bool strict) => false;
}
}
