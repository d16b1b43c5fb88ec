// Stand-in for the CAD host's DentalProcessors.MergePartsProcessor (host processor).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class MergePartsProcessor : IProcessor
    {
        // Removes overlapping vertices from the part's mesh: host mesh kernel, nothing is changed here.
        public static void CleanupVertexOverlaps(ToothPart part) { }

        private int _runId;

        // Raised with the processor and the id of the run when a merge run stops.
        public event MergePartsProcessorStoppedEvent MergePartsProcessorStopped;

        protected void RaiseMergePartsProcessorStopped(int runId) => MergePartsProcessorStopped?.Invoke(this, runId);

        // The merged parts of the last run.
        public List<ToothPart> currentResults { get; set; }

        public bool IsRunning { get; set; }
        public bool MergeMeshesForMilling { get; set; }
        public bool? DoNotMergeAgainWhenProcessorIsReattached { get; set; }
        public List<ToothPart> m_SupraStructureAllowedForTheseParts { get; set; }
        public AsyncOperationWatchDog WatchDog { get; set; } = new AsyncOperationWatchDog();
        public bool WasCanceled { get; set; }
        public bool NextRunWithoutThread { get; set; }
        public bool IOSaveErrorOccured { get; set; }

        // How the processor shows its warnings and errors, and asks whether to go on after a warning while planning (held).
        public Action<string> MessageWarning { get; set; }
        public Action<string> MessageError { get; set; }
        public Func<string, bool> WarningDuringPlanningRequest { get; set; }

        // The run's state and settings (held).
        public bool? MergeSubstructuresLikeAbutmentsOnlyCase { get; set; }
        public bool AutoNextStepAfterSuccessfulMerge { get; set; }
        public bool AutoBackAfterReattach { get; set; }
        public bool? DoNotRaiseMergePartsProcessorStopped { get; set; }
        public string MaterialType { get; set; }
        public DentalProcessors.Models.Interface.Services.ConstructionInfoType ConstructionInfoType { get; set; }
        public string ConstructionInfoFileName { get; set; }
        public Tooth AntagonistTooth { get; set; }
        public int MaxDistanceBetweenToothPartsAndTheirNeighbours { get; set; }
        public bool _PropertyChanged_call_MaxDistanceBetweenToothPartsAndTheirNeighbours { get; set; }
        public AsyncOperationWatchDog WatchDogForCancellation { get; set; }
        public bool ModelBuildingRequiredBeforeStart { get; private set; }
        public Scene Scene => GetScene();

        // The bridges whose merged mesh breaks their constraints, with the places it does.
        public Dictionary<List<ConnectorProcessor.BridgeWithLength>, List<ConnectorProcessor.BridgeSampleError>> m_bridgeconstraintproblems { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        // Raised when the parts of a run are merged, and when the task of a run is disposed.
        public event EventHandler PartsMerged;
        public event EventHandler MergePartsTaskDisposed;

        public void ResetModelBuildingRequiredBeforeStart() => ModelBuildingRequiredBeforeStart = false;

        // The host's caches of a control run; none are kept here.
        public void ClearTemporaryCachesForThisProcessorControlRun()
        {
        }

        // Prepares the merge; with runNow it runs it as well.
        public void Prepare(bool runNow)
        {
            PrepareAction();
            if (runNow)
                Run();
        }

        public void StopAction()
        {
            IsRunning = false;
        }

        // Runs the action once the watch dog's work is done: nothing runs in the background here, so at once.
        public void WatchDogContinueAction(AsyncOperationWatchDog watchDog, Action<AsyncOperationWatchDog> action) => action(watchDog);

        // Whether the tooth's prosthetic monoblock is changed by this merge, and how; the host's monoblock rules are absent: not known (null).
        public bool? IsProstheticMonoblockAffectedInToothByThisProcesor(Tooth tooth, ref ProstheticMonoblockMode mode) => null;

        // Whether an existing merged part is kept whatever its sources; the host's rules are absent: none is.
        public bool AlwaysKeepThisExistingMergedPart(ToothPart part) => false;

        // The screw channels that can (or must) be cut through the suprastructure for the part: the host's geometry kernel, none here.
        public static List<ToothPart> IsCutOutScrewChannelsPossibleOrRequiredForAbutmentCutScrewChannelAlsoThroughSuperstructure(ToothPart part, bool negateMergedState) => new List<ToothPart>();

        // Starts a merge run and returns its id; the host's mesh merge is absent, so no part is merged here.
        public int Run() => ++_runId;

        public void Cancel()
        {
            WasCanceled = true;
            WatchDog.Cancel();
        }

        // The host adds the teeth connected to the applicable ones (bridges); the connections are not known here.
        public void AddPossiblyApplicableConnectedTeeth()
        {
        }

        // Whether the merge joins teeth by tooth-to-tooth connectors.
        public bool ContainsToothToToothConnectors { get; set; }

        // The part types whose undercuts are shown after merging.
        public ToothPartTypeCollection GetUndercutVisualizationParts() => new ToothPartTypeCollection();

        // Colors the mesh's separate components and returns their count; the host's mesh analysis is absent, so one here.
        public static int VertexColorsVisualizeMeshComponents(ToothPart part) => 1;
        // Sampling a merged mesh against the bridge constraints is the host's geometry kernel: no sample errors here.
        public static List<KeyValuePair<List<ConnectorProcessor.BridgeWithLength>, List<ConnectorProcessor.BridgeSampleError>>> CheckMergedMeshForBridgeConstraints(ToothPart mergedMesh, Jaw jaw)
            => new List<KeyValuePair<List<ConnectorProcessor.BridgeWithLength>, List<ConnectorProcessor.BridgeSampleError>>>();

        // Whether the merge changes the prosthetic monoblock part; the host's monoblock rules are absent: not that it does.
        public bool IsProstheticMonoblockAffectedInToothByThisProcesor(ToothPart monoblock) => false;
    }
}
