// Stand-in for the CAD host's DentalProcessors.CorrectPlacementProcessorNew: the placement step of the tooth models (the jaw
// modeling engine with chain mode and pinned tooth bows). The engine's work changes no mesh here.
using DentalData;

namespace DentalProcessors
{
    public class CorrectPlacementProcessorNew : JawModelingProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.CorrectPlacementProcessorControlNew";

        // The parts the chain mode added to the jaw model.
        public List<ToothPart> AddedToothParts { get; } = new List<ToothPart>();

        // The part types the placement step modifies.
        public static ToothPartTypeCollection GetModifiedPartsStatic() => new ToothPartTypeCollection();

        public bool JawModelInitialized { get; set; }

        // Whether the part was made by the copy-and-paste step.
        public bool IsACopyAndPasteTooth(ToothPart part) => part != null && part.GetProcessorsUsed(typeof(CopyAndPasteToothProcessor));

        private bool _pinToothBowActive;

        public bool PinToothBowActive() => _pinToothBowActive;

        public void PinToothBow(bool keepButtonInChecked) => _pinToothBowActive = keepButtonInChecked;

        // The helper the chain mode deforms the teeth with.
        public global::HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming ChainModeHelper { get; private set; }

        public void ChainModeWithOnTheFly_HelperIATM(global::HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming helper) => ChainModeHelper = helper;

        // Removes the parts the chain mode added.
        public void CleanJawModel() => AddedToothParts.Clear();

        // The engine's resets and moves of the chain; the stand-in has no engine.
        public void ChainMode_ResetToCurrentAndKeepPinned_SaveCurrentConfiguration() { }
        public void ChainMode_ResetToCurrentAndKeepPinned_ResetToReference() { }
        public void ChainMode_ResetToCurrentAndKeepPinned_UpdateChainConfigAfterUndoToBackupIDs() { }
        public void ChainMode_ResetToCurrentAndKeepPinned_MovePinned() { }
        public void ChainMode_ResetToCurrentAndKeepPinned_UpdatePinnedBows() { }
        public void ResetChainAndKeepPinned() { }
        public void ResetJawGlobal() { }

        // How the teeth react to a moved tooth.
        public bool AvoidTeethCollisionWithNeighbors { get; set; }
        public bool AvoidTeethCollisionWithAntagonist { get; set; }
        public bool StickTeethToAntagonist { get; set; }
        public bool AdvancedReactionWithAntagonist { get; set; }
        public bool AdvancedReactionStickToAntagonist { get; set; }
        public bool ForceMesialRotationOnly { get; set; }

        // The library the tooth models were last loaded from, and whether the first construction library was used.
        public string ToothModelLibrary { get; private set; }
        public bool ToothModelLibraryUsesV1Construction { get; private set; }

        // Loading the tooth models again from the library is the host's tooth model processor's work; none are loaded here.
        public void ReCallToothModelProcessor(string library, bool useV1ConstructionLib)
        {
            ToothModelLibrary = library;
            ToothModelLibraryUsesV1Construction = useV1ConstructionLib;
        }

        // The host's treatment plan cache; none is kept here.
        public void TreatmentPlanOptionInteractiveSessionForceCacheUpdateForTooth(Tooth tooth) { }
    }
}
