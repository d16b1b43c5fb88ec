// Stand-in for the CAD host's DentalProcessors.MultiToothSegmentationProcessor: segments the teeth of a jaw scan into tooth
// parts and makes restorative tooth models from them. No segmentation kernel: it keeps the state its controls set and read;
// detecting, segmenting and meshing find and make nothing.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class MultiToothSegmentationProcessor : IProcessor
    {
        private readonly HashSet<Tooth> skippingWizardStepActive = new();
        private readonly Dictionary<Tooth, Vec3> definedOcclusalAxes = new();

        // A new part of the target type on the tooth, in place of one it had; no mesh is copied (no geometry kernel).
        public static ToothPart GenerateRestorativeToothModelFromSegmentedToothModel(Tooth tooth, ToothPart segmentedPart, ToothPartType targetType, bool orthoPlanningMode, bool backup)
        {
            tooth.RemovePartByType(targetType);
            var part = new ToothPart(targetType) { Name = segmentedPart.Name, IsUpper = segmentedPart.IsUpper, JawType = segmentedPart.JawType };
            part.Teeth.Add(tooth);
            tooth.AddPart(part);
            return part;
        }

        // The tooth's occlusal axis for the segmentation; the host estimates it from the scan, so none is known here.
        public static Vec3 GetOrEstimateAxisOcclusalForSegmentation(Tooth tooth) => Vec3.Zero;

        public bool WorksOnUpperJaw { get; set; }
        public bool IsWorksOnUpperJawAlreadyDefined { get; set; }
        public List<Tooth> ApplicableTeethConsideringWorksOnUpperJaw => ApplicableTeeth.Where(t => t.IsUpper == WorksOnUpperJaw).ToList();
        public TeethNumberer TeethNumberer { get; } = new TeethNumberer();
        // The model the processor belongs to, if any.
        public DentalHelperLib.Processor.ParentModel FirstParentModel { get; set; }
        // The processor's save file (a zip with its edit interfaces); none is written here.
        public string GetWasabelSaveProcessorZipFile() => null;

        public bool? GenerateGingivaAfterSegmentationOnFinalizeAction { get; set; }
        public bool? GenerateGingivaAfterSegmentationOnFinalizeActionDefaultValue { get; set; }
        public List<Tooth> GenerateRestorativeToothModelsAfterSegmentationOnFinalizeActionForTheseTeeth { get; set; }
        public bool PerformAutoDetection_AllowImportScanInfoInNextCall { get; set; }
        public bool AllowSkipWithManual_AutodetectionOffHackActive { get; set; }
        public List<Tooth> TeethUngenerated { get; } = new();
        public List<Tooth> TeethMissing { get; set; }
        public List<Tooth> RejectedTeeth { get; private set; } = new();

        // The teeth whose wizard step may be skipped; null: the host has no rule for it.
        public bool? SkippingWizardStep_IsAllowedForAllTeeth { get; set; }
        public Dictionary<Tooth, bool?> SkippingWizardStep_MarkActiveRevertInReattachProcessor { get; set; }
        public bool? SkippingWizardStep_IsAllowed(Tooth tooth) => SkippingWizardStep_IsAllowedForAllTeeth;
        public bool? SkippingWizardStep_IsAllowed(List<Tooth> teeth, List<Tooth> applicableTeeth) => SkippingWizardStep_IsAllowedForAllTeeth;
        public bool SkippingWizardStep_IsActive(Tooth tooth) => skippingWizardStepActive.Contains(tooth);
        public void SkippingWizardStep_MarkActive(Tooth tooth, bool active = true)
        {
            if (active) skippingWizardStepActive.Add(tooth);
            else skippingWizardStepActive.Remove(tooth);
        }

        public ToothPartType GetSegmentedToothPartType(Tooth tooth) => ToothPartType.SegmentedTooth;
        public ToothPartType? GetSegmentedToothPartType(List<Tooth> teeth) => teeth.Count > 0 ? ToothPartType.SegmentedTooth : null;
        public ToothPart GetSegmentedToothPart(Tooth tooth) => tooth[GetSegmentedToothPartType(tooth)];
        public bool HasSegmentedToothPart(Tooth tooth) => GetSegmentedToothPart(tooth) != null;
        public List<ToothPart> GetAllSegmentedTeeth() => ApplicableTeeth.Select(GetSegmentedToothPart).Where(p => p != null).ToList();
        public ToothPart GeneratedToothPart(Tooth tooth) => GetSegmentedToothPart(tooth);
        // The scan part the tooth is segmented from.
        public ToothPart GetPartForInput(Tooth tooth) => tooth.Parts.FirstOrDefault(p => ToothPartTypeCollection.ScanDataOfJaw.Contains(p.PartType));
        public Tooth[] GetTeethSorted() => ApplicableTeeth.OrderBy(t => t.ToothNumber).ToArray();
        public string FillColorKeyByToothPartType(bool segmented, Tooth tooth) => GetSegmentedToothPartType(tooth).ToString();

        public Vec3 GetDefinedOcclusalAxisOrNaNOrZero(Tooth tooth) => definedOcclusalAxes.TryGetValue(tooth, out var axis) ? axis : Vec3.Zero;
        public void SetDefinedOcclusalAxisOrNaNOrZero(Tooth tooth, Vec3 axis) => definedOcclusalAxes[tooth] = axis;
        public void SetAxisNasalByUserToProcessorAndJaw(Vec3 axis) { if (GetJaw() is Jaw jaw) jaw.AxisNasal = axis; }
        public void SetRejectedTeeth(IEnumerable<Tooth> teeth) => RejectedTeeth = teeth?.ToList() ?? new();

        // The segmentation kernel's steps: nothing is stored, found or meshed here.
        public void RestoreCorrection(Tooth tooth, bool visible) { }
        public void StoreCorrection(Tooth tooth) { }
        public bool RestoreSegmentationFeatureLabel(Tooth tooth, bool backup) => false;
        public void SetFeatureLabelFromWeight(Tooth tooth) { }
        public ToothPart CreateMeshFromSegmentation(Vec3 occlusalAxis, Tooth tooth) => null;
        public bool SegmentationPlausabilityCheck(Tooth tooth, bool log) => HasSegmentedToothPart(tooth);
        public bool IsPerformAutoDetectionAvailable(bool checkMonitor) => false;
        public Dictionary<Tooth, Vec3> PerformAutoDetection(IProgress<string> progress, Func<int, int?> toothOverride, Action<Tooth, Vec3, System.Drawing.Color> checkToothPosition) => null;
        public bool PerformAutoSegmentation(Vec3 location, bool extract, List<Tooth> teethMarked, IProgress<string> progress, Func<int, int?> toothOverride) => false;
        public void AddPossiblyApplicableToothForInputParts(bool add) { }
        public ViewerObject GetSegmentedMarginDrawingInterfaceIfAlreadyCreated(Tooth tooth) => null;
        public List<ConstructionParam> GetModifiedConstructionParametersForBottomGeneration() => new();
        public Task CreateAllToothPartsToThreadMeshTypeIfNeededAsync() => Task.CompletedTask;
        public void UpdateMesh2DAndPointsOfWisdomTeethVisualization(Scene scene) { }
        public void SetToothAxisOcclusalDirectionsAndPivotPointsForMultiToothSegmentationTask(bool replaceMissingAndOverwriteIfAlreadyExist, bool emitLoggings, bool overwriteOnlyDuringThisEditStep, bool emitLogForEachError) { }
        public void SetToothAxisNasalDirectionsForMultiToothSegmentationTask(bool replaceMissingAndOverwriteIfAlreadyExist, bool emitLoggings, bool emitLogForEachError) { }
        public void ShowErrorForApplicableTeethChangedFixedByCalculation(List<Tooth> teeth) { }
        public void ApplyAxisNasalToProcessor() { }
        public void DetermineUnplausibleDetectionResults() { }
        public void SceneDatasourceAddMergedToothPartsAsClariaScene(string filePrefix, List<Tooth> teeth, ToothPartType partType) { }
    }
}
