// Stand-in for the CAD host's ServiceControl.ServiceControlModel: the chain mode and tooth library session model.
// The chain mode's arch computations are the host's; the stand-in keeps the states set and answers from them.
using DentalHelperLib;
using DentalJaw;

namespace ServiceControl
{
    public class ServiceControlModel
    {
        // The model of the placement control created last.
        public static ServiceControlModel referencedModel { get; set; } = new ServiceControlModel();

        public static AssignmentDialogOptions AssignmentDialogProvider { get; } = new AssignmentDialogOptions();

        public BackgroundThreadOperator.CallBackAndParameterClass callBackAndParameter { get; set; }

        public BytesLib DentalToothLibraryKey { get; set; } = new BytesLib();

        public ControlFlowOptions ControlFlow { get; } = new ControlFlowOptions();

        public PlanManipulation PlanManipulationSetup { get; } = new PlanManipulation();

        public IProcessorViewModel CurrentFocusedIProcessorViewModel { get; set; }

        // The active view model of the tooth placement.
        public object CurrentIAVMC { get; set; }

        public ChainModeModel ChainMode { get; } = new ChainModeModel();

        public BackupModel backupModel { get; } = new BackupModel();

        public Canvas3D CanvasOn3DView { get; } = new Canvas3D();

        public SideBar sideBarControl { get; } = new SideBar();

        // Which on-the-fly handler the chain mode uses: none, or the tube's.
        public bool OnTheFlyHandlerTubeSet { get; private set; }

        public void RemoveOnTheFlyHandler() => OnTheFlyHandlerTubeSet = false;

        public void SetOnTheFlyHandlerTube() => OnTheFlyHandlerTubeSet = true;

        public class AssignmentDialogOptions
        {
            public bool KeepCurrentTeeth { get; set; }
            public bool BridgeRemoveLastTooth { get; set; }
            public bool BridgeConstructionIsIndependentOfPreps { get; set; }
            public bool BridgeConstructionComputesUsingOppositeTwoIncB { get; set; }
        }

        public class ControlFlowOptions
        {
            public bool Nesting3DBackground { get; set; }
        }

        public class PlanManipulation
        {
            // The combined jaw positioning files by process; none are written here.
            public string getCombinedJawPositioningFilename(ProcessTypeTagOptions process) => null;

            public bool matchCFIdDuringView() => false;
        }

        public class BackupModel
        {
            public int PauseAssignCount { get; private set; }

            public void PauseAssign() => PauseAssignCount++;
        }

        public class Canvas3D
        {
            // The 3D view is the host's renderer; nothing is drawn here.
            public void UpdateView(int focus) { }
        }

        public class SideBar
        {
            public List<string> LogMessages { get; } = new List<string>();

            public void EnterLogMessage(string type, string action, string value) => LogMessages.Add(type + action + value);
        }

        public class BridgeVector
        {
            public object origin { get; set; }

            public int counter { get; set; }

            public void clear()
            {
                origin = null;
                counter = 0;
            }
        }

        public class ChainModeModel
        {
            public bool pauseCalculations { get; set; }
            public bool tubeOne { get; set; }
            public bool currentSearchActive { get; set; }
            public bool currentSearchResultsExist { get; set; }
            public int currentlyModifiedTooth { get; set; }
            public int currentSearchResult_FocusSet { get; set; }
            public List<ToothMFC> currentSearchResults { get; } = new List<ToothMFC>();
            public List<string> ActiveFeatures { get; } = new List<string>();
            public List<BridgeVector> currentlyBridgeVec { get; } = new List<BridgeVector>();
            public List<int> BasicFocusSet { get; } = new List<int>();
            public List<ToothMFC> Arch { get; } = new List<ToothMFC>();

            // The key the cutting depth is stored under.
            public string Cutting => "Cutting";

            public Dictionary<string, double> Values { get; } = new Dictionary<string, double>();

            public void setDouble(string key, double value) => Values[key] = value;

            public List<int> getBasicFocusSet() => BasicFocusSet;

            // The tooth of the arch with the number, null when the arch has none.
            public ToothMFC getToothFromArch(int focus, int toothNumber) => Arch.FirstOrDefault(t => t.Id == toothNumber);

            // The one-based position of the tooth in the arch.
            public int getToothPosition(ToothMFC tooth) => Arch.IndexOf(tooth) + 1;

            // The contralateral tooth (FDI: quadrant 1 and 2, 3 and 4 swap).
            public int getPartnerTooth(int toothNumber) => toothNumber / 10 % 2 == 1 ? toothNumber + 10 : toothNumber - 10;

            // The signed distance of the tooth to its neighbour (arch geometry, the host's): none here.
            public int getNeighborDistance(int toothNumber) => 0;

            public Chain getChainThroughArchCenter(int toothNumber, int focus, int start) => new Chain();

            public List<ToothMFC> getTeethForCurrentModification_Bridge(int focus) => new List<ToothMFC>(Arch);

            // The arch computations are the host's; the teeth are left as they are.
            public void applyIncisalDistance(ToothMFC tooth, int distance) { }
            public void applyOC(ToothMFC tooth) { }
            public void checkForeignCollisions(int toothNumber, ToothMFC[] teeth) { }
            public void changeTeethSize(ToothMFC tooth) { }
            public void decreaseTeethAgainstEachOther(ToothMFC tooth) { }
            public void setDisplayMatrixAndVisualizeMF(int focus) { }
        }
    }
}
