// Stand-in for the CAD host's DentalProcessors.FreeformProcessor: the freeform editing processor (its teeth only here).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformProcessor : IProcessor, IFreeformProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.FreeformProcessorControl";

        // What the freeform geometry kernel computes is the host's: nothing is computed here.
        public static RetVal ApplyConstraintsForPremanufacturedTooth(Tooth tooth, ToothPart part) => RetVal.NOT_INITIALIZED;

        public bool? _ApplyConstraintsForPremills;

        public Dictionary<Tooth, bool?> _ApplyConstraintsForProstheticTeeth;

        public List<Tooth> CalibratedToothList { get; set; } = new List<Tooth>();

        public bool? GingivaThicknessVisualizationEnabled { get; set; }

        public List<ToothPart> InvasivePartsAffectingInvasiveArea { get; } = new List<ToothPart>();

        public UndoRedoControlInformation m_UndoRedoControlInformation { get; set; }

        public List<DentalData.SurgicalGuideData.SurgicalGuideData> m_allSurgicalGuidesData { get; } = new List<DentalData.SurgicalGuideData.SurgicalGuideData>();

        public ToothViewManager m_toothViewManager { get; } = new ToothViewManager();

        public ProcessorSettings ProcessorSettings { get; set; } = new ProcessorSettings();

        // Raised when the host's processor wants the temporary feature labels of the surface types refreshed.
        public event Action OnUpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired;

        public void UpdateTemporaryFeatureLabelsFromSurfaceTypesIfRequired()
        {
        }

        public void BackupOriginalOrNewSavedToothPartPropertiesAgainstChangesThroughProcessor(BackupOrRestoreDirection direction)
        {
        }

        public bool DoesPartRequireFreeformFinalizationUpdate(ToothPart part) => false;

        public bool FinalizeMergeTemporaryFeatureTeethIfPossible(Jaw jaw, bool simulationOnly) => false;

        public bool HasVertexInNeighborhoodWithSpecifiedFeatureLabel(Vertex vertex, double maxDistance, FeatureLabel label) => false;

        // A click the geometry kernel would start a deformation with; none is started here (0: rejected).
        public int InitMouseClick(ViewerMouseEventArgs args, FeatureLabel holdFeatures, int clickType, int clickSubType, bool abutmentComponentMode, double maxDistance, bool calculateDeformWeightsOnly) => 0;

        public Task ProcessPartsAsync(ProcessorSettings settings) => Task.CompletedTask;

        public void SaveSnapshot()
        {
        }

        public void SmoothOrFillPartBordersWithWatertightSurface(string openingPolyfaceExtensionDataKey, string additionalSampleExclusionPlanesKey, BorderHandlingSmoothParameterType smooth, BorderHandlingFillParameterType fill)
        {
        }
        public static RetVal ApplyConstraintsForPremanufacturedTooth(Tooth tooth, ToothPart part, bool apply) => RetVal.NOT_INITIALIZED;

        // The colliding parts the finalization of the merge would leave: none here.
        public bool FinalizeMergeTemporaryFeatureTeethIfPossible(Jaw jaw, bool simulationOnly, out List<ToothPart> collidingToothParts)
        {
            collidingToothParts = new List<ToothPart>();
            return false;
        }

        // Whether the processor only simulates (writes no result).
        public bool SimulationOnly { get; set; }

        public enum SimulationType
        {
            GingivaAdaptProfile,
        }

        // The settings a simulation of the freeform processor runs with.
        public class SimulationSettings
        {
        }

        public class FreeformSimulationSettings
        {
            public SimulationSettings FreeformGingivaAdaptSimulationSettings { get; } = new SimulationSettings();
        }

        public static FreeformSimulationSettings Settings { get; } = new FreeformSimulationSettings();

        // Whether the part has what the simulation needs (the check is the host's geometry kernel): nothing is found here.
        public static RetVal SimulationRequirements(ToothPart tp, SimulationType simulationType, SimulationSettings settings, out bool hasStackingBar, out bool hasFreeformStackingData, out bool needsPreparation, out bool needsAntagonist, out bool needsGingiva, bool stopAfterFirstDetectedSimulationRequirement = false, ToothPart onlyForTp = null, bool considerPrepAntagonistInsteadOfAllAntagonists = true)
        {
            hasStackingBar = hasFreeformStackingData = needsPreparation = needsAntagonist = needsGingiva = false;
            return RetVal.NOT_INITIALIZED;
        }

        // Loads the external antagonist a simulation needs and shows it; the host loads it, none is loaded here.
        public static bool BarNotLoadedAnimateExternalAntagonist(ToothPart tp, bool simulationOnly, bool animate, ExternalAntagonistLoadingSettings settings) => false;

        // Whether the part carries the stacking bar the simulation needs (the host's check): not found here.
        public static RetVal StackingBarRequirements(ToothPart tp, out string errorPartTypeAsString)
        {
            errorPartTypeAsString = null;
            return RetVal.NOT_INITIALIZED;
        }
    }
}
