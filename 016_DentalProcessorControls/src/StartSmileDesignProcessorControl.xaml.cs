/*
 * Runs a wizard step that opens the smile design tool window and, when settings and tooth state
 * allow, offers a multi-tooth segmentation processor first. PrepareControlAction decides whether
 * segmentation is offered, rearranges the layout to match, and may start smile design on its own
 * through the dispatcher. The hosted tool window (_toolWindow) and its view (_control) are shared
 * state: they are set when a window opens and cleared by the Closed handlers, CloseSmileDesign or
 * CloseOtherProcessor, and the start buttons stay disabled while a window is held. Accept and
 * Reject close any open smile design window before finalizing or undoing the processor. When smile
 * design closes asking for segmentation, the jaw is flagged and segmentation is launched from
 * here.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.SmileDesign;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.Utils;
using EnumerableExtensions;
using System.Threading.Tasks;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für StartSmileDesignProcessorControl.xaml
    /// </summary>
    public partial class StartSmileDesignProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
    {
        private StartSmileDesignProcessor _processor;
        /// <summary>
        /// Set once a smile design window has opened from this step; Accept logs a skip only while
        /// it is still false.
        /// </summary>
        private bool triedToStartSmileCreatorFromHere;
        private bool triedToStartSegmentationFromHere;
        /// <summary>
        /// Only ever set to true, when the previous wizard processor is an
        /// OrthoSelectNextStepProcessor; StartSmileDesign then checks that processor's last chosen
        /// option to pick the initial view state.
        /// </summary>
        private bool? StartSmileDesignFromOrthoSelectNextStepCase;
        /// <summary>
        /// Holds either the smile design window or a segmentation window that runs outside the
        /// wizard; while it is non-null, StartSegmentation does nothing.
        /// </summary>
        private DentalToolWindow _toolWindow;
        private SmileDesignView _control;
        /// <summary>
        /// Control of the launched segmentation processor; CloseOtherProcessor disposes both it and
        /// its processor.
        /// </summary>
        private IProcessorViewModel _procControl;
        /// <summary>
        /// Last closing reason copied from the smile design view; only StartSmileSegmentation
        /// changes behaviour, in SmileDesignToolWindow_Closed.
        /// </summary>
        private CloseSmileCreatorReason? CloseSmileCreatorReason;

        /// <summary>
        /// The setter casts, so assigning any other processor type throws InvalidCastException.
        /// </summary>
        public override IProcessor Processor { get => _processor; set => _processor = (StartSmileDesignProcessor)value; }

        public StartSmileDesignProcessorControl()
        {
            InitializeComponent();

            // Translation key for the wizard's next button label, so moving on from this step
            // reads as skipping it.
            WizardNextLabelIsCustomizedWithKey = "DentalProcessors.StartSmileDesignProcessor.Skip";
        }

        /// <summary>
        /// Does nothing without a processor; otherwise decides on the segmentation option, updates
        /// layout and tooltip, runs PrepareAction, zooms the first jaw image and possibly
        /// auto-starts smile design.
        /// </summary>
        public override void PrepareControlAction()
        {
            if (_processor == null)
                return;

            // Segmentation is offered only when both settings are on; the checks below can still
            // turn it off.
            bool startSegmentation =
                Config.ApplicationSettings.SmileDesignShowInWizardShowSmileSegmentation &&
                Config.ApplicationSettings.SmileDesignMultiToothSegmentationAllowed;

            if (startSegmentation)
            {
                // With this setting, one applicable tooth that already has a segmented part is
                // enough to hide the option.
                if (Config.ApplicationSettings.SmileDesignShowInWizardShowSmileSegmentationButOnlyIfNotAppliedYet)
                {
                    if (_processor.ApplicableTeeth.Any(t => t.GetPartByType(ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth) != null))
                    {
                        startSegmentation = false;
                    }
                }
                if (startSegmentation)
                {
                    // A temporary processor, disposed by the using block, just to ask which teeth
                    // segmentation could handle; an empty or null result hides the option.
                    using (SmileDesignMultiToothSegmentationProcessor smileDesignMultiToothSegmentationProcessor = new SmileDesignMultiToothSegmentationProcessor())
                    {
                        var applicableSegmentationTeeth = smileDesignMultiToothSegmentationProcessor.GetApplicableTeeth(_processor.Teeth);
                        if (applicableSegmentationTeeth.IsNullOrEmpty())
                        {
                            startSegmentation = false;
                        }
                    }
                }
            }

            // Without segmentation the grid shrinks to one row and the start content is moved out
            // of its group box into the grid; the Parent check keeps repeated calls
            // (ReattachExistingProcessor calls this again) from removing and re-adding a child
            // that has already moved.
            if (!startSegmentation)
            {
                SmileDesignStartSmileSegmentation.Visibility = Visibility.Collapsed;
                buttonStartSegmentation.Visibility = Visibility.Collapsed;
                SmileDesignStartSmileSegmentationGroupBox.Visibility = Visibility.Collapsed;
                SDUniformGrid.Rows = 1;
                buttonStart.VerticalAlignment = VerticalAlignment.Bottom;
                smileDesignRecoloredPresenter.VerticalAlignment = VerticalAlignment.Center;
                buttonStart.Margin = new Thickness(0, 0, 0, 0);
                StartSmileDesignGroupBox.Visibility = Visibility.Collapsed;
                if (StartSmileDesignContent.Parent != SDUniformGrid)
                {
                    StartSmileDesignGrid.Children.Remove(StartSmileDesignContent);
                    SDUniformGrid.Children.Add(StartSmileDesignContent);
                }
            }
            else
            {
                SmileDesignStartSmileSegmentation.Visibility = Visibility.Visible;
                buttonStartSegmentation.Visibility = Visibility.Visible;
            }

            // Computed from the teeth on its own, so the tooltip reflects existing segmentation
            // even when the segmentation option was hidden for other reasons.
            bool seemsSegmented = _processor.ApplicableTeeth.Any(t => t.GetPartByType(ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth) != null);
            this.StartSmileDesignRecoloredPresenter.ToolTip =
                seemsSegmented ?
                    ConfigBase.Translation["StartSmileDesign.InfoIcon.ToolTip"] :
                    ConfigBase.Translation["StartSmileDesign.WithoutSegmentation.InfoIcon.ToolTip"];

            _processor.PrepareAction();

            // Images are ordered smile design first, then retracted, then the rest, so the zoom
            // goes to the most relevant image.
            IList<Image2DPart> all = SmileDesignUtils.GetJawImagesSmileDesignFirstThenRetractedThenAllOthers(GetJaw());
            if (all.Count > 0)
            {
                all[0].ZoomToImage(true);
            }

            bool autoStartSmileDesign = false;
            // Auto-start needs this setting and a previous wizard processor that is a
            // MergePartsProcessor or a SelectNextStepProcessor.
            if (Config.ApplicationSettings.SmileDesignShowInWizardAutoExecuteAfterProceedFromSelectNextStepOrMergeParts)
            {
                if (WizardPreviouslyExecutedProcessor != null)
                {
                    if (WizardPreviouslyExecutedProcessor is MergePartsProcessor ||
                        WizardPreviouslyExecutedProcessor is SelectNextStepProcessor)
                    {
                        if (WizardPreviouslyExecutedProcessor is OrthoSelectNextStepProcessor)
                        {
                            StartSmileDesignFromOrthoSelectNextStepCase = true;
                        }
                        autoStartSmileDesign = true;
                    }
                }
            }

            // Case table: segmentation hidden and jaw flag set starts smile design; auto-start
            // starts it whether or not segmentation is offered; segmentation shown without
            // auto-start waits for the user.
            if (!startSegmentation || autoStartSmileDesign)
            {
                if (GetJaw().SmileDesignForceShowInWizard == true || autoStartSmileDesign)
                {
                    // Deferred through the dispatcher so preparation finishes first; the processor
                    // is checked again because the delegate runs later, and the jaw flag is
                    // cleared so it triggers only one start.
                    Dispatcher.BeginInvoke(new Func<Task>(async () =>
                    {
                        if (_processor == null)
                            return;

                        if (GetJaw().SmileDesignForceShowInWizard == true)
                            GetJaw().SmileDesignForceShowInWizard = false;

                        await StartSmileDesign();

                    }), DispatcherPriority.Normal);
                }
            }
        }

        /// <summary>
        /// Swaps in the given processor, then repeats the full preparation for it.
        /// </summary>
        public override void ReattachExistingProcessor(IProcessor processor)
        {
            _processor = (StartSmileDesignProcessor)processor;
            PrepareControlAction();
        }

        /// <summary>
        /// True while StartSegmentation is launching; finally resets it to false only when a
        /// processor is present and the step is not Terminated, so Accept can still see true.
        /// </summary>
        bool? _buttonStartSegmentationStarting;

        /// <summary>
        /// A launched segmentation processor is closed only on explicit disposal, but the Closed
        /// handler is detached in both paths so the window no longer calls back into this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseOtherProcessor();
            }

            if (_toolWindow != null)
            {
                _toolWindow.Closed -= SmileDesignToolWindow_Closed;
                _toolWindow = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The smile design window is closed before FinalizeAction. Afterwards the step either
        /// clears this processor's usage marks from every jaw part (segmentation launch flag still
        /// true) or clears the jaw flag and logs a skip. Always returns true.
        /// </summary>
        public override bool Accept()
        {
            CloseSmileDesign();

            if (_processor != null)
            {
                _processor.FinalizeAction();
            }

            if (_buttonStartSegmentationStarting == true && _processor != null && GetJaw() != null)
            {
                foreach (ToothPart part in GetJaw().AllParts)
                {
                    part.ClearProcessorsUsed(_processor.GetType());
                }
            }
            else
            {
                // Clearing the flag keeps smile design from auto-starting again when this step is
                // prepared next time.
                if (GetJaw()?.SmileDesignForceShowInWizard == true)
                    GetJaw().SmileDesignForceShowInWizard = false;

                if (!this.triedToStartSmileCreatorFromHere)
                {
                    SolverenAppInfo.StatisticsLogUsage("SmileCreator.SkippedInMainWizard");
                }
            }

            return true;
        }

        /// <summary>
        /// Closes any smile design window, then undoes the processor's action; always returns true.
        /// </summary>
        public override bool Reject()
        {
            CloseSmileDesign();

            if (_processor != null)
            {
                _processor.UndoAction();
            }

            return true;
        }

        /// <summary>
        /// async void event handler: exceptions from StartSmileDesign are not caught here.
        /// </summary>
        private async void StartSmileDesign_Click(object sender, RoutedEventArgs e)
        {
            await StartSmileDesign();
        }

        /// <summary>
        /// Returns early unless the host is a DentalCADWindow. The start panel is hidden while the
        /// window opens and shown again if ShowSmileDesign returns null.
        /// </summary>
        private async Task StartSmileDesign()
        {
            DentalCADWindow dentalCADWindow = DentalCADWindow as DentalCADWindow;
            if (dentalCADWindow == null)
                return;

            SDStack.Visibility = Visibility.Collapsed;
            var initialState = SmileDesignView.SmileDesignState.Unknown;
            // Example: the flag is true and the ortho step's last option was SmileDesign, so the
            // view opens in Report; in every other case it stays Unknown.
            if (StartSmileDesignFromOrthoSelectNextStepCase == true)
            {
                var previous = WizardPreviouslyExecutedProcessor as OrthoSelectNextStepProcessor;
                if (previous != null)
                {
                    if (previous.LastSelectedNextStepOption == NextStepOption.SmileDesign)
                    {
                        initialState = SmileDesignView.SmileDesignState.Report;
                    }
                }
            }
            _toolWindow = await dentalCADWindow.ShowSmileDesign(false, initialState);

            if (_toolWindow == null)
            {
                SDStack.Visibility = Visibility.Visible;
                return;
            }

            triedToStartSmileCreatorFromHere = true;
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.FromMainWizard");
            // Removing before adding keeps repeated starts from subscribing the handler twice.
            _toolWindow.Closed -= SmileDesignToolWindow_Closed;
            _toolWindow.Closed += SmileDesignToolWindow_Closed;
            // The window is made topmost and activated at Input priority, and Activate clears
            // Topmost again at ApplicationIdle, so the window comes to the front once but does not
            // stay above other windows.
            _toolWindow.Topmost = true;
            Dispatcher.BeginInvoke(new Action(() => Activate()), DispatcherPriority.Input);

            buttonStart.IsEnabled = false;
            buttonStartSegmentation.IsEnabled = false;

            // Null when the hosted control is not a SmileDesignView; CloseSmileDesign then closes
            // the window directly.
            _control = _toolWindow.Control as SmileDesignView;
        }

        private void Activate()
        {
            if (_toolWindow != null)
            {
                _toolWindow.Activate();
                Dispatcher.BeginInvoke(new Action(() => { if (_toolWindow != null) _toolWindow.Topmost = false; }), DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// If the view does not ask for this processor to be terminated, its exit command runs and
        /// the method returns with _toolWindow still set. Otherwise the window is closed directly
        /// and all state is reset.
        /// </summary>
        private void CloseSmileDesign()
        {
            if (_toolWindow == null)
                return;

            if (_control != null)
            {
                // The reason is copied before the references are cleared below.
                if (_control.ClosingReason.HasValue)
                {
                    CloseSmileCreatorReason = _control.ClosingReason;
                }
            }

            if (_control != null && !_control.TerminateStartSmileDesignProcessor)
            {
                _control.ExitWizardCommand.Execute(null);
                return;
            }

            // Detached first, so this programmatic close does not run
            // SmileDesignToolWindow_Closed, which could start segmentation or set Terminated.
            _toolWindow.Closed -= SmileDesignToolWindow_Closed;
            _toolWindow.CloseFromOutsideCodeBehind(null);
            _toolWindow.Topmost = false;
            _toolWindow = null;
            _control = null;
            buttonStart.IsEnabled = true;
            buttonStartSegmentation.IsEnabled = true;
        }

        /// <summary>
        /// Acts only when a segmentation processor was launched; its processor is read before the
        /// control is disposed, then both are disposed and the start buttons are enabled again.
        /// </summary>
        public void CloseOtherProcessor()
        {
            if (_procControl != null)
            {
                IProcessor processor = _procControl.Processor;

                if (_toolWindow != null)
                {
                    _toolWindow.Closed -= SmileDesignToolWindow_Closed;
                    _toolWindow.CloseFromOutsideCodeBehind(null);
                    _toolWindow = null;
                }

                _procControl?.Dispose();
                processor?.Dispose();

                buttonStart.IsEnabled = true;
                buttonStartSegmentation.IsEnabled = true;
            }
        }

        /// <summary>
        /// Reason and termination flag are read from the view before references are cleared, then
        /// the start UI is restored. Termination with reason StartSmileSegmentation flags the jaw
        /// and launches segmentation; any other termination sets Terminated; a null reason gives
        /// the enum's default value.
        /// </summary>
        private async void SmileDesignToolWindow_Closed(object sender, EventArgs e)
        {
            bool terminate = false;
            if (_control != null)
            {
                if (_control.ClosingReason.HasValue)
                {
                    CloseSmileCreatorReason = _control.ClosingReason;
                }
                terminate = _control.TerminateStartSmileDesignProcessor;
            }
            
            if (_toolWindow != null)
            {
                _toolWindow.Closed -= SmileDesignToolWindow_Closed;
                _toolWindow = null;
            }
            SDStack.Visibility = Visibility.Visible;
            buttonStart.IsEnabled = true;
            buttonStartSegmentation.IsEnabled = true;
            if (terminate)
            {
                if (GetJaw() != null && CloseSmileCreatorReason.GetValueOrDefault() == DentalProcessorControls.SmileDesign.Messaging.CloseSmileCreatorReason.StartSmileSegmentation)
                {
                    GetJaw().SmileDesignForceShowInWizard = true;
                    await StartSegmentation();
                }
                else
                {
                    Terminated = true;
                }
            }
        }

        /// <summary>
        /// Restores the start panel and buttons after a segmentation window opened outside the
        /// wizard closes.
        /// </summary>
        private void SegmentationToolWindow_Closed(object sender, EventArgs e)
        {
            if (_toolWindow != null)
            {
                _toolWindow.Closed -= SmileDesignToolWindow_Closed;
                _toolWindow = null;
            }

            SDStack.Visibility = Visibility.Visible;
            buttonStart.IsEnabled = true;
            buttonStartSegmentation.IsEnabled = true;
        }

        private async void buttonStartSegmentation_Click(object sender, RoutedEventArgs e)
        {
            await StartSegmentation();
        }

        /// <summary>
        /// No-op while any tool window is held or without a processor. The whole control is
        /// disabled during the launch and re-enabled in finally.
        /// </summary>
        public async Task StartSegmentation()
        {
            if (_toolWindow != null || _processor == null)
                return;

            try
            {
                _buttonStartSegmentationStarting = true;
                IsEnabled = false;

                ProcessorArgs args = new ProcessorArgs(typeof(SmileDesignMultiToothSegmentationProcessor), _processor.Teeth);
                // Skips the launch possibility check; the wizard settings apply only when
                // segmentation is configured to run inside the wizard window.
                args.IgnoreProcessorLaunchCheckPossibility = true;
                if (Config.ApplicationSettings.SmileDesignShowInWizardShowSmileSegmentationInWizardWindow)
                {
                    args.CurrentProcessorIsRunningInWizard = IsInsideWizard;
                    args.ProcessorMustRunInWizard = true;
                }

                // Before launch, this processor's usage marks are cleared from all jaw parts and a
                // temporary segmentation processor removes its information from each tooth. A null
                // jaw throws and ends in the general catch.
                var jaw = GetJaw();
                foreach (ToothPart part in jaw.AllParts)
                {
                    part.ClearProcessorsUsed(_processor.GetType());
                }
                using (var sdumts = new SmileDesignMultiToothSegmentationProcessor())
                {
                    foreach (Tooth tooth in jaw.Teeth)
                    {
                        sdumts.SkippingWizardStep_RemoveInformation(tooth);
                    }
                }

                SolverenAppInfo.StatisticsLogUsage("SmileCreator.SegmentationFromMainWizard");
                triedToStartSegmentationFromHere = true;
                // If the host is not a DentalCADWindow, the cast yields null and the call throws,
                // which the general catch reports.
                var procLaunch = await (DentalCADWindow as DentalCADWindow).LaunchProcessor(this, args);
                if (procLaunch != null)
                {
                    if (procLaunch.Control != null)
                    {
                        if (procLaunch.Control.Processor != null)
                        {
                            this._procControl = procLaunch.Control;

                            var sprocControl = this._procControl as MultiToothSegmentationProcessorControl;
                            // The assertion only reports a failure; the next lines use
                            // sprocControl regardless.
                            System.Diagnostics.Trace.Assert(sprocControl != null, "sprocControl != null");
                            if (args.ProcessorMustRunInWizard)
                            {
                                sprocControl.Processor.ForceContinueWithOtherJawInWizardIfNotDoneYetAndApplicable = true;
                            }
                            // Only a processor that was not forced into the wizard runs in its own
                            // window, which is tracked here so its closing restores the start UI.
                            if (args.WasForcedIntoWizard == false)
                            {
                                this._toolWindow = procLaunch.HostingWindow as DentalToolWindow;
                                _toolWindow.Closed -= SegmentationToolWindow_Closed;
                                _toolWindow.Closed += SegmentationToolWindow_Closed;
                            }
                        }
                    }
                }
            }
            catch (UserBreakException)
            {
            }
            catch (Exception ex)
            {
                // The error is reported and any launched segmentation processor is closed;
                // UserBreakException above is swallowed without either.
                ErrorReporting.HandleException(ex);
                CloseOtherProcessor();
            }
            finally
            {
                // UI restore is skipped once the step is Terminated or has no processor; the start
                // panel stays hidden while a segmentation control is held.
                if (_processor != null && !Terminated)
                {
                    IsEnabled = true;
                    _buttonStartSegmentationStarting = false;
                    if (this._procControl != null)
                    {
                        this.SDStack.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        this.SDStack.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        public bool CanDropFiles<T>(ref IList<T> loadableFiles)
        {
            // Whether the dropped data can be used is left entirely to SmileDesignUtils.
            return SmileDesignUtils.ContainsDropableData(loadableFiles);
        }

        /// <summary>
        /// async void: opens smile design first and forwards the files only if a SmileDesignView
        /// came up.
        /// </summary>
        public async void DropFiles<T>(IList<T> loadableFiles)
        {
            await StartSmileDesign();
            if (_control != null)
                _control.DropFiles(loadableFiles);
        }

        /// <summary>
        /// This overload always declines the drop and returns no drag-drop choices.
        /// </summary>
        public bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
        {
            dragDropInfos = null;
            allowMultipleSelection = false;
            return false;
        }

        /// <summary>
        /// Intentionally empty: CanDropFiles with drag-drop info never accepts, so there is nothing
        /// to handle.
        /// </summary>
        public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
        {
        }
    }
}
