/*
 * Hosts the merge-parts step of the processor wizard as a WPF control. Connect binds the XAML's
 * elements to fields and hooks their events to the handlers here, and those handlers drive the
 * MergePartsProcessor held in m_processor. updateButtonState recomputes the buttons, the progress
 * bars and Accept from three sources: the processor's IsRunning, the preparation-without-thread
 * flag and the AsyncAwaitHelper's GUI state. m_Timer polls that state while work runs, and
 * processor property changes also push a refresh. Clearing removes merged parts from the jaw and
 * shows their source parts again, which UpdateInvisibleObjects hid and tracks in
 * m_ToothPartsSetToInvisible. Static helpers probe processors against the jaw's teeth to choose
 * the next-step buttons, and a signature-check region adapts nested Authenticode, ASN.1 and PKCS#7
 * types to the main window's check types by passing raw bytes across.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using WindowCheck = DentalProcessorControls.DentalCADWindow.DentalCADWindowCheck;
using CheckTypes = DentalProcessorControls.DentalCADWindow.DentalCADWindowCheck.Authenticode;

namespace DentalProcessorControls
{
    /// <summary>
    /// The rest of MergePartsProcessorControl that none of its files holds: the XAML's fields, InitializeComponent and
    /// Connect, the constructor, the processor and the state the rests share, the handlers the layout wires, and the
    /// helpers the rests call.
    /// </summary>
    public partial class MergePartsProcessorControl : MergePartsProcessorControl.IMergePartsHelper12
    {
        /// <summary>
        /// Set on the first InitializeComponent so the XAML loads only once; Connect also sets it
        /// for any connection id its switch does not handle.
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// These fields are filled by Connect while the XAML loads, so they are null until
        /// InitializeComponent has run; UpdateTabControl and UpdateFileListGroupBoxVisibility check
        /// for that.
        /// </summary>
        internal TabItem tiNextStep;
        /// <summary>
        /// Every next-step radio button sends Checked to NextStepButton_Checked, which casts the
        /// button's Tag to NextStepOption, so each of their Tags must hold one.
        /// </summary>
        internal ImageAndTextRadioButton btnDone;
        internal ImageAndTextRadioButton btnNesting;
        internal ImageAndTextRadioButton btnSuprastructure;
        internal ImageAndTextRadioButton btnFreeformMerge;
        internal ImageAndTextRadioButton btnModelBuilder;
        internal ImageAndTextRadioButton btnPartialFrameworkStart;
        internal ImageAndTextRadioButton btnPartialFrameworkStartForSplitBar;
        internal ImageAndTextRadioButton btnDesignOverdentureNow;
        internal ImageAndTextRadioButton btnDesignOrthoRestorativeNow;
        internal ImageAndTextRadioButton btnSmileCreator;
        internal ImageAndTextRadioButton btnDesignVirtualPreparationsNow;
        internal ImageAndTextRadioButton btnDesignThimbleCrownNow;
        internal ImageAndTextRadioButton btnBridgeSplit;
        internal CheckBox cbSaveScene;
        internal Label infoBoxTop;
        internal TabItem tiSavedFiles;
        internal Button buttonStart;
        internal Button buttonCancel;
        internal Button buttonClearExisting;
        internal Button buttonResaveExistingMergedPartsToFile;
        internal CheckBox checkBoxForSLM;
        internal CheckBox chkUndercuts;
        internal ExostyleProgressBar progressBar1;
        internal ExostyleProgressBar progressBar2;
        internal Grid SLMProblemsWarningPanel;
        internal StackPanel panelSaveAdditionalEnlargedPart;
        internal ValueSlider sliderSaveAdditionalEnlargedPartUpscalePrecentage;
        internal ValueSlider sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength;
        internal StackPanel panelBiteSplintToothTrimming;
        internal CheckBox cbBiteSplintToothTrimming;
        internal ValueSlider slideBiteSplintToothTrimmingOffset;
        internal Expander expAdvancedSettings;
        internal CheckBox checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure;
        internal PartsToMergeInFixationGuideSelectionControl partsToMergeInFixationGuideSelectionControl;
        internal GroupBox FileListGroupBox;
        internal DragableFileList dragFileList;

        /// <summary>
        /// Holds null whenever Processor is given something that is not a MergePartsProcessor,
        /// which is why most handlers return early on null.
        /// </summary>
        private MergePartsProcessor m_processor;

        public override IProcessor Processor
        {
            get { return m_processor; }
            // The as cast stores null for a processor of another type instead of throwing.
            set { m_processor = value as MergePartsProcessor; }
        }

        /// <summary>
        /// The title is looked up in the translation table on every read.
        /// </summary>
        public override string Title => ConfigBase.Translation["DentalProcessors.MergePartsProcessor.Title"];

        /// <summary>
        /// The step the wizard takes after this one.
        /// </summary>
        public NextStepOption NextStep { get; set; }

        /// <summary>
        /// Whether a merge runs (the processor's thread, a preparation without thread, or the GUI helper).
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Whether the processor's teeth hold merged parts.
        /// </summary>
        public bool HasMergedParts { get; private set; }

        /// <summary>
        /// Whether the signature check (MergePartsHelper12) was started (true) and failed (false); null: not started.
        /// </summary>
        private bool? MergePartsHelper12Done;

        /// <summary>
        /// The id returned by the processor's Run for the run whose results count; -1 before any
        /// run and after a cancel, so AddConstructionInfoFiles drops files of a run that no longer
        /// matches.
        /// </summary>
        private int myMergeRunId = -1;
        /// <summary>
        /// Null means no error is known (never run, or reset by a clear click); true keeps Accept
        /// disabled in updateButtonState and moves the wizard off the next-step tab.
        /// </summary>
        private bool? m_errorOccured;
        /// <summary>
        /// Set only when ClearExisting really removed merged parts, which lets updateButtonState
        /// enable Accept with no merged parts left.
        /// </summary>
        private bool removeButtonClicked;
        private bool requireResaveAllExistingPartsInAcceptAsync;
        private bool requireStoreSaveAdditionalEnlargedPartSlidersToTeeth;
        private bool didAutoSaveSceneOnce;
        private bool m_MergingExistedBefore;
        private bool m_ProcessorWasReattached;
        private bool _prepareControlActionFinished;
        private bool _forcedTermination;
        private bool _forcedTerminationToAllowProductionProcessor;
        private bool _hideFreeformMergeButtonAllowed;
        private bool _SLMProblemShowPanelIfRequiredCalledOnce;
        private bool _UpdateInvisibleObjectsDoneForAbutmentOnlyCase;
        private bool? _FreeformMergeProcessorAllowed;
        private bool? _FreeformAdaptProstheticBaseProcessorAllowed;
        private bool SLMimpossible;
        private bool SLMRequired;
        private bool? IsPrepareActionRun;
        private bool? IsPrepareActionRunWithoutThreadRunning;
        private string SelectedModelType;
        private bool? IsAutoRunRunningRightNow;
        private const string AutoSaveScenePostFixCCB = "_CCB";
        /// <summary>
        /// Ticks every 100 ms while asynchronous GUI work runs, and stops itself once the processor
        /// and the helper are idle.
        /// </summary>
        private DispatcherTimer m_Timer;
        /// <summary>
        /// Disposed and cleared by updateButtonState as soon as nothing runs, so the antagonist
        /// distance view is held only during a run.
        /// </summary>
        private DistanceToAntagonistVisualizationLock m_DistanceToAntagonistVisualizationLock;
        private DistanceToAntagonistVisualizationLock m_DistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect;
        /// <summary>
        /// Released together with the distance lock when updateButtonState finds the control idle.
        /// </summary>
        private JawMovementLock m_JawMovementLock;
        /// <summary>
        /// The source parts this control hid after merging; null when none are hidden, and only
        /// these are made visible again on clearing.
        /// </summary>
        private List<ToothPart> m_ToothPartsSetToInvisible;
        private ProductionBlankProcessorControl m_ProductionBlankProcessorControl;
        private AllowSuprastructureProcessor _allowSupraastructureProcessor;
        private readonly List<ViewerObject> BridgeLenghtViewerObjects = new List<ViewerObject>();
        private readonly List<SplineCurveDrawingInterface> BridgeLengthSplineObjects = new List<SplineCurveDrawingInterface>();
        /// <summary>
        /// File names that ShowSavedParts found on disk; AskForDeleteSuperfluousFiles offers to
        /// delete those the last run did not write.
        /// </summary>
        private readonly List<string> previouslySavedFiles = new List<string>();
        private readonly ScopedCounter _Handle_m_processor_MergePartsProcessorStoppedIsRunning = new ScopedCounter();
        private AsyncOperationWatchDog _Handle_m_processor_MergePartsProcessorStoppedWatchDog;

        /// <summary>
        /// When the partial framework software was last started, and for which jaw (its next step is not suggested again
        /// for that jaw).
        /// </summary>
        private static DateTime? _RunPartialCADSoftwareLast;
        /// <summary>
        /// Static, so all instances share it; weak, so it does not keep a closed jaw alive;
        /// UpdatePartialFrameworkForSplitBarButton compares its target with the current jaw by
        /// reference.
        /// </summary>
        private static WeakReference _RunPartialCADSoftwareLastJawRef;

        public MergePartsProcessorControl()
        {
            // Loads the XAML and runs Connect, so the fields used by the following lines exist.
            InitializeComponent();
            DataContext = this;
            // Accept stays off until updateButtonState sees merged parts or a removal with no
            // error.
            AcceptEnabled = false;
            NextStep = NextStepOption.NextProcessor;
            // The save-scene box starts checked only when the setting asks for it and writing
            // scenes is not disabled for the customer.
            cbSaveScene.IsChecked = DentalData.Config.ApplicationSettings.MergedPartsSaveSceneByDefault && !Viewer.CustomerDisableOutputWritingScenes;
            // Entering or leaving a wizard later switches which tab is shown.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsInsideWizard))
                    UpdateTabControl();
            };
            // The first call sets the tabs for the state the control starts in.
            UpdateTabControl();
        }

        // The processor's teeth, scene and events first (InitUIAsync, for the plain merge processor), then the preparation
        // and the merge (OnPrepareControlActionAsync).
        public override async Task PrepareControlActionAsync()
        {
            await InitUIAsync();
            // Called only after InitUIAsync has completed, so the preparation finds the
            // processor's teeth, scene and events in place.
            OnPrepareControlActionAsync();
        }

        /// <summary>
        /// Reattaching goes through the same Processor_Changed path as a new processor.
        /// </summary>
        public override Task ReattachExistingProcessorAsync(IProcessor processor) => Processor_Changed(processor);

        /// <summary>
        /// Acceptance is delegated to HandleAcceptAsync with this control.
        /// </summary>
        public override Task<bool> AcceptAsync() => HandleAcceptAsync(this);

        public override bool Reject()
        {
            // A running merge is cancelled before the rejection; the null sender keeps
            // buttonCancel_Click from re-enabling the start button.
            if (m_processor != null && IsRunning)
                buttonCancel_Click(null, null);
            return base.Reject();
        }

        /// <summary>
        /// The guard makes a second call a no-op, so the XAML's elements are never connected twice.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DentalProcessorControls;component/src/mergepartsprocessorcontrol.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The signature check's MergePartsHelper12 (MergePartsProcessorControl.xaml.cs) beside the part info one of the
        /// same name (MergePartsProcessorControl.PrepareAndInitUI.cs).
        /// </summary>
        private interface IMergePartsHelper12
        {
            void MergePartsHelper12();
        }

        /// <summary>
        /// The connections of the compiled XAML (MergePartsProcessorControl.xaml, in this order).
        /// </summary>
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // The ids follow the element order of the compiled XAML; each case stores the element
            // and wires its events, then returns.
            switch (connectionId)
            {
                case 1: tiNextStep = (TabItem)target; return;
                case 2: btnDone = (ImageAndTextRadioButton)target; btnDone.Checked += NextStepButton_Checked; return;
                case 3: btnNesting = (ImageAndTextRadioButton)target; btnNesting.Checked += NextStepButton_Checked; return;
                case 4: btnSuprastructure = (ImageAndTextRadioButton)target; btnSuprastructure.Checked += NextStepButton_Checked; return;
                case 5: btnFreeformMerge = (ImageAndTextRadioButton)target; btnFreeformMerge.Checked += NextStepButton_Checked; return;
                // The model builder button also gets its own Checked and Unchecked handlers
                // besides the common next-step one.
                case 6: btnModelBuilder = (ImageAndTextRadioButton)target; btnModelBuilder.Checked += NextStepButton_Checked; btnModelBuilder.Checked += cbModelBuilder_Checked; btnModelBuilder.Unchecked += cbModelBuilder_Unchecked; return;
                case 7: btnPartialFrameworkStart = (ImageAndTextRadioButton)target; btnPartialFrameworkStart.Checked += NextStepButton_Checked; return;
                case 8: btnPartialFrameworkStartForSplitBar = (ImageAndTextRadioButton)target; btnPartialFrameworkStartForSplitBar.Checked += NextStepButton_Checked; return;
                case 9: btnDesignOverdentureNow = (ImageAndTextRadioButton)target; btnDesignOverdentureNow.Checked += NextStepButton_Checked; return;
                case 10: btnDesignOrthoRestorativeNow = (ImageAndTextRadioButton)target; btnDesignOrthoRestorativeNow.Checked += NextStepButton_Checked; return;
                case 11: btnSmileCreator = (ImageAndTextRadioButton)target; btnSmileCreator.Checked += NextStepButton_Checked; return;
                case 12: btnDesignVirtualPreparationsNow = (ImageAndTextRadioButton)target; btnDesignVirtualPreparationsNow.Checked += NextStepButton_Checked; return;
                case 13: btnDesignThimbleCrownNow = (ImageAndTextRadioButton)target; btnDesignThimbleCrownNow.Checked += NextStepButton_Checked; return;
                case 14: btnBridgeSplit = (ImageAndTextRadioButton)target; btnBridgeSplit.Checked += NextStepButton_Checked; return;
                case 15: cbSaveScene = (CheckBox)target; return;
                case 16: infoBoxTop = (Label)target; return;
                case 17: tiSavedFiles = (TabItem)target; return;
                case 18: buttonStart = (Button)target; buttonStart.Click += buttonStart_clicked; return;
                case 19: buttonCancel = (Button)target; buttonCancel.Click += buttonCancel_Click; return;
                case 20: buttonClearExisting = (Button)target; buttonClearExisting.Click += buttonClearExisting_Click; return;
                // Checked and Unchecked share one handler, so it runs on every change of the box.
                case 21: buttonResaveExistingMergedPartsToFile = (Button)target; buttonResaveExistingMergedPartsToFile.Click += buttonResaveExistingMergedPartsToFile_Click; return;
                case 22: checkBoxForSLM = (CheckBox)target; checkBoxForSLM.Checked += checkBoxForSLM_changed; checkBoxForSLM.Unchecked += checkBoxForSLM_changed; return;
                case 23: chkUndercuts = (CheckBox)target; chkUndercuts.Checked += chkUndercuts_Checked; chkUndercuts.Unchecked += chkUndercuts_Checked; return;
                case 24: progressBar1 = (ExostyleProgressBar)target; return;
                case 25: progressBar2 = (ExostyleProgressBar)target; return;
                case 26: SLMProblemsWarningPanel = (Grid)target; return;
                // The SLM problem button has no field; its click handler is its only wiring.
                case 27: ((Button)target).Click += SLMProblemIndicateButton_Click; return;
                case 28: expAdvancedSettings = (Expander)target; return;
                case 29: panelSaveAdditionalEnlargedPart = (StackPanel)target; return;
                // Both enlarged-part sliders share one ValueChanged handler.
                case 30: sliderSaveAdditionalEnlargedPartUpscalePrecentage = (ValueSlider)target; sliderSaveAdditionalEnlargedPartUpscalePrecentage.ValueChanged += sliderSaveAdditionalEnlargedPart_ValueChanged; return;
                case 31: sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength = (ValueSlider)target; sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.ValueChanged += sliderSaveAdditionalEnlargedPart_ValueChanged; return;
                case 32: panelBiteSplintToothTrimming = (StackPanel)target; return;
                case 33: cbBiteSplintToothTrimming = (CheckBox)target; return;
                case 34: slideBiteSplintToothTrimmingOffset = (ValueSlider)target; return;
                case 35: checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure = (CheckBox)target; return;
                case 36: partsToMergeInFixationGuideSelectionControl = (PartsToMergeInFixationGuideSelectionControl)target; return;
                case 37: FileListGroupBox = (GroupBox)target; return;
                case 38: dragFileList = (DragableFileList)target; return;
            }
            // Reached only for an id the switch does not handle, because every case returns.
            _contentLoaded = true;
        }

        // A next step button chosen: the step its Tag names.
        private void NextStepButton_Checked(object sender, RoutedEventArgs e)
        {
            // The cast throws unless the Tag holds a NextStepOption; for example, a button tagged
            // BridgeSplit sets NextStep to BridgeSplit.
            NextStep = (NextStepOption)((FrameworkElement)sender).Tag;
        }

        private bool IsSurgicalGuideMergePartsProcessor => m_processor is SurgicalGuideMergePartsProcessor;

        /// <summary>
        /// True only for a surgical guide processor that reports a dual scan case; any other
        /// processor, or null, gives false.
        /// </summary>
        private bool IsDualScanCase => m_processor is SurgicalGuideMergePartsProcessor surgicalGuide && surgicalGuide.IsDualScanCase;

        private bool IsImplantPlanningMode => DentalData.Config.ApplicationSettings.ImplantPlanningMode;

        // A bite splint tooth case: a tooth of the processor is a bite splint milled with one flat side.
        private bool IsBiteSplintToothCase => m_processor != null && m_processor.ApplicableTeeth.Any(t => t.ReconstructionType == ReconstructionType.BiteSplintWithOneFlatSideForMilling);

        /// <summary>
        /// Whether the gaps between the parts to merge are ignored (no limit on the distance to their neighbours).
        /// </summary>
        public bool IgnoreGapCriterion { get; set; }

        private void UpdateTabControl()
        {
            // Returns early before the XAML is loaded, because the tabs do not exist yet.
            if (tiNextStep == null)
                return;
            if (IsInsideWizard)
            {
                // Inside a wizard the next-step tab is shown and selected.
                tiNextStep.Visibility = Visibility.Visible;
                tiNextStep.IsSelected = true;
                return;
            }
            // Outside a wizard the next-step tab is collapsed and the saved-files tab takes the
            // selection.
            tiNextStep.Visibility = Visibility.Collapsed;
            tiSavedFiles.IsSelected = true;
        }

        private void SwitchToTab(TabItem tab)
        {
            tab.IsSelected = true;
        }

        private void UpdateFileListGroupBoxVisibility(bool listHasItems)
        {
            // Does nothing before the XAML has connected the group box.
            if (FileListGroupBox == null) return;
            FileListGroupBox.Visibility = listHasItems ? Visibility.Visible : Visibility.Collapsed;
        }

        private void updateButtonState()
        {
            if (m_processor == null) return;
            // Busy means any of three things: the processor's thread runs, a preparation without
            // thread runs, or the async helper reports GUI work.
            var isAsyncBusy = m_processor.IsRunning || IsPrepareActionRunWithoutThreadRunning.GetValueOrDefault(false) || (AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunningGUIState);
            IsRunning = isAsyncBusy;
            // Once idle, the polling timer is stopped here too, so a refresh from any source ends
            // the polling.
            if (!isAsyncBusy && m_Timer != null)
                m_Timer.Stop();
            // HasMergedParts asks the processor with argument true, while the clear button below
            // asks with false; both are forced to false while busy.
            HasMergedParts = !isAsyncBusy && m_processor.GetAllPartsToModify(true).Any();
            buttonClearExisting.IsEnabled = !isAsyncBusy && m_processor.GetAllPartsToModify(false).Any();
            buttonCancel.IsEnabled = isAsyncBusy;
            progressBar1.IsIndeterminate = isAsyncBusy;
            progressBar2.IsIndeterminate = isAsyncBusy;
            // Accept needs an idle processor, merged parts or an explicit removal, and no error from the last run.
            AcceptEnabled = !isAsyncBusy && (HasMergedParts || removeButtonClicked) && m_errorOccured != true;
            if (!isAsyncBusy)
            {
                // The nesting button is only re-evaluated when idle, because production needs the
                // finished parts.
                UpdateNestingButton();
                // After a failed run, the wizard moves from the next-step tab to the saved-files
                // tab.
                if (m_errorOccured == true && IsInsideWizard && tiNextStep != null && tiNextStep.IsSelected)
                    tiSavedFiles.IsSelected = true;
                // The visualisation locks are released once no work runs, so they do not outlive
                // the merge.
                if (m_DistanceToAntagonistVisualizationLock != null)
                {
                    m_DistanceToAntagonistVisualizationLock.Dispose();
                    m_DistanceToAntagonistVisualizationLock = null;
                }
                if (m_JawMovementLock != null)
                {
                    m_JawMovementLock.Dispose();
                    m_JawMovementLock = null;
                }
            }
        }

        private void m_Timer_Tick(object sender, EventArgs e)
        {
            // The timer or the processor is gone; the sender's timer is stopped, and a null sender
            // (a direct call) is simply ignored.
            if (m_Timer == null || m_processor == null)
            {
                (sender as DispatcherTimer)?.Stop();
                return;
            }
            // The timer stops once neither the processor nor the helper is busy, but the refresh
            // below still runs, so the final idle state is drawn.
            if (!m_processor.IsRunning && (AsyncAwaitHelper == null || !AsyncAwaitHelper.IsRunningGUIState))
                m_Timer.Stop();
            updateButtonState();
        }

        private void AsyncAwaitHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            // When GUI work starts, the file list of the previous run is emptied and hidden, and
            // polling begins at 100 ms.
            if (e.IsRunning)
            {
                dragFileList.SetFileList(new List<FilenameWithDescription>());
                UpdateFileListGroupBoxVisibility(false);
                if (m_Timer != null)
                {
                    m_Timer.Interval = TimeSpan.FromMilliseconds(100);
                    m_Timer.Start();
                }
            }
            // Runs once for both a start and an end, so the buttons follow the change at once.
            m_Timer_Tick(null, null);
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // With nothing running, Cancel only refreshes the buttons.
            if (m_processor == null || !m_processor.IsRunning)
            {
                updateButtonState();
                return;
            }
            // The hourglass is shown for the whole cancel sequence and reset when the using block
            // ends.
            using (new HourGlassHolder())
            {
                // The helper's wait is cancelled before the processor itself.
                AsyncAwaitHelper.cancelWait(true, false);
                // Checked again after the wait is cancelled, before Cancel is called on the
                // processor.
                if (m_processor == null) return;
                m_processor.Cancel();
                // The stop event of the cancelled run is ignored.
                myMergeRunId = -1;
                updateButtonState();
            }
            // Only a real click (non-null sender) re-enables Start, and only when nothing is
            // running any more.
            if (!IsRunning && sender != null)
                buttonStart.IsEnabled = true;
        }

        private void buttonClearExisting_Click(object sender, RoutedEventArgs e)
        {
            // A click resets the error; a clear called from code (a mode change) leaves it.
            if (sender != null && e != null)
                m_errorOccured = null;
            // A null askUser makes ClearExisting ask only when freeform editing was applied to the
            // merged parts; the hourglass is shown.
            ClearExisting(null, true);
        }

        /// <summary>
        /// Removes the merged parts of the processor's teeth; the user is asked first when askUser is true, or (null) when
        /// freeform editing was applied to them. False when the user declined.
        /// </summary>
        private bool ClearExisting(bool? askUser, bool showHourglass)
        {
            // False without a processor, so callers treat it like a declined clear.
            if (m_processor == null) return false;
            // With nothing to clear, the button is disabled and true returned without asking the
            // user.
            if (!m_processor.GetAllPartsToModify(false).Any())
            {
                buttonClearExisting.IsEnabled = false;
                return true;
            }
            // The production blank control is closed before its parts are removed.
            CloseProductionBlankProcessorControl();
            // For example, when one merged part was edited by the freeform merge processor,
            // askUser becomes true and the question is shown.
            if (askUser == null)
                askUser = m_processor.GetAllPartsToModify(false).Exists(p => p.GetProcessorsUsed(typeof(FreeformMergedProcessor)));
            if (askUser == true && SolverenMessageBox.Show(ConfigBase.Translation["MergeParts.SureToClearAllMergedModelsQuestion"], Title, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return false;
            // A null in a using statement is allowed and is not disposed, so a false showHourglass
            // simply shows no hourglass.
            using (showHourglass ? new HourGlassHolder() : null)
            {
                var mergedPartsDelete = new List<ToothPart>();
                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    // Collects parts of the processor's modified types, skipping types that are
                    // saved without merging and parts already listed.
                    foreach (ToothPart part in tooth.GetAllPartsByType(m_processor.GetModifiedParts()))
                    {
                        if (!ToothPartTypeCollection.PartsThatAreSavedWithoutMerging.Contains(part.PartType) && !mergedPartsDelete.Contains(part))
                            mergedPartsDelete.Add(part);
                    }
                }
                // removeButtonClicked is set only when something was removed, so an empty pass
                // cannot enable Accept.
                if (mergedPartsDelete.Count > 0)
                {
                    RemoveMergedParts(mergedPartsDelete);
                    removeButtonClicked = true;
                }
                // After a removal the SLM warning, the last results and Accept are reset, Start is
                // enabled, and the hidden source parts are shown again.
                SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
                m_processor.currentResults = null;
                buttonStart.IsEnabled = true;
                buttonClearExisting.IsEnabled = false;
                UpdateInvisibleObjects(false);
                AcceptEnabled = false;
            }
            updateButtonState();
            return true;
        }

        /// <summary>
        /// Removes the merged parts from the jaw and shows their source parts again.
        /// </summary>
        private void RemoveMergedParts(List<ToothPart> mergedPartsDelete)
        {
            // A null or empty list does nothing, not even a jaw call.
            if (mergedPartsDelete == null || mergedPartsDelete.Count == 0) return;
            var partsToShow = new List<ToothPart>();
            foreach (ToothPart part in mergedPartsDelete)
            {
                // A null source list counts as empty; a source that is itself being deleted is not
                // shown again.
                foreach (ToothPart source in part.MergedPartSourceToothParts ?? new List<ToothPart>())
                {
                    if (!partsToShow.Contains(source) && !mergedPartsDelete.Contains(source))
                        partsToShow.Add(source);
                }
            }
            foreach (ToothPart part in partsToShow)
            {
                // The part leaves the hidden list, so a later UpdateInvisibleObjects(false) does
                // not touch it again.
                m_ToothPartsSetToInvisible?.Remove(part);
                SaveVisibilityFlag(part, false);
                part.Visible = true;
            }
            // The parts leave the jaw only after their sources have been made visible.
            GetJaw().RemoveParts(mergedPartsDelete);
        }

        private async void buttonResaveExistingMergedPartsToFile_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null) return;
            // The pending resave flag and its button are cleared before saving, so the button
            // cannot be clicked twice.
            requireResaveAllExistingPartsInAcceptAsync = false;
            buttonResaveExistingMergedPartsToFile.Visibility = Visibility.Collapsed;
            var results = new List<ToothPart>();
            foreach (ToothPart part in m_processor.GetAllPartsToModify(false))
            {
                // Only a part whose save returns OK gets its pending flag set to 0 and is listed;
                // a failed part keeps its flag and is left out of the results.
                if (part.SaveToFileForProduction(part.SaveFileName) == RetVal.OK)
                {
                    part.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 0);
                    results.Add(part);
                }
            }
            // The saved parts become the last results, which ShowSavedParts lists.
            m_processor.currentResults = results;
            ShowSavedParts();
            // Awaiting a completed task continues at once, so the whole handler runs synchronously
            // on the UI thread.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Lists the files of the last run's merged parts.
        /// </summary>
        private void ShowSavedParts()
        {
            if (m_processor == null) return;
            // Null results count as an empty list, which hides the file group box.
            var results = m_processor.currentResults ?? new List<ToothPart>();
            dragFileList.SetFileList(results, false);
            UpdateFileListGroupBoxVisibility(results.Count > 0);
            foreach (ToothPart part in results)
            {
                // Only names that exist on disk are recorded, each once, as candidates for the
                // later offer to delete superfluous files.
                if (!string.IsNullOrWhiteSpace(part.FileName) && !previouslySavedFiles.Contains(part.FileName) && File.Exists(part.FileName))
                    previouslySavedFiles.Add(part.FileName);
            }
        }

        /// <summary>
        /// Hides the source parts of the merged parts after merging (onOff) or shows again the parts it hid.
        /// </summary>
        private void UpdateInvisibleObjects(bool onOff)
        {
            if (m_processor == null) return;
            // Showing again touches only parts this control hid, so parts the user had hidden
            // before stay hidden.
            if (!onOff)
            {
                if (m_ToothPartsSetToInvisible == null) return;
                foreach (ToothPart part in m_ToothPartsSetToInvisible)
                {
                    SaveVisibilityFlag(part, false);
                    part.Visible = true;
                }
                m_ToothPartsSetToInvisible = null;
                return;
            }
            // The list is kept across calls, and only visible sources are hidden and added, so a
            // repeated call adds no duplicates.
            m_ToothPartsSetToInvisible ??= new List<ToothPart>();
            foreach (ToothPart merged in m_processor.GetAllPartsToModify(false))
            {
                foreach (ToothPart source in merged.MergedPartSourceToothParts ?? new List<ToothPart>())
                {
                    if (source != null && source.Visible && !m_ToothPartsSetToInvisible.Contains(source))
                    {
                        SaveVisibilityFlag(source, false);
                        source.Visible = false;
                        m_ToothPartsSetToInvisible.Add(source);
                    }
                }
            }
            // Records whether this pass ran for the case where only substructures such as
            // abutments are merged.
            _UpdateInvisibleObjectsDoneForAbutmentOnlyCase = m_processor.MergeSubstructuresLikeAbutmentsOnlyCase == true;
        }

        /// <summary>
        /// Offers to delete the files saved by earlier runs that the last run did not write again.
        /// </summary>
        private void AskForDeleteSuperfluousFiles()
        {
            // Nothing is offered until a run has produced results.
            if (m_processor?.currentResults == null) return;
            var written = m_processor.currentResults.Select(p => p.FileName).ToList();
            // For example, earlier runs saved files A and B and the last run wrote only A: B is
            // offered, but only if it still exists on disk.
            var superfluous = previouslySavedFiles.Where(f => !written.Contains(f) && File.Exists(f)).ToList();
            if (superfluous.Count == 0) return;
            // The question shows the message followed by one file name per line; any answer but
            // Yes keeps all the files.
            if (SolverenMessageBox.Show(ConfigBase.Translation["MergeParts.DeleteSuperfluousFiles"] + "\n" + string.Join("\n", superfluous.Select(Path.GetFileName)), Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            foreach (string file in superfluous)
            {
                // Each delete is tried on its own; a failure is reported and that file stays in
                // the list, while the others are still deleted.
                try
                {
                    File.Delete(file);
                    previouslySavedFiles.Remove(file);
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, true);
                }
            }
        }

        /// <summary>
        /// Saves the scene when the settings or the save-scene box ask for it; null when nothing was saved.
        /// </summary>
        private async Task<bool?> AutoSaveScene()
        {
            var jaw = GetJaw();
            // Saving needs either the auto-save setting or the visible save-scene box checked;
            // otherwise null is returned and nothing is saved.
            if (!(DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts || (cbSaveScene.Visibility == Visibility.Visible && cbSaveScene.IsChecked == true)))
                return null;
            // Only the main window type can save, and only when a jaw exists.
            if (!(DentalCADWindow is DentalCADWindow) || jaw == null)
                return null;
            // Under the auto-save setting, the save is skipped when the jaw reports it needs none;
            // a null report counts as needed.
            if (DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts && !(jaw.NeedSaveScene ?? true))
                return null;
            var result = await AutoSaveSceneToProjectDirForProcessorAsync(false, true, null);
            // After a successful save, the prompt to save the scene is suppressed.
            if (result ?? false)
                DisableSaveScenePrompt = true;
            return result;
        }

        private string GetDefaultAutoSaveScenePostFix() => base.AutoSaveScenePostFix;

        private void StoreSaveAdditionalEnlargedPartSlidersToTeeth()
        {
            if (m_processor == null) return;
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                // A slider without a value leaves that tooth parameter as it was.
                if (sliderSaveAdditionalEnlargedPartUpscalePrecentage.Value.HasValue)
                    tooth.SetConstructionParam(ConstructionParam.MergePartEnlargedPartScaling, sliderSaveAdditionalEnlargedPartUpscalePrecentage.Value.Value);
                if (sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.Value.HasValue)
                    tooth.SetConstructionParam(ConstructionParam.MergePartEnlargedPartBoundaryExtention, sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.Value.Value);
            }
        }

        private void IsBiteSplintToothCaseStoreParametersToTeeth()
        {
            // Only bite splint teeth milled with one flat side get these parameters.
            foreach (Tooth tooth in m_processor.ApplicableTeeth.Where(t => t.ReconstructionType == ReconstructionType.BiteSplintWithOneFlatSideForMilling))
            {
                // Checked stores the spline curve trim mode and unchecked the flat one, cast to
                // double because construction parameters hold doubles; an undetermined box stores
                // nothing.
                if (cbBiteSplintToothTrimming.IsChecked.HasValue)
                    tooth.SetConstructionParam(ConstructionParam.BiteSplintToothBottomTrimType, (double)(cbBiteSplintToothTrimming.IsChecked.Value ? BiteSplintToothTrimBottomMode.SplineCurve : BiteSplintToothTrimBottomMode.Flat));
                if (slideBiteSplintToothTrimmingOffset.Value.HasValue)
                    tooth.SetConstructionParam(ConstructionParam.BiteSplintToothMarginToTrim, slideBiteSplintToothTrimmingOffset.Value.Value);
            }
        }

        /// <summary>
        /// Shows the undercuts of the merged parts (or hides them).
        /// </summary>
        private void VisualizeUndercutsIfNeeded(bool show)
        {
            if (m_processor == null) return;
            // Both directions pass the same teeth and parts, so a hide call undoes the matching
            // show.
            if (show)
                UndercutVisualization.EnableUndercutVisualizationForTeeth(m_processor.ApplicableTeeth, m_processor.GetUndercutVisualizationParts());
            else
                UndercutVisualization.DisableUndercutVisualizationForTeeth(m_processor.ApplicableTeeth, m_processor.GetUndercutVisualizationParts());
        }

        private void UpdateNestingButton()
        {
            // Shown exactly when the monoblock control reports that going on to production is
            // possible for this control.
            btnNesting.Visibility = IsProceedToProductionPossible(this) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the freeform merge button when a freeform step can follow; false when none can.
        /// </summary>
        private bool UpdateFreeformMergeButton()
        {
            if (m_processor == null) return false;
            // Throwaway processors are set to the jaw's teeth to see whether any tooth applies,
            // and the using block disposes them.
            using (var freeform = new FreeformMergedProcessor { Teeth = GetJaw().Teeth })
                _FreeformMergeProcessorAllowed = freeform.ApplicableTeeth.Count > 0;
            using (var adaptedBase = new FreeformAdaptedProstheticBaseProcessor { Teeth = GetJaw().Teeth })
                _FreeformAdaptProstheticBaseProcessorAllowed = adaptedBase.ApplicableTeeth.Count > 0;
            bool allowed = _FreeformMergeProcessorAllowed == true || _FreeformAdaptProstheticBaseProcessorAllowed == true;
            // When no freeform step applies, the button is hidden only if hiding is allowed;
            // otherwise its visibility is left as it was.
            if (allowed)
                btnFreeformMerge.Visibility = Visibility.Visible;
            else if (_hideFreeformMergeButtonAllowed)
                btnFreeformMerge.Visibility = Visibility.Collapsed;
            return allowed;
        }

        private void UpdateModelBuilderButton()
        {
            // Follows the processor library's model creator permission.
            btnModelBuilder.Visibility = DentalProcessorDLL.ModelCreatorAllowed ? Visibility.Visible : Visibility.Collapsed;
        }

        // The thimble crown button: shown while thimble crowns of the jaw are still to be designed.
        private void UpdateThimbleCrownButton()
        {
            // Hidden once no thimble crown of the jaw is left to design.
            btnDesignThimbleCrownNow.Visibility = ThimbleCrownSelectNextStepProcessorControl.ThimbleCrownTeethToDesign(GetJaw()).Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The bridge split button follows the same rule as the other table-driven next steps.
        /// </summary>
        private void UpdateBridgeSplitButton() => UpdateNextStepButton(this, btnBridgeSplit);

        private static void UpdateOrthoRestorativeNowButton(IProcessorControl ctrl, ImageAndTextRadioButton button) => UpdateNextStepButton(ctrl, button);
        private static void UpdateSmileCreatorButton(IProcessorControl ctrl, ImageAndTextRadioButton button) => UpdateNextStepButton(ctrl, button);
        private static void UpdateVirtualPreparationsNowButton(IProcessorControl ctrl, ImageAndTextRadioButton button) => UpdateNextStepButton(ctrl, button);

        /// <summary>
        /// The processors the next steps of these buttons start, in the order they are tried: the first with applicable teeth
        /// in the jaw follows this step.
        /// </summary>
        private static readonly Dictionary<NextStepOption, Type[]> NextStepProcessors = new Dictionary<NextStepOption, Type[]>
        {
            [NextStepOption.DesignOrthoRestorativeNow] = new[] { typeof(OrthoRestorativesCorrectPlacementProcessor) },
            [NextStepOption.SmileDesign] = new[] { typeof(StartSmileDesignProcessor) },
            [NextStepOption.DesignVirtualPreparationsNow] = new[] { typeof(VirtualPreparationForCrownProcessor), typeof(VirtualPreparationForVeneerProcessor) },
            [NextStepOption.BridgeSplit] = new[] { typeof(DentalProcessors.Models.BridgeSplitProcessor) },
        };

        /// <summary>
        /// The processor of the next step that has applicable teeth in the jaw; null when none has.
        /// </summary>
        private static Type ApplicableNextStepProcessor(Jaw jaw, NextStepOption nextStep)
        {
            // Each type needs a public parameterless constructor for Activator.
            foreach (Type type in NextStepProcessors[nextStep])
            {
                // The probe is disposed after the test whether or not it applies.
                using (var probe = (IProcessor)Activator.CreateInstance(type))
                {
                    probe.Teeth = jaw.Teeth;
                    // A null list counts as no teeth, because null?.Count > 0 is false; for
                    // example, with no crown teeth but two veneer teeth, the veneer processor is
                    // returned.
                    if (probe.GetApplicableTeeth(probe.Teeth)?.Count > 0)
                        return type;
                }
            }
            return null;
        }

        // A next step button is shown when a processor of its step (its Tag) has applicable teeth in the jaw.
        private static void UpdateNextStepButton(IProcessorControl ctrl, ImageAndTextRadioButton button)
        {
            var jaw = ctrl.GetJaw();
            // A missing jaw collapses the button without probing anything.
            button.Visibility = jaw != null && ApplicableNextStepProcessor(jaw, (NextStepOption)button.Tag) != null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The split bar button: shown, when the partial framework software is installed, while a partial framework tooth
        /// can take a split bar curve. Its start is suggested while no partial framework is there for those teeth and the
        /// software was not started for this jaw yet.
        /// </summary>
        private static NextStepOption? UpdatePartialFrameworkForSplitBarButton(IProcessorControl ctrl, ImageAndTextRadioButton button)
        {
            var jaw = ctrl.GetJaw();
            // Only partial framework teeth whose current parts allow a split bar design curve
            // count.
            var teeth = jaw.Teeth.Where(t => t.ReconstructionType == ReconstructionType.PartialFramework && BarDesignHelper.SplitBarDesignCurveDrawingCouldBePossibleWithCurrentParts(t)).ToList();
            bool show = DentalData.Config.ApplicationSettings.PartialFrameworkExePathExists && teeth.Count > 0;
            button.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // Nothing is suggested when the button is hidden, when one of these teeth already has
            // a partial framework part, or when the software was last started for this same jaw.
            if (!show || teeth.Any(t => t[ToothPartType.PartialFramework] != null) || (_RunPartialCADSoftwareLastJawRef != null && _RunPartialCADSoftwareLastJawRef.Target == jaw))
                return null;
            // For example, two eligible teeth without frameworks on a jaw not started before give
            // the RunPartialCADSoftware suggestion.
            return NextStepOption.RunPartialCADSoftware;
        }

        private void checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure_UpdateStatusAndVisibilityFromTeeth(bool negateMergedState)
        {
            if (m_processor == null) return;
            // Input parts and parts to modify are joined without duplicates before the test.
            var parts = m_processor.GetAllPartsForInput(false).Union(m_processor.GetAllPartsToModify(false)).Distinct();
            // The box shows only when the setting allows the feature at all and at least one part
            // has screw channels that may or must be cut.
            bool possible = DentalData.Config.ApplicationSettings.AbutmentCutScrewChannelAlsoThroughSuperstructureAllowedAtAll
                && parts.Any(tp => MergePartsProcessor.IsCutOutScrewChannelsPossibleOrRequiredForAbutmentCutScrewChannelAlsoThroughSuperstructure(tp, negateMergedState).Count > 0);
            checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure.Visibility = possible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void expAdvancedSettings_updateVisibilityFromConent()
        {
            // The expander hides when all three of its optional children are collapsed, so it is
            // never shown empty.
            bool anyVisible = checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure.Visibility == Visibility.Visible || panelSaveAdditionalEnlargedPart.Visibility == Visibility.Visible || panelBiteSplintToothTrimming.Visibility == Visibility.Visible;
            expAdvancedSettings.Visibility = anyVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Both production checks are delegated to the monoblock control's static versions.
        /// </summary>
        private static bool? ProceedToProduction(IProcessorControl ctrl) => ProstheticMergeToMonoblockProcessorControl.ProceedToProduction(ctrl);

        private static bool IsProceedToProductionPossible(IProcessorControl ctrl) => ProstheticMergeToMonoblockProcessorControl.IsProceedToProductionPossible(ctrl);

        /// <summary>
        /// Production may follow the merge on its own only when it is possible and no merged part waits for a freeform step.
        /// </summary>
        private static bool IsMergedPartsAutoProceedToProductionPossible(MergePartsProcessorControl ctrl)
            => IsProceedToProductionPossible(ctrl) && ctrl.m_processor != null && !ctrl.m_processor.GetAllPartsToModify(false).Any(p => p.GetProcessorsUsed(typeof(FreeformMergedProcessor)));

        /// <summary>
        /// Starts the partial framework software for the control's jaw and remembers it.
        /// </summary>
        private static void RunPartialCADSoftware(IProcessorControl ctrl)
        {
            // Static, so the record holds for every control instance, not just this one.
            _RunPartialCADSoftwareLast = DateTime.Now;
            // A later split bar button for this jaw then suggests nothing.
            _RunPartialCADSoftwareLastJawRef = new WeakReference(ctrl.GetJaw());
            ErrorReporting.AddSessionEvent("MergePartsProcessorControl.RunPartialCADSoftware");
        }

        private void partsToMergeInFixationGuideSelectionControl_CreateFixationGuideChanged(bool createFixationGuide)
        {
            // A change of the fixation guide choice recomputes the button state.
            updateButtonState();
        }

        private void Processor_ChangedBase(IProcessor processor)
        {
            // The setter's cast applies here as well.
            Processor = processor;
        }

        private void Processor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The refresh is queued on the control's dispatcher, so a change raised on any thread
            // updates the controls on the UI thread.
            Dispatcher.BeginInvoke(updateButtonState);
        }

        private void ShowNoApplicableToothErrorMessage()
        {
            SolverenNotification.Show(ConfigBase.Translation["NoApplicableTooth"], Title, MessageBoxImage.Error);
        }

        // Starting the merge is blocked (with the warning shown) while the selected parts cannot be merged.
        private void DisableAddPartButtonAndShowWarning()
        {
            // Blocks Start and shows the warning in the top info box.
            buttonStart.IsEnabled = false;
            infoBoxTop.Content = ConfigBase.Translation["MergeParts.SelectedPartsCannotBeMerged"];
        }

        private void EnableAddPartButtonAndHideWarning()
        {
            // Re-enables Start and empties the info box.
            buttonStart.IsEnabled = true;
            infoBoxTop.Content = null;
        }

        // The shape editor's toolbar is the host's; this control has no processors of it to disable.
        private Task DisableProcessorForToolbarShapeEditorWhoseProcessedPartsCannotBeProcessedAsync() => Task.CompletedTask;

        // The model type the merged parts are made of: the processor's, and again when the library registers a type.
        private void GetSelectedModelTypeLibraryEntryVm()
        {
            // Remembers the processor's material type, or null without a processor.
            SelectedModelType = m_processor?.MaterialType;
        }

        private void UpdateModelTypeLibraryVM()
        {
            // Writes the remembered type back only when both it and the processor exist.
            if (m_processor != null && SelectedModelType != null)
                m_processor.MaterialType = SelectedModelType;
        }

        private void ModelTypeRegisteredEvent(object sender, EventArgs e)
        {
            // A newly registered model type makes the remembered type be written back to the
            // processor.
            UpdateModelTypeLibraryVM();
        }

        // The construction info export calls still running.
        private List<object> ParameterTableExportTasks = new List<object>();

        /// <summary>
        /// Lists the construction info files written for the merge run beside the saved parts (none of an older run).
        /// </summary>
        private void AddConstructionInfoFiles(List<string> files, int mergeRunId)
        {
            // For example, files from run 3 arriving after a cancel set the id to -1 are dropped;
            // an empty or null file list also changes nothing.
            if (mergeRunId != myMergeRunId || files == null || files.Count == 0)
                return;
            // The list is rebuilt from the saved parts' file names and names, then the
            // construction info files are added, so they appear after the parts.
            var list = (m_processor?.currentResults ?? new List<ToothPart>()).Select(p => new FilenameWithDescription(p.SaveFileName, p.Name)).ToList();
            list.AddRange(files.Select(f => new FilenameWithDescription(f, ConfigBase.Translation["ConstructionInfo"])));
            dragFileList.SetFileList(list);
            UpdateFileListGroupBoxVisibility(true);
        }

        // The full denture report after merging is made through the prosthetic planning sheet, when its setting asks for it.
        private Task CreateFullDentureReport() => PrintProstheticPlanningSheetAsync();

        // A warning of the processor while it plans: whether to go on.
        private bool WarningDuringPlanningRequest(string message)
            => SolverenMessageBox.Show(message, Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK;

        // The merge of the processor's run (a run without thread: the awaiting caller gets the stop event's work itself).
        private void RunMergeParts()
        {
            // The signature check runs before every merge run.
            MergePartsHelper12();
            // The id returned by Run marks this run as current for the stop event and the
            // construction info files.
            myMergeRunId = m_processor.Run();
        }

        // The run of the automatic proceed to production: prepared and merged without progress bars.
        private void StartAction()
        {
            // The preparation runs synchronously before the merge starts.
            m_processor.PrepareAction();
            RunMergeParts();
        }

        #region Signature check: the rests' Authenticode types are the main window's (DentalCADWindow.DentalCADWindowCheck)
        private static partial class MergePartsHelper1
        {
            /// <summary>
            /// True if the file carries a valid signature, false if not, null if it could not be read: the main window's
            /// check of the file.
            /// </summary>
            internal static bool? MergeHelp1(string fileName) => WindowCheck.Check(fileName);

            /// <summary>
            /// Reading bytes is forwarded unchanged to the main window's check.
            /// </summary>
            internal static int ReadBytes(Stream stream, byte[] buffer, int offset, int length) => WindowCheck.ReadBytes(stream, buffer, offset, length);

            /// <summary>
            /// The certificate crosses to the main window's type through its raw bytes.
            /// </summary>
            private static bool MatchesIssuerAndSerial(string issuerName, byte[] serialNumber, Authenticode.Certificate certificate)
                => WindowCheck.MatchesIssuerAndSerial(issuerName, serialNumber, new CheckTypes.Certificate(certificate.RawData));

            /// <summary>
            /// Forwards to DecodeString with the same key.
            /// </summary>
            private static string NCRxiIA(string encoded, int key) => DecodeString(encoded, key);

            private static partial class Authenticode
            {
                internal partial class Certificate
                {
                    /// <summary>
                    /// Lets the adapters below convert a certificate through its raw bytes.
                    /// </summary>
                    internal byte[] RawData => rawData;
                }

                /// <summary>
                /// Wraps one node of the main window's ASN.1 type, so the signature check works on
                /// it through this class.
                /// </summary>
                internal sealed class Asn1Node
                {
                    internal readonly CheckTypes.Asn1 Node;

                    internal Asn1Node(CheckTypes.Asn1 node) { Node = node; }
                    internal Asn1Node(byte[] data) : this(new CheckTypes.Asn1(data)) { }
                    internal Asn1Node(byte tag) : this(new CheckTypes.Asn1(tag)) { }

                    /// <summary>
                    /// A null node gives a null wrapper, so the indexer and GetChild return null
                    /// instead of wrapping nothing.
                    /// </summary>
                    internal static Asn1Node Of(CheckTypes.Asn1 node) => node == null ? null : new Asn1Node(node);

                    internal byte Tag => Node.Tag;
                    internal int Count => Node.Count;
                    internal int Length => Node.Length;
                    internal byte[] Value => Node.Value;
                    internal Asn1Node this[int index] => Of(Node[index]);
                    internal Asn1Node GetChild(int index, byte tag) => Of(Node.Element(index, tag));
                    internal byte[] GetBytes() => Node.GetBytes();
                    internal bool ValueEquals(byte[] value) => Node.CompareValue(value);
                    /// <summary>
                    /// A null element passes a null node on, and a null result comes back as a null
                    /// wrapper.
                    /// </summary>
                    internal Asn1Node Add(Asn1Node element) => Of(Node.Add(element?.Node));
                }

                internal static class OidConverter
                {
                    /// <summary>
                    /// A null wrapper passes a null node to the converter.
                    /// </summary>
                    internal static string ToText(Asn1Node node) => CheckTypes.OidHelper.ToOidString(node?.Node);
                }

                internal sealed partial class DistinguishedName
                {
                    // The entry as the main window's X501 writes it: a name of this one entry.
                    private static void AppendEntry(StringBuilder builder, Asn1Node entry)
                    {
                        // A constructed node that holds only this entry, so the X501 writer
                        // formats a name of this one entry.
                        var name = new CheckTypes.Asn1(0x30);
                        name.Add(entry.Node);
                        builder.Append(CheckTypes.X501.ToNameString(name));
                    }
                }

                internal sealed class CertificateChain
                {
                    /// <summary>
                    /// The chain and its certificate list must be used in this order: Clear, then
                    /// AddRange, then Build.
                    /// </summary>
                    private readonly CheckTypes.CertificateChain chain = new CheckTypes.CertificateChain();
                    private readonly List<CheckTypes.Certificate> certificates = new List<CheckTypes.Certificate>();

                    internal void Clear()
                    {
                        // Resets the chain as well, so a new Build starts from nothing.
                        chain.Reset();
                        certificates.Clear();
                    }

                    internal void AddRange(List<Certificate> list)
                    {
                        // Certificates are copied into the main window's type through their raw
                        // bytes.
                        foreach (var certificate in list)
                            certificates.Add(new CheckTypes.Certificate(certificate.RawData));
                    }

                    internal bool Build(Certificate leaf)
                    {
                        // The collected certificates are loaded again on every Build, and then the
                        // chain is built from the leaf.
                        chain.LoadCertificates(certificates);
                        return chain.Build(new CheckTypes.Certificate(leaf.RawData));
                    }
                }

                internal sealed class Pkcs7
                {
                    internal sealed class SignedData
                    {
                        /// <summary>
                        /// Keeps only the signer info of the signed data.
                        /// </summary>
                        internal SignedData(CheckTypes.Pkcs7.SignedData signedData) { SignerInfo = new SignerInfo(signedData.SignerInfo); }

                        internal SignerInfo SignerInfo { get; }
                    }

                    internal sealed class SignerInfo
                    {
                        private readonly CheckTypes.Pkcs7.SignerInfo info;

                        internal SignerInfo(CheckTypes.Pkcs7.SignerInfo info)
                        {
                            this.info = info;
                            // The authenticated attributes are wrapped once here; later changes to
                            // the source are not seen.
                            foreach (CheckTypes.Asn1 attribute in info.AuthenticatedAttributes)
                                AuthenticatedAttributes.Add(new Asn1Node(attribute));
                        }

                        internal ArrayList AuthenticatedAttributes { get; } = new ArrayList();
                        /// <summary>
                        /// The signer's signature, its issuer and its serial number are read
                        /// straight from the wrapped info.
                        /// </summary>
                        internal byte[] EncryptedDigest => info.Signature;
                        internal string IssuerName => info.IssuerName;
                        internal byte[] SerialNumber => info.SerialNumber;
                    }
                }
            }

            private static partial class Tihhnwfwa
            {
                internal sealed partial class Pyut
                {
                    private readonly CheckTypes.Asn1 node;

                    internal Pyut(byte[] data) : this(new CheckTypes.Asn1(data)) { }
                    private Pyut(CheckTypes.Asn1 node) { this.node = node; }

                    // The node's elements (null when it has none), its tag and its value.
                    private ArrayList qtaSNP14
                    {
                        get
                        {
                            // A node with no elements gives null, not an empty list.
                            if (node.Count == 0)
                                return null;
                            var elements = new ArrayList();
                            // Each element is wrapped in a new Pyut on every read.
                            for (int index = 0; index < node.Count; index++)
                                elements.Add(new Pyut(node[index]));
                            return elements;
                        }
                    }

                    internal byte Gpxqzpt => node.Tag;
                    internal byte[] Egtfe3 => node.Value;
                }
            }
        }

        private static partial class MergePartsHelper2
        {
            // The strong name hash and signature of an assembly image, as ComputeSha1Hash reads them.
            private static byte[] Gueuus(Stream binaryData, out byte[] strongNameSignature) => ComputeSha1Hash(binaryData, out strongNameSignature);
        }
        #endregion
    }
}
