// Stand-in for the CAD host's DentalProcessors.ArticulatorProcessor; its plane colouring is rendering and draws nothing here.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;

namespace DentalProcessors
{
    // The simulation, collision and imprint computations are the host's geometry kernel: here the articulator is started,
    // set and ended, its values are kept, and no movement moves or imprints anything.
    public class ArticulatorProcessor : IProcessor, IArticulatorProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.ArticulatorProcessorControl";

        public bool InvisibleMode { get; set; }
        public bool AutoArticulatorMode { get; set; }
        public bool IsReAutoarticulatorMode { get; set; }
        public bool? AssumeRestorationsOnUpperJawOnInitialization { get; set; }
        public Dictionary<ToothPart, ToothPart> PartCopiesForAutoArticulator { get; set; }
        public Matrix4? UnappliedTiltProjectMatrix { get; set; }
        // Set where the articulator runs without its own collision check (the caller checked already).
        public bool CheckForIntersectionsUnecesarry { get; set; }
        public bool IgnoreModelAttachmentsInSimulation { get; set; }
        public FeatureLabel IgnoredFeatureLabelsInSimulation { get; set; }

        // The scan flags of the jaw before the articulator changed them (null: not changed yet).
        public bool? m_ArticulatorIgnoreSituScansBefore;
        public bool? m_ArticulatorIgnoreWaxupScansBefore;
        public bool? m_ArticulatorUseOrthoPlannedToothAsScanDataBefore;

        // The colour ids of the Bennett and condylar inserts of the started articulator.
        public string[] bennettcolorvalues;
        public string[] condylarcolorvalues;

        // The gap between the jaws the articulator found on initializing (negative: the jaws intersect); set by the host's kernel.
        public double JawGap { get; set; }

        private string _currentArticulatorName;
        public bool IsArticulatorLoaded { get; private set; }

        public string GetCurrentArticulatorName() => _currentArticulatorName;

        public void StartArticulator(string articulatorName)
        {
            _currentArticulatorName = articulatorName;
            IsArticulatorLoaded = true;
        }

        public void EndArticulator() => IsArticulatorLoaded = false;

        public void EndArticulator(bool sameArticulatorSelected) => EndArticulator();

        // Initializing needs a started articulator.
        public bool Initialize() => IsArticulatorLoaded;

        public ArticulatorSettings Settings { get; private set; }

        public void setSettings(ArticulatorSettings settings)
        {
            Settings = settings;
            _showArticulatorMeshes = settings?.ShowArticulatorMeshes ?? false;
        }

        // The older form with each value given.
        public void setSettings(double anteriorPosteriorDistance, double intercondylarDistance, double heightUpperArticulatorPart, double bennettAngleLeft, double bennettAngleRight,
            double heightIncisalNeedle, double heightIncisalNeedleOffset, double tiltCondylarGuideLeft, double tiltCondylarGuideRight, double rotationAxisLeft, double rotationAxisRight,
            double heightFrontPlate, Vec3 articulatorPosition, Vec3 frontplateAdjustablePivotPoint, double frontplateAdjustablePivotPointOffsetLeft, double frontplateAdjustablePivotPointOffsetRight,
            Vec3 articulationPlaneLegRight, Vec3 articulationPlaneLegLeft, Vec3 articulationPlaneIncisalNeedle, double articulationPlaneIncisalNeedleMarkerLengthY,
            double rotationFrontplateYLeft, double rotationFrontplateYRight, double rotationFrontplateZ, double tiltFrontplate, double immediateSideshiftLeft, double immediateSideshiftRight,
            double retrusion, bool incisalNeedleRotation, bool frontplateAdjustable, double rotationPointShift, bool showArticulatorMeshes,
            string currentBennettInsertColorLeft, string currentBennettInsertColorRight, string currentCondylarInsertColorLeft, string currentCondylarInsertColorRight,
            string articulationPlaneVisualization, Matrix4? movementregisterToArticulatorTransformation)
        {
            _bennettAngleLeft = bennettAngleLeft;
            _bennettAngleRight = bennettAngleRight;
            _showArticulatorMeshes = showArticulatorMeshes;
        }

        public ArticulatorMesh Incisalneedle { get; private set; }
        public ArticulatorMesh Frontplate { get; private set; }
        public ArticulatorMesh FrontplateStatic { get; private set; }
        public ArticulatorMesh FrontplateLeft { get; private set; }
        public ArticulatorMesh FrontplateRight { get; private set; }
        public List<ArticulatorMesh> Decorations { get; private set; }
        public List<ArticulatorMesh> BennettInserts { get; } = new();
        public List<ArticulatorMesh> CondylarInserts { get; } = new();

        public void setIncisalneedle(ArticulatorMesh mesh) => Incisalneedle = mesh;
        public void setFrontplate(ArticulatorMesh mesh) => Frontplate = mesh;
        public void setFrontplateStatic(ArticulatorMesh mesh) => FrontplateStatic = mesh;
        public void setFrontplateLeft(ArticulatorMesh mesh) => FrontplateLeft = mesh;
        public void setFrontplateRight(ArticulatorMesh mesh) => FrontplateRight = mesh;
        public void setDecorations(List<ArticulatorMesh> decorations) => Decorations = decorations;
        public void setBennettInsert(ArticulatorMesh mesh) => BennettInserts.Add(mesh);
        public void setCondylarInsert(ArticulatorMesh mesh) => CondylarInserts.Add(mesh);

        private double _bennettAngleLeft;
        private double _bennettAngleRight;
        public double getBennettAngleLeft() => _bennettAngleLeft;
        public double getBennettAngleRight() => _bennettAngleRight;
        public void setBennettAngleLeft(double angle) { _bennettAngleLeft = angle; _parameterChanged = true; }
        public void setBennettAngleRight(double angle) { _bennettAngleRight = angle; _parameterChanged = true; }

        private bool _parameterChanged;
        public bool isParameterChanged() => _parameterChanged;
        public void setParameterChanged(bool changed) => _parameterChanged = changed;

        private bool _showArticulatorMeshes;
        public bool isShowArticulatorMeshes() => _showArticulatorMeshes;
        public void setShowArticulatorMeshes(bool show) => _showArticulatorMeshes = show;

        private bool _moveLowerJaw = true;
        public void setMoveLowerJaw(bool moveLowerJaw) => _moveLowerJaw = moveLowerJaw;
        public bool IsMoveLowerJawByDefault() => _moveLowerJaw;

        private bool _adaptRestorationsOnUpper;
        public bool isAdaptRestorationsOnUpper() => _adaptRestorationsOnUpper;
        public void setAdaptRestorationsOnUpper(bool onUpper) => _adaptRestorationsOnUpper = onUpper;

        public bool RemoveGapBetweenTeethWithTranslation { get; private set; }
        public void setRemoveGapBetweenTeethWithTranslation(bool remove) => RemoveGapBetweenTeethWithTranslation = remove;

        public bool IsFrontPlateMountedOnArticulatorUpperPart() => false;

        // Whether both jaws hold teeth of the step.
        public bool isThereAreRestorationsOnBothJaws() => ApplicableTeeth.Any(t => t.IsUpper == true) && ApplicableTeeth.Any(t => t.IsUpper == false);

        // The parts the articulator may work on: those of the step's teeth.
        public List<ToothPart> PossibleParts => ApplicableTeeth.SelectMany(t => t.Parts).Distinct().ToList();

        private List<Tooth> _teethAtTheBack = new(), _teethInTheFront = new(), _onlyFrontTeethMove = new(), _onlyBackTeethMove = new();

        public void getArticulatorTeethLists(out List<Tooth> teethAtTheBack, out List<Tooth> teethInTheFront, out List<Tooth> onlyFrontTeethMove, out List<Tooth> onlyBackTeethMove)
        {
            teethAtTheBack = _teethAtTheBack.ToList();
            teethInTheFront = _teethInTheFront.ToList();
            onlyFrontTeethMove = _onlyFrontTeethMove.ToList();
            onlyBackTeethMove = _onlyBackTeethMove.ToList();
        }

        public void setArticulatorTeethLists(List<Tooth> teethAtTheBack, List<Tooth> teethInTheFront, List<Tooth> onlyFrontTeethMove, List<Tooth> onlyBackTeethMove)
        {
            _teethAtTheBack = teethAtTheBack ?? new();
            _teethInTheFront = teethInTheFront ?? new();
            _onlyFrontTeethMove = onlyFrontTeethMove ?? new();
            _onlyBackTeethMove = onlyBackTeethMove ?? new();
        }

        public bool IsCurrentlyCompletlyIgnoredPartsInArticulatorSinceLastStart(ToothPart part) => false;

        // The parts acting as restorations and as healthy teeth in the current tooth selection (sorted by the host).
        public List<ToothPart> PartsThatCurrentlyBehaveLikeReconstructions { get; } = new();
        public List<ToothPart> PartsThatCurrentlyBehaveLikeHealthyTeeth { get; } = new();

        // The movements run since the temporary results were cleared.
        public List<ArticulatorMovementType> TemporaryMovements { get; } = new();

        public void Run(ArticulatorMovementType movementType, float steps) => TemporaryMovements.Add(movementType);

        public void clearTemporaryArticulatorResults() => TemporaryMovements.Clear();

        public void ClearArticulationTransformations() { }

        public void UpdateArticulatorJawAndRestorationPartsToToothSelection() { }

        // The imprints are rendered by the host's kernel; nothing is saved here.
        public void RunSaveTemporaryResultsThreadOnMovementTypes(List<ArticulatorMovementType> movementTypes) { }

        private readonly Dictionary<ToothPart, Matrix4> _initialMatrices = new();

        public void CollectInitialTransMatrices()
        {
            _initialMatrices.Clear();
            foreach (var part in ApplicableTeeth.SelectMany(t => t.Parts).Distinct())
                _initialMatrices[part] = part.MatrixToWorld;
        }

        public void ResetToInitialTransMatrices(bool includeAllParts)
        {
            foreach (var entry in _initialMatrices)
                entry.Key.MatrixToWorld = entry.Value;
        }

        public Matrix4? GetInitialMatrix() => _initialMatrices.Count > 0 ? _initialMatrices.Values.First() : null;

        // The articulator's plane placement is the host's; none is known here.
        public Matrix4 GetArticulatorPlaneTransformation() => Matrix4.Identity;

        // The jaw motion marks the jaws were last placed from (the placing itself is the host's kernel).
        public List<Vec3> RearticulatedFromJawMotionMarks { get; private set; }

        public RetVal RearticulateFromJawMotion(List<Vec3> markData, List<Vec3> plane)
        {
            RearticulatedFromJawMotionMarks = markData;
            return RetVal.OK;
        }

        public void UndoRearticulateFromJawMotion() => RearticulatedFromJawMotionMarks = null;

        // No registration kernel: the registration fails (float.MaxValue).
        public float RegisterCondylarHeadsWithFixedZAxis(Vec3 leftCondyle, Vec3 rightCondyle, ref Matrix4 matrix) => float.MaxValue;

        // The incisal needle's scale is the host's; no conversion is known here.
        public double? convertIncisalNeedleOffsetToIncisalPinScaleUnit(ArticulatorSettings settings, double incisalHeight) => null;

        public void TranslateToRemoveRemainingIntersectionsBeforeSimulation(RemoveIntersectionsBetweenJawScanData_Result result) { }

        // The collision checks are the host's kernel; no result here.
        public RemoveIntersectionsBetweenJawScanData_Result RemoveIntersectionsBetweenJawScanData(bool measure_distance, bool prepare_deformation, AsyncOperationWatchDog watchDog) => null;

        public RemoveIntersectionsBetweenJawScanData_Result FindCollisionsResults(Scene scene) => null;

        public RemoveIntersectionsBetweenJawScanData_Result RemoveIntersectionsResults(Scene scene) => null;

        public void ApplyPartCopyToOriginalMeshs() { }

        public ArticulatorResult GenerateArticulatorCombindedResultFromTempResult(bool forUpperJawOrLowerJaw, bool cacheInJawArticulatorResults, bool? generateImprintMeshFlagWhereNullMeansSameStatusAsInput, bool showMeshIfGenerated, AsyncOperationWatchDog watchDogForCancel, bool forceUpdate) => null;

        // The plane visualization settings are read by the host from the articulator's folder; none here.
        public static ViewerObject CreateArticulatorPlaneVisualizationSettingsStorageObject(Scene scene, string articulationPlaneVisualization, string articulatorFolder) => null;

        public static ViewerObject CurrentArticulatorPlaneVisualizationSettingsStorageObject { get; private set; }

        public static void SetNewAndRemoveOldArticulatorPlaneVisualizationSettingsStorageObject(Scene scene, ViewerObject storageObject)
            => CurrentArticulatorPlaneVisualizationSettingsStorageObject = storageObject;

        // Keeps the current settings object under the new name and returns it.
        public static ViewerObject GetAndRenameArticulatorPlaneVisualizationSettingsStorageObject(Scene scene, string newName)
        {
            var current = CurrentArticulatorPlaneVisualizationSettingsStorageObject;
            if (current != null)
                current.Name = newName;
            return current;
        }

        public static void ColorArticulationPlane(ViewerObject plane, Vec3 p1, Vec3 p2, Vec3 p3)
        {
        }

        public static void ApplyArticulatorPlaneVisualizationSettingsFromScene(Scene scene, ViewerObject plane)
        {
        }

        // The imprint is swept by the host's geometry kernel; without it there is no result (null).
        public static List<ArticulatorResult> GenerateJawMovementImprint(Jaw jaw, IJawMovementControl control, List<JawMovementPath> pathes, bool includeReconstructions, List<Tooth> ignoreReconstructionTeeth, AsyncOperationWatchDog watchDog = null)
        {
            return null;
        }

        // Keeps the results on the jaw, one per jaw motion movement type, in order.
        public static void SetJawMovementImprintResultsToJaw(Jaw jaw, List<ArticulatorResult> results)
        {
            var types = ArticulatorMovementTypeCollection.JawMovementPathData;
            for (int i = 0; i < results.Count && i < types.Count; i++)
            {
                jaw.ArticulatorResults[types[i]] = results[i];
            }
        }

        // The meshes are deformed by the host's geometry kernel; without it there is no result (null).
        public static DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result RemoveIntersectionsBetweenJawScanData(Jaw jaw, bool simulationOnly, bool createMarkers, bool ignoreProblems, AsyncOperationWatchDog watchDog)
        {
            return null;
        }
}
}
