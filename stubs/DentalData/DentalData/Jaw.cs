// Stand-in for the CAD host's DentalData.Jaw: the teeth, parts and project state of a dental project.
using DentalBaseDotNet;

namespace DentalData;

public class Jaw : IJaw
{
    public List<Tooth> Teeth { get; set; } = new();
    public List<Tooth> SelectedTeeth { get; set; } = new();
    public bool IsUpperJaw { get; set; }
    // Set while the jaw has changes that are not saved in the scene.
    public bool? NeedSaveScene { get; set; }

    // The scan data's up direction as loaded; onUpperJaw tells whether it was given on the upper jaw.
    public Vec3 DefaultScanDataOrientationAxis { get; set; } = Vec3.AxisZ;
    public Vec3 GetDefaultScanDataOrientationAxis(out bool onUpperJaw)
    {
        onUpperJaw = IsUpperJaw;
        return DefaultScanDataOrientationAxis;
    }
    public global::DentalData.SurgicalGuideData.SurgicalGuideData SurgicalGuideData { get; } = new();
    public System.Windows.Threading.Dispatcher Dispatcher { get; set; }
    public Tooth this[int toothNumber] => Teeth.FirstOrDefault(t => t.ToothNumber == toothNumber);

    public void AddTooth(Tooth tooth)
    {
        Teeth.Add(tooth);
        tooth.Jaw = this;
    }

    public void RemoveTooth(Tooth tooth) => Teeth.Remove(tooth);

    public List<Tooth> UpperTeeth => Teeth.Where(t => t.IsLower == false).ToList();
    public List<Tooth> LowerTeeth => Teeth.Where(t => t.IsLower == true).ToList();
    public Scene Scene { get; set; }
    public Scene SceneOfFirstPart => AllParts.FirstOrDefault()?.Scene ?? Scene;
    public List<DicomScan> DicomHeadScans { get; } = new();
    public ImplantPlanningData ImplantPlanningData { get; set; } = new();
    public DicomDataSettings DicomDataSettings { get; set; }
    public ModelBuilderSettings ModelBuilderSettings { get; set; }
    // Whether reconstructions are modelled on the lower or upper jaw.
    public bool LowerModeling { get; set; }

    public List<Tooth> AllTeethOfType(ReconstructionType type) => Teeth.Where(t => t.ReconstructionType == type).ToList();

    public List<Tooth> TeethOfSameJaw(bool upper) => Teeth.Where(t => Tooth.IsUpperNumber(t.ToothNumber) == upper).ToList();

    // The teeth of the upper (true) or lower (false) jaw; all teeth for null.
    public List<Tooth> TeethOfSameJaw(bool? upper) => upper.HasValue ? TeethOfSameJaw(upper.Value) : Teeth.ToList();

    // The teeth of the upper or lower jaw; all teeth for both (or no) jaw.
    public List<Tooth> TeethOfSameJaw(JawType jaw) => jaw is JawType.Upper or JawType.UPPER or JawType.UpperJaw or JawType.UPPER_JAW or JawType.UpperJawOnly ? TeethOfSameJaw(true)
        : jaw is JawType.Lower or JawType.LOWER or JawType.LowerJaw or JawType.LOWER_JAW or JawType.LowerJawOnly ? TeethOfSameJaw(false) : Teeth.ToList();

    // The tooth with that number; a missing one is created and added.
    public Tooth GetOrCreateByNumber(int toothNumber)
    {
        var tooth = this[toothNumber];
        if (tooth == null)
            AddTooth(tooth = new Tooth(toothNumber));
        return tooth;
    }
    public bool UpperModeling { get; set; }
    public AntagonistType AntagonistType { get; set; }

    // The articulator results saved to the jaw, by movement.
    public Dictionary<ArticulatorMovementType, ArticulatorResult> ArticulatorResults { get; } = new();
    public event EventHandler OnArticulatorSaveResultsToJawCompleted;
    // Raised by the host before it saves the scene; a handler that sets the message refuses the save.
    public event CheckSaveScenePossibilityEventHandler OnCheckSaveScenePossibility;
    public bool CheckScandataIntersectionsInEditMeshs { get; set; }
    public bool? AutoArticulatorWasUsed { get; set; }

    public void SetArticulatorResult(ArticulatorMovementType movementType, ArticulatorResult result)
    {
        ArticulatorResults[movementType] = result;
        OnArticulatorSaveResultsToJawCompleted?.Invoke(this, EventArgs.Empty);
    }

    public void ClearArticulatorResults()
    {
        ArticulatorResults.Clear();
        OnArticulatorSaveResultsToJawCompleted?.Invoke(this, EventArgs.Empty);
    }

    // Whether the jaw has an antagonist scan (with includeVirtual, a virtual antagonist counts too).
    public bool HasAntagonistScan(bool includeVirtual) => AntagonistType != AntagonistType.None && AntagonistType != AntagonistType.Invalid;

    // Whether the scans are taken to lie in the articulator's coordinate system already (as their model type says).
    public bool IsArticulatorDataAlignmentAssumed(ModelBuilderSettings settings) => settings?.ModelType?.ModelIsInArticulatorCoordinateSystem == true;
    public bool BiteRegistrationRequired { get; set; }
    public bool BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw { get; set; }
    public bool HasArticulatorDataAlignmentAssumed { get; set; }
    // Whether the scans carry the articulator's orientation (true), are known to lack it (false), or nobody knows (null).
    public bool? HasArticulatorOrientation { get; set; }
    // The jaw's frontal (nasal) direction, once known.
    public Vec3? AxisNasal { get; set; }
    // Whether the automatic articulator has to run again after the scan data changed.
    public bool AutoArticulatorRerunRequired { get; set; }
    // An intersection removal result another step left for the mesh editor to take over.
    public object TmpRemoveIntersectionsResults { get; set; }
    public bool? SmileDesignWasStartedOnce { get; set; }
    public bool? SmileDesignForceShowInWizard { get; set; }
    // The smile design colours of the jaw by name (picked tooth colours, standard colours), read by the render effects.
    public Dictionary<string, System.Drawing.Color> SmileColors { get; } = new();
    public string ScanInfoFile { get; set; }
    public string ProjectDir { get; set; }
    public string ProjectName { get; set; }
    // The patient id the ortho cloud backend knows the jaw by.
    public string PatientIdForSolverenOrthoBackend { get; set; }
    // Set when the backend patient id was given explicitly rather than generated.
    public bool PatientIdForSolverenOrthoBackendOverwritten { get; set; }
    // The id of the jaw's planning in the cloud backend; null while there is none.
    public DentalData.Midas.PlanningId PlanningId { get; set; }
    // The smile videos generated for the case; SmileVideoGeneratedVideoDataAdded tells the views that one was added
    // (OnSmileVideoGeneratedVideoDataAdded).
    public List<DentalData.SmileDesign.Helpers.SmileVideoGeneratedVideoMetaData> SmileVideoGeneratedVideoData { get; set; }
    public void SmileVideoGeneratedVideoDataAdded() => OnSmileVideoGeneratedVideoDataAdded?.Invoke(this, EventArgs.Empty);

    public DentalData.SolverenOrtho.RxFormDataModel RxFormDataModel { get; set; }
    public Matrix4 TiltProjectMatrix { get; set; } = Matrix4.Identity;
    public bool? TiltProjectRequired { get; set; }
    public CutViewController CutViewController { get; set; }

    public event ToothPartChangedEventHandler OnToothPartChanged;
    public event ToothChangedEventHandler OnToothChanged;

    // Called by whoever adds or changes a part of this jaw.
    public void RaiseToothPartChanged(ToothPart part) => OnToothPartChanged?.Invoke(this, new ChangedEventArgs(part));

    public event Action<Tooth> ToothColorsChanged;

    // Called by whoever changes the colour of a tooth of this jaw.
    public void RaiseToothColorsChanged(Tooth tooth) => ToothColorsChanged?.Invoke(tooth);

    public List<ToothPart> AllParts => Teeth.SelectMany(t => t.Parts).Distinct().ToList();
    public void RemoveParts(IEnumerable<ToothPart> parts)
    {
        foreach (var part in parts.ToList())
            RemovePart(part);
    }

    public void RemoveParts(IEnumerable<ToothPartType> types) => RemoveParts(AllPartsOfType(types));

    public void RemovePart(ToothPart part)
    {
        foreach (var tooth in Teeth.Where(t => t.Parts.Contains(part)))
            tooth.RemovePart(part);
    }
    public List<ToothPart> AllPartsOfType(ToothPartType type) => AllParts.Where(p => p.PartType == type).ToList();
    // With flags, every part whose type has one of the given flag bits.
    public List<ToothPart> AllPartsOfType(ToothPartType type, bool flags) => flags ? AllParts.Where(p => (p.PartType & type) != 0).ToList() : AllPartsOfType(type);
    public List<ToothPart> AllPartsOfType(IEnumerable<ToothPartType> types) => AllParts.Where(p => types.Contains(p.PartType)).ToList();
    public List<ToothPart> AllPartsOfType(IEnumerable<ToothPartType> types, bool isUpper) => AllPartsOfType(types).Where(p => p.IsUpper == isUpper).ToList();
    public List<ToothPart> AllPartsOfTypes(params ToothPartType[] types) => AllPartsOfType(types);
    public List<ToothPart> AllPartsOfTypes(IEnumerable<ToothPartType> types) => AllPartsOfType(types);
    /// <summary>The parts of the teeth of one jaw side: lower when true, upper when false.</summary>
    public List<ToothPart> AllPartsOfOneJaw(bool lower) => (lower ? LowerTeeth : UpperTeeth).SelectMany(t => t.Parts).Distinct().ToList();

    /// <summary>Moves every part of the project by the matrix and keeps the sum of all tilts.</summary>
    public void TiltProject(Matrix4 matrix, string reason)
    {
        foreach (var part in AllParts) part.MatrixToWorld = matrix * part.MatrixToWorld;
        TiltProjectMatrix = matrix * TiltProjectMatrix;
    }

    public void SetAxisOcclusalAfterTiltProject() { }
    public void MarkupObjectsTransformAllToothRelated(Matrix4 matrix, object sender) { }
    public void SmileDesignHelpersTransformAllToothRelated(Matrix4 matrix, bool includeImages) { }
    public void TransformDicomHeadScans(Matrix4 matrix) => DicomHeadScans.ForEach(d => d.MatrixToWorld = matrix * d.MatrixToWorld);
    public void TransformAxisNasalIfStored(Matrix4 matrix) { }
    /// <summary>True when the project folder can be written to.</summary>
    public bool ProjectDirSetCurrentDirectoryToCheckWriteAccess() => ProjectDirSetCurrentDirectoryToCheckWriteAccess(true);
    public bool ProjectDirSetCurrentDirectoryToCheckWriteAccess(bool showMessage) => ProjectDir != null && System.IO.Directory.Exists(ProjectDir);
    public bool ToothSelectionDisabled { get; set; }
    // Raised from any thread when a part of the jaw changes, is added or removed.
    public event ToothPartChangedEventHandler OnToothPartChangedInAnyThread;
    public void RaiseToothPartChangedInAnyThread(ChangedEventArgs e) => OnToothPartChangedInAnyThread?.Invoke(this, e);
    public TreatmentPlanOptions TreatmentPlanOptions { get; set; }
    public JawMovementData JawMovementData { get; set; }
    public bool IsFullDentureOrSingleArchDentureCase { get; set; }
    // A denture case on one arch only, and which arches carry a denture.
    public bool IsSingleArchDentureCase { get; set; }
    public bool IsFullDentureOrSingleArchDentureCaseOnUpperJaw { get; set; }
    public bool IsFullDentureOrSingleArchDentureCaseOnLowerJaw { get; set; }
    public int NumberOfScanObjectsOrConnectionObject { get; set; }

    // The teeth of the other jaw at the place of the given tooth.
    public List<Tooth> AllTeethOfTypes(params ReconstructionType[] types) => Teeth.Where(t => types.Contains(t.ReconstructionType)).ToList();

    public List<Tooth> AntagonistsOf(Tooth tooth) => Teeth.Where(t => t.ToothNumber == tooth.ToothNumberInAntagonistJaw).ToList();

    // The smile design settings read from a treatment image set (colours, field of view, mouth shading).
    public SmileDesignSettings smileDesignSettings;
    public List<ToothPart> Parts => AllParts;
    public List<ToothPart> ToothParts => AllParts;
    public List<ToothPartType> AllPartTypes => AllParts.Select(p => p.PartType).Distinct().ToList();
    // Parts without a tooth go to the jaw's first tooth, where the jaw keeps its parts.
    public void AddParts(IEnumerable<ToothPart> parts)
    {
        foreach (ToothPart part in parts)
            (part.Tooth ?? Teeth.FirstOrDefault())?.AddPart(part);
    }
    public string PatientId { get; set; }
    public string PatientNameForDisplay { get; set; }
    public string PracticeName { get; set; }
    public ScreenshotsData ScreenshotsData { get; set; } = new();
    public event EventHandler OnSmileVideoGeneratedVideoDataAdded;
    public UserParameters UserParameters { get; } = new();
    private readonly Dictionary<string, string> meshDataStrings = new();
    public void SetMeshData_String(string key, string value) => meshDataStrings[key] = value;
    public string GetMeshData_String(string key) => meshDataStrings.TryGetValue(key, out var v) ? v : null;

    public class SmileDesignSettings
    {
        public Dictionary<string, System.Drawing.Color> colors;
        public FovSettings fovSettings;
        public MouthShadingSettings mouthShadingSettings;
        public double? Shininess;

        public class FovSettings
        {
            public FovSettings(double? distanceToCamera, double? fovFrontDepth, double? fovReferenceValue, double? fovReferenceWidth, DentalBaseDotNet.Vec3? fovFocalPoint, DentalBaseDotNet.Vec3? rotationCenter)
            {
                DistanceToCamera = distanceToCamera;
                FovFrontDepth = fovFrontDepth;
                FovReferenceValue = fovReferenceValue;
                FovReferenceWidth = fovReferenceWidth;
                FovFocalPoint = fovFocalPoint;
                RotationCenter = rotationCenter;
            }

            public double? DistanceToCamera { get; }
            public double? FovFrontDepth { get; }
            public double? FovReferenceValue { get; }
            public double? FovReferenceWidth { get; }
            public DentalBaseDotNet.Vec3? FovFocalPoint { get; }
            public DentalBaseDotNet.Vec3? RotationCenter { get; }
        }

        public class MouthShadingSettings
        {
            public double FalloffDistance { get; set; }
            public double StartOffset { get; set; }
            public double MaxDarkening { get; set; }
            public double GingivaSpecular { get; set; }
            public bool? CompensateFovOffset { get; set; }
            public System.Drawing.Color AmbientColor { get; set; }
        }

        // Whether the mouth is shaded on the preview.
        public bool IsMouthShadingEnabled;
        public bool ForceSubmitObjectsToCloudBackend;
        public List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> SolverenOrthoLastBackendUploadHash;
    }

    public Jaw()
    {
    }

    public Jaw(System.Windows.Threading.Dispatcher dispatcher) => Dispatcher = dispatcher;

    // The project file the jaw is saved to.
    public string ProjectFile { get; set; }

    public void Clear() => Teeth.Clear();

    private int toothSelectionDisabledLocks;

    // Tooth selection stays disabled until every lock taken is disposed.
    public IDisposable ToothSelectionDisabledLock()
    {
        toothSelectionDisabledLocks++;
        ToothSelectionDisabled = true;
        return new ToothSelectionDisabledLockHolder(this);
    }

    private sealed class ToothSelectionDisabledLockHolder : IDisposable
    {
        private Jaw jaw;

        public ToothSelectionDisabledLockHolder(Jaw jaw) => this.jaw = jaw;

        public void Dispose()
        {
            if (jaw == null)
                return;
            if (--jaw.toothSelectionDisabledLocks == 0)
                jaw.ToothSelectionDisabled = false;
            jaw = null;
        }
    }

    public bool DigitalImpressionScan { get; set; }
    public bool? HasImportedImplantPlanningInformationWithPreciseRegistration { get; set; }

    // The occlusal axes of the upper and lower jaw from all their parts (set by the host's jaw analysis).
    public Vec3 AxisOcclusalFromAllPartsUpper { get; set; }
    public Vec3 AxisOcclusalFromAllPartsLower { get; set; }
    public event Action<Tooth> ToothColorChanged;

    // The oldest record of the program build the jaw's scene was saved with.
    public JawSceneHistoryToken JawSceneHistoryTokenOldest { get; set; } = new JawSceneHistoryToken();

    // Tells the OnToothChanged handlers that the tooth (or its part) changed.
    public void RaiseOnToothChanged(Tooth tooth, ToothPart part, ToothChangedReason reason) => OnToothChanged?.Invoke(this, new ChangedEventArgs(part));

    // The articulator's scan flags of the jaw: whether situ and wax-up scans are left out and model or ortho planned parts used as scan data.
    public bool ArticulatorIgnoreSituScans { get; set; }
    public bool ArticulatorIgnoreWaxupScans { get; set; }
    public bool ArticulatorUseModelPartsAsScanData { get; set; }
    public bool ArticulatorUseOrthoPlannedToothAsScanData { get; set; }
    // The articulator (library folder name) whose results the jaw keeps.
    public string ArticulatorResults_ArticulatorName { get; set; }
    // Whether the lower jaw moves in the articulator (null: not set for the jaw).
    public bool? ArticulatorSettingsMoveLowerJawDefault { get; set; }
    // The last set values of each articulator used on the jaw, by articulator name.
    public Dictionary<string, ArticulatorSettingsXML.articulator> ArticulatorSettingsUsedByArticulatorName { get; set; } = new();
    public bool IgnoreGenericVisualisationOnTiltProject { get; set; }
    // Other than Off while an articulator is shown on the jaw.
    public ArticulatorMode IsArticulatorActive { get; set; }
    public event EventHandler OnTreatmentPlanOptionsChanged;
    public event EventHandler OnAntagonistTypeChanged;
    public void RaiseOnAntagonistTypeChanged() => OnAntagonistTypeChanged?.Invoke(this, EventArgs.Empty);

    // Tells the listeners that teeth of the jaw changed (no single tooth or part named).
    public void RaiseOnToothChanged() => OnToothChanged?.Invoke(this, new ChangedEventArgs(null));

    // Whether a model is to be built for the jaw, and whether the user started the overdenture workflow (held; null: not set).
    public bool? ModelBuildingRequired { get; set; }
    public bool? OverdentureWorkflowTriggeredByUser { get; set; }
}
