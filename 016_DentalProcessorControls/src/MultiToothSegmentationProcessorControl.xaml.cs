/*
 * Runs a multi-tooth segmentation step in a WPF control. It prepares the scene and per-tooth axis
 * editors, may start automatic tooth detection and repeated auto-segmentation in the background,
 * and tracks which teeth are still to mark, marked, missing or implausible. That state drives the
 * tooth selection colors and whether the wizard's accept/next button is enabled. A processor must
 * be assigned before PrepareControlActionAsync runs, or it throws; ReattachExistingProcessorAsync
 * sets _isReattach first so processor-side recalculations are skipped. Busy state comes from a
 * counter, background-task flags and the pending startup dispatcher operation, and each change is
 * pushed through UpdateIsBusyToUI and UpdateAcceptEnabled.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using EnumerableExtensions;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    public partial class MultiToothSegmentationProcessorControl : IProcessorControl, IAsyncDisposable
    {
        /// <summary>
        /// Typed processor behind the Processor property; null before assignment and after Dispose,
        /// and most members test it to detect a discarded control.
        /// </summary>
        private MultiToothSegmentationProcessor _processor;
        public override IProcessor Processor
        {
            get { return _processor; }
            // The cast throws InvalidCastException if a processor of another type is assigned.
            set { _processor = (MultiToothSegmentationProcessor)value; }
        }

        /// <summary>
        /// Each description looks up the translation of its keyword; these translated strings are
        /// what gets assigned as ColorKey on the tooth selection control tsc.
        /// </summary>
        public string ToothMarkedDescription
        {
            get { return ConfigBase.Translation[ToothMarkedKeyword]; }
        }

        public string ToothToMarkDescription
        {
            get { return ConfigBase.Translation[ToothToMarkKeyword]; }
        }

        public string CurrentToothDescription
        {
            get { return ConfigBase.Translation[CurrentToothKeyword]; }
        }

        public string UnplausibleSegmentationDescription
        {
            get { return ConfigBase.Translation[UnplausibleSegmentationKeyword]; }
        }

        public string UndefinedToothDescription
        {
            get { return ConfigBase.Translation[UndefinedToothKeyword]; }
        }

        public string NotExistingToothDescription
        {
            get { return ConfigBase.Translation[NotExistingToothKeyword]; }
        }

        public string NotExistingToothDescriptionBiteSplintGap
        {
            get { return ConfigBase.Translation[NotExistingToothKeywordBiteSplintGap]; }
        }

        public string NotApplicableToothDescription
        {
            get { return ConfigBase.Translation[NotApplicableToothKeyword]; }
        }


        private Tooth _currentTooth;
        /// <summary>
        /// Raised at the start of StartPerformAutoDetection and lowered in its finally block; any
        /// value above zero makes IsBusy true.
        /// </summary>
        private int _IsBusyOrBusySoonCounter = 0;

        /// <summary>
        /// Selecting a tooth first restores the previous tooth's color, then records the new tooth,
        /// resolves its input part and colors it as current.
        /// </summary>
        public Tooth CurrentTooth
        {
            get
            {
                return _currentTooth;
            }
            set
            {
                // The previous tooth's color is chosen by priority: implausible, then to-mark or
                // marked, then defined as missing, otherwise not applicable.
                if (_currentTooth != null)
                {
                    if (_teethUnplausible.Contains(_currentTooth))
                    {
                        tsc[_currentTooth.ToothNumber.ToString() ?? ""].ColorKey = UnplausibleSegmentationDescription;
                    }
                    else if ((_teeth2Mark != null && _teeth2Mark.Contains(_currentTooth))
                             || (_teethMarked != null && _teethMarked.Contains(_currentTooth)))
                    {
                        // A to-mark or marked tooth shows the marked color only if it already
                        // contains the part type the processor reports as segmented for it;
                        // otherwise it falls back to the to-mark color.
                        tsc[_currentTooth.ToothNumber.ToString() ?? ""].ColorKey = _currentTooth.ContainsPartType(_processor.GetSegmentedToothPartType(_currentTooth)) ? ToothMarkedDescription : ToothToMarkDescription;
                    }
                    else if ((_teethDefinedAsMissing != null) && _teethDefinedAsMissing.Contains(_currentTooth))
                    {
                        // Missing teeth are split so a bite splint gap gets its own color key.
                        if (_currentTooth.ReconstructionType == ReconstructionType.BiteSplintGap)
                        { 
                            tsc[_currentTooth.ToothNumber.ToString() ?? ""].ColorKey = NotExistingToothDescriptionBiteSplintGap;
                        }
                        else
                        { 
                            tsc[_currentTooth.ToothNumber.ToString() ?? ""].ColorKey = NotExistingToothDescription;
                        }
                    }
                    else
                    {
                        tsc[_currentTooth.ToothNumber.ToString() ?? ""].ColorKey = NotApplicableToothDescription;
                    }
                }

                _currentTooth = value;

                // Clearing the selection also clears CurrentInputPart, so no input part is left
                // from the old tooth.
                if (value == null)
                {
                    CurrentInputPart = null;
                }
                else
                {
                    if (_currentTooth != null)
                    {
                        // A tooth is appended only if it differs from the last entry: selecting
                        // 11, 11 records one entry, while 11, 12, 11 records three.
                        if (CurrentToothHistory.Count == 0 || CurrentToothHistory[CurrentToothHistory.Count - 1] != _currentTooth)
                            CurrentToothHistory.Add(_currentTooth);
                    }

                    CurrentInputPart = _processor.GetPartForInput(_currentTooth);
                    tbToothHint.Text = ConfigBase.Translation.StringFormat("MultiToothSegmentation.Tooth", value.ToothNumberForDisplay);
                }

                if (_currentTooth != null)
                {
                    // Runs after the previous tooth was recolored, so reselecting the same tooth
                    // still ends with the current-tooth color.
                    tsc[CurrentTooth.ToothNumber.ToString()].ColorKey = CurrentToothDescription;
                }

                RaisePropertyChanged("CurrentTooth");
            }
        }

        public virtual ToothPartType GetSegmentedToothPartType(Tooth t)
        {
            return _processor.GetSegmentedToothPartType(t);
        }

        public virtual ToothPart GetSegmentedToothPart(Tooth t)
        {
            // A null tooth yields null instead of indexing into it.
            if (t == null)
                return null;
            return t[_processor.GetSegmentedToothPartType(t)];
        }

        /// <summary>
        /// Reports false whenever no processor is set, even if work is still running; otherwise
        /// background tasks, a running AsyncAwaitHelper or a positive counter each make it true.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (_processor == null)
                    return false;

                if (BackgroundTasksAreRunning)
                    return true;
                if (AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunning)
                    return true;
                if (_IsBusyOrBusySoonCounter > 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Adds the startup auto-detection operation queued by PrepareControlActionAsync while it
        /// is pending or executing, which covers the time before StartPerformAutoDetection raises
        /// the counter.
        /// </summary>
        public bool IsBusyOrBusySoon
        {
            get
            {
                if (_processor == null)
                    return false;
                if (IsBusy)
                    return true;
                if (_StartPerformAutoDetectionStartupDispatcherOperation?.Status == DispatcherOperationStatus.Executing || _StartPerformAutoDetectionStartupDispatcherOperation?.Status == DispatcherOperationStatus.Pending)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Can be called from any thread; off the UI thread it re-queues itself through the
        /// dispatcher.
        /// </summary>
        private void UpdateIsBusyToUI()
        {
            if (Processor == null)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The processor is checked again inside the queued action because the control
                    // may have been disposed, and _processor cleared, before the action runs.
                    if (Processor == null)
                    {
                        return;
                    }

                    UpdateIsBusyToUI();
                }));
                return;
            }
            // Raises the IsBusy change for bindings, then re-evaluates the accept button from the
            // new busy state.
            RaisePropertyChanged("IsBusy");
            UpdateAcceptEnabled();
        }


        public ToothPart CurrentInputPart
        {
            get { return _currentInputPart; }
            private set { _currentInputPart = value; }
        }
        private ToothPart _currentInputPart;

        /// <summary>
        /// Teeth in the order they became current, with no two equal neighbors.
        /// </summary>
        private List<Tooth> CurrentToothHistory = new List<Tooth>();
        private HashSet<Tooth> CorrectedTeethApplied = new HashSet<Tooth>();

        /// <summary>
        /// Teeth expected to be marked; after auto-detection it is replaced by the processor's
        /// applicable teeth.
        /// </summary>
        private List<Tooth> _teeth2Mark = new List<Tooth>();
        /// <summary>
        /// Teeth marked in the UI; cleared before auto-detection marks them again.
        /// </summary>
        private List<Tooth> _teethMarked = new List<Tooth>();
        /// <summary>
        /// Teeth shown as missing or as a bite splint gap; filled from the processor's TeethMissing
        /// after auto-detection.
        /// </summary>
        private List<Tooth> _teethDefinedAsMissing = new List<Tooth>();
        private HashSet<Tooth> _teethUnplausible = new HashSet<Tooth>();

        /// <summary>
        /// Virtual hook; null unless a derived control overrides it.
        /// </summary>
        public virtual System.Nullable<bool> MultiToothSegmentationAllowCopyInWizard => null;


        public MultiToothSegmentationProcessorControl()
        {
            InitializeComponent();
            // The control is its own data context, so XAML bindings resolve against properties
            // such as the description strings and IsBusy.
            DataContext = this;
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// Logs under "&lt;processor type name&gt;.&lt;str&gt;", for example
        /// "MultiToothSegmentationProcessor.PrepareControlActionAsync"; does nothing without a
        /// processor.
        /// </summary>
        void StatisticsLogUsage(string str)
        {
            if (_processor == null)
                return;
            SolverenAppInfo.StatisticsLogUsage(_processor.GetType().Name + "." + str);
        }

        private bool? GenerateGingivaAfterSegmentationOnFinalizeActionLast = null;

        private RenderEffectProvider.SollaDorTemporaryDisabledLock _SollaDorTemporaryDisabledLock;

        private bool _PrepareControlActionAsyncDone = false;
        /// <summary>
        /// Dispatcher operation that starts auto-detection after preparation; IsBusyOrBusySoon
        /// reads its status, and Dispose drops it.
        /// </summary>
        private DispatcherOperation<Task> _StartPerformAutoDetectionStartupDispatcherOperation = null;
        /// <summary>
        /// True while a reattach is being prepared; cleared either inside the queued auto-detection
        /// operation or in the branch that skips detection.
        /// </summary>
        private bool _isReattach = false;

        /// <summary>
        /// Set by RejectAsync, DisposeAsync and Dispose; read through ClosingOrIsClosed.
        /// </summary>
        private bool _closing = false;
        Task AutoDetectionTask = null;
        Task AutoSegmentationTask = null;

        bool? PerformAutoDetectionDidRunWithSomeResults = null;
        /// <summary>
        /// Tri-state flags: null means not determined yet.
        /// </summary>
        bool? PerformAutoDetectionIsRunning = null;
        private Thread AutoSegmentationThread;

        /// <summary>
        /// Order matters: teeth and scene objects are prepared first, then segmented segments are
        /// loaded, scene and selection handlers are wired, the tab is chosen, and only then may
        /// auto-detection be queued.
        /// </summary>
        public override async Task PrepareControlActionAsync()
        {
            StatisticsLogUsage(MethodBase.GetCurrentMethod().Name);

            // Without a processor nothing can be prepared, so this fails at once instead of part
            // way through.
            if (_processor == null)
                throw new SolverenException(LogChannels.DP, $"No processor set for {this.GetType().Name}. Processor: {_processor?.GetType().Name}");

            // The lock is kept in a field so it stays held beyond this method.
            _SollaDorTemporaryDisabledLock = RenderEffectProvider.SollaDorTemporaryDisabled("MultiToothSegmentationProcessorControl");

            await SetTreatmentObjectSpecificDefaultPresetTemporary();

            #region scene, teeth
            using (new DentalBaseDotNet.HourGlassHolder())
            {
                {
                    base.SaveCurrentTransluencyForPrepareProcessorWhereNeeded();
                    // The returned hidables are kept so the hidden objects can be brought back
                    // later.
                    _visObjectsHidables = base.HideAllProcessorRelatedVisObjects();

                    // Tooth parts must exist before the teeth are sorted and their editors are
                    // decoded below.
                    await _processor.CreateAllToothPartsToThreadMeshTypeIfNeededAsync();

                    Tooth[] sortedTeeth = _processor.GetTeethSorted();

                    FillTabCorrectionSelectionList();

                    // reset bool
                    _performFrontalAxisVisualizationPreview = false;

                    // On reattach the processor already holds this state, so the wisdom-teeth
                    // visualization is not recomputed.
                    if (!_isReattach)
                    {
                        // update visualization for wisdom teeth to ensure being hidden if needed
                        _processor.UpdateMesh2DAndPointsOfWisdomTeethVisualization(Scene);
                    }

                    if (DentalData.Config.ApplicationSettings.AreOcclusalAxisEditingPointsShowUp)
                    {
                        if (!_isReattach)
                        {
                            // occlusal view (axis direction and pivot point)
                            HashSet<Tooth> teethBefore = new HashSet<Tooth>(_processor.ApplicableTeethConsideringWorksOnUpperJaw);
                            // Recomputing occlusal axes may change which teeth count as
                            // applicable, so the set is captured before and compared after.
                            _processor.SetToothAxisOcclusalDirectionsAndPivotPointsForMultiToothSegmentationTask(replaceMissingAndOverwriteIfAlreadyExist: true, emitLoggings: true, overwriteOnlyDuringThisEditStep: true, emitLogForEachError: false);
                            IEnumerable<Tooth> teethAfter = _processor.ApplicableTeethConsideringWorksOnUpperJaw;
                            // The symmetric difference keeps teeth that appeared or disappeared,
                            // limited to sorted teeth. Example: before {11,12,13}, after
                            // {11,13,14}, sorted 11 to 14 gives {12,14}, reported in ascending
                            // order.
                            teethBefore.SymmetricExceptWith(teethAfter);
                            teethBefore.IntersectWith(sortedTeeth);
                            if (teethBefore.Count > 0)
                            {
                                StatisticsLogUsage($"PrepareControlActionAsync().ShowErrorForApplicableTeethChangedFixedByCalculation()");
                                _processor.ShowErrorForApplicableTeethChangedFixedByCalculation(teethBefore.OrderBy(x => x).ToList());
                            }
                        }
                        foreach (Tooth tooth in sortedTeeth)
                        {
                            // A tooth whose edit interface cannot be decoded is logged and
                            // skipped, so the other teeth still get editors. That tooth has no
                            // entry in _occlusalAxisEditInterfaces. Only SolverenException is handled
                            // here; other exceptions end the preparation.
                            try
                            {
                                // Each editor is decoded from the processor's save zip and the
                                // tooth's occlusal axis document, then its finish event is hooked
                                // so edits reach the processor.
                                DirectionEditInterface dei = DentalGUIHelperHelper_EditInterfaceHelper.DecodeEditInterface(_processor.GetWasabelSaveProcessorZipFile(), GetOcclusalAxisDoc(tooth), Scene);
                                dei.EditActionFinishedEvent += OcclusalAxisEditInterface_EditActionFinishedEvent;
                                _occlusalAxisEditInterfaces.Add(tooth, dei);
                            }
                            catch (SolverenException ex)
                            {
                                ex.Channel = LogChannels.DP;
                                StatisticsLogUsage($"PrepareControlActionAsync().SolverenException-{ex.ToString()}");
                                SolverenLogger.Instance.ReportException(null, ex);
                            }
                        }
                    }

                    // frontal view (axis direction)
                    {
                        if (!_isReattach)
                        {
                            // Only a first preparation writes the nasal axis into the processor; a
                            // reattach keeps what is stored.
                            _processor.ApplyAxisNasalToProcessor();
                        }

                        Vec3? nullableVec3 = GetJaw().AxisNasal;
                        // The jaw's nasal axis is used only when it is non-null, finite and
                        // non-zero; otherwise the preset reference axis is used, and
                        // GuessFrontalAxis() when the preset has none.
                        Vec3 frontalAxis = ((nullableVec3 == null || !nullableVec3.GetValueOrDefault().isNaN_Or_Infinity) && nullableVec3 != null && !nullableVec3.GetValueOrDefault().isZeroVector) ? nullableVec3.GetValueOrDefault() : DentalData.Config.PresetSettings.ReferenceToothAxisNasal.GetValueOrDefault(GuessFrontalAxis());
                        _frontalAxisEditInterface = new DirectionEditInterface(Scene, MaterialColor.Yellow, frontalAxis);
                        _frontalAxisEditInterface.EditActionFinishedEvent += _frontalAxisEditInterface_EditActionFinishedEvent;

                        DentalGUIHelper.SceneCreatableVisObjectHolder visProjectReferencePlaneEdgePoints = CreateVisProjectReferencePlaneEdgePoints();
                        if (visProjectReferencePlaneEdgePoints != null)
                        {
                            // The reference-plane points are registered under the frontal axis
                            // name only if they could be created.
                            _visObjects.Add(Visualization.FrontalAxis.Name, visProjectReferencePlaneEdgePoints);
                        }
                    }

                    // just in case
                    EnforceGuiToSettings();

                    // In Hide mode the advanced options tab is removed from the tab control.
                    if (DentalData.Config.ApplicationSettings.MultiToothSegmentationUseSequentialCorrectionSteps_EntryMode == SequentialStepsMode.Hide)
                    {
                        tabControl.Items.Remove(tiAdvancedOptions);
                    }


                    _selectedMarginPointGridSize = MarkBrushSizeToMarginPointGridSize();
                    // Setting false and then true makes the setter see a real change even if the
                    // value was already true.
                    ToggleAdvancedEditingEnabled = false;
                    ToggleAdvancedEditingEnabled = true;
                    ResetValuesOfImplant();
                }
            }

            // Segmented segments are loaded before the selection colors are initialized so the
            // coloring reflects them.
            await LoadSegmentedSegmentsAndApplyToNumberedTeeth();

            _scene = this.GetScene();
            _scene.OnMouseDownObject += _scene_OnMouseDownObject;

            // tooth selection
            tsc.InitializeToothBackgroundColors();
            tsc.SetUnplaublibleColors(UnplausibleSegmentationDescription);
            tsc.MouseDoubleClick += ToothSelectionControl_ToothDoubleClicked;
            #endregion scene, teeth

            // The initial tab is chosen before SelectionChanged is subscribed, so this selection
            // does not run the handler.
            tabControl.SelectedItem = tiAutoSegmentation;
            _lastSelectedTab = tiAutoSegmentation;

            tabControl.SelectionChanged += TabControl_SelectionChanged;

            #region -AutoDetection

            TeethNumberer.AutoDetectionType autoDetectionType = DentalData.Config.ApplicationSettings.MultiToothSegmentationAutoDetectionType;
            // Detection needs teeth to mark and a detection type other than OFF; on a first
            // preparation the processor's skip-with-manual flag also turns it off.
            bool performAutoDetection = (_teeth2Mark != null && _teeth2Mark.Any()) && (autoDetectionType != TeethNumberer.AutoDetectionType.OFF);

            if (!_isReattach)
            {
                if (_processor.AllowSkipWithManual_AutodetectionOffHackActive)
                {
                    performAutoDetection = false;
                }
            }

            if (performAutoDetection)
            {
                StatisticsLogUsage("PrepareControlActionAsync().performAutoDetection");

                // Detection is queued on the dispatcher, so preparation returns without waiting
                // for it.
                _StartPerformAutoDetectionStartupDispatcherOperation = Dispatcher.InvokeAsync(async () =>
                {
                    // The processor control can be discarded before this queued work runs. Bail,
                    // if this happens.
                    if (_processor == null)
                    {
                        // The processor control can be discarded when this code runs. Bail, if this happens.
                        // This can only happen for processors that have a relatively high startup frequency, like MultiToothSegmentation in nondedicated manual
                        return;
                    }

                    _isReattach = false;

                    AutoDetectionTask = StartPerformAutoDetection();
                    if (DentalData.Config.ApplicationSettings.MultiToothSegmentationAutoDetectionContinueSegmentationOndemand)
                    {
                        // Auto-segmentation is started right after detection, not once it
                        // finishes; it is awaited only after detection completes.
                        AutoSegmentationTask = AutoSegmentationTask_RepeatIntervallV2(DentalData.Config.ApplicationSettings.AutoSegmentationRepeatIntervalMilliseconds);
                    }

                    // Exceptions from either task end here and are only printed to debug output.
                    try
                    {
                        if (AutoDetectionTask != null)
                        {
                            await AutoDetectionTask;
                            if (DentalData.Config.ApplicationSettings.MultiToothSegmentationAutoDetectionContinueSegmentationOndemand)
                            {
                                if (AutoSegmentationTask != null)
                                {
                                    await AutoSegmentationTask;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // do silent
                        Debug.Print(ex.ToString());
                    }
                });
            }
            else
            {
                // With detection skipped, the skip-with-manual flag is cleared so it affects this
                // preparation only.
                _processor.AllowSkipWithManual_AutodetectionOffHackActive = false;
                if (_isReattach)
                {
                    _isReattach = false;
                }
            }
            #endregion -AutoDetection

            // UpdateAcceptEnabled shows the skip label only once this flag is set.
            _PrepareControlActionAsyncDone = true;

            UpdateAcceptEnabled();
        }

        /// <summary>
        /// The reattach flag and processor are set before any skip marks are reverted and before
        /// PrepareControlActionAsync reads them.
        /// </summary>
        public override async Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            _isReattach = true;
            _processor = (MultiToothSegmentationProcessor)processor;

            UndoSkippingWizardStep_MarkActiveRevertInReattachProcessor();

            await PrepareControlActionAsync();
        }

        /// <summary>
        /// Each tooth flagged true in the processor's revert map has its skip marking undone; the
        /// map is then emptied so a later reattach does not revert again.
        /// </summary>
        public void UndoSkippingWizardStep_MarkActiveRevertInReattachProcessor()
        {
            if (_processor != null && _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor != null && _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor.Count > 0)
            {
                foreach (Tooth tooth in _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor.Keys)
                {
                    if (_processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor[tooth] == true)
                    {
                        _processor.SkippingWizardStep_MarkActive(tooth, false);
                    }
                }
                _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor.Clear();
            }
        }

        /// <summary>
        /// Returns whether accept is allowed and updates AcceptEnabled to match, except with no
        /// applicable teeth, where false is returned and AcceptEnabled is left unchanged. By
        /// default the pending startup detection also blocks accept; with checkIsBusyOnly only
        /// IsBusy does.
        /// </summary>
        public bool UpdateAcceptEnabled(bool checkIsBusyOnly = false)
        {
            if (_processor == null)
                return false;

            // The custom next label is reset and set again below only when the skip case applies.
            WizardNextLabelIsCustomizedWithKey = null;

            RejectEnabled = true;
            if (!checkIsBusyOnly && IsBusyOrBusySoon || checkIsBusyOnly && IsBusy)
            {
                expAdvancedGenerationParameters.IsEnabled = false;
                AcceptEnabled = false;
                return false;
            }
            else
	        {
                if (_processor?.ApplicableTeethConsideringWorksOnUpperJaw.Count > 0)
				{
                    expAdvancedGenerationParameters.IsEnabled = true;
                    bool isAccepted = true;

                    // When skipping is not allowed for all teeth, at least one applicable tooth
                    // must have a segmented part.
                    if (_processor.SkippingWizardStep_IsAllowedForAllTeeth == false && !_processor.ApplicableTeethConsideringWorksOnUpperJaw.Any(x => _processor.HasSegmentedToothPart(x)))
					{
                        isAccepted = false;
                    }
                    else if (DentalData.Config.ApplicationSettings.MultiToothSegmentationShowSkipWizardButton && _PrepareControlActionAsyncDone == true)
                    {
                        var nextButton = this.ProcessorControlHost as IWizardControls;
                        if (nextButton != null && _processor != null)
                        {
                            // The next button becomes a skip button only while teeth are waiting
                            // to be marked and none is marked yet.
                            if (_teeth2Mark != null && _teeth2Mark.Count > 0 && _teethMarked.IsNullOrEmpty())
                            {
                                WizardNextLabelIsCustomizedWithKey = "MultiToothSegmentationWizard.Skip";
                                var skipTooltip = ConfigBase.Translation["MultiToothSegmentationWizard.Skip.ToolTip"];
                                string overrideHintName = _processor.ProcessorNameWithoutNamespace + ".Skip.ToolTip";
                                // A processor-specific tooltip keyed "<processor
                                // name>.Skip.ToolTip" replaces the generic one when it exists and
                                // is not blank.
                                if (ConfigBase.Translation.TryTranslate(overrideHintName, out string overrideHint) && !string.IsNullOrWhiteSpace(overrideHint))
                                {
                                    skipTooltip = overrideHint;
                                }

                                // Teeth that may not be skipped are listed in the tooltip and keep
                                // accept disabled.
                                var missingTeeth = _teeth2Mark.Where(t => _processor.SkippingWizardStep_IsAllowed(t) == false).ToList();
                                if (missingTeeth.Any())
                                {
                                    var appendWarning = ConfigBase.Translation.StringFormat("MultiToothSegmentation.NotAllTeethAreSegmentedYet", ToothList.ToothNumbersForDisplay(missingTeeth));
                                    nextButton.NextLabelToolTip = $"{skipTooltip} {appendWarning}" + Environment.NewLine + ConfigBase.Translation["HotkeyCtrlSpace"];
                                    isAccepted = false;
                                }
                                else
                                {
                                    // Even when every tooth may be skipped alone, the processor
                                    // may still reject skipping this set against the applicable
                                    // teeth.
                                    if (_processor.SkippingWizardStep_IsAllowed(_teeth2Mark, _processor.ApplicableTeethConsideringWorksOnUpperJaw) == false)
                                    {
                                        var appendWarning = ConfigBase.Translation.StringFormat("MultiToothSegmentation.NotAllTeethAreSegmentedYetButSomeAreRequired", ToothList.ToothNumbersForDisplay(_teeth2Mark));
                                        nextButton.NextLabelToolTip = $"{skipTooltip} {appendWarning}" + Environment.NewLine + ConfigBase.Translation["HotkeyCtrlSpace"];
                                        isAccepted = false;
                                    }
                                    else
                                    {
                                        nextButton.NextLabelToolTip = $"{skipTooltip}" + Environment.NewLine + ConfigBase.Translation["HotkeyCtrlSpace"];
                                    }
                                }
                            }
                            else
                            {
                                WizardNextLabelIsCustomizedWithKey = null;
                            }
                        }
                    }

                    AcceptEnabled = isAccepted;
                    return isAccepted;
				}
				else
				{
                    return false;
				}
            }
        }

        /// <summary>
        /// Applies a user-edited frontal axis only when corrections are allowed and the event comes
        /// from the frontal axis editor.
        /// </summary>
        private void _frontalAxisEditInterface_EditActionFinishedEvent(BasicEditInterface sender)
        {
            if (DentalData.Config.ApplicationSettings.MultiToothSegmentationFrontalAxisVisualizationAllowUserCorrection)
            {
                if (_processor != null && _frontalAxisEditInterface != null)
                {
                    if (sender == _frontalAxisEditInterface)
                    {
                        // The direction is projected onto the Z plane and normalized: (1,0,1)
                        // becomes (1,0,0), while a vertical (0,0,1) projects to zero and is
                        // ignored below.
                        var axisProjected = CPlane.ZPlane.projectVector(_frontalAxisEditInterface.Direction).GetNormalized();
                        if (axisProjected.isNaN_Or_Infinity || axisProjected.isZeroVector)
                            return;

                        _processor.SetAxisNasalByUserToProcessorAndJaw(axisProjected);

                        // After storing, the jaw's axis is read back and the handle snapped to it,
                        // so the display shows the stored value and not the raw drag.
                        Vec3 axisNasal = GetJaw().AxisNasal ?? Vec3.Zero;
                        if (!axisNasal.isNaN_Or_Infinity && !axisNasal.isZeroVector)
                        {
                            _frontalAxisEditInterface.Direction = axisNasal;
                            GetScene().EnforceDrawNow();
                        }
                    }
                }
            }
        }

        #region buttons
        /// <summary>
        /// As an async void handler, an exception from the awaited task is raised on the UI
        /// dispatcher.
        /// </summary>
        private async void btnAutosegmentAll_Click(object sender, RoutedEventArgs e)
        {
            StatisticsLogUsage(MethodBase.GetCurrentMethod().Name);

            await AutoSegmentationTask_RepeatIntervallV2();
        }
        #endregion buttons

        #region task
        /// <summary>
        /// Virtual hooks read by AcceptAsync to decide whether segmented teeth are saved as a scene
        /// and with which file prefix.
        /// </summary>
        public virtual bool AcceptAutoSaveToothModels => false;

        public virtual string AcceptAutoSaveScenePrefix => null;

        /// <summary>
        /// Runs auto-detection, then rebuilds the marked, undefined and missing tooth sets and
        /// colors from the processor's result.
        /// </summary>
        public async Task StartPerformAutoDetection()
        {
            StatisticsLogUsage(MethodBase.GetCurrentMethod().Name);

            using (new DentalBaseDotNet.HourGlassHolder())
            {
                // The counter is raised before the first await, so the control reports busy during
                // the whole run.
                ++_IsBusyOrBusySoonCounter;
                UpdateIsBusyToUI();

                UpdateAcceptEnabled();
                try
                {
                    TeethNumberer.AutoDetectionType autoDetectionType = DentalData.Config.ApplicationSettings.MultiToothSegmentationAutoDetectionType;
                    // The conditions are checked again because settings or the skip flag may have
                    // changed since this run was queued.
                    bool performAutoDetection = (_teeth2Mark != null && _teeth2Mark.Count > 0) && (autoDetectionType != TeethNumberer.AutoDetectionType.OFF);

                    if (_processor.AllowSkipWithManual_AutodetectionOffHackActive)
                    {
                        performAutoDetection = false;
                    }

                    if (performAutoDetection)
                    {
                        await _processor.TeethNumberer.PerformAutoDetectionAsync(autoDetectionType,
                                                 _teeth2Mark,
                                                 overrideProgressbar: progressBar
                            );

                        // After detection the list of teeth to mark becomes the processor's
                        // applicable teeth.
                        _teeth2Mark = _processor.ApplicableTeethConsideringWorksOnUpperJaw;

                        // Selection and marked teeth are reset so only this run's results get
                        // marked.
                        tsc.UnselectAll();
                        _teethMarked.Clear();

                        MultiToothManualSegmentationProcessor multiToothManualSegmentationProcessor = null;
                        // A manual segmentation processor may have applied a skip action to a
                        // tooth, and then that tooth is marked with the color key the processor
                        // gives it.
                        if (typeof(MultiToothManualSegmentationProcessor).IsAssignableFrom(Processor.GetType()))
                        {
                            multiToothManualSegmentationProcessor = (MultiToothManualSegmentationProcessor)Processor;
                        }

                        // Generated teeth with a segmented part are marked without saving; the
                        // rest go to undefinedTeeth.
                        foreach (var tooth in _teeth2Mark.Except(_processor.TeethUngenerated))
                        {
                            if (_processor.HasSegmentedToothPart(tooth))
                            {
                                bool isMultiToothManualSegmentationproceccorActiveForTooth = false;
                                if (multiToothManualSegmentationProcessor != null)
                                {
                                    isMultiToothManualSegmentationproceccorActiveForTooth = multiToothManualSegmentationProcessor.SkippingWizardStep_ActionApplied(tooth);
                                }

                                if (isMultiToothManualSegmentationproceccorActiveForTooth)
                                {
                                    UI_MarkTooth(tooth, _processor.FillColorKeyByToothPartType(true, tooth), save: false);
                                }
                                else
                                {
                                    UI_MarkTooth(tooth, save: false);
                                }
                            }
                            else
                            {
                                undefinedTeeth.Add(tooth);
                            }
                        }

                        if (_processor.TeethMissing != null)
                        {
                            foreach (var tooth in _processor.TeethMissing)
                            {
                                _teethDefinedAsMissing.Add(tooth);
                                // Colors are set only for teeth present in the selection control.
                                if (tsc[tooth.ToothNumber.ToString()] != null)
                                {
                                    if (tooth.ReconstructionType == ReconstructionType.Missing)
                                    {
                                        tsc[tooth.ToothNumber.ToString()].ColorKey = NotExistingToothDescription;
                                    }
                                    else if (tooth.ReconstructionType == ReconstructionType.BiteSplintGap)
                                    {
                                        tsc[tooth.ToothNumber.ToString()].ColorKey = NotExistingToothDescriptionBiteSplintGap;
                                    }
                                }
                            }
                        }

                        BestFitColorOrPosition();

                        // True only if at least one tooth ended up marked.
                        PerformAutoDetectionDidRunWithSomeResults = _teethMarked.Count > 0;
                    }
                    else
                    {
                        // Without detection the value ends as false, after the skip flag is
                        // cleared and the best fit is run.
                        PerformAutoDetectionDidRunWithSomeResults = null;

                        _processor.AllowSkipWithManual_AutodetectionOffHackActive = false;

                        BestFitColorOrPosition();

                        PerformAutoDetectionDidRunWithSomeResults = false;
                    }
                }
                catch (OperationCanceledException opCa)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    Debug.Print(opCa.ToString());
                }
                catch (Exception ex)
                {
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    Debug.Print(ex.ToString());

                    // Other exceptions are rethrown to the caller; the queued startup lambda
                    // catches and prints them.
                    throw ex;
                }
                finally
                {
                    // Lowered in finally so an error cannot leave the control busy.
                    --_IsBusyOrBusySoonCounter;
                    UpdateIsBusyToUI();

                    UpdateAcceptEnabled();
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes numbering, rejected teeth, plausibility and axis data to the processor before the
        /// finalize hook; only if the hook succeeds are models saved, the control cleaned up and
        /// the host scene saved.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            if (CurrentTeethNumberingParametersMayBeModified)
            {
                _processor.TeethNumberer.UpdateParametersAndReNumberTeeth(TeethNumberer.NumberingParams);
            }

            _processor.SetRejectedTeeth(_teethRejected);
            _processor.DetermineUnplausibleDetectionResults();
            // Passing false keeps axes already set and only fills in missing ones.
            _processor.SetToothAxisNasalDirectionsForMultiToothSegmentationTask(replaceMissingAndOverwriteIfAlreadyExist: false, emitLoggings: true, emitLogForEachError: false);
            _processor.SetToothAxisOcclusalDirectionsAndPivotPointsForMultiToothSegmentationTask(replaceMissingAndOverwriteIfAlreadyExist: false, emitLoggings: true, overwriteOnlyDuringThisEditStep: true, emitLogForEachError: false);

            // Visualization objects are hidden before the hook and shown again if it refuses.
            await _visObjects.ForeachSafeAsync(async x => await x.Value.SetObjectVisibilityAsync(false));

            bool result = await OnAcceptAsyncAfterFinalizeActionBeforeSaveAndCleanup();
            if (result)
            {
                // Auto-save runs only when enabled and a segmented part type can be resolved for
                // the teeth to mark.
                if (AcceptAutoSaveToothModels == true && _processor.GetSegmentedToothPartType(_teeth2Mark) is ToothPartType segmentedToothPartType)
                {
                    string filePrefix = AcceptAutoSaveScenePrefix;
                    if (filePrefix != null)
                    {
                        // Normalizes the prefix to end in one underscore: "Case__" and "Case" both
                        // become "Case_".
                        filePrefix = filePrefix.TrimEnd('_') + "_";
                    }
                    _processor.SceneDatasourceAddMergedToothPartsAsClariaScene(filePrefix, _teeth2Mark, segmentedToothPartType);
                }

                // Cleanup runs before the host scene is saved.
                CleanUp();

                using (new DentalBaseDotNet.HourGlassHolder())
                {
                    await AutoSaveProcessorControlHostScene();
                }
            }
            else
            {
                _visObjects.AssignValueToAllAsObjectVisibility(true);
            }
            return result;
        }

        /// <summary>
        /// Default hook that always allows accept; derived controls can veto it by returning false.
        /// </summary>
        public virtual async Task<bool> OnAcceptAsyncAfterFinalizeActionBeforeSaveAndCleanup()
        {
            await Task.CompletedTask;
            return true;
        }

        public bool ClosingOrIsClosed
        {
            get
            {
                // True once closing started, the processor is gone or the control is disposed.
                return _closing || Processor == null || _disposed;
            }
        }

        public override async Task<bool> RejectAsync()
        {
            // Closing is flagged and background work cancelled before anything else, even if no
            // processor is set.
            _closing = true;

            await CancelBackgroundTasks(AvoidUsingAwait);

            if (_processor == null)
                return true;

            CorrectionTabOpacityUndoBackup();
            using (new DentalBaseDotNet.HourGlassHolder())
            {
                // The processor undoes this step's changes; reject always reports success.
                _processor.UndoAction();
            }
            CleanUp();

            return true;
        }

        /// <summary>
        /// Does nothing without a processor; otherwise cancels background work before the
        /// synchronous dispose.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_processor == null)
                return;

            _closing = true;

            await CancelBackgroundTasks(AvoidUsingAwait);

            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            // Without a processor or scene it returns before base.Dispose, so a call after
            // _processor was cleared does nothing.
            if (Processor == null || GetScene() == null)
                return;

            _closing = true;

            if (!_disposed)
            {
                if (disposing)
                {
                    CleanUp();
                }

                _StartPerformAutoDetectionStartupDispatcherOperation = null;
            }

            base.Dispose(disposing);
            // Clearing the processor last is what the null checks in IsBusy, UpdateIsBusyToUI and
            // the queued startup work test.
            _processor = null;
        }

        private bool? _TabControl_SelectionChanged_Advanced_AutoNextTooth = null;
        private CorrectionMode _CurrentCorrectionModeInCorrectTab;
        private bool _ignoreSelectionChangedEvent = false;
        private bool _disposed = false; // To detect redundant calls 
        private bool _isCleanupRunning = false;
        private DentalData.Scene _scene;
        private FreeformState _freeformState;
        /// <summary>
        /// Occlusal axis editors per tooth, filled in PrepareControlActionAsync; a tooth whose
        /// editor failed to decode has no entry.
        /// </summary>
        protected Dictionary<Tooth, DirectionEditInterface> _occlusalAxisEditInterfaces = new Dictionary<Tooth, DirectionEditInterface>();
        /// <summary>
        /// Editor for the jaw's frontal axis, created in PrepareControlActionAsync.
        /// </summary>
        public DirectionEditInterface _frontalAxisEditInterface;
        private bool _isOcclusalAxisEditing = false;
        private object _lastSelectedTab;
        Dictionary<DentalData.ToothPart, double> CorrectionTabOpacityBackup = new Dictionary<ToothPart, double>();

        [SuppressMessage("Performance", "CA1822:Member als statisch markieren", Justification = "<Abwarten>")]
        [SuppressMessage("Minor Code Smell", "S2325:Methoden und Eigenschaften, die nicht auf Instanzdaten zugreifen, als statisch kennzeichnen", Justification = "<Abwarten>")]
        private async void _scene_OnMouseDownObject(DentalBaseDotNet.ViewerMouseEventArgs argsMayBeNull)
        {
            await Task.CompletedTask;
        }


        #region gui backed state
        Dictionary<ValueSlider, ConstructionParam> _ModifiedConstructionParametersForBottomGeneration = null;
        #endregion

        #region layout
        internal StackPanel myMainPanel;
        internal TabControl tabControl;
        internal TabItem tiAutoSegmentation;
        /// <summary>
        /// Tooth selection control whose entries are indexed by tooth number as a string.
        /// </summary>
        internal WPFToothSelectionControlv2.ToothSelectionControl tsc;
        internal Button buttonPreviousTooth;
        internal Button buttonSkipAsMissingTooth;
        internal Image buttonSkipAsMissingToothImage;
        internal AutoSizingTextBlock buttonSkipAsMissingToothText;
        internal Button buttonNextTooth;
        internal System.Windows.Controls.Primitives.ToggleButton btnDefineToothCenters;
        internal Button btnAutosegmentAll;
        internal CheckBox cbUseSegmentedTeethAsLibraryModels;
        internal TabItem tiAdvancedOptions;
        internal TextBlock tbToothHint;
        internal ListBox correctionTabCorrectionSelectionList;
        internal ListBoxItem rbCorrectToothArea;
        internal Image MultiToothSegmentationCorrectArea_32x32;
        internal ListBoxItem rbAdjustOcclusalAxis;
        internal Image MultiToothSegmentationCorrectOcclusalAxis_32x32;
        internal ValueSlider markBrushSize;
        internal Button bApply;
        internal Button bReset;
        internal Expander expAdvancedGenerationParameters;
        internal StackPanel panelAdvancedBottomGenerationParameters;
        internal Button buttonApplyAdvancedGenerationParameters;
        internal Image HourGlass_64x64;
        internal ExostyleProgressBar progressBar;
        #endregion
    }
}
