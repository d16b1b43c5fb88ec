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
        public event Action<MergePartsProcessor, int> MergePartsProcessorStopped;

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
    }
}
