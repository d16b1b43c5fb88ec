// Stand-in for the CAD host's HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming: the on-the-fly tooth freeforming engine of the placement step.
// The engine's mesh work (abrasion, deformation, symmetry mirroring) is the host's; the stand-in keeps the states the
// controls set and read and answers its questions from the parts it was given.
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using JawModeling;

namespace HelperOnTheFlyFreeforming;

public class HelperOnTheFlyFreeforming : IDisposable, IInstantAnatomicToothMorphingHelper
{
    public HelperOnTheFlyFreeforming(Scene scene)
    {
        Scene = scene;
    }

    public Scene Scene { get; }

    // The parts the helper was initialised with.
    public List<ToothPart> Parts { get; private set; } = new();

    // Whether any on-the-fly module is switched on in the settings.
    public static bool AnyApplicationSettingsActiveFor()
        => ApplicationSettings.OnTheFlyCuttingWithAntagonistActive || ApplicationSettings.OnTheFlyDeformationWithAntagonistActive || ApplicationSettings.IATM_Symmetry_Active;

    // Whether the part comes from an ortho planning; null when no decision can be made (always here).
    public static bool? EstimateOrthoPlanningMode(ToothPart part) => null;

    // The part types the helper takes as input: the library tooth models.
    public static List<ToothPartType> GetAllowedInputPartTypes(ToothPart part, bool? orthoPlanningMode) => new List<ToothPartType> { ToothPartType.LibraryToothModel };

    public static bool AnyTeethInJaw(JawType jaw, List<ToothPart> parts) => parts != null && parts.Any(p => IsInJaw(p, jaw));

    // front: incisors and canines; otherwise premolars and molars.
    public static bool AnyTeethAs(bool front, List<ToothPart> parts) => parts != null && parts.Any(p => p.Tooth != null && p.Tooth.ToothNumberIsMolarOrPremolar != front);

    public static bool AnyAllowedAntagonistPartInJaw(JawType jaw, List<ToothPart> parts) => AnyTeethInJaw(jaw, parts);

    // The minimum thickness reaction is switched on per tooth by the host's engine; none is here.
    public static bool MinThicknessReactionActivatedFor(JawType jaw, List<ToothPart> parts) => false;

    // The engine's metadata of the parts; none is kept here.
    public static void OnTheFly_CheckAndUpdateMetaDataToBeValid(List<ToothPart> parts)
    {
    }

    private static bool IsInJaw(ToothPart part, JawType jaw) => part.Tooth?.IsUpper == (jaw == JawType.Upper || jaw == JawType.UPPER || jaw == JawType.UPPER_JAW || jaw == JawType.UpperJaw);

    public bool? OrthoPlanningMode { get; set; }

    public bool OnTheFlyModuleActive_SpecialScaling { get; set; }
    public bool OnTheFlyModuleActive_FeatureDeformation { get; set; }
    public bool OnTheFlyModuleActive_Abrasion { get; set; }
    public bool OnTheFlyModuleActive_DeformWithAntagonist { get; set; }
    public bool OnTheFlyModuleActive_DeformWithMinThickness { get; set; }

    // The modules follow the settings.
    public void SetInitStatesAccordingToApplicationSettings()
    {
        OnTheFlyModuleActive_DeformWithAntagonist = ApplicationSettings.OnTheFlyDeformationWithAntagonistActive || ApplicationSettings.OnTheFlyCuttingWithAntagonistActive;
    }

    public bool InitHelper(List<ToothPart> parts)
    {
        Parts = parts ?? new List<ToothPart>();
        return true;
    }

    // The per-tooth states of the modules are the engine's; no tooth has one here.
    public bool AnyTeethWithActive_SpecialScaling() => false;
    public bool AnyTeethWithActive_FeatureDeformation() => false;
    public bool AnyTeethWithActive_Abrasion(bool front) => false;
    public bool AnyTeethWithActive_DeformWithAntagonist(JawType jaw) => false;
    public bool AnyTeethWithActive_DeformWithMinThickness(JawType jaw) => false;
    public bool AnySegmentedTeeth() => Parts.Any(p => p.PartType == ToothPartType.SegmentedTooth);
    public bool AnyTeethWithSymmetricalContralateral() => false;
    public bool AnyTeethForFrontSymmetry(SymmetryForJaw jaw) => false;

    // The parts that react on changes of the others (none without the engine).
    public List<OnTheFlyReactingToothPartInfo> ReactingTPsInfo { get; } = new();

    // The abrasion ratio stored with the backup; 0 (none) here.
    public double GetAbrasionSliderValueFromBackup(bool front) => 0;

    public float OnTheFlySymmetry_OccludedControlsOpacity { get; private set; }

    public void OnTheFlySymmetry_SetOccludedControlsOpacity(float opacity) => OnTheFlySymmetry_OccludedControlsOpacity = opacity;

    public bool OnTheFlySymmetry_GlobalPlaneSymmetry_Actuated { get; set; }
    public bool OnTheFlySymmetry_KeepExactShape_Actuated { get; set; }
    public AdvancedSymmetryPlaneMode OnTheFlySymmetry_SymmetryPlaneMode { get; private set; }

    public SymmetryPlaneWithControls SymmetryPlaneWithControls_UJ { get; set; }
    public SymmetryPlaneWithControls SymmetryPlaneWithControls_LJ { get; set; }

    // Raised when the user finished moving a symmetry plane (no planes are shown here).
    public event EventHandler OnSymmetryPlaneActionFinishedEvent;

    public void OnTheFlySymmetry_StartGlobalPlaneSymmetryWithoutToothAdaptation(AdvancedSymmetryPlaneMode mode) => OnTheFlySymmetry_SymmetryPlaneMode = mode;

    public void OnTheFlySymmetry_LeaveGlobalPlaneSymmetry() => OnTheFlySymmetry_SymmetryPlaneMode = AdvancedSymmetryPlaneMode.none;

    // Finding the symmetry references is the engine's geometry work; nothing is found here.
    public void OnTheFlySymmetry_IdentifySymmetricalContralateralToothPartReferences() { }
    public void OnTheFlySymmetry_FindSymmetryReferenceToothParts() { }
    public void OnTheFlySymmetry_RemoveSymmetryPlaneInfoFromBackup() { }
    public void OnTheFlySymmetry_UndoRedo_MarkDataAreNotInSynch() { }

    // The engine's own data of the parts; it keeps none here.
    public void OnTheFly_MarkUndoRedoDone() { }
    public void OnTheFly_OnBeforeBackup_StoreMetaData(ToothPart part) { }
    public void ResetAndInit_OffsetArrays_FromMesh(ToothPart part) { }
    public void Reinit_Dynamic_Antagonists() { }
    public bool Reinit_MinThicknessData() => false;
    public void ForChainMode_UpdateDeformation_AllTPs_AvoidAnyBackupsInbetween(bool storeBackup) { }

    // The options of the symmetry mirroring.
    public OnTheFlySymmetryOptions SymmetryOptions { get; } = new OnTheFlySymmetryOptions();

    // The two parts of the jaw the symmetry is referenced to, as the engine found them (none here).
    public ToothPart[] OnTheFlySymmetry_ReferenceToothParts(SymmetryForJaw jaw) => Array.Empty<ToothPart>();

    // The options of the parts' reactions, as bits (1 cutting required, 2 cutting with antagonists, 4 deformation with
    // antagonist, 8 deformation with minimum thickness).
    public uint OptionsMask { get; private set; }

    public void TPIs_UpdateWithOptionsMask(uint mask) => OptionsMask = mask;

    // Stores one backup step of every part.
    public void OnTheFly_StoreData_And_Synchronize_Backups() => ViewerObject.Backup_StoreData_And_Synchronize(Parts);

    // The morphing settings the tooth morphing view model sets and reads back.
    public bool OnTheFly_FeatureDeformation_Actuated { get; set; }
    public OnTheFlyMode_ToothFeatureFreeform OnTheFly_ToothFeatureFreeform_Mode { get; set; }
    public double OnTheFly_ToothFeatureFreeform_ROI_Size { get; set; }
    public OnTheFlyMode_Scaling SpecialScaling { get; set; }

    // The parts' intermediate thickness parameter, as the adjusting occlusions step reads the distance to the antagonist.
    public double OnTheFly_AverageConstructionParamStaticDistanceToAntagonist
        => Parts.Count == 0 ? 0 : Parts.Average(p => p.Tooth.GetConstructionParam(ConstructionParam.IntermediateMinThicknessCrownFoilArea));

    public bool AnyTeethWithActive_DeformWithAntagonist2(JawType jaw) => AnyTeethWithActive_DeformWithAntagonist(jaw);

    // The options, antagonists, abrasion, deformation and freeforming of the meshes are the engine's geometry work.
    public void SetOptions(JawType jaw, bool deformWithAntagonist, bool cutWithAntagonist, bool deformWithMinThickness, bool abrasionFacets) { }
    public void TPIs_ResetAntagonistToType(JawType antagonistJaw, OnTheFlyAntagonistInfoType type) { }
    public void OnTheFlyHelperToolsTabSelected(bool selected) { }
    public void UpdateAbrasion_AllTeeth(double ratioChange, bool frontOrPremolar, bool timed) { }
    public void AbrasionFacets_OffsetAntagonist_Static(double offset) { }
    public void AbrasionFacets_OffsetAntagonist_Dynamic(double offset) { }
    public void UpdateDeformation_AllTPs() { }
    public void FreeformTP(ViewerObject viewerObject, ref Matrix4 relativeMatrix) { }
    public bool Reinit_Dynamic_Antagonists(OnTheFlyMode_DynamicAntagonistType type, bool cutToBoundingBox, bool showImprint, bool showImprintInViewer) => false;
    public void OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e) { }
    public void OnViewerKeyUp(object sender, System.Windows.Forms.KeyEventArgs e) { }

    public void Dispose()
    {
        Parts = new List<ToothPart>();
    }
}
