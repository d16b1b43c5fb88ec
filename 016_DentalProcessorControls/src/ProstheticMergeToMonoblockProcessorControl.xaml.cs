/*
 * Drives a WPF panel that merges the prosthetic parts of the applicable teeth into a monoblock
 * through a ProstheticMergeToMonoblockProcessor. PrepareControlActionAsync runs the pre-checks,
 * chooses milling or 3D-print (SLM) mode through the SLM checkboxes, creates the progress timer,
 * subscribes to the processor's stopped event and may start the merge at once. Start runs the
 * processor through AsyncAwaitHelper and remembers the run id. While the helper reports it is
 * running, the timer maps the watchdog's progress onto four bars. When the stop event arrives for
 * the current run id, the result handler shows errors or saved files, exports construction info,
 * queues nesting, offers to delete stale files, auto-saves and may auto-accept. AcceptAsync and
 * Reject then finish according to the chosen next step, and shared flags such as m_errorOccured,
 * removeButtonClicked and the hidden-part list link these paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DentalHelperLib;
using DentalData;
using System.IO;
using DentalBaseDotNet;
using DentalConfig;
using DentalGUIHelper;
using DentalData.Config;
using System.Windows.Threading;
using System.Threading.Tasks;
using DentalProcessors;
using DentalNesting;
using System.Diagnostics;
using DentalConfig.Utils;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticMergeToMonoblockProcessor.xaml
    /// </summary>
    public partial class ProstheticMergeToMonoblockProcessorControl : IProcessorControl, INextStepOption
    {

        /// <summary>
        /// Typed processor behind the Processor property. Dispose nulls it in a finally block, so
        /// methods that call anything that can end in disposal check it for null again afterwards.
        /// </summary>
        DentalProcessors.ProstheticMergeToMonoblockProcessor m_processor = null;
        public override IProcessor Processor
        {
            get { return m_processor; }
            // The cast means that assigning a processor of an unrelated type throws
            // InvalidCastException, while null is accepted.
            set { m_processor = (DentalProcessors.ProstheticMergeToMonoblockProcessor)value; }
        }
 
        public override string Title
        {
            get
            {
                // Looked up in the translation table on every read, so it follows the current UI
                // language.
                string title = ConfigBase.Translation["DentalProcessors.ProstheticMergeToMonoblockProcessor.Title"];
                return (title);
            }
        }
        /// <summary>
        /// Created in PrepareControlActionAsync and started with a 100 ms interval when the async
        /// helper reports it is running. It is stopped by the tick handler or updateButtonState
        /// once nothing is busy, and AsyncAwaitHelper_OnIsRunningChanged uses it without a null
        /// check, so prepare must run before a merge is started.
        /// </summary>
        DispatcherTimer m_Timer = null;
        /// <summary>
        /// Held while a merge runs or after prepare finds an antagonist with articulator results;
        /// it is released as soon as updateButtonState sees the control idle, and again in Dispose.
        /// </summary>
        DistanceToAntagonistVisualizationLock m_DistanceToAntagonistVisualizationLock = null;
        DentalData.JawMovementLock m_JawMovementLock = null;

        NextStepOption _nextStep;
        /// <summary>
        /// The setter raises PropertyChanged and rebuilds the info text and buttons only when the
        /// value really changes, so assigning the same option twice has no effect.
        /// </summary>
        public NextStepOption NextStep { 
            get { return _nextStep; } 
            set {
                if (_nextStep != value)
                {
                    _nextStep = value;
                    RaisePropertyChanged("NextStep");

                    UpdateInfoText();
                }
            } 
        }
        bool _isRunning = false;
        /// <summary>
        /// Bound state for the buttons; updateButtonState sets it from the busy check. IsNotRunning
        /// is derived, so both notifications are raised together.
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                if (_isRunning != value)
                {
                    _isRunning = value;
                    RaisePropertyChanged("IsRunning");
                    RaisePropertyChanged("IsNotRunning");
                }
            }
        }
        public bool IsNotRunning
        {
            get { return !_isRunning; }
        }

        bool _hasMergedParts = false;
        /// <summary>
        /// Set by updateButtonState from the processor's modifiable parts when idle and forced to
        /// false while busy. Together with removeButtonClicked it decides whether Accept is
        /// enabled.
        /// </summary>
        public bool HasMergedParts
        {
            get { return _hasMergedParts; }
            set
            {
                if (_hasMergedParts != value)
                {
                    _hasMergedParts = value;
                    RaisePropertyChanged("HasMergedParts");
                }
            }
        }


        /// <summary>
        /// Builds a fresh collection on every read: the ProstheticMonoblock type joined with the
        /// processor's undercut visualization part types. UpdateInvisibleObjects reads it once per
        /// viewer object.
        /// </summary>
        public DentalData.ToothPartTypeCollection PartsVisibleAfterMerging
        {
            get
            {
                DentalData.ToothPartTypeCollection result = new DentalData.ToothPartTypeCollection(
                    DentalData.ToothPartType.ProstheticMonoblock);
                result = result.Join(((MergePartsProcessor)m_processor).GetUndercutVisualizationParts());
                return (result);
            }
        }

        /// <summary>
        /// Full paths of result files that existed on disk when ShowSavedParts last ran.
        /// AskForDeleteSuperfluousFiles leaves them out of the list it shows the user, and a path
        /// is dropped again once its file is deleted.
        /// </summary>
        List<string> previouslySavedFiles = new List<string>();
        /// <summary>
        /// Parts that UpdateInvisibleObjects(true) hid so that only the merge results stay visible;
        /// UpdateInvisibleObjects(false) shows them again. Null means nothing is currently hidden
        /// by this control.
        /// </summary>
        List<DentalData.ToothPart> m_ToothPartsSetToInvisible = null;

        private class UnderCutVisualizationBackup
        {
            public DentalData.ToothPart toothPart;
            public DentalBaseDotNet.ViewerObject.RenderEffectDisabledLock renderEffectDisabledLock;
        }
        List<UnderCutVisualizationBackup> _undercutVisualizationBackup = new List<UnderCutVisualizationBackup>();

        /// <summary>
        /// Viewer objects and spline curves filled by
        /// ConnectorProcessorControl.VisualizeBridgeLengths during prepare; Dispose releases each
        /// of them.
        /// </summary>
        List<ViewerObject> BridgeLenghtViewerObjects = new List<ViewerObject>();
        List<SplineCurveDrawingInterface> BridgeLengthSplineObjects = new List<SplineCurveDrawingInterface>();

        /// <summary>
        /// Null counts as false wherever it is read; when true, Start refuses to run and
        /// updateButtonState treats the control as busy.
        /// </summary>
        bool? IsPrepareActionRunWithoutThreadRunning = null;
        /// <summary>
        /// Null until AcceptAsync starts a merge on the user's behalf. Cancel and Reject only turn
        /// an existing value into false, and the result handler auto-accepts only when it is true.
        /// </summary>
        bool? _AutoAcceptOnFinish = null;
        /// <summary>
        /// When true, AcceptAsync keeps DoNotMergeAgainWhenProcessorIsReattached, skips the scene
        /// auto-save and returns before the next-step routing.
        /// </summary>
        bool _forcedTermination = false;
        bool _isMergeFinished = false;

        public override DentalData.ToothPartTypeCollection DefaultInvisibleToothParts
        {
            get
            {
                    return base.DefaultInvisibleToothParts;
           }
        }

        public override List<Type> DefaultInvisibleViewerObjects
        {
            get
            {
                    return base.DefaultInvisibleViewerObjects;
            }
        }

        /// <summary>
        /// The constructor wires bindings and defaults; all processor-dependent setup waits until
        /// PrepareControlActionAsync.
        /// </summary>
        public ProstheticMergeToMonoblockProcessorControl()
        {
            SaveSceneShallRememberWhenThisControlWasOpen = false;
            InitializeComponent();
            
            // The XAML binds to IsRunning, IsNotRunning, HasMergedParts and DragFileListNotEmpty
            // on this control itself.
            DataContext = this;

            // In the designer there is no scene or settings context, so the runtime wiring below
            // is skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            // IsInsideWizard can change after construction; re-evaluating the tabs keeps the
            // next-step tab shown only in the wizard.
            PropertyChangedEventHandler PropertyChangedEventHandler = (s, e) =>
            {
                if (e.PropertyName == "IsInsideWizard")
                {
                    UpdateTabControl();
                }
            };
            this.PropertyChanged += PropertyChangedEventHandler;

            UpdateTabControl();

            // Accept stays disabled until updateButtonState finds merged parts or a completed
            // removal.
            this.AcceptEnabled = false;

            // The NextStep setter calls UpdateInfoText, which reads named XAML elements, so this
            // must come after InitializeComponent.
            NextStep= NextStepOption.ContinueInWizard;
            cbSaveScene.IsChecked = true;
            // The scene checkbox starts checked unless both the merged-parts default and the
            // auto-save setting are off, or scene output is disabled for the customer.
            if ((!DentalData.Config.ApplicationSettings.MergedPartsSaveSceneByDefault && !DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts) || DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
            {
                cbSaveScene.IsChecked = false;
            }
        }

        ProductionBlankProcessorControl m_ProductionBlankProcessorControl = null;

        /// <summary>
        /// Returns at once when no processor is attached; the finally block nulls Processor, so a
        /// second Dispose call does nothing. The order below is: undercut display, blank control,
        /// context-menu lock, timer, running merge, file list, bridge visuals, production helper
        /// parts, vertex colouring, antagonist lock, gingiva cache, base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.Processor == null) return;
            try
            {
                DentalProcessors.UndercutVisualization.DisableUndercutVisualizationForTeeth(m_processor.ApplicableTeeth,
                    ((MergePartsProcessor)m_processor).GetUndercutVisualizationParts());

                CloseProductionBlankProcessorControl();

                if (m_ContextMenusDisabledLock != null)
                {
                    m_ContextMenusDisabledLock.Dispose();
                    m_ContextMenusDisabledLock = null;
                }

                if (m_Timer != null)
                {
                    m_Timer.Stop();
                    m_Timer = null;
                }

                if (m_processor != null)
                {
                    // Local copy so the finally block can still unsubscribe the stop handler even
                    // if cancelling throws.
                    DentalProcessors.ProstheticMergeToMonoblockProcessor processor = m_processor;
                    try
                    {
                        if (this.IsRunning)
                        {
                            // A running merge is cancelled through the normal cancel path first,
                            // which also resets the run id so a late stop event is ignored.
                            this.buttonCancel_Click(null, null);
                        }
                        if (m_processor != null)
                        {
                            m_processor.Cancel();
                            m_processor.MergePartsProcessorStopped -= m_processor_MergePartsProcessorStopped;
                        }
                    }
                    finally
                    {
                        processor.MergePartsProcessorStopped -= m_processor_MergePartsProcessorStopped;
                    }
                }

                if (dragFileList != null)
                {
                    dragFileList.Dispose();
                }


                foreach (SplineCurveDrawingInterface spline in this.BridgeLengthSplineObjects)
                {
                    spline.Dispose();
                }
                foreach (ViewerObject viewerObject in this.BridgeLenghtViewerObjects)
                {
                    viewerObject.Dispose();
                }
                // Reads the jaw through the first applicable tooth, so this assumes at least one
                // applicable tooth. Teeth carrying merged bridges or waxups lose their
                // production-model backside and connector-space parts.
                foreach (DentalData.Tooth t in m_processor.ApplicableTeeth[0].Jaw.Teeth)
                {
                    if (t.GetAllPartsByType(DentalData.ToothPartTypeCollection.MergedBridgesOrWaxups).Count > 0)
                    {
                        t.RemovePartByType(DentalData.ToothPartType.ProductionModelBackside);
                        t.RemovePartByType(DentalData.ToothPartType.ProductionModelConnectorSpace);
                        
                    }
                } 
                m_ToothPartsSetToInvisible = null;
                // Undoes the vertex-colouring changes that SLMProblemIndicateButton_Click recorded
                // with SaveUseVertexColoringFlag.
                this.RestoreUseVertexColoringFlags();

                if (m_DistanceToAntagonistVisualizationLock != null)
                {
                    m_DistanceToAntagonistVisualizationLock.Dispose();
                    m_DistanceToAntagonistVisualizationLock = null;
                }

                AdaptToGingiva.ClearCache();
                base.Dispose(disposing);
            }
            finally
            {
                this.Processor = null;
            }
        }

        /// <summary>
        /// In the wizard the next-step tab is shown and selected; elsewhere it is collapsed and the
        /// saved-files tab is selected instead.
        /// </summary>
        private void UpdateTabControl()
        {
            if (this.IsInsideWizard)
            {
                tiNextStep.Visibility = Visibility.Visible;
                tiNextStep.IsSelected = true;
                return;
            }
            tiNextStep.Visibility = Visibility.Collapsed;
            tiSavedFiles.IsSelected = true;
        }

        private void UpdateFileListGroupBoxVisibility(bool listHasItems)
        {
            // The group box may not be available yet, in which case nothing is changed.
            if (FileListGroupBox == null) return;
            FileListGroupBox.Visibility = listHasItems ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Id returned by m_processor.Run() in Start. Stop events carrying another id are ignored,
        /// and cancelling sets it back to -1 so a stop event from a cancelled run is dropped.
        /// </summary>
        int myMergeRunId = -1;
        /// <summary>
        /// Three states: null before a run or after a user-triggered clear, false once a run has
        /// started, true after a save or processing error. True keeps Accept disabled and moves the
        /// wizard to the saved-files tab.
        /// </summary>
        bool? m_errorOccured = null;
        /// <summary>
        /// Event entry point; a UserBreakException from the awaited handler is swallowed here,
        /// while other exceptions propagate.
        /// </summary>
        private async void m_processor_MergePartsProcessorStopped(DentalProcessors.MergePartsProcessor processor, int oldRunId)
        {
            try {
                await Handle_m_processor_MergePartsProcessorStopped(processor, oldRunId);
            }
            catch (UserBreakException ) { }
        }
        /// <summary>
        /// Set at the end of PrepareControlActionAsync; until then HandleCheckBoxForSLM_changed
        /// does not clear or restart a merge in response to checkbox changes made by prepare
        /// itself.
        /// </summary>
        bool _prepareControlActionFinished = false;
        /// <summary>
        /// SLMimpossible disables print mode; SLMRequired locks the SLM checkbox on. Both are
        /// decided in PrepareControlActionAsync and gate HandleCheckBoxForSLM_changed.
        /// </summary>
        bool SLMimpossible = false;
        bool SLMRequired = false;



        /// <summary>
        /// Handles a finished run only if it comes from this control's processor, carries the
        /// current run id and the helper is not cancelling. An error result clears the merged parts
        /// and lists the reasons; a successful result re-saves parts, exports construction info,
        /// updates the display, queues nesting, offers to delete stale files, auto-saves and may
        /// auto-accept.
        /// </summary>
        private async Task Handle_m_processor_MergePartsProcessorStopped(DentalProcessors.MergePartsProcessor processor, int oldRunId)
        {
            if (processor == this.m_processor && oldRunId == this.myMergeRunId && !AsyncAwaitHelper.CancellationPending)
            {
                // A file write failure counts as an error even when processing itself succeeded,
                // so Accept stays disabled and the file list tab is shown.
                if (m_processor.IOSaveErrorOccured)
                {
                    this.m_errorOccured = true;

                    if (this.IsInsideWizard && this.tiNextStep != null && tiNextStep.IsSelected)
                    {
                        tiSavedFiles.IsSelected = true;
                    }
                }

                if (this.m_processor.ProcessorException != null && this.m_processor.ProcessorException.Error)
                {
                    // Passing the processor as sender with a null event argument clears the merged
                    // parts without resetting m_errorOccured.
                    this.buttonClearExisting_Click(this.m_processor, null);
                    if (this.m_processor == null) return;
                    this.removeButtonClicked = false;
                    // A user cancel is not reported; only genuine failures fill the list with the
                    // error text followed by one translated line per reason.
                    if (!this.m_processor.WasCanceled)
                    {
                        this.m_errorOccured = true;
                        List<FilenameWithDescription> Results = new List<FilenameWithDescription>();
                        Results.Add(new FilenameWithDescription(ConfigBase.Translation["ErrorSavingFile"], m_processor.ProcessorException.ToString()));
                        if (m_processor.ProcessorException.Reasons != null)
                        {
                            foreach (string Reason in m_processor.ProcessorException.Reasons)
                            {
                                Results.Add(new FilenameWithDescription(null, ConfigBase.Translation[Reason]));
                            }
                        }
                        this.dragFileList.SetFileList(Results);
                        this.RaisePropertyChanged("DragFileListNotEmpty");
                        UpdateFileListGroupBoxVisibility(Results != null && Results.Count > 0);
                        m_processor.ProcessorException.ShowToothProcessorErrorToUser(
                            false,
                            ConfigBase.Translation["MergePartsProstheticMonoblockProcessorErrorOccured"],
                            this.Title,
                            ApplicationSettings.MergePartsShowErrorMessageAsNotification
                            );

                        if (this.m_errorOccured == true && this.IsInsideWizard && this.tiNextStep != null && tiNextStep.IsSelected)
                        {
                            tiSavedFiles.IsSelected = true;
                        }
                    }
                    // Error runs always end with Accept disabled, whether or not the run was
                    // cancelled.
                    this.AcceptEnabled = false;
                    this.updateButtonState();
                    return;
                }
                bool saveScene = false;
                bool askForSaveScene = false;


                // The success path runs only when there are applicable teeth and at least one
                // result part.
                if (processor != null && processor.ApplicableTeeth != null && processor.ApplicableTeeth.Count > 0 && processor.currentResults != null && processor.currentResults.Count > 0)
                {
                    List<DentalData.ToothPart> resultsThatNeedResave = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(this.GetJaw(), ConstructionInfoFileWriter.InfoType.Basic, processor.currentResults, true);
                    if (resultsThatNeedResave != null && resultsThatNeedResave.Count > 0)
                    {
                        if (processor.currentResults == null) processor.currentResults = resultsThatNeedResave;
                        else
                        {
                            // Example: if the results already contain a part of the same type as a
                            // part needing a re-save, that part is saved for production; a non-OK
                            // save adds an error naming the file, and an OK save appends the part
                            // to the results.
                            foreach (DentalData.ToothPart p in resultsThatNeedResave)
                            {
                                if (processor.currentResults.Any(p2 => p2.PartType == p.PartType))
                                {
                                    RetVal rv = p.SaveToFileForProduction(p.SaveFileName);
                                    if (rv != RetVal.OK)
                                    {
                                        processor.ProcessorException.AddError(ConfigBase.Translation["ErrorSavingFile"] + " (" + rv.ToString() + ") : " + p.SaveFileName, p.Tooth);
                                    }
                                    else
                                    {
                                        processor.currentResults.Add(p);
                                    }
                                }
                            }
                        }
                    }

                    // Any tooth touched by a result but not yet applicable is registered, so later
                    // steps see every tooth that the merged part spans.
                    if (processor != null && processor.currentResults != null && processor.currentResults.Count > 0)
                    {
                        saveScene = true;
                        foreach(DentalData.ToothPart p in processor.currentResults)
                        {
                            foreach(DentalData.Tooth t in p.Teeth)
                            {
                                if (!processor.ApplicableTeeth.Contains(t))
                                {
                                    processor.AddPossiblyApplicableTooth(t);
                                }
                            }
                        }
                    }

                    DentalData.Jaw jaw = m_processor.ApplicableTeeth[0].Jaw;
                    string errorMessage = "";
                    // The construction info export is skipped when customer output writing is off;
                    // its error message is only shown, and the handler continues.
                    if (saveScene && !DentalBaseDotNet.Viewer.CustomerDisableOutputWriting && !DentalData.ConstructionInfoFileWriter.ExportConstructionInfo(jaw, out errorMessage))
                    {
                        DentalConfig.SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + errorMessage, this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // A successful run disables Start; ClearExisting enables it again.
                    this.buttonStart.IsEnabled = false;

                    askForSaveScene = true;
                }

                using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
                {
                    ShowSavedParts();
                    updateButtonState();
                    UpdateInvisibleObjects(true);

                    // The calls above can lead to this control being disposed, which nulls
                    // m_processor, so the handler stops here.
                    if (this.m_processor == null) return;

                    SLMProblemShowPanelIfRequired();

                    ShowProductionBlankProcessorControlIfRequired(true);
                    var scene = this.DentalCADWindow as DentalCADWindow;
                    if (scene != null) scene.GroupSelectorForceUpdateNow();

                    if (this.m_processor == null) return;
                }

                // An empty queue directory setting disables this step; otherwise the result files
                // are copied into the queue, and the optional message lists their file names one
                // per line.
                if (DentalData.Config.ApplicationSettings.ExternalNestingQueueDir != "" && m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                {
                    List<string> queuedFiles = ConstructionInfoFileWriter.PopulateExternalNestingQueueDir(m_processor.currentResults);
                    if (DentalData.Config.ApplicationSettings.MergePartsShowEnqueueMessageBoxForLocalProductionExternal && queuedFiles.Count>0)
                    {
                        string message = ConfigBase.Translation["EnqueuedForLocalProduction"];
                        foreach(string path in queuedFiles)
                        {
                            message += "\n" + Path.GetFileName(path);
                        }
                        SolverenMessageBox.Show(message);
                    }
                }

                // Enqueue failures are reported without interrupting the rest of the result
                // handling.
                if (DentalData.Config.ApplicationSettings.NestingAlwaysEnqueueOnMergeParts && NestingQueueProcessor.UseNestingQueue() && m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                {
                    try
                    {
                        NestingQueueProcessor.Enqueue(m_processor.currentResults
                            , DentalData.Config.ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex);
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", ex), false);
                    }
                }

                if (m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0)
                { 
                    AskForDeleteSuperfluousFiles();
                }

                if (ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts && saveScene)
                {
                    // Only runs when auto-save is configured and results were produced above.
                    await AutoSaveScene();
                }
                {
                    // Auto-accept is deferred to Input priority and checks the state again when it
                    // executes, because the user may have cancelled or started a new run in
                    // between.
                    if (askForSaveScene && this._AutoAcceptOnFinish == true && this.AcceptEnabled)
                    {
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (m_processor != null && !Terminated && !IsRunning && this.AcceptEnabled)
                            {
                                Terminated = true;
                            }
                        }), DispatcherPriority.Input);

                    }
                }
            }
        }

        bool _SLMProblemShowPanelIfRequiredCalledOnce = false;

        /// <summary>
        /// Stops itself when the control has lost its timer or processor, and when nothing is busy
        /// any more (then it also refreshes the buttons once). Otherwise it maps the watchdog's
        /// zero-based step indices onto 1-based bar values, clamped to the bar range.
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
            if (this.m_Timer == null || this.m_processor == null)
            {
                var timer = sender as DispatcherTimer;
                if (timer != null && timer.IsEnabled)
                {
                    timer.Stop();
                }
                return;
            }

            var isAsyncBusy = m_processor.IsRunning || (this.AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunningGUIState);

            if (!isAsyncBusy)
            {
                m_Timer.Stop();
                updateButtonState();
                return;
            }
            AsyncOperationWatchDog wd = m_processor.WatchDog;
            if (wd != null)
            {
                // Example: MainStepCount 3 and ProgressMainStep 1 give a maximum of 4 and a value
                // of 2. MainStepCount 0 gives a maximum of 1, which is turned into 0, and the
                // value is clamped to that 0.
                int mainSteps = wd.MainStepCount + 1;
                int mainStep = wd.ProgressMainStep + 1;
                if (mainSteps <= 1) mainSteps = 0;
                if (mainStep > mainSteps)
                {
                    mainStep = mainSteps;
                }
                else if (mainStep < 1)
                {
                    mainStep = 0;
                }
                // A negative or maximal sub-step count means the length is unknown, so the
                // sub-step bars switch to indeterminate. updateButtonState turns that off again
                // when idle.
                if (wd.SubStepCount < 0 || wd.SubStepCount >= Int32.MaxValue)
                {
                    progressBar2.IsIndeterminate = true;
                    progressBar4.IsIndeterminate = true;
                }
                else
                {
                    int subSteps = wd.SubStepCount + 1;
                    int subStep = wd.ProgressSubStep + 1;
                    if (subSteps <= 1) subSteps = 0;
                    if (subStep > subSteps)
                    {
                        subStep = subSteps;
                    }
                    else if (subStep < 1)
                    {
                        subStep = 0;
                    }
                    // While the timer runs the minimum is -1, so step 0 already shows a small
                    // filled part instead of an empty bar.
                    progressBar4.Minimum = m_Timer == null || !m_Timer.IsEnabled ? 0 : -1;
                    progressBar4.Maximum = subSteps;
                    progressBar4.Value = subStep;

                    progressBar2.Minimum = m_Timer == null || !m_Timer.IsEnabled ? 0 : -1;
                    progressBar2.Maximum = subSteps;
                    progressBar2.Value = subStep;
                }
                // Blue/orange marks milling mode; cyan/red marks the print (SLM) mode.
                if (m_processor == null || ((MergePartsProcessor)m_processor).MergeMeshesForMilling)
                {
                    progressBar1.Foreground = new SolidColorBrush(Colors.Blue);
                    progressBar2.Foreground = new SolidColorBrush(Colors.Orange);
                    progressBar3.Foreground = new SolidColorBrush(Colors.Blue);
                    progressBar4.Foreground = new SolidColorBrush(Colors.Orange);
                }
                else
                {
                    progressBar1.Foreground = new SolidColorBrush(Colors.Cyan);
                    progressBar2.Foreground = new SolidColorBrush(Colors.Red);
                    progressBar3.Foreground = new SolidColorBrush(Colors.Cyan);
                    progressBar4.Foreground = new SolidColorBrush(Colors.Red);
                }

                progressBar1.Minimum = m_Timer == null || !m_Timer.IsEnabled ? 0 : -1;
                progressBar1.Maximum = mainSteps;
                progressBar1.Value = mainStep;

                progressBar3.Minimum = m_Timer == null || !m_Timer.IsEnabled ? 0 : -1;
                progressBar3.Maximum = mainSteps;
                progressBar3.Value = mainStep;

                progressBar1.InvalidateVisual();
                progressBar2.InvalidateVisual();
                progressBar3.InvalidateVisual();
                progressBar4.InvalidateVisual();
            }
        }

        /// <summary>
        /// Creates a Timer to update the progress bars and starts the merge if required.
        /// </summary>
        public override async Task PrepareControlActionAsync()
        {
            // Stops quietly when the project directory is not writable; a
            // StopProcessorControlWithoutErrorException ends the control without an error report.
            if (this.GetJaw() != null && !DentalBaseDotNet.Viewer.CustomerDisableOutputWriting && !this.GetJaw().ProjectDirSetCurrentDirectoryToCheckWriteAccess(true)) throw new StopProcessorControlWithoutErrorException();
            if (m_processor == null) return;
            // When the confidential-file check applies and a merged monoblock could not be saved,
            // the user chooses between generating anyway and cancelling.
            if (!DentalBaseDotNet.Viewer.CustomerDisableOutputWriting && DentalData.Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockShowMessageBoxCSD)
            {
                bool? closedFilePresent = DentalProcessors.ProstheticMergeToMonoblockProcessor.IsProstheticMonoblockNotPossibleToBeSavedDueToConfidentialFileRestrictions(m_processor.ApplicableTeeth);

                if (closedFilePresent == true)
                {
                    // Collects the distinct display names of the affected tooth-set settings for
                    // the message, or shows "?" when none has a name.
                    List<string> settings = m_processor.GetAllPartsForInput(false)
                        .Where(tp => tp.PartType == DentalData.ToothPartType.SetSuperstructure)
                        .Where(tp => DentalProcessors.ProstheticMergeToMonoblockProcessor.IsProstheticMonoblockNotPossibleToBeSavedDueToConfidentialFileRestrictions(tp.Teeth) == true)
                        .Select(tp=>tp.GetMeshData_String("ProstheticToothSetNameForDisplay"))
                        .Where(s=>!string.IsNullOrWhiteSpace(s))
                        .Distinct().ToList();

                    string title = ConfigBase.Translation["FullDentureMonoblockClosedFileFormatStopMessageBox.Title"];
                    string message = ConfigBase.Translation.StringFormat("FullDentureMonoblockClosedFileFormatStopMessageBox", 
                        (settings.Count>0
                             ? String.Join(",", settings)
                             : "?"));

                    int result = DentalConfig.MultiMessageBox.Show(
                        title,
                        message,
                        Window.GetWindow(this), MessageBoxImage.Hand, "FullDentureMonoblockClosedFileFormatStopMessageBox.GenerateAnyways", "FullDentureMonoblockClosedFileFormatStopMessageBox.Cancel");

                    // Only the first button (index 0) continues; a negative result or the cancel
                    // button stops. In the wizard the input parts are first marked as skipped by
                    // the user.
                    if (result < 0 || result >= 1)
                    {
                        if (this.IsInsideWizard)
                        {
                            foreach (DentalData.ToothPart p in m_processor.GetAllPartsForInput(false))
                            {
                                if (p.PartType == ToothPartType.SetSuperstructure || p.PartType == ToothPartType.SetSuperstructureDetailedArea || p.PartType == ToothPartType.Backside || p.PartType == ToothPartType.ConnectorSpace)
                                {
                                    p.SetMeshData_Int("ProstheticMergeToMonoblockSkippedByUser", 1);
                                }
                            }
                        }
                        throw new StopProcessorControlWithoutErrorException();
                    }
                }
            }

            // Extends the applicable teeth with connected teeth before any check reads the tooth
            // list.
            m_processor.AddPossiblyApplicableConnectedTeeth();

            // In the wizard the merge-now option is preselected, the mode selection is shown and
            // the next-step button group is hidden until a result exists.
            if (this.IsInsideWizard)
            {
                rbProstheticMonoblockWizardMergeTryInNowButton.IsChecked = true;
                this.ModeSelectionControls.Visibility = Visibility.Visible;
                btnGroup.Visibility = Visibility.Collapsed;
            }

            if (ApplicationSettings.MinThicknessShowWarningOnRemainingError)
            {
                string messages = "";
                using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
                {
                    // Input and modifiable parts are combined without duplicates, and each part
                    // with a stored remaining min-thickness error adds one line when that error is
                    // above the threshold.
                    foreach (DentalData.ToothPart p in Enumerable.Union(m_processor.GetAllPartsForInput(false), m_processor.GetAllPartsToModify(false)).Distinct())
                    {
                        Nullable<double> remainingError = p.GetMeshData_Double("MinThicknessLastAssureThicknessRemainingError");
                        if (remainingError != null)
                        {
                            string message = DentalProcessors.MinThicknessMarkerMaker.GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(p);
                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                messages += message + System.Environment.NewLine;
                            }
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(messages))
                {
                    ErrorReporting.AddSessionEvent("RemainingMinThicknessViolationOccuredInMerge: " + messages);
                    // In AutoRun with crash reporting the violation becomes a processor exception
                    // instead of a dialog.
                    if (ApplicationSettings.AutoRun && ApplicationSettings.AutoRunReportProcessorExceptionsAsCrashReports)
                    {
                        throw new ToothProcessorException("RemainingMinThicknessViolationOccuredInMerge: " + messages, true);
                    }
                    bool isHardblock = ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlock;
                    MessageBoxResult result = SolverenMessageBox.Show(
                        messages,
                        ConfigBase.Translation["RemainingMinThicknessViolationOccuredInMerge"],
                        isHardblock ? MessageBoxButton.OK : MessageBoxButton.OKCancel,
                        isHardblock ? MessageBoxImage.Error : MessageBoxImage.Warning
                        );
                    // A hard block stops on OK as well; in warning mode only Cancel stops, and OK
                    // is logged as an ignored violation.
                    if (result == MessageBoxResult.Cancel || isHardblock)
                    {
                        throw new StopProcessorControlWithoutErrorException();
                    }

                    ErrorReporting.AddSessionEvent("AssureMinimumThicknessRemaingErrorIgnored(" + messages.Replace(System.Environment.NewLine, "") + ")");
                }
            }

            // A bridge whose insertion direction fails the milling check stops the control; the
            // called method shows the error itself.
            bool bridgeSizeAndConnectorAreaOfConstraints = DentalProcessors.ConnectorProcessor.CheckBridgeInsertionDirectionForMillingAndShowError(ToothSorter.FindBridges(m_processor.ApplicableTeeth));
            if (!bridgeSizeAndConnectorAreaOfConstraints) throw new StopProcessorControlWithoutErrorException();

            if (DentalProcessors.ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count() > 0)
            {
                bool joinParts = this.GetJaw().AllPartsOfTypes(ToothPartTypeCollection.WaxupsReducedFirst).Count > 0;
                bool allTeethVirtualGingivaOrConnectors = m_processor.ApplicableTeeth.Any(t => t.GetPartsOfTypes(new ToothPartTypeCollection(ToothPartType.SetVirtualGingiva, ToothPartType.SetConnector)).Count>0);
                bool alwaysUseSamplingCheck = ApplicationSettings.BridgeConstraintsAlwaysUseSamplingCheckForMergedMeshes;
                // The connector-size and arc-length check here is skipped when the mesh-based
                // sampling check is used: waxups exist in the jaw, any applicable tooth has
                // virtual gingiva or connector parts, or the setting forces it.
                bool useMeshResult = joinParts || allTeethVirtualGingivaOrConnectors || alwaysUseSamplingCheck;
                if (!useMeshResult)
                {
                    // The check runs outside the wizard, when it is a hard block, or when the jaw
                    // has no connectors. Its result is not used here; the called method reports
                    // invalid bridges itself.
                    if (!this.IsInsideWizard || ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock || this.GetJaw().AllPartsOfType(ToothPartType.Connector).Count==0)
                    {
                        if (ApplicationSettings.BridgeConnectorVisualizeLengths)
                        {
                            ConnectorProcessorControl.VisualizeBridgeLengths(this.GetScene(), DentalProcessors.ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(this.GetJaw().Teeth), this.BridgeLenghtViewerObjects, this.BridgeLengthSplineObjects);
                        }
                        List<ToothList> bridges = DentalProcessors.ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(m_processor.ApplicableTeeth);
                        List<DentalProcessors.ConnectorProcessor.BridgeWithLength> bridgeLengths = new List<DentalProcessors.ConnectorProcessor.BridgeWithLength>();
                        foreach (ToothList bridge in bridges)
                        {
                            bridgeLengths.AddRange(DentalProcessors.ConnectorProcessor.CalculateBridgeLengths(bridge, false));
                        }
                        ConnectorProcessorControl.FindBridgesWithInvalidConstraints(m_processor.ApplicableTeeth, bridgeLengths, true, ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock, false, false);
                    }
                }
            }

            // The undo backup is taken after the checks and before any part is modified, so Reject
            // can restore this state.
            m_processor.UndoActionStoreBackup(false);

            m_processor.UndoActionStoreExtraProcessorsAppliedOfPartsInTeethThatAreNotModifiedParts();

            btnNesting.Visibility = Visibility.Collapsed;

            // Existing SLM-optimized merged parts switch the processor out of milling mode and
            // preselect print mode.
            bool onlySuperstructureForSLM = false;
            foreach (DentalData.ToothPart p in m_processor.GetAllPartsToModify(false))
            {
                if (p.MergedPartIsSLMOptimized == true)
                {
                    m_processor.MergeMeshesForMilling = false;
                    onlySuperstructureForSLM = true;
                }
            }
            if (ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysAllow3DPrintMode)
            {
                if (ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintMode == true)
                {
                    onlySuperstructureForSLM = true;
                }
            }
            bool disableWhenparts3DprintForbidden = false;
            // Per tooth, the material used is the first non-blank of monoblock, gingiva and tooth
            // material; it counts as print material when the configured regex matches it. An
            // invalid regex is reported and treated as no match.
            foreach (var t in m_processor.ApplicableTeeth)
            {
                try
                {
                    bool is3dPrintMaterial = false;
                    if (!string.IsNullOrWhiteSpace(ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintModeMaterialRegex))
                    {
                        string material = t.MaterialProstheticMonoblock;
                        if (string.IsNullOrWhiteSpace(material)) material = t.MaterialProstheticGingiva;
                        if (string.IsNullOrWhiteSpace(material)) material = t.Material;
                        if (!string.IsNullOrWhiteSpace(material))
                        {
                            try
                            {
                                var reg = new System.Text.RegularExpressions.Regex(ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintModeMaterialRegex, System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                                if (reg.Match(material.Trim()).Success) is3dPrintMaterial = true;
                            }
                            catch (Exception ex)
                            {
                                ErrorReporting.HandleException(new Exception($"TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintModeMaterialRegex({ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintModeMaterialRegex})", ex), false);
                            }
                        }
                    }
                    MergePartsSuitableForPrinting forPrint = t.GetConstructionParamAsEnum<MergePartsSuitableForPrinting>(ConstructionParam.MergePartsSuitableForPrinting, MergePartsSuitableForPrinting.Automatic);
                    // Forbidden printing blocks print mode unless the material matches or printing
                    // is always allowed; if print mode is already required this is reported as a
                    // conflict and the loop stops.
                    if (forPrint == MergePartsSuitableForPrinting.Forbidden && !is3dPrintMaterial && !ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysAllow3DPrintMode)
                    {
                        if (this.SLMRequired)
                        {
                            ErrorReporting.HandleException(new Exception("Error: Mismatch between ConstructionParam.MergePartsSuitableForPrinting.Forbidden ans SLMRequired"), false);
                            break;
                        }
                        else
                        {
                            this.SLMimpossible = true;
                            onlySuperstructureForSLM = false;
                            disableWhenparts3DprintForbidden = true;
                        }
                    }
                    else if (forPrint == MergePartsSuitableForPrinting.SLM || (ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysPrefer3DPrintMode ?? is3dPrintMaterial))
                    {
                        onlySuperstructureForSLM = true;
                    }
                    else if (forPrint == MergePartsSuitableForPrinting.RemainMonoblock)
                    {
                        onlySuperstructureForSLM = true;
                        this.SLMRequired = true;
                    }
                }
                catch{ }
            }

            this.AcceptEnabled = false;

            // The SLMimpossible value from the loop is discarded here; from now on it depends only
            // on the always-allow setting below, while disableWhenparts3DprintForbidden keeps the
            // loop's result.
            this.SLMimpossible = false;

            if (m_processor != null && !ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAlwaysAllow3DPrintMode)
            {
                this.SLMimpossible = true;
                disableWhenparts3DprintForbidden = true;
            }
            // Tooth-to-tooth connectors can only be produced in print mode, so SLM becomes
            // required.
            if (((MergePartsProcessor)m_processor).ContainsToothToToothConnectors)
            {
                this.SLMRequired = true;
            }
           
            // Print mode not allowed: the checkbox is disabled and unchecked, the handler is run
            // directly with the events detached so it runs once, and milling mode is forced.
            // Removing each handler before adding it again keeps a single subscription.
            if (this.SLMimpossible || disableWhenparts3DprintForbidden)
            {
                if (this.SLMRequired && disableWhenparts3DprintForbidden)
                {
                    ErrorReporting.AddSessionEvent("MergePartsSLMParameterConflictForbiddenByConstructionParam");
                    SolverenMessageBox.Show(ConfigBase.Translation["MergePartsSLMParameterConflictForbiddenByConstructionParam"], this.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                this.checkBoxForSLM.IsEnabled = false;
                this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.IsChecked = false;
                await this.HandleCheckBoxForSLM_changed(this.checkBoxForSLM);
                this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.Checked += checkBoxForSLM_changed;
                this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.Unchecked += checkBoxForSLM_changed;
                m_processor.MergeMeshesForMilling = true;
            }
            else if (this.SLMRequired || onlySuperstructureForSLM)
            {
                this.checkBoxForSLM.IsEnabled = !this.SLMRequired;
                this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.IsChecked = true;
                await this.HandleCheckBoxForSLM_changed(this.checkBoxForSLM);
                this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.Checked += checkBoxForSLM_changed;
                this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                this.checkBoxForSLM.Unchecked += checkBoxForSLM_changed;
                if (m_processor.MergeMeshesForMilling)
                {
                    // ClearExisting asks unconditionally when not required and only for
                    // freeform-edited parts otherwise. A null result (nothing to clear) falls back
                    // to whether no modifiable parts exist; true switches to print mode, while a
                    // declined clear unchecks the checkbox again.
                    if (this.ClearExisting(this.SLMRequired ? false : new bool?()) ?? !m_processor.GetAllPartsToModify(false).Any())
                    {
                        if (m_processor == null) return;
                        m_processor.MergeMeshesForMilling = false;
                    }
                    else
                    {
                        if (m_processor == null) return;
                        this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.IsChecked = false;
                        await this.HandleCheckBoxForSLM_changed(this.checkBoxForSLM);
                        this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.Checked += checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked += checkBoxForSLM_changed;
                    }
                }
            }
            else
            {
                this.checkBoxForSLM.IsEnabled = true;
            }

            // Remembered so the auto-start below can avoid a second merge when merged parts
            // already exist and the processor is flagged not to merge again.
            m_MergingExistedBefore = m_processor != null && m_processor.GetAllPartsToModify(false).FirstOrDefault() != null;


            if (this.IsInsideWizard)
            {
                // The wizard checkbox mirrors the state chosen for the main SLM checkbox.
                this.checkBoxForSLMWizard.IsEnabled = this.checkBoxForSLM.IsEnabled;
                this.checkBoxForSLMWizard.IsChecked = this.checkBoxForSLM.IsChecked;
                this.checkBoxForSLMWizard.Visibility = Visibility.Visible;
            }
            else
            {
                this.checkBoxForSLMWizard.Visibility = Visibility.Collapsed;
            }


            this.m_ToothPartsSetToInvisible = null;

            // Visibility flags are saved before the defaults are applied, so they can be restored
            // later.
            SaveVisibilityFlags();
            ApplyDefaultVisibilites();


            updateButtonState();


            m_Timer = new DispatcherTimer();
            m_Timer.Tick += m_Timer_Tick;

            // Removing the handler before adding it keeps a single subscription when prepare runs
            // again after a reattach.
            m_processor.MergePartsProcessorStopped -= m_processor_MergePartsProcessorStopped;
            m_processor.MergePartsProcessorStopped += m_processor_MergePartsProcessorStopped;

            // Bad preform intrusions block merging by disabling Start.
            if (DentalProcessors.CorrectPlacementProcessor.FindBadPreformIntrusions(m_processor.ApplicableTeeth, true))
            {
                this.buttonStart.IsEnabled = false;
            }

            if (this.GetJaw().AllPartsOfType(DentalData.ToothPartType.Antagonist).Count > 0 && this.m_DistanceToAntagonistVisualizationLock == null && this.GetJaw().ArticulatorResults!=null && this.GetJaw().ArticulatorResults.Values != null)
            {
                this.m_DistanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
            }

            // Auto-start happens only when Start is enabled and either nothing was merged before
            // or the processor is not flagged against merging again. In the wizard it also needs
            // the merge-now option and the auto-start setting.
            if (this.buttonStart.IsEnabled && (!m_MergingExistedBefore || !(this.m_processor.DoNotMergeAgainWhenProcessorIsReattached ?? false)))
            {
                if (!this.IsInsideWizard || ((rbProstheticMonoblockWizardMergeTryInNowButton.IsChecked ?? false) && ApplicationSettings.TotalProsthesisAllowMergeToMonoblockInWizardAlwaysAutoStart))
                {
                    await this.Start();
                }
                if (this.m_processor == null) return;
            }
            else
            {
                // Without a new merge, existing SLM parts are checked for holes and geometry
                // errors instead.
                SLMProblemShowPanelIfRequired();
            }
            UpdateNestingButton();

            // From here on, SLM checkbox changes may clear and restart the merge.
            this._prepareControlActionFinished = true;
            m_processor.m_SupraStructureAllowedForTheseParts = null;
            if (this.IsInsideWizard && rbProstheticMonoblockWizardMergeTryInNowButton.Visibility == Visibility.Visible)
            {
                this.updateContinueSelectionControlsVisibility();
                this.updateButtonState();
            }
        }

        /// <summary>
        /// Returns null when auto-save is off, the checkbox is not visible and checked, there is no
        /// window or jaw, or auto-save finds the scene unchanged (a null NeedSaveScene counts as
        /// changed). Otherwise it returns the save result, and a successful save suppresses the
        /// save-scene prompt.
        /// </summary>
        async Task<bool?> AutoSaveScene()
        {
            DentalCADWindow window = this.DentalCADWindow as DentalCADWindow;
            Jaw jaw = this.GetJaw();

            if (DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts
                || (this.cbSaveScene.Visibility == Visibility.Visible && this.cbSaveScene.IsChecked == true))
            {
                if (window != null && jaw != null)
                {
                    if (DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
                    {
                        if(!(jaw.NeedSaveScene ?? true))
                        {
                            return null;
                        }
                    }
                    
                    var result = await this.AutoSaveSceneToProjectDirForProcessorAsync(false, true, null);

                    if (result ?? false)
                    {
                        this.DisableSaveScenePrompt = true;
                    }
                    return (result);
                }
            }
            return (null);
        }

        /// <summary>
        /// Three results: false when the stand-alone nesting program could not be started, true
        /// when the software should close after this step, and null when the next processor is
        /// overridden to NestingProcessor. AcceptAsync treats null as an accept.
        /// </summary>
        public static bool? ProceedToProduction(IProcessorControl ctrl)
        {
            if (DentalData.Config.ApplicationSettings.MergePartsShowProceedToProductionRunStandAloneNesting)
            {
                if (!RunStandAloneNestingExecutable(ctrl))
                {
                    return false;
                }
                ctrl.CloseSoftwareAfterThisProcessor = true;
                return (true);
            }
            else
            {
                if (DentalProcessors.DentalProcessorDLL.NestingSupported)
                {
                    ctrl.NextProcessorOverride = typeof(NestingProcessor);
                    return null;
                }
                else
                {
                    ctrl.CloseSoftwareAfterThisProcessor = true;
                    return true;
                } 
            }
        }

        /// <summary>
        /// Needs a processor, a jaw and at least one modified part suitable for nesting; a null
        /// ProceedToProduction setting falls back to whether nesting is supported.
        /// </summary>
        public static bool IsProceedToProductionPossible(IProcessorControl ctrl)
        {
            if (ctrl.Processor == null || ctrl.GetJaw() == null) return false;
            bool hasParts = NestingProcessor.FindPossiblePartsForNesting(ctrl.Processor.Teeth, ctrl.Processor.GetModifiedParts()).Count > 0;

            if (!hasParts || !(DentalData.Config.ApplicationSettings.MergePartsShowProceedToProduction ?? DentalProcessors.DentalProcessorDLL.NestingSupported))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the executable (a default name when the setting is blank, relative to the
        /// startup path when not rooted) and replaces %ci in the arguments with the quoted
        /// construction info file name. It starts the program through the shell in its own folder
        /// or the project folder, and reports every failure in a message box and returns false.
        /// </summary>
        static bool RunStandAloneNestingExecutable(IProcessorControl ctrl)
        {
            string nestingexe = DentalData.Config.ApplicationSettings.MergePartsProceedToProductionRunStandAloneNestingExecutable;
            try
            {
                if (string.IsNullOrWhiteSpace(nestingexe)) nestingexe = "Nesting.exe";
                if (!Path.IsPathRooted(nestingexe)) nestingexe = Path.Combine(System.Windows.Forms.Application.StartupPath, nestingexe);

                if (!System.IO.File.Exists(nestingexe))
                {
                    DentalConfig.SolverenMessageBox.Show("Missing file MergePartsProceedToProductionRunStandAloneNestingExecutable: " + nestingexe, ctrl.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                Process process = new Process();
                process.StartInfo.FileName = nestingexe;
                string args = DentalData.Config.ApplicationSettings.MergePartsProceedToProductionRunStandAloneNestingExecutableArguments;
                if (args == null) args = "";
                args = args.Replace("%ci", "\"" + DentalData.ConstructionInfoFileWriter.GetConstructionInfoFileNameByType(ctrl.GetJaw(), DentalData.ConstructionInfoFileWriter.InfoType.Basic) + "\"");

                process.StartInfo.Arguments = args;
                process.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(nestingexe));

                // The project folder replaces the executable's folder only when it exists; errors
                // reading it keep the executable's folder.
                if (DentalData.Config.ApplicationSettings.MergePartsProceedToProductionRunStandAloneNestingExecutableUsingProjectDirAsWorkingDirectory)
                {
                    try
                    {
                        string projectDir = ctrl.GetJaw().ProjectDir;
                        if (System.IO.Directory.Exists(projectDir))
                        {
                            process.StartInfo.WorkingDirectory = projectDir;
                        }
                    }
                    catch (Exception) { }
                }
                Trace.WriteLine("Executing Prodocution-exe=" + nestingexe + " in " + process.StartInfo.WorkingDirectory + " with args=" + args);
                process.StartInfo.ErrorDialog = true;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.WindowStyle = DentalData.Config.ApplicationSettings.MergePartsProceedToProductionRunStandAloneNestingExecutableRunMinimized ? ProcessWindowStyle.Minimized : ProcessWindowStyle.Normal;
                // Process.Start returns false when no new process was started, which is treated as
                // a failure as well.
                if (!process.Start())
                {
                    DentalConfig.SolverenMessageBox.Show("Error running StandAlone-Nesting: " + nestingexe, ctrl.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                DentalConfig.SolverenMessageBox.Show("Error running StandAlone-Nesting: " + nestingexe + Environment.NewLine + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex), ctrl.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Returning false keeps the control open. In the wizard, merge-now with a missing
        /// monoblock first runs the merge and auto-accepts later; otherwise the method cancels a
        /// running merge, handles the production blank check, visibility, skip markers and scene
        /// saving, and finally routes according to NextStep.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            bool continueWithout = false;
            if (this.IsInsideWizard && rbProstheticMonoblockWizardContinueWithout.Visibility == Visibility.Visible)
            {
                if (rbProstheticMonoblockWizardContinueWithout.IsChecked ?? false)
                {
                    continueWithout = true;
                }
                else if (rbProstheticMonoblockWizardMergeTryInNowButton.IsChecked ?? false)
                {
                    bool mergeMissing = false;
                    foreach (DentalData.Tooth t in m_processor.ApplicableTeeth)
                    {
                        // Example: a tooth with a detailed area and a superstructure but no
                        // ProstheticMonoblock counts as missing a merge, so the merge is started,
                        // Accept returns false and the result handler accepts once the run
                        // finishes.
                        if (t[ToothPartType.SetSuperstructureDetailedArea] != null
                            && (t[ToothPartType.SetSuperstructure] != null || t[ToothPartType.Backside] != null)
                            && t[ToothPartType.ProstheticMonoblock] == null)
                        {
                            mergeMissing = true;
                            break;
                        }
                    }
                    if (mergeMissing && this.NextStep != NextStepOption.Expert)
                    {
                        this._AutoAcceptOnFinish = true;
                        SolverenNotification.Show("PleaseWaitUntilTheOperationFinishes", this.Title, MessageBoxImage.Asterisk, true);
                        if (!this.IsRunning)
                        {
                            this.buttonStart_Click(null, null);
                        }
                        return false;
                    }
                }
            }

            if (m_processor != null && m_processor.IsRunning)
            {
                this.buttonCancel_Click(null, null);
                // Cancelling can dispose the control; in that case the accept is treated as done.
                if (this.m_processor == null) return true;
            }

            // In AutoRun the SLM problem check runs once before accepting, in case no merge result
            // triggered it.
            if (ApplicationSettings.AutoRun && !this._SLMProblemShowPanelIfRequiredCalledOnce)
            {
                SLMProblemShowPanelIfRequired();
            }

            // False means the user cancelled the production blank control; null (not shown) and
            // true let the accept continue.
            if (!(ShowProductionBlankProcessorControlIfRequired(false) ?? true))
            {
                return false;
            }

            // Situation, gingiva and model parts are made visible for the next step, with their
            // flags recorded through SaveVisibilityFlag before being changed.
            foreach (DentalData.ToothPart p in m_processor.ApplicableTeeth[0].Jaw.AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Situation, ToothPartType.SituationGingiva, ToothPartType.Gingiva, ToothPartType.Model)))
            {
                this.SaveVisibilityFlag(p, false);
                p.Visible = true;
            }

            // Only removal was done and a merge is still possible, so the user must confirm
            // leaving without merged models.
            if (this.removeButtonClicked && this.buttonStart.IsEnabled && !continueWithout)
            {
                MessageBoxResult result = SolverenMessageBox.Show(ConfigBase.Translation["MergeParts.OnlyRemoveClicked"], ConfigBase.Translation["MergeParts.SureToClearAllMergedModelsQuestion"], MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }

            if (this.IsInsideWizard)
            {
                foreach (DentalData.ToothPart p in m_processor.GetAllPartsForInput(false))
                {
                    if (p.PartType == ToothPartType.SetSuperstructure || p.PartType == ToothPartType.SetSuperstructureDetailedArea || p.PartType == ToothPartType.Backside)
                    {
                        // The skip marker is written as 1 or 0 on every input superstructure,
                        // detailed area and backside part, so a later step can tell whether the
                        // merge was skipped deliberately.
                        p.SetMeshData_Int("ProstheticMergeToMonoblockSkippedByUser", continueWithout ? 1 : 0);
                    }
                }
            }

            if (!_forcedTermination)
            {
                m_processor.DoNotMergeAgainWhenProcessorIsReattached = false;
            }

            if (this.IsInControlHostDialog) return true;

            if (continueWithout) return true;

            if (!_forcedTermination)
            {
                // A failed or cancelled save (false) keeps the control open; null means nothing
                // needed saving.
                bool? saved = await this.AutoSaveScene();
                if (!(saved ?? true)) return false;
            }

            if (this.cbSaveScene.Visibility == Visibility.Visible)
            {
                this.DisableSaveScenePrompt = true;
            }

            if (_forcedTermination)
            {
                return true;
            }
            NextStepOption nextStep = this.NextStep;
            switch (nextStep)
            {
                case NextStepOption.ContinueInWizard:
                    this.CloseSoftwareAfterThisProcessor = false;
                    this.NextProcessorOverride = null;
                    return (true);
                case NextStepOption.Done:
                    this.CloseSoftwareAfterThisProcessor = true;
                    return (true);
                case NextStepOption.Production:
                    // Production marks the processor so a reattach does not merge again, then
                    // ProceedToProduction decides; its null result counts as an accept.
                    m_processor.DoNotMergeAgainWhenProcessorIsReattached = true;
                    bool? proceedToProdution = ProceedToProduction(this);
                    if(proceedToProdution == null)
                    {
                        return (true);
                    }
                    return proceedToProdution.Value;
                    
                case NextStepOption.Continue:

                    // Continue leads to freeform editing of the merged parts, which needs
                    // print-mode results.
                    this.NextProcessorOverride = typeof(DentalProcessors.FreeformMergedProcessor);

                    // A checked or indeterminate SLM box with merged parts is ready; an unchecked
                    // box is checked and its handler clears and re-merges in print mode; a checked
                    // box without merged parts starts a merge. A cancelled re-merge keeps the
                    // control open.
                    if (this.checkBoxForSLM.IsChecked != false && this.HasMergedParts)
                    {
                        return (true);
                    }
                    if (this.checkBoxForSLM.IsChecked == false)
                    {
                        this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.IsChecked = true;
                        var SLMFlagChanged = await this.HandleCheckBoxForSLM_changed(this.checkBoxForSLM);
                        this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.Checked += checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked += checkBoxForSLM_changed;
                        if (SLMFlagChanged == RetVal.Cancel)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var result = await this.Start();

                        if (result == RetVal.Cancel)
                        {
                            return false;
                        }
                    }

                    return (true);
                case NextStepOption.Expert:
                    // With the setting, Expert mode closes without accepting or rejecting and
                    // aborts the wizard after this processor.
                    if(DentalData.Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockShowExpertModeButtonAbortResults)
                    {
                        DefautAcceptOrRejectActionOnClose = false;
                        this.AbortWizardAfterThisProcessor = true;
                    }
                    SolverenNotification.Show("ExpertModeHelp", "ExpertMode", false);
                    return (true);
                default:
                    break;
            }
            return (true);
        }

        /// <summary>
        /// Stops any auto-accept, cancels a running merge, undoes the processor's changes and
        /// restores the saved visibility flags; it always allows closing.
        /// </summary>
        public override bool Reject()
        {
            if (this._AutoAcceptOnFinish.HasValue)
            {
                this._AutoAcceptOnFinish = false;
            }

            if (m_processor != null)
            {
                if (m_processor.IsRunning)
                {
                    this.buttonCancel_Click(null, null);
                    if (m_processor == null) return true;
                }
                ((DentalHelperLib.IProcessor)this.m_processor).UndoAction();
            }
            RestoreVisibilityFlags();

            return true;
        }


        bool m_MergingExistedBefore = false;
        DentalBaseDotNet.Viewer.ContextMenusDisabledLock m_ContextMenusDisabledLock = null;

        /// <summary>
        /// Bound to show the file list; false while the list is not created yet.
        /// </summary>
        public bool DragFileListNotEmpty
        {
            get
            {
                if (dragFileList == null) return false;
                return (this.dragFileList.FileListNotEmpty);
            }
        }

        /// <summary>
        /// Central state refresh called after most actions. Busy means the processor is running, a
        /// threadless prepare is running or the async helper is in its running GUI state.
        /// </summary>
        private void updateButtonState()
        {
            if (m_processor == null) return;
            var isAsyncBusy = m_processor.IsRunning || (IsPrepareActionRunWithoutThreadRunning ?? false) || (this.AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunningGUIState);

            this.IsRunning = isAsyncBusy;
            if (isAsyncBusy == false && m_Timer != null)
            {
                m_Timer.Stop();
            }
            // When idle the bars are reset to empty; while busy their minimum is -1 and the value
            // is kept at 0 or above so progress starts visibly.
            if (isAsyncBusy == false)
            {
                progressBar1.IsIndeterminate = false;
                progressBar2.IsIndeterminate = false;
                progressBar3.IsIndeterminate = false;
                progressBar4.IsIndeterminate = false;
                progressBar1.Minimum = 0;
                progressBar2.Minimum = 0;
                progressBar3.Minimum = 0;
                progressBar4.Minimum = 0;
                progressBar1.Value = 0;
                progressBar2.Value = 0;
                progressBar3.Value = 0;
                progressBar4.Value = 0;
            }
            else
            {
                progressBar1.Minimum = -1;
                progressBar2.Minimum = -1;
                progressBar3.Minimum = -1;
                progressBar4.Minimum = -1;

                progressBar1.Value = Math.Max(progressBar1.Value, 0);
                progressBar2.Value = Math.Max(progressBar2.Value, 0);
                progressBar3.Value = Math.Max(progressBar3.Value, 0);
                progressBar4.Value = Math.Max(progressBar4.Value, 0);
            }

            if (!isAsyncBusy)
            {
                // HasMergedParts uses GetAllPartsToModify(true) while the clear button uses
                // GetAllPartsToModify(false); both are forced off while busy.
                this.HasMergedParts = m_processor.GetAllPartsToModify(true).FirstOrDefault() == null ? false : true;
                this.buttonClearExisting.IsEnabled = m_processor.GetAllPartsToModify(false).Any();
            }
            else
            {
                this.HasMergedParts = false;
                this.buttonClearExisting.IsEnabled = false;
            }

            progressBar1.InvalidateVisual();
            progressBar2.InvalidateVisual();
            progressBar3.InvalidateVisual();
            progressBar4.InvalidateVisual();

            // Example: idle, no merged parts, but parts were just removed and m_errorOccured is
            // null, so Accept is enabled; any error keeps it disabled.
            this.AcceptEnabled = (!isAsyncBusy && (HasMergedParts || removeButtonClicked) && m_errorOccured != true);


            if (isAsyncBusy)
            {
                // Scene context menus are locked while busy and unlocked when idle, so the scene
                // cannot be edited under a running merge.
                if (m_ContextMenusDisabledLock == null)
                {
                    m_ContextMenusDisabledLock = this.GetScene().GetContextMenusDisabledLock();
                }
            }
            else
            {
                // In the wizard, a visible continue-without option keeps Accept enabled even
                // without merged parts or after an error.
                if (this.IsInsideWizard && rbProstheticMonoblockWizardContinueWithout.Visibility == Visibility.Visible)
                {
                    this.AcceptEnabled = true;
                }
                if (m_ContextMenusDisabledLock != null)
                {
                    m_ContextMenusDisabledLock.Dispose();
                    m_ContextMenusDisabledLock = null;
                }
            }


            if (!isAsyncBusy)
            {
                _isMergeFinished = true;

                if (this.IsInsideWizard)
                {
                    this.updateContinueSelectionControlsVisibility();
                }
                UpdateNestingButton();

                if (m_errorOccured == true)
                {
                    if (this.IsInsideWizard && tiNextStep != null && tiNextStep.IsSelected)
                    {
                        tiSavedFiles.IsSelected = true;
                    }
                }

                // The antagonist distance display is only kept while merging.
                if (m_DistanceToAntagonistVisualizationLock != null)
                {
                    m_DistanceToAntagonistVisualizationLock.Dispose();
                    m_DistanceToAntagonistVisualizationLock = null;
                }
            }
        }

        private void tp_OnVisibilityChanged(DentalBaseDotNet.ViewerObject obj)
        {
            if (m_processor != null && obj != null && !obj.IsDisposedViewerObject)
            {
                bool visibility = obj.Visible;
            }
        }


        /// <summary>
        /// Asks: do you want to delete superfluous files
        /// </summary>
        private void AskForDeleteSuperfluousFiles()
        {
            // Without applicable teeth there is no jaw or project to search, so nothing is asked.
            if (m_processor == null || m_processor.ApplicableTeeth == null || m_processor.ApplicableTeeth.Count < 1) return;

            List<string> deletedFilesPaths = new List<string>();
            DentalData.Jaw jaw = m_processor.ApplicableTeeth[0].Jaw;
            foreach (DentalData.Tooth tooth in m_processor.ApplicableTeeth)
            {
                string filter;

                //Check for Reconstruction-Fragments
                filter = DentalData.Config.ApplicationSettings.FilenameTemplate;
                // Only the file-name part of the template is used as a directory search pattern.
                // Example: "%p_%n_%t" with project P, tooth 11 and marker M becomes "P_*11*_*M".
                // %tc is replaced before %t, so the colour placeholder is not broken by the %t
                // replacement.
                if (filter.Contains("\\"))
                {
                    filter = filter.Substring(filter.LastIndexOf("\\") + 1);
                }
                filter = filter.Replace("%p", jaw.ProjectName);
                filter = filter.Replace("%n", "*" + tooth.ToothNumber + "*");
                filter = filter.Replace("%tc", String.IsNullOrEmpty(tooth.ToothColor) ? "" : tooth.ToothColor);
                filter = filter.Replace("%t", "*" + DentalData.Config.ApplicationSettings.ReconstructionFilenameMarker);
                filter = filter.Replace("%x", tooth.FilenamePrefix);

                foreach (string filepath in System.IO.Directory.GetFiles(jaw.ProjectDir, filter))
                {
                    // Only files whose lower-cased name contains the translated monoblock file
                    // name are considered.
                    if (Path.GetFileName(filepath).ToLowerInvariant().Contains(ConfigBase.Translation["ProstheticMonoblockFilename"]))
                    {
                        bool foundAsCurrentResults = false;
                        if (m_processor.currentResults != null)
                        {
                            // A file stays when any part of the jaw, not only a current result,
                            // uses it (compared case-insensitively); this check only runs when
                            // results exist.
                            foreach (DentalData.ToothPart tp in m_processor.ApplicableTeeth[0].Jaw.AllParts)
                            {
                                if (tp.FileName != null && tp.FileName.ToLowerInvariant() == filepath.ToLowerInvariant())
                                {
                                    foundAsCurrentResults = true;
                                    break;
                                }
                            }

                        }
                        if (!foundAsCurrentResults)
                        {
                            if (!deletedFilesPaths.Contains(filepath)) deletedFilesPaths.Add(filepath);
                        }
                    }
                }
            }

            if (deletedFilesPaths.Count > 0)
            {
                // Files recorded in previouslySavedFiles are deleted too but not listed.
                // Output-disabled results are appended as a separate note, with a confidentiality
                // remark when any of them is confidential and crypto-only.
                string message = "\n";
                foreach (string filepath in deletedFilesPaths)
                {
                    if (!previouslySavedFiles.Contains(filepath))
                    {
                        message += Path.GetFileName(filepath) + "\n";
                    }
                }
                if (m_processor.currentResults != null)
                {
                    List<ToothPart> outputDisabledParts = m_processor.currentResults.Where(p=>p.FileName != null && p.FileName.ToLowerInvariant().EndsWith(DentalData.Config.ApplicationSettings.OutputDisabledFileExtensionMarker.ToLowerInvariant())).ToList();
                    if (outputDisabledParts.Count > 0)
                    {
                        message += ConfigBase.Translation["MergePartsGeneratedSomeFileSuccessfullyButOutputSavingWasDisabled"] + ":" + Environment.NewLine;
                        bool containsConfidential = false;
                        foreach (ToothPart p in outputDisabledParts)
                        {
                            containsConfidential |= p.IsConfidential && p.SaveMeshToFileAllowCryptoOnly;
                            message += ConfigBase.Translation.StringFormat("FullDentureMonoblockGeneratedSuccessfullyWithoutSaving", p.Name) + Environment.NewLine;
                        }
                        if (containsConfidential)
                        {
                            message += Environment.NewLine + Environment.NewLine + ConfigBase.Translation["MergePartsGeneratedSomeFileSuccessfullyButOutputSavingWasDisabledConfidentialRemark"];
                        }
                    }
                }
                // Deletion happens without asking in AutoRun, or when the message holds only
                // whitespace because every file was recorded earlier and there is no note;
                // otherwise the user must answer Yes.
                if (ApplicationSettings.AutoRun || string.IsNullOrWhiteSpace(message) || SolverenMessageBox.Show(ConfigBase.Translation["DeleteSuperfluousReconstructionFilesIntro"] + "\n" + message + "\n" + ConfigBase.Translation["DeleteSuperfluousReconstructionFilesQuestion"], "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    bool someFilesCouldNotBeDeleted = false;

                    // Each file is deleted on its own; a failure only sets the flag, so the
                    // remaining files are still tried.
                    foreach (var filepath in deletedFilesPaths)
                    {
                        try
                        {
                            previouslySavedFiles.Remove(filepath);
                            System.IO.File.Delete(filepath);
                        }
                        catch (Exception) { someFilesCouldNotBeDeleted = true; }
                    }

                    if (someFilesCouldNotBeDeleted)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["SomeFilesCouldNotBeDeleted"]);
                    }
                }
            }
        }

        bool m_ProcessorWasReattached = false;

        /// <summary>
        /// Reattaching runs the full prepare again; a non-null
        /// DoNotMergeAgainWhenProcessorIsReattached marks the processor as one that was accepted
        /// before.
        /// </summary>
        public async override Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            base.ReattachExistingProcessor(processor);

            this.m_processor = processor as DentalProcessors.ProstheticMergeToMonoblockProcessor;
            this.m_ProcessorWasReattached = this.m_processor.DoNotMergeAgainWhenProcessorIsReattached != null;

            await this.PrepareControlActionAsync();
        }



        /// <summary>
        /// Set when ClearExisting actually removed merged parts and reset when a merge starts or
        /// fails; it allows Accept without merged parts and makes AcceptAsync ask for confirmation.
        /// </summary>
        bool removeButtonClicked = false;
        /// <summary>
        /// Shows all files in m_processor.currentResults in the miniexplorer-filelist
        /// </summary>
        private void ShowSavedParts()
        {
            // Fills the file list from the current results, so m_processor must not be null here.
            this.dragFileList.SetFileList(m_processor.currentResults, false);
            this.RaisePropertyChanged("DragFileListNotEmpty");
            UpdateFileListGroupBoxVisibility(m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Count > 0);

            if (m_processor == null || m_processor.currentResults == null) return;
            foreach (DentalData.ToothPart p in m_processor.currentResults)
            {
                // Records each result file once, by path, when it exists on disk and does not end
                // with the output-disabled marker; I/O errors are ignored.
                if (!previouslySavedFiles.Contains(p.SaveFileName) && !previouslySavedFiles.Contains(p.FileName))
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(p.FileName)
                            && !p.FileName.ToLowerInvariant().EndsWith(DentalData.Config.ApplicationSettings.OutputDisabledFileExtensionMarker.ToLowerInvariant())
                            && System.IO.File.Exists(p.FileName))
                        {
                            previouslySavedFiles.Add(p.FileName);
                        }
                    }
                    catch (Exception) { }
                }
            }

        }


        /// <summary>
        /// With false it shows the parts it hid before and hides the merged parts of the applicable
        /// teeth. With true it keeps visible only the parts of types shown after merging plus the
        /// current results, and records every part it hides.
        /// </summary>
        private void UpdateInvisibleObjects(bool onOff)
        {
            using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
            {

                if (!onOff)
                {
                    if (m_ToothPartsSetToInvisible == null) return;

                    foreach (ToothPart tp in m_ToothPartsSetToInvisible)
                    {
                        this.SaveVisibilityFlag(tp, false);
                        tp.Visible = true;
                    }
                    m_ToothPartsSetToInvisible = null;

                    if (m_processor != null)
                    {
                        foreach (var t in m_processor.ApplicableTeeth)
                        {
                            foreach (var tp in t.GetAllPartsByType(m_processor.GetModifiedParts()))
                            {
                                this.SaveVisibilityFlag(tp, false);
                                tp.Visible = false;
                            }
                        }
                    }
                }
                else
                {
                    // Parts hidden by an earlier call are hidden again and kept in the new list
                    // even if their Visible flag was changed in between.
                    var partsThatWereInvisibleBeforeChange = m_ToothPartsSetToInvisible;
                    m_ToothPartsSetToInvisible = null;

                    var scene = this.GetScene();
                    if (scene == null) return;

                    m_ToothPartsSetToInvisible = new List<DentalData.ToothPart>();
                    bool foundPartToMakeVisible = false;
                    foreach (ViewerObject viewerObject in scene.ViewerObjects)
                    {
                        DentalData.ToothPart tp = viewerObject as DentalData.ToothPart;
                        if (tp != null && !tp.IsDisposedViewerObject)
                        {

                            if (this.PartsVisibleAfterMerging.Contains(tp.PartType) || (m_processor != null && m_processor.currentResults != null && m_processor.currentResults.Contains(tp)))
                            {
                                foundPartToMakeVisible = true;
                                this.SaveVisibilityFlag(tp, false);
                                tp.Visible = true;
                            }
                            else if (tp.Visible || (partsThatWereInvisibleBeforeChange != null && partsThatWereInvisibleBeforeChange.Contains(tp)))
                            {
                                this.SaveVisibilityFlag(tp, false);
                                tp.Visible = false;

                                m_ToothPartsSetToInvisible.Add(tp);
                            }
                        }
                    }
                    // When nothing would be shown, the view falls back to the pre-merge state; the
                    // recursive call shows the parts just recorded as hidden.
                    if (!foundPartToMakeVisible)
                    {
                        UpdateInvisibleObjects(false);
                    }
                    scene.EnforceDrawNow();
                }

                var w = this.DentalCADWindow as DentalCADWindow;
                if (w != null)
                {
                    w.GroupSelectorForceUpdateNow();
                }
            }
        }


        /// <summary>
        /// The save-scene checkbox takes over the role of the save prompt, so the prompt is
        /// disabled whenever that checkbox is visible.
        /// </summary>
        public override bool DisableSaveScenePrompt
        {
            get
            {
                if (base.DisableSaveScenePrompt) return true;
                if (m_processor != null && cbSaveScene != null && cbSaveScene.Visibility == Visibility.Visible) return true;
                return (false);
            }
            protected set
            {
                base.DisableSaveScenePrompt = value;
            }
        }


        void UpdateNestingButton()
        {
            btnNesting.Visibility = ApplicationSettings.TotalProsthesisAllowMergeToMonoblockShowProceedToProductionButton && IsProceedToProductionPossible(this) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Continue-without hides the whole next-step area. Otherwise the Done and continue buttons
        /// appear only when enabled by setting and a ProstheticMonoblock exists, and the info text
        /// and scene checkbox follow the chosen step. Expert uses Hidden so the layout keeps its
        /// space.
        /// </summary>
        public void UpdateInfoText()
        {
            if ((this.rbProstheticMonoblockWizardContinueWithout.IsChecked ?? false)) 
            {
                btnGroup.Visibility = Visibility.Collapsed;
                cbSaveScene.Visibility = Visibility.Collapsed;
                checkBoxForSLMWizard.Visibility = Visibility.Collapsed;
                return;
            }

            btnDone.Visibility = ApplicationSettings.TotalProsthesisAllowMergeToMonoblockShowDoneButton && m_processor != null && m_processor.GetAllPartsToModify(true).Any(p => p.PartType == ToothPartType.ProstheticMonoblock) ? Visibility.Visible : Visibility.Collapsed;
            btnContinueInWizard.Visibility = btnDone.Visibility;
            btnExpertMode.Visibility = ApplicationSettings.TotalProsthesisAllowMergeToMonoblockShowExpertModeButton ? Visibility.Visible : Visibility.Collapsed;
            btnGroup.Visibility = Visibility.Visible;
            cbSaveScene.Visibility = Visibility.Visible;
            checkBoxForSLMWizard.Visibility = Visibility.Visible;

            switch (NextStep)
            {
                case NextStepOption.ContinueInWizard:
                    txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.ProstheticMonoblockWizard.ContinueInWizardNextStepInfo"];
                    cbSaveScene.Visibility = ApplicationSettings.TotalProsthesisAllowMergeToMonoblockInWizardHideSaveSceneForContinue ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                    break;
                case NextStepOption.Done:
                    txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.ProstheticMonoblockWizard.DoneNextStepInfo"];
                    cbSaveScene.Visibility = Visibility.Visible;
                    break;
                case NextStepOption.Production:
                    txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.ProstheticMonoblockWizard.ProductionNextStepInfo"];
                    cbSaveScene.Visibility = Visibility.Visible;
                    break;
                case NextStepOption.Expert:
                    txtInfo.Text = DentalConfig.ConfigBase.Translation["DentalProcessors.MergeParstsProcessor.ExpertNextStepInfo"];
                    cbSaveScene.Visibility = Visibility.Hidden;
                    break;
                default:
                    txtInfo.Text = ""; break;
            }

            // Disabled scene output forces the checkbox off; with auto-save the scene is saved
            // anyway, so the box cannot be changed.
            if (DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
            {
                cbSaveScene.IsChecked = false;
                cbSaveScene.IsEnabled=false;
            }
            else if (ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
            {
                cbSaveScene.IsEnabled = false;
            }
            else
            {
                cbSaveScene.IsEnabled = true;
            }
        }

        /// <summary>
        /// Also called directly with null arguments; a user break during the run is swallowed.
        /// </summary>
        private async void buttonStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.Start();
            }
            catch (UserBreakException) { }
        }

        /// <summary>
        /// Returns InvalidCall when there is no processor or a run or threadless prepare is active,
        /// Cancel when the user broke off the run, and OK otherwise, including when there are no
        /// applicable teeth to merge.
        /// </summary>
        async Task<DentalBaseDotNet.RetVal> Start()
        {
            if (m_processor == null || m_processor.IsRunning || (IsPrepareActionRunWithoutThreadRunning ?? false))
            {
                updateButtonState();
                return RetVal.InvalidCall;
            }

            this.m_errorOccured = null;
            this.AcceptEnabled = false;
            this.buttonStart.IsEnabled = false;
            this.removeButtonClicked = false;
            this.m_processor.ProcessorExceptionReset();
            using (HourGlassHolder hg = new HourGlassHolder())
            {
                if (m_processor.IsRunning)
                {
                    updateButtonState();
                    return RetVal.OK;
                }

                this.SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;

                // Milling mode is the opposite of the SLM checkbox; an unset box counts as
                // unchecked. When the mode differs from the processor's, merged parts of the old
                // mode are cleared first.
                bool mergeMeshesForMillingChanged = m_processor.MergeMeshesForMilling != !this.checkBoxForSLM.IsChecked.GetValueOrDefault(false);

                m_processor.MergeMeshesForMilling = !this.checkBoxForSLM.IsChecked.GetValueOrDefault(false);

                if(mergeMeshesForMillingChanged)
                {
                    this.buttonClearExisting_Click(this.m_processor, null);
                    if (m_processor == null) return RetVal.InvalidCall;
                }

                if (m_processor.ApplicableTeeth.Count <= 0)
                {
                    updateButtonState();
                    return RetVal.OK;
                }
                using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
                {
                    // False marks a run in progress, separate from null for "not run yet".
                    m_errorOccured = false;

                    if (m_DistanceToAntagonistVisualizationLock == null)
                    {
                        m_DistanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
                    }

                    foreach (ToothPart p in m_processor.GetAllPartsForInput(false))
                    {
                        if (p.PartType == ToothPartType.SetSuperstructure || p.PartType == ToothPartType.SetSuperstructureDetailedArea || p.PartType == ToothPartType.Backside || p.PartType == ToothPartType.ConnectorSpace)
                        {
                            // Skip markers from an earlier "continue without" are removed because
                            // the merge is now being done.
                            p.ClearMeshData("ProstheticMergeToMonoblockSkippedByUser");
                        }
                    }

                    // The backup restores the processor's async settings once this block ends, so
                    // the threadless run and hidden busy control below apply to this run only.
                    using (IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup processorSettingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
                    {
                        try
                        {
                            // Removing the handler before adding it keeps a single subscription;
                            // the finally block removes it again.
                            this.AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
                            this.AsyncAwaitHelper.OnIsRunningChanged += AsyncAwaitHelper_OnIsRunningChanged;
                            this.ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
                            this.m_processor.NextRunWithoutThread = true;

                            // Either command-line switch, compared case-insensitively, runs the
                            // merge on the calling thread.
                            this.AsyncAwaitHelper.AsyncEnabled = !Environment.CommandLine.ToLowerInvariant().Contains(("/MergePartsWithoutThread".ToLowerInvariant())) && !Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsSingleThreaded".ToLowerInvariant());
                            await this.AsyncAwaitHelper.callFuncAsync(() => { myMergeRunId = this.m_processor.Run(); });
                        }
                        catch (UserBreakException ex)
                        {
                            // A break caused by rejecting the control, or by a missing helper, is
                            // passed on; a plain user cancel returns Cancel.
                            if (this.AsyncAwaitHelper == null || AsyncAwaitHelper.Rejected) throw ex;
                            return (RetVal.Cancel);
                        }
                        finally
                        {
                            if (this.AsyncAwaitHelper != null)
                            {
                                this.AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
                            }
                        }
                    }
                }

            }

            updateButtonState();

            return (RetVal.OK);
        }

        /// <summary>
        /// On start the file list is cleared and the timer started with one immediate tick. On stop
        /// a final tick lets the tick handler stop the timer and refresh the buttons.
        /// </summary>
        private void AsyncAwaitHelper_OnIsRunningChanged(object sender, DentalHelperLib.AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            if (e.IsRunning)
            {
                this.dragFileList.SetFileList(new List<FilenameWithDescription>());
                this.RaisePropertyChanged("DragFileListNotEmpty");
                UpdateFileListGroupBoxVisibility(false);
                m_Timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                m_Timer.Start();
                m_Timer_Tick(null, null);
                updateButtonState();
            }
            else
            {
                m_Timer_Tick(null, null);
            }
        }

        /// <summary>
        /// Stops m_processor.Run() and Updates the Timer and the TimerTick handler.
        /// Updates the progressbars and labels.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling stops any pending auto-accept.
            if (this._AutoAcceptOnFinish.HasValue)
            {
                this._AutoAcceptOnFinish = false;
            }
            if (m_processor == null || !m_processor.IsRunning)
            {
                updateButtonState();
                return;
            }

            using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
            {
                // The helper's wait is cancelled before the processor itself, and the processor is
                // then finalized.
                this.AsyncAwaitHelper.cancelWait(true, false);
                if (m_processor == null) return;
                m_processor.Cancel();


                m_processor.FinalizeAction();
                
                // Resetting the run id makes the stop event of the cancelled run fail the id
                // check, so it is ignored.
                myMergeRunId = -1;

                updateButtonState();


                var w = this.DentalCADWindow as DentalCADWindow;
                if (w != null)
                {
                    w.GroupSelectorForceUpdateNow();
                }
            }
            // Only a real button click (non-null sender) re-enables Start; internal callers decide
            // Start's state themselves.
            if (!IsRunning && sender != null)
            {
                this.buttonStart.IsEnabled = true;
            }
        }

        private void buttonClearExisting_Click(object sender, RoutedEventArgs e)
        {
            //if clear event was caused by clicking button, reset error warning; the clear event by changing SLM Request should not clear the AcceptEnabled
            if (sender != null && e != null)
            {
                m_errorOccured = null;
            }
            // With null, ClearExisting asks for confirmation only when a merged part was edited
            // with the freeform processor.
            ClearExisting(null);
        }

        /// <summary>
        /// Before removing the merged parts, it shows their source parts and the other
        /// reconstruction parts of their teeth (excluding modified-part types and the parts being
        /// deleted), takes them off the hidden list and raises their opacity to at least 0.3.
        /// Example: opacity 0.1 becomes 0.3, while 0.8 stays.
        /// </summary>
        void RemoveMergedParts(List<DentalData.ToothPart> mergedPartsDelete)
        {
            if (mergedPartsDelete == null || mergedPartsDelete.Count==0) return;
            using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
            {
                List<DentalData.ToothPart> tpVisible = new List<DentalData.ToothPart>();
                foreach (DentalData.ToothPart p in mergedPartsDelete)
                {
                    List<DentalData.ToothPart> source = p.MergedPartSourceToothParts;
                    if (source != null)
                    {
                        foreach (DentalData.ToothPart p2 in source)
                        {
                            if (!tpVisible.Contains(p2)) tpVisible.Add(p2);
                        }
                    }
                    List<DentalData.Tooth> teeth = p.Teeth;
                    foreach (DentalData.Tooth t in teeth)
                    {
                        foreach (DentalData.ToothPart p2 in t.GetAllPartsByType(DentalData.ToothPartTypeCollection.Reconstructions.Minus(m_processor.GetModifiedParts())))
                        {
                            if (!tpVisible.Contains(p2)) tpVisible.Add(p2);
                        }
                    }
                }
                foreach (DentalData.ToothPart p in mergedPartsDelete)
                {
                    tpVisible.Remove(p);
                }
                foreach (ToothPart tp in tpVisible)
                {
                    if (m_ToothPartsSetToInvisible != null && m_ToothPartsSetToInvisible.Contains(tp))
                    {
                        m_ToothPartsSetToInvisible.Remove(tp);
                    }
                    if (tp != null && !tp.IsDisposedViewerObject)
                    {
                        this.SaveVisibilityFlag(tp);
                        this.SaveTransparencyAndMouseColliderFlag(tp, false);
                        tp.Visible = true;
                        tp.Opacity = Math.Max(tp.Opacity, 0.3);
                    }
                }
                this.GetJaw().RemoveParts(mergedPartsDelete);
            }
        }

        /// <summary>
        /// Removes all previous/existing ToothMergedParts.
        /// </summary>
        /// <returns></returns>
        private bool? ClearExisting(bool? askUser)
        {
            if (m_processor == null) return null;
            if (!m_processor.GetAllPartsToModify(false).Any())
            {
                this.buttonClearExisting.IsEnabled = false;
                return null;
            }


            CloseProductionBlankProcessorControl();



            if (askUser == null)
            {
                // A null askUser asks only when some merged part was edited with
                // FreeformMergedProcessor; false never asks.
                askUser = m_processor.GetAllPartsToModify(false).Exists(p => p.GetProcessorsUsed(typeof(DentalProcessors.FreeformMergedProcessor)));
            }
            if (askUser == true)
            {



                if (MessageBoxResult.OK != DentalConfig.SolverenMessageBox.Show(ConfigBase.Translation["MergeParts.SureToClearAllMergedModelsQuestion"], "Merging Tooth Parts", MessageBoxButton.OKCancel, MessageBoxImage.Question))
                {
                    return false;
                }
            }

            using (DentalBaseDotNet.HourGlassHolder hourGlass = new DentalBaseDotNet.HourGlassHolder())
            {
                List<DentalData.ToothPart> mergedPartsDelete = new List<DentalData.ToothPart>();
                foreach (DentalData.Tooth t in m_processor.ApplicableTeeth)
                {
                    List<DentalData.ToothPart> ModifiableParts = t.GetAllPartsByType(m_processor.GetModifiedParts());
                    foreach (DentalData.ToothPart ModifiablePart in ModifiableParts)
                    {
                        if (!DentalData.ToothPartTypeCollection.PartsThatAreSavedWithoutMerging.Contains(ModifiablePart.PartType) && !mergedPartsDelete.Contains(ModifiablePart))
                            mergedPartsDelete.Add(ModifiablePart);
                    }
                }

                if (mergedPartsDelete.Count > 0)
                {
                    RemoveMergedParts(mergedPartsDelete);
                    // The flag is set only when parts were really deleted, so Accept can still be
                    // enabled afterwards.
                    removeButtonClicked = true;
                }

                this.SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
                // Clearing the results enables Start again and restores the pre-merge visibility.
                m_processor.currentResults = null;
                this.buttonStart.IsEnabled = true;
                this.buttonClearExisting.IsEnabled = false;

                UpdateInvisibleObjects(false);
                this.AcceptEnabled = false;
                DentalCADWindow w = this.DentalCADWindow as DentalCADWindow;
                if (w != null)
                {
                    w.GroupSelectorForceUpdateNow();
                }
            }

            updateButtonState();

            return true;
        }

        /// <summary>
        /// Shared by both SLM checkboxes; a user break during the re-merge is swallowed.
        /// </summary>
        async void checkBoxForSLM_changed(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.HandleCheckBoxForSLM_changed(sender);
            }
            catch (UserBreakException) { }
        }

        /// <summary>
        /// Syncs the wizard and main checkboxes and, once prepare has finished and print mode is
        /// neither impossible nor required, re-merges when the desired mode differs from the
        /// processor's. Returns InvalidCall when a running merge cannot be cancelled or Start stays
        /// disabled, otherwise Start's result or OK.
        /// </summary>
        async Task<DentalBaseDotNet.RetVal> HandleCheckBoxForSLM_changed(object sender)
        {
            if (this.IsInsideWizard && this.checkBoxForSLMWizard!=null)
            {
                if (object.ReferenceEquals(sender , this.checkBoxForSLMWizard))
                {
                    if (this.checkBoxForSLM.IsChecked != this.checkBoxForSLMWizard.IsChecked)
                    {
                        // Only the Checked handler is detached while copying, so an unchecking
                        // copy still raises Unchecked; the re-entered call finds both boxes equal
                        // and copies nothing.
                        this.checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        this.checkBoxForSLM.IsChecked = this.checkBoxForSLMWizard.IsChecked;
                        this.checkBoxForSLM.Checked += checkBoxForSLM_changed;
                    }
                }
                else
                {
                    if (checkBoxForSLM.IsChecked != this.checkBoxForSLMWizard.IsChecked)
                    {
                        this.checkBoxForSLMWizard.Checked -= checkBoxForSLM_changed;
                        this.checkBoxForSLMWizard.IsChecked = this.checkBoxForSLM.IsChecked;
                        this.checkBoxForSLMWizard.Checked += checkBoxForSLM_changed;
                    }
                }
            }
            bool isRunning = m_processor != null && m_processor.IsRunning;
            if (this._prepareControlActionFinished && this.buttonCancel != null && !this.SLMimpossible && !this.SLMRequired)
            {
                bool clear = false;
                // A running merge in the old mode is cancelled and its parts cleared, and clear
                // forces the restart below.
                if (isRunning)
                {
                    using (HourGlassHolder hg = new HourGlassHolder())
                    {
                        if (this.buttonCancel.IsEnabled)
                        {
                            this.buttonCancel_Click(null, null);
                            this.buttonClearExisting_Click(this.m_processor, null);
                            if (m_processor == null) return RetVal.InvalidCall;
                            isRunning = m_processor != null && m_processor.IsRunning;
                            if (!isRunning)
                            {
                                this.buttonStart.IsEnabled = true;
                            }
                            clear = true;
                        }
                        else
                        {
                            return RetVal.InvalidCall;
                        }
                    }
                }

                // Example: box checked and laser melting not disabled for debugging gives false,
                // meaning print mode; in every other case milling is desired.
                bool desiredMeshMergeForMillingState = !(this.checkBoxForSLM.IsChecked == true && !DentalData.Config.ApplicationSettings.MergePartsLaserMeltingDisabledForDebugging);
                
                if (m_processor.MergeMeshesForMilling != desiredMeshMergeForMillingState || clear)
                {
                    // A null result from ClearExisting (nothing to clear) does not restart; Start
                    // applies the checkbox's mode at the next run.
                    if (clear || this.ClearExisting(null).GetValueOrDefault())
                    {
                        if (m_processor == null) return RetVal.InvalidCall;
                        if (this.buttonStart.IsEnabled)
                        {
                            using (HourGlassHolder hg = new HourGlassHolder())
                            {
                                var result = await this.Start();
                                return (result);
                            }
                        }
                        else
                        {
                            using (HourGlassHolder hg = new HourGlassHolder())
                            {
                                this.updateButtonState();
                            }
                            return RetVal.InvalidCall;
                        }
                    }
                }
            }
            this.updateButtonState();
            return RetVal.OK;
        }

        /// <summary>
        /// Runs only with the open-edges warning setting on, SLM checked and no merge running. It
        /// flags SLM-optimized parts with medium or larger holes, more than one body, or, when
        /// enabled, self-intersections, and shows the warning panel; in AutoRun the finding is
        /// reported as an exception.
        /// </summary>
        void SLMProblemShowPanelIfRequired()
        {
            if (m_processor == null || checkBoxForSLM == null) return;
            if (!DentalData.Config.ApplicationSettings.MergePartsLaserMeltingShowOpenEdgesWarning) return;

            System.Nullable<bool> slmSelected = this.checkBoxForSLM.IsChecked;
            if (slmSelected != true || m_processor.IsRunning)
            {
                this.SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
                return;
            }

            // Set only when a check actually runs, so AcceptAsync in AutoRun can run it once if it
            // never ran.
            this._SLMProblemShowPanelIfRequiredCalledOnce = true;

            System.Diagnostics.Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarning checking...");
            bool visible = false;
            foreach (DentalData.ToothPart tp in m_processor.GetAllPartsToModify(false))
            {
                if (tp.MergedPartIsSLMOptimized == true)
                {
                    int bodyCount, holeCount, holesMedium, holesLarge, holesVeryLarge;
                    bodyCount = holeCount = holesMedium = holesLarge = holesVeryLarge = 0;
                    tp.AnalyzeMeshAndFindHoles(ref bodyCount, ref holesMedium, ref holesVeryLarge, ref holeCount, ref holesLarge, null);

                    if (holesLarge > 0 || holesVeryLarge > 0 || holesMedium > 0 || bodyCount > 1)
                    {
                        System.Diagnostics.Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarning found errors for tp=" + tp.Name);
                        visible = true;
                    }

                    if (DentalData.Config.ApplicationSettings.MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors)
                    {
                        System.Diagnostics.Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors checking tp=" + tp.Name);
                        var rv = tp.VisualizeSelfIntersectingTriangles(true);
                        if (rv != RetVal.NothingFound)
                        {
                            System.Diagnostics.Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors found errors for tp=" + tp.Name);
                            visible = true;
                        }
                    }
                }
            }
            if (visible)
            {
                System.Diagnostics.Trace.WriteLine("MergePartsLaserMeltingShowOpenEdgesWarningFoundErrors");
                this.SLMProblemsWarningPanel.Visibility = Visibility.Visible;
                if (DentalData.Config.ApplicationSettings.AutoRun)
                {
                    ErrorReporting.HandleException(new Exception("SLMMergingProblemsDected"), false);
                }
            }
            else
            {
                this.SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Colours the problems of each SLM-optimized part: self-intersections, mesh components
        /// when there is more than one body, and open edges for holes. A part is painted violet
        /// only when nothing else marked it, and its vertex-colouring flag is saved first so
        /// Dispose can restore it.
        /// </summary>
        private void SLMProblemIndicateButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (DentalData.ToothPart tp in m_processor.GetAllPartsToModify(false))
            {
                if (tp.MergedPartIsSLMOptimized == true)
                {
                    bool isDefinitelyProbems = false;
                    this.SaveUseVertexColoringFlag(tp);
                    try
                    {
                        int bodyCount, holeCount, holesMedium, holesLarge, holesVeryLarge;
                        bodyCount = holeCount = holesMedium = holesLarge = holesVeryLarge = 0;
                        tp.AnalyzeMeshAndFindHoles(ref bodyCount, ref holesMedium, ref holesVeryLarge, ref holeCount, ref holesLarge, null);

                        if (DentalData.Config.ApplicationSettings.MergePartsLaserMeltingShowOpenEdgesWarningSearchGeometryErrors)
                        {
                            var rv = tp.VisualizeSelfIntersectingTriangles(false);
                            if (rv != RetVal.NothingFound)
                            {
                                isDefinitelyProbems = true;
                            }
                        }

                        if (bodyCount > 1)
                        {
                            if (DentalProcessors.MergePartsProcessor.VertexColorsVisualizeMeshComponents(tp) > 1)
                            {
                                isDefinitelyProbems = true;
                            }
                        }
                        if (holesLarge > 0 || holesVeryLarge > 0 || holesMedium > 0)
                        {
                            if (!isDefinitelyProbems)
                            {
                                isDefinitelyProbems = true;
                                tp.ColorDiffuse = System.Drawing.Color.Violet;
                                tp.UseVertexColoring = false;
                            }
                            tp.ContextMenu_OnMethod(new ObjectPartInfo(tp), "IMesh.VisualizeOpenEdges");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("Error Visualizing SLM Problems", ex), false);
                    }

                    // Without a definite problem, texture-like vertex colouring is switched off so
                    // the part shows plainly; otherwise its colours are refreshed to show the
                    // markings.
                    if (!isDefinitelyProbems)
                    {
                        if (tp.HasVertexColoringLike2DTexture)
                        {
                            tp.UseVertexColoring = false;
                        }
                    }
                    else
                    {
                        tp.RefreshColors();
                    }
                }
            }
            this.GetScene().EnforceDrawNow();
        }


        private void CloseProductionBlankProcessorControl()
        {
            ProductionBlankProcessorControl.CloseProductionBlankProcessorControl(DentalCADWindowExtensionMethods.GetDentalCADWindow(this), ref m_ProductionBlankProcessorControl);
        }

        /// <summary>
        /// returns null if not opened, returns true if still open, returns false if canceled by user
        /// </summary>
        /// <param name="notificationInsteadOfMessageBox"></param>
        /// <returns></returns>
        private bool? ShowProductionBlankProcessorControlIfRequired(bool notificationInsteadOfMessageBox)
        {
            // Any open blank control is closed before deciding again; without results null is
            // returned without showing anything.
            if (m_processor == null) return null;
            this.CloseProductionBlankProcessorControl();
            if (m_processor.currentResults == null || m_processor.currentResults.Count == 0) return null;
            bool productionBlankProcessorControlHadProblems;
            return ProductionBlankProcessorControl.ShowProductionBlankProcessorControlIfRequired(
                DentalCADWindowExtensionMethods.GetDentalCADWindow(this), ref m_ProductionBlankProcessorControl, m_processor.currentResults, false, notificationInsteadOfMessageBox, out productionBlankProcessorControlHadProblems);
        }

        /// <summary>
        /// In the wizard, choosing merge-now refreshes the options and starts a merge unless one is
        /// running or merged parts have already enabled Accept.
        /// </summary>
        private void rbProstheticMonoblockWizardMergeTryInNowButton_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null) return;
            if (!this.IsInsideWizard) return;
            this.updateContinueSelectionControlsVisibility();
            if (this.IsRunning) return;
            if (this.AcceptEnabled && this.HasMergedParts) return;
            this.buttonStart_Click(null, null);
            if (m_processor == null) return;
            updateButtonState();
        }

        /// <summary>
        /// In the wizard, choosing continue-without cancels a running merge and clears existing
        /// merged parts; the null sender keeps m_errorOccured unchanged.
        /// </summary>
        private void rbProstheticMonoblockWizardContinueWithout_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null) return;
            if(!this.IsInsideWizard) return;

            if (this.IsRunning)
            {
                this.buttonCancel_Click(null, null);
                if (m_processor == null) return;
            }
            if (this.HasMergedParts && !this.IsRunning) this.buttonClearExisting_Click(null, null);

            this.updateContinueSelectionControlsVisibility();
            this.updateButtonState();
        }

        /// <summary>
        /// Only in the wizard and with a processor attached does it rebuild the info text and
        /// next-step buttons.
        /// </summary>
        private void updateContinueSelectionControlsVisibility()
        {
            if (m_processor == null) return;
            if (!this.IsInsideWizard) return;

            UpdateInfoText();
        }
    }
}
