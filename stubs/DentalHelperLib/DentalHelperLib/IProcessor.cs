// Stand-in for the CAD host's DentalHelperLib.IProcessor, the base class of every processor.
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;

namespace DentalHelperLib;

public abstract class IProcessor : IIProcessor, IDisposable
{
    private Scene scene;
    private string controlTypeName;

    public event EventHandler<ProcessorStatusChangedEventArgs> ProcessorStatusChanged;

    protected void RaiseProcessorStatusChanged(ProcessorStatusChangedEventArgs e) => ProcessorStatusChanged?.Invoke(this, e);

    public static void FullGarbageCollectorCleanupInvoke()
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }

    /// <summary>By default the control of processor X is DentalProcessorControls.XControl.</summary>
    public virtual string ControlTypeName
    {
        get => controlTypeName ?? "DentalProcessorControls." + GetType().Name + "Control";
        set => controlTypeName = value;
    }
    private List<Tooth> applicableTeeth;

    /// <summary>The licence feature the processor needs; Undefined needs none.</summary>
    protected LicensableFeature _licensableFeature;
    public bool ShowOnlyIfHighPriorityOrExactlyOneToothIsApplicable { get; set; }
    public bool ProcessorBackupIgnoreTiltProjectMatrixChangesForToothPartTransformation { get; set; }
    public ProcessorBackup UndoActionBackup { get; set; } = new();

    // How a control behaves while its processor runs asynchronously.
    public class ProcessorAsyncSettings
    {
        public System.Windows.FrameworkElement ReplaceThisControlWithHelperControlWhileRunning { get; set; }
        // Whether other processor controls stay usable while this one runs.
        public bool EnableOtherProcessorControls { get; set; }
        // Render copies are made only of parts that contain all of these teeth.
        public List<Tooth> RenderCopiesRestrictToPartsThatContainAllOfTheseTeeth { get; set; }
        public bool EnableCancel { get; set; }
        public bool EnableAccept { get; set; } = true;
        // The wizard's accept button cancels the run too.
        public bool EnableCancelOnAccept { get; set; }
        public bool EnableJawMovement { get; set; } = true;
        public bool CancelButtonUsesAsyncAwait { get; set; }
        public bool ShowBusyControlWhileRunning { get; set; }
        // The scene's objects stay interactive while a run is active.
        public bool EnableViewerObjectInteraction { get; set; }

        // Other controls are disabled while a helper control stands in for this one.
        public bool DisableAllOtherWhenReplacingWithHelperControl { get; set; }
        public bool RenderCopiesForModifiedParts { get; set; }
        public bool EnableSollaDor { get; set; }
        public bool EnableDistanceToAntagonist { get; set; }

        // Puts a processor's async settings back, on Dispose, to what they were when it was made.
        public class ProcessorSettingsBackup : IDisposable
        {
            private readonly ProcessorAsyncSettings _settings;
            private readonly ProcessorAsyncSettings _saved;

            public ProcessorSettingsBackup(IProcessor processor)
            {
                _settings = processor?.AsyncSettings;
                _saved = (ProcessorAsyncSettings)_settings?.MemberwiseClone();
            }

            public void Dispose()
            {
                if (_settings != null)
                    foreach (var property in typeof(ProcessorAsyncSettings).GetProperties())
                        property.SetValue(_settings, property.GetValue(_saved));
            }
        }

        // Whether the busy control stays shown after the run (held).
        public bool KeepBusyControlActive { get; set; }
    }

    // The marker a toolbar button of this processor shows for the given teeth.
    public enum StatusIndicator
    {
        None,
        ExclamationMark,
        QuestionMark
    }

    public virtual StatusIndicator GetStatusIndicatorSymbolForTeeth(IEnumerable<Tooth> teeth) => StatusIndicator.None;
    public virtual string ToothReductionPlanRestorativeType { get; set; }
    public virtual string ToothReductionPlanGroupRow { get; set; }

    // The settings of the control that runs this processor (handed on by the ProcessorFactory).
    public ProcessorAsyncSettings AsyncSettings { get; set; }

    public static void __internMessageLoopDelegate(object sender, EventArgs e) { }

    public void LogPrepareActionCall() => ErrorReporting.AddSessionEvent($"{ProcessorName}.PrepareAction");

    /// <summary>The jaw of the scene that holds the applicable teeth, else the jaw of the teeth.</summary>
    public virtual Jaw GetJaw() => scene?.Jaws.FirstOrDefault(j => j.Teeth.Intersect(ApplicableTeeth).Any()) ?? Teeth?.FirstOrDefault()?.Jaw;
    public virtual Scene GetScene() => scene ?? GetJaw()?.Scene;
    public virtual void SetScene(Scene scene) { this.scene = scene; }
    public virtual ToothPartTypeCollection GetModifiedParts() { return default; }
    public virtual ToothPartTypeCollection GetInputParts() { return default; }
    public virtual ToothPart GetPartForInput(Tooth t) => t.GetPartByType(GetInputParts() ?? new());
    public virtual ImplantTypeCollection GetRequiredImplantTypes() { return default; }
    public virtual ToothPartTypeCollection GetRequiredParts() { return default; }
    public virtual ReconstructionTypeCollection GetRequiredReconstructionType() { return default; }
    public virtual ReconstructionTypeCollection GetRequiredReconstructionType(Tooth t) { return default; }
    public virtual ImplantTypeCollection GetForbiddenImplantTypes() { return default; }
    public virtual ToothPartTypeCollection GetForbiddenParts() { return default; }
    public virtual bool? IsThisNewProcessorForbiddenToLaunchInParallel(ProcessorArgs newProcessorArgs, bool checkBothDirections) { return default; }
    public virtual bool IsCompatibleWithSmileDesignOpen { get; set; }
    public virtual bool? DicomDataIsInputPart { get; set; }
    public virtual bool IsAvailableInImplantPlanning { get; set; }
    public virtual bool IsAvailableInSurgicalGuideStandaloneMode { get; set; }
    public virtual List<Tooth> ApplicableTeeth { get => applicableTeeth ??= GetApplicableTeeth(Teeth ?? new()); set => applicableTeeth = value; }
    public virtual List<Tooth> ApplicableTeethLower { get; set; }
    public virtual List<Tooth> ApplicableTeethUpper { get; set; }
    public virtual IEnumerable<Tooth> ApplicableTeethSortedAlongJaw { get; set; }
    public virtual IEnumerable<Tooth> TeethSortedAlongJaw { get; set; }
    public virtual bool? ApplicapleTeethAreLowerOrUpper { get; set; }
    public virtual bool? CalculateApplicableTeethForWizard { get; set; }
    public virtual void SetCalculateApplicableTeethForWizardForceEnabled() { }
    public virtual void SetCalculateApplicableTeethForWizardForce(bool value) { }
    public virtual bool DisableApplicableTeethCaching { get; set; }
    public virtual int HighPriority { get; set; }
    public virtual bool? UseHighPriorityIfNoModifiedPartIsNotPresent(Tooth t) { return default; }
    public virtual List<Tooth> Teeth { get; set; }
    public event EventHandler<Tooth> PossiblyApplicableToothAdded;
    public virtual List<Tooth> AddPossiblyApplicableTooth(List<ToothPart> forTheseParts) { return default; }
    /// <summary>Adds the tooth to the applicable teeth; false when it was there already.</summary>
    public virtual bool AddPossiblyApplicableTooth(Tooth t)
    {
        if (ApplicableTeeth.Contains(t)) return false;
        ApplicableTeeth.Add(t);
        return true;
    }
    public virtual List<Tooth> AddPossiblyApplicableTooth(ToothPart forAllTeethOfThisPart) { return default; }
    public virtual List<Tooth> AddPossiblyApplicableToothForInputParts(bool onlyFirstPartForEachTooth) { return default; }
    public virtual List<Tooth> AddPossiblyApplicableToothForModifiedParts(bool onlyFirstPartForEachTooth) { return default; }
    public virtual void ApplicableTeethFlushCache() { applicableTeeth = null; }
    public virtual bool IsToothInApplicableToothCache(Tooth t) { return default; }
    public virtual List<Tooth> ApplicableTeethLowerOrUpper(bool? getLowerOnly) { return default; }
    /// <summary>The teeth that have an input part of this processor (all when it names none). A processor that needs a
    /// licence feature gets no teeth while the licence service does not grant it.</summary>
    public virtual List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ref int priority)
    {
        if (_licensableFeature != LicensableFeature.Undefined
            && DentalConfig.Ioc.DependencyLocator.GetDependency<ICheckLicenseService>()?.IsModuleActive(_licensableFeature) != true)
            return new List<Tooth>();
        var input = GetInputParts();
        return (tryTeeth ?? new()).Where(t => input == null || input.Count == 0 || t.GetPartByType(input) != null).ToList();
    }
    public virtual bool? IsApplicableTooth(Tooth t, List<Tooth> tryTeeth, ref int toothPriority) { return default; }
    public virtual ReconstructionTypeCollection GetForbiddenReconstructionType() { return default; }
    public virtual ToothPartTypeCollection GetModifiedPartsIndirectly() { return default; }
    public virtual ToothPart GetPartToModify(Tooth t) => t.GetPartByType(GetModifiedParts() ?? new());
    public virtual bool? TreatmentPlanOptionInteractiveSessionShallFilterOnToothPart(Tooth t, ToothPart tp, bool isInputPart) { return default; }
    public virtual List<ToothPart> GetAllPartsToModify(bool getOnlyFirstPartOfTooth)
        => ApplicableTeeth.SelectMany(t => GetAllPartsToModify(t, getOnlyFirstPartOfTooth)).Distinct().ToList();
    // Every part to modify is a tooth part here, so keeping only tooth parts keeps them all.
    public virtual List<ToothPart> GetAllPartsToModify(bool getOnlyFirstPartOfTooth = false, bool keepOnlyToothPartsIfAvailable = true)
        => GetAllPartsToModify(getOnlyFirstPartOfTooth);
    // The parts of the applicable teeth.
    public virtual List<ToothPart> GetAllPartsForInput(bool keepOnlyToothPartsIfAvailable = true) => ApplicableTeeth.SelectMany(t => t.Parts).Distinct().ToList();
    public virtual List<ToothPart> GetAllPartsForInput(Tooth t, bool getOnlyFirstPartOfTooth) { return default; }
    public virtual List<ToothPart> GetAllPartsToModify(Tooth t, bool getOnlyFirstPartOfTooth = false)
    {
        var parts = t.GetAllPartsByType(GetModifiedParts() ?? new());
        return getOnlyFirstPartOfTooth ? parts.Take(1).ToList() : parts;
    }
    // The parts to modify and the parts of the applicable teeth of the types modified indirectly.
    public virtual List<ToothPart> GetAllPartsToModifyIncludingGetModifiedPartsIndirectly()
        => GetAllPartsToModify(false).Union(ApplicableTeeth.SelectMany(t => t.GetAllPartsByType(GetModifiedPartsIndirectly() ?? new()))).ToList();
    public virtual List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth) { int priority = 0; return GetApplicableTeeth(tryTeeth, ref priority); }
    public virtual List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ObjectPartInfo startLocationInfo) { return default; }
    public virtual List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ObjectPartInfo startLocationInfo, ref int priority) { return default; }
    public virtual bool? IsAdvancedApplicableForCurrentStartLocationInfo(List<Tooth> tryTeeth) { return default; }
    // The value all teeth share; null when they differ or none has it.
    public static double? GetCommonParameterForTeeth(List<Tooth> teeth, ConstructionParam param)
    {
        var values = teeth.Select(t => t.GetConstructionParam(param, false)).Distinct().ToList();
        return values.Count == 1 && !double.IsNaN(values[0]) ? values[0] : null;
    }

    public static double GetLowestParameterMinimumForTeeth(List<Tooth> teeth, ConstructionParam param) => teeth.Select(t => t.GetConstructionParamMinimum(param)).DefaultIfEmpty(double.NaN).Min();
    public static double GetHighestParameterMaximumForTeeth(List<Tooth> teeth, ConstructionParam param) => teeth.Select(t => t.GetConstructionParamMaximum(param)).DefaultIfEmpty(double.NaN).Max();
    public static double GetHighestParameterMinimumForTeeth(List<Tooth> teeth, ConstructionParam param) => teeth.Select(t => t.GetConstructionParamMinimum(param)).DefaultIfEmpty(double.NaN).Max();
    public static double GetLowestParameterMaximumForTeeth(List<Tooth> teeth, ConstructionParam param) => teeth.Select(t => t.GetConstructionParamMaximum(param)).DefaultIfEmpty(double.NaN).Min();

    public static double? GetCombinedParameterForTeeth(List<Tooth> teeth, ConstructionParam param) => GetCommonParameterForTeeth(teeth, param);
    // The host may fall back to the project's or default value for teeth that have none; here it is the teeth's common value.
    public static double? GetCombinedParameterForTeeth(List<Tooth> teeth, ConstructionParam param, bool ignoreCollapsed, bool alwaysUseProjectOrDefault) => GetCommonParameterForTeeth(teeth, param);

    public virtual double? GetCommonParameterForApplicableTeeth(ConstructionParam param) => GetCommonParameterForTeeth(ApplicableTeeth, param);
    public virtual double? GetCombinedParameterForApplicableTeeth(ConstructionParam param) { return default; }
    public virtual double? GetCombinedParameterForApplicableTeeth(ConstructionParam param, bool assumeDefaultValueForEachToothWhereParamIsNotDefinedInDentalProject) { return default; }
    public virtual double GetCombinedParameterForTeethOrDefaultValue(ConstructionParam param) { return default; }
    public static double GetCombinedParameterForTeethOrDefaultValue(List<Tooth> teeth, ConstructionParam param)
        => GetCombinedParameterForTeeth(teeth, param) ?? DentalData.Config.ConstructionParamDefaults.DefaultParameters[param];
    public virtual double GetConstructionParam(Tooth t, ConstructionParam param) { return default; }
    public virtual double? GetConstructionParamIfSet(Tooth t, ConstructionParam param) { return default; }
    public virtual double GetConstructionParamMaximum(Tooth t, ConstructionParam param) { return default; }
    public virtual double GetConstructionParamMinimum(Tooth t, ConstructionParam param) { return default; }
    public virtual void SetCommonParameterForApplicableTeeth(ConstructionParam param, double value) { }
    public virtual void SetCommonParameterForApplicableTeeth(ConstructionParam param, double? value)
    {
        foreach (var tooth in ApplicableTeeth)
            tooth.SetConstructionParam(param, value);
    }
    // Sets the value on every applicable tooth unless it is null or NaN.
    public virtual void SetCommonParameterForApplicableTeethUnlessNullOrNaN(ConstructionParam param, double? value)
    {
        if (value.HasValue && !double.IsNaN(value.Value))
            SetCommonParameterForApplicableTeeth(param, value);
    }
    public virtual void SetCommonParameterForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double value) { }
    public virtual void SetCommonParameterForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double? value) { }
    public virtual void SetCommonParameterMaximumForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double value) { }
    public virtual void SetCommonParameterMinimumForTeeth(List<Tooth> applicableTeeth, ConstructionParam param, double value) { }
    public virtual void SetConstructionParam(Tooth t, ConstructionParam param, double? v) { }
    public virtual void SetConstructionParamFromFirstToothToOtherTeethAccordingToGetPartForInput(ConstructionParamCollection paramOrParams) { }
    public virtual void SetParameterForTooth(Tooth t, ConstructionParam param, double value) { }
    public virtual void SetParameterForTooth(Tooth t, ConstructionParam param, double? value) { }
    public virtual ConstructionParamCollection GetModifiedConstructionParameters() { return default; }
    public virtual double? GetParameterForTooth(Tooth t, ConstructionParam param) { return default; }
    public virtual ConstructionParam DerivedProcessorConstructionParamName(ConstructionParam param) { return default; }
    public virtual void DerivedProcessorGenerateMissingConstructionParams(List<Tooth>? teeth = null) { }
    public virtual IReadOnlyDictionary<ConstructionParam, ConstructionParam> DerivedProcessorConstructionParamDictionary { get; set; }
    public virtual void UndoActionStoreExtraProcessorsAppliedOfPartsInTeethThatAreNotModifiedParts() { }
    public virtual void UndoAction() { }
    public virtual void UndoAction(Tooth t) { }
    public virtual void UndoAction(Tooth t, ToothPart part) { }
    public virtual void UndoAction(Tooth t, ToothPartTypeCollection partTypes) { }
    public virtual void UndoAction(ToothPart part) { }
    public virtual void UndoAction(ToothPartTypeCollection partTypes) { }
    public virtual void UndoActionStoreBackup() { }
    public virtual void UndoActionStoreBackup(bool persistent) { }
    public virtual void UndoActionStoreBackup(Tooth tooth, bool overWriteExistingBackup) { }
    public virtual void UndoActionStoreBackup(Tooth tooth, bool overWriteExistingBackup = false, bool storeAdditionalPartBackups = true) { }
    public virtual bool UndoActionStoreBackupForAdditionalPartInExistingToothBackup(Tooth tooth, ToothPart tp, bool overWriteExistingBackupOfrPart = false) { return default; }
    public virtual List<ToothPart> BackupFindNewOrChangedPartsSinceProcessor(List<ToothPart> parts) { return default; }
    public virtual void BackupSelectedPrinterPreset() { }
    public virtual void RestoreSelectedPrinterPreset() { }
    public virtual void Backup_TrimAllAfterUndoAction(ToothPart part) { }
    public virtual bool? WouldReattachExistingProcessorCallUndoAction() { return default; }
    public virtual void PrepareAction() { }
    // Shows the distances to the antagonists where the settings ask for it; nothing is drawn here.
    public virtual void AutoShowDistanceToAntagonistsIfRequired() { }
    public virtual void FinalizeAction() { }
    public virtual void UpdateAction() { }
    public virtual void UpdateActionForTeeth(List<Tooth> teeth) { }
    public virtual void UpdateActionForTooth(Tooth t) { }
    public virtual void LaunchFinalizeActionForTooth(object o) { }
    public virtual void LaunchPrepareActionForTooth(object o) { }
    public virtual void LaunchUpdateActionForTooth(object o) { }
    public virtual void MarkProcessorUsed() { }
    public virtual void PrepareActionForTeeth() { }
    public virtual void PrepareActionForTooth() { }
    public virtual void PrepareActionForTooth(Tooth t) { }
    public virtual void FinalizeActionForTeeth(List<Tooth> teeth) { }
    public virtual void FinalizeActionForTooth(Tooth t) { }
    public virtual bool TryRunFinalizeActionAvoidWindowsHangDetection() { return default; }
    public virtual bool TryRunPrepareActionAvoidWindowsHangDetection() { return default; }
    public virtual bool TryRunUpdateActionAvoidWindowsHangDetection() { return default; }
    public virtual void RestoreAsyncSettingsNow() { }
    public virtual void AsyncAwaitDestroyRenderCopyAndDisappearLockForPart(ToothPart part) { }
    public virtual void AsyncAwaitUpdateExistingRenderCopies() { }
    public virtual void AsyncAwaitUpdateExistingRenderCopy(ToothPart part) { }
    public virtual AsyncOperationWatchDog WatchDogOfAsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun { get; set; }
    // The async helper of the control that runs this processor (set when the control is made for it).
    public virtual AsyncAwaitHelper AsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun { get; set; }
    public virtual string FinalizingText { get; set; }
    public virtual ToothProcessorException ProcessorException { get; set; }
    public virtual void ProcessorExceptionReset() { }
    // When false, errors of a run are kept in ProcessorException for the control to show instead of being thrown.
    public virtual bool ThrowProcessorExceptionAutomatically { get; set; } = true;

    // Runs the action for each tooth, one after the other.
    // Raised by a processor after it changed parts of teeth; receivers add the teeth they updated in turn.
    public delegate void ToothPartChangedByProcessorEventHandler(IProcessor callingProcessor, List<Tooth> teeth, List<ToothPart> toothParts, List<Tooth> teethThatWereUpdatedByEventRecievers);

    public static event ToothPartChangedByProcessorEventHandler OnToothPartChanged;

    // Runs the action on each object, in parallel unless maxThreads is 1 (-1: no limit).
    public static void RunActionOnObjects<T>(List<T> objects, Action<T> action, int maxThreads = -1)
    {
        Parallel.ForEach(objects, new ParallelOptions { MaxDegreeOfParallelism = maxThreads == 0 ? -1 : maxThreads }, action);
    }

    public static void RunOnObjects<T>(List<T> objects, Action<object> action, int maxThreads = -1)
    {
        RunActionOnObjects(objects, o => action(o), maxThreads);
    }

    public static void RunOnTeeth(List<Tooth> teeth, System.Threading.ParameterizedThreadStart action, int maxThreads)
    {
        RunActionOnObjects(teeth, t => action(t), maxThreads);
    }

    public static void RunOnTeeth(List<Tooth> teeth, Action<Tooth> action)
    {
        foreach (Tooth tooth in teeth)
            action(tooth);
    }
    public virtual bool SetJawNeedSaveSceneFlagAfterAccept { get; set; }
    public virtual bool InteractivityRequired { get; set; }
    public virtual short DongleModuleID { get; set; }
    public virtual bool JawMovementAllowed { get; set; }
    public virtual bool AddingPartsByOtherBackgroundComponentsIsAllowed { get; set; }
    public virtual bool ModifiesOnlyOnePart { get; set; }
    public virtual int NumberOfMaximumThreadsIgnoringCPUCount { get; set; }
    public virtual bool MultithreadAction { get; set; }
    public virtual bool NeedsToBeSecretlyAddedToWizard { get; set; }
    public virtual bool SetJawNeedSaveSceneFlagAfterReject { get; set; }
    public virtual bool IsTemporaryProcessorSoDontStoreBackupsAtAll { get; set; }
    public virtual Dispatcher Dispatcher { get; set; }
    public virtual bool IsActiveProcessor { get; set; }
    public virtual bool IsLastSceneOpenedWizardProcessor { get; set; }
    public virtual bool ProcessorMustRunInWizard { get; set; }
    public virtual bool ForceContinueWithOtherJawInWizardIfNotDoneYetAndApplicable { get; set; }
    // What this step stored on the tooth is left to the host's processors; nothing is stored here.
    public virtual void SkippingWizardStep_RemoveInformation(Tooth tooth) { }
    public virtual ToothPartType? StartInfoLocationPartType { get; set; }
    public virtual ToothPart StartInfoLocationToothPart { get; set; }
    public virtual ObjectPartInfo StartLocationInfo { get; set; }
    public virtual string ProcessorName => GetType().FullName;
    public virtual string ProcessorNameWithoutNamespace => GetType().Name;
    public virtual bool WasDisposed { get; set; }
    public virtual bool MaySkipOnWizardBackDueToSecretlyAddedWizardStep { get; set; }
    public virtual bool WasSecretlyAddedToWizardHistory { get; set; }
    public virtual bool WasRepeatedInWizard { get; set; }
    public virtual bool WizardBackAllowedEvenWithoutApplicableTeeth { get; set; }
    public virtual void DiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog() { }
    public virtual void EnqueueToothPartMeshModifiedEvent(ToothPart tp, OnToothPartChangedEventArgs args) { }
    public virtual void ToothPartMeshModifiedEventsCleanup(bool raiseEvents) { }
    public virtual void InitMeshAcceleratorsForModifiedParts() { }
    public virtual void InitMeshAcceleratorsForModifiedParts(bool includePartsInGetModifiedPartsIndirectly) { }
    public virtual void Dispose() { }
    public virtual void DisposeOfProcessorShallDisposeThisPartWhenItsNotAddedToViewerOrToothAndNotInAnyBackup(ToothPart tp) { }
    public virtual bool? DongleModuleCheckDirect(HashSet<int> activatedModules) { return default; }
    public virtual bool? GetAutoAcceptOnWizardClose() { return default; }
    public virtual void GetFavoredDisfavoredNextProcessors(out Type favoredProcessor, out Type disfavoredProcessor, List<IIProcessor> lastProcessors) { favoredProcessor = default; disfavoredProcessor = default; }
    public virtual bool ReferenceEqualsPartToModifyAny(ToothPart tp) { return default; }
    public static bool PartLacksProperty(ToothPart part, string key) => !part.PartProperties.ContainsKey(key);

    public static List<KeyValuePair<T, R>> RunFunctionOnObjectsPairedResult<T, R>(List<T> objects, Func<T, R> function)
        => objects.Select(o => new KeyValuePair<T, R>(o, function(o))).ToList();
    public virtual bool ReferenceEqualsPartToModifyFirstOfTooth(ToothPart tp) { return default; }}
