namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalHelperLib;
    using DentalProcessorControls.Abutment;
    using DentalProcessorControls.Utility;
    using DentalProcessors;

    /// <summary>
    /// The rest of the abutment control: its processor, the queue of pending tooth updates, the timer that rebuilds
    /// the parts built fast while the user drags, the delayed design sliders and the start and end of the step.
    /// </summary>
    public partial class AbutmentProcessorControl
    {
        /// <summary>
        /// What of a tooth is still to be rebuilt: its emergence profile (bottom), its abutment (top) or both.
        /// </summary>
        [Flags]
        private enum PendingUpdateType
        {
            None = 0,
            EmergenceProfile = 1,
            AbutmentEditInterface = 2,
            All = EmergenceProfile | AbutmentEditInterface,
        }

        private AbutmentProcessor m_processor;
        private Jaw jaw;
        private bool m_IsPrepared;
        private bool m_IsPreparedFullyDone;
        private bool m_UpdateIsRunning;
        private bool m_3DUpdateIsRunning;
        private bool? _IsDisposed;
        private bool Terminated;
        private bool BaseWasDisposed => _IsDisposed.GetValueOrDefault(false);

        /// <summary>
        /// The teeth whose parts are still to be rebuilt, with what is to be rebuilt.
        /// </summary>
        private readonly Dictionary<Tooth, PendingUpdateType> updateRestrictionList = new Dictionary<Tooth, PendingUpdateType>();

        /// <summary>
        /// Undo steps that must be cleared before the next update (a case was loaded meanwhile).
        /// </summary>
        private List<ToothPart> _MustClearUndoRedoStackAfterLoadingCaseToAvoidCrash;

        private Task _ApplyPendingToothChangesGoingOnRightNow;
        private CancellationTokenSource _ApplyPendingToothChangesGoingOnRightNowCancelToken;
        private CancellationTokenSource _ApplyPendingToothChangesGoingOnRightNowEnded;

        /// <summary>
        /// Cancelled when the step ends, so a running creation of abutments stops.
        /// </summary>
        private readonly CancellationTokenSource task_cst = new CancellationTokenSource();

        private int _cbAbutmentDesign_SelectionChangedRunning;
        private int _cbAbutmentInitValuesIntoUIRunning;
        private bool _reactingOnUndoRedo;
        private bool suppressAngulatedScrewChannelMode_Unchecked;

        private readonly AngulatedScrewChannelEditor m_angulatedScrewChannelEditor;

        /// <summary>
        /// Rebuilds, a moment after the last change, the abutments that were built fast while the user dragged.
        /// </summary>
        private readonly DispatcherTimer m_Timer;

        /// <summary>
        /// The design slider change waiting to be applied, and whether a design slider is being dragged.
        /// </summary>
        private DispatcherOperation _abutmentDesignSliderDelayDispatcherOperation;
        private Func<Task> _abutmentDesignSliderDelayAction;
        private bool _abutmentDesignSliderIsDragged;

        private const string UnsolvableErrorFilenameAbutment = "AbutmentUnsolvable";

        public ObservableCollection<AbutmentDesign> AbutmentDesigns { get; } = new ObservableCollection<AbutmentDesign>();

        public AbutmentDesign CurrentAbutmentDesign { get; set; }

        public AbutmentV2PropertiesViewModel AbutmentV2PropertiesVM { get; }

        /// <summary>
        /// Whether designs of the second implementation can be used (the library holds designs).
        /// </summary>
        public bool AbutmentV2Supported => AbutmentDesigns.Count > 0;

        /// <summary>
        /// The teeth that carry an abutment of the second implementation.
        /// </summary>
        public List<Tooth> AbutmentV2Teeth => m_processor == null ? new List<Tooth>() : m_processor.ApplicableTeeth.Where(t => t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] != null).ToList();

        public Visibility AbutmentV2Visibility => AbutmentV2Supported ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// The abutments (tops), whose changes one undo step holds.
        /// </summary>
        private List<ToothPart> UndoRedoTopParts => PartsOfApplicableTeeth(ToothPartType.Abutment, ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2);

        /// <summary>
        /// The emergence profiles (bottoms), whose changes one undo step holds.
        /// </summary>
        private List<ToothPart> UndoRedoBottomParts => PartsOfApplicableTeeth(ToothPartType.EmergenceProfile, ToothPartType.FreeformEmergence);

        private static ITranslationProvider Translation => ConfigBase.Translation;

        public AbutmentProcessorControl()
        {
            InitializeComponent();
            AbutmentV2PropertiesVM = new AbutmentV2PropertiesViewModel();
            m_angulatedScrewChannelEditor = new AngulatedScrewChannelEditor(this);
            m_Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            m_Timer.Tick += async (s, e) => await ApplyPendingChangesToCurrentInteractiveAbutmentImpl(false);
        }

        private List<ToothPart> PartsOfApplicableTeeth(params ToothPartType[] types)
        {
            if (m_processor == null)
                return new List<ToothPart>();
            return m_processor.ApplicableTeeth.SelectMany(t => t.GetAllPartsByType(types)).Distinct().ToList();
        }

        /// <summary>
        /// Loads the designs, creates the abutments the teeth lack, builds every tooth once and starts the timer.
        /// </summary>
        public override async Task PrepareControlActionAsync()
        {
            m_processor = Processor as AbutmentProcessor;
            if (m_processor == null)
                return;
            jaw = GetJaw();
            PrepareAction();

            foreach (var design in HandleNoAbutmentDesignsDefined())
                LoadedAdditionalAbutmentDesignHandler(design);
            CurrentAbutmentDesign = AbutmentDesigns.FirstOrDefault(d => d.Name == ApplicationSettings.LastUsedAbutmentDesign)
                ?? AbutmentDesigns.FirstOrDefault(d => d.Name == ApplicationSettings.AbutmentV2DesignLibraryDefault)
                ?? AbutmentDesigns.FirstOrDefault();
            if (CurrentAbutmentDesign != null)
                AbutmentV2PropertiesVM.SetCurrentValues(CurrentAbutmentDesign, true);

            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                foreach (ToothPart part in t.Parts)
                {
                    SaveVisibilityFlag(part);
                    SaveTransparencyAndMouseColliderFlag(part);
                }
            }

            // Teeth without an abutment get one: from the current design when the library holds designs, else the plain one.
            var teethWithoutAbutment = m_processor.ApplicableTeeth.Where(t => t[ToothPartType.Abutment] == null && t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] == null).ToList();
            try
            {
                if (AbutmentV2Supported)
                {
                    var created = await CreateAbutmentEditInterfacesV2(teethWithoutAbutment);
                    foreach (var entry in created.Where(c => c.Value != null))
                        entry.Key.AddPart(entry.Value);
                }
                else
                {
                    await AddAbutmentsToTeeth(teethWithoutAbutment);
                }
            }
            catch (UserBreakException)
            {
                return;
            }

            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                if (t[ToothPartType.EmergenceProfile] is EmergenceProfileEditInterface emergenceProfile)
                    emergenceProfile.OnMeshChanged += ei_OnMeshChanged;
                RegisterToothForUpdate(t, PendingUpdateType.All);
            }
            IProcessor.OnToothPartChanged += ei_OnToothPartChanged;
            RenderEffectProvider.RenderEffectDrawModeChanged += OnRenderEffectDrawModeChanged;

            m_IsPrepared = true;
            await ApplyPendingToothChanges(true);
            m_IsPreparedFullyDone = true;
            StartTimer();
        }

        public override Task<bool> AcceptAsync()
        {
            return ((IUserControlRegistrationObserver)this).AcceptAsync();
        }

        /// <summary>
        /// Validates and stores the parts (OnPreAcceptAction), then finishes the processor.
        /// </summary>
        private async Task<bool> AcceptAsyncImpl()
        {
            if (!await OnPreAcceptAction(true))
                return false;
            StopTimer();
            m_processor?.FinalizeAction();
            EndStep();
            return true;
        }

        /// <summary>
        /// Ends the editing and undoes the step's changes.
        /// </summary>
        public override async Task<bool> RejectAsync()
        {
            if (m_processor != null && m_IsPrepared)
            {
                FinishAbutmentDesignSliderDelayDispatcherOperation(true);
                ApplyPendingToothChanges_WaitForStop(true, false);
                await EndManualEmergenceProfileDesignModeAndClean();
            }
            EndStep();
            return true;
        }

        private void EndStep()
        {
            Terminated = true;
            StopTimer();
            task_cst.Cancel();
            IProcessor.OnToothPartChanged -= ei_OnToothPartChanged;
            RenderEffectProvider.RenderEffectDrawModeChanged -= OnRenderEffectDrawModeChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !BaseWasDisposed)
            {
                _IsDisposed = true;
                EndStep();
            }
            base.Dispose(disposing);
        }

        private void StartTimer()
        {
            m_Timer.Start();
        }

        private void StopTimer()
        {
            m_Timer.Stop();
        }

        /// <summary>
        /// Queues the tooth's parts for the next ApplyPendingToothChanges.
        /// </summary>
        private void RegisterToothForUpdate(Tooth t, PendingUpdateType type = PendingUpdateType.All)
        {
            lock (updateRestrictionList)
            {
                updateRestrictionList.TryGetValue(t, out var queued);
                updateRestrictionList[t] = queued | type;
            }
        }

        /// <summary>
        /// Waits until a running update of the teeth has ended; cancels it first when asked, and then undoes what it
        /// had changed unless the caller undoes itself.
        /// </summary>
        private void ApplyPendingToothChanges_WaitForStop(bool cancelRunningUpdate = false, bool undoCancelledUpdate = true)
        {
            var running = _ApplyPendingToothChangesGoingOnRightNow;
            if (running == null || running.IsCompleted)
                return;
            if (cancelRunningUpdate)
                _ApplyPendingToothChangesGoingOnRightNowCancelToken?.Cancel();
            // On the control's thread the dispatcher keeps running while waiting, since the update ends there.
            if (Dispatcher.CheckAccess())
            {
                var frame = new DispatcherFrame();
                running.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }
            else
            {
                ((IAsyncResult)running).AsyncWaitHandle.WaitOne();
            }
            if (cancelRunningUpdate && undoCancelledUpdate && m_processor != null)
                UndoAction();
        }

        /// <summary>
        /// Rebuilds what is queued for one tooth: its library model for the emergence profile, its abutment for the top.
        /// </summary>
        private void ApplyPendingToothChangesToToothNow(Tuple<Tooth, PendingUpdateType, CancellationToken> item)
        {
            if (item.Item3.IsCancellationRequested)
                return;
            Tooth t = item.Item1;
            if ((item.Item2 & PendingUpdateType.EmergenceProfile) != PendingUpdateType.None)
                m_processor.UpdateLibraryModel(t, AsyncAwaitHelper?.WatchDog);
            if ((item.Item2 & PendingUpdateType.AbutmentEditInterface) != PendingUpdateType.None)
            {
                var abutment = (t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] ?? t[ToothPartType.Abutment]) as AbutmentEditInterface;
                abutment?.UpdateVisuals(0);
            }
        }

        /// <summary>
        /// Rebuilds the abutments built fast for interactivity (all of them when forced).
        /// </summary>
        private Task AbutmentEditInterface_UpdateCurrentMeshWasCreatedFastForInteractivity(bool forceNowEvenIfInteractive)
        {
            return ApplyPendingChangesToCurrentInteractiveAbutmentImpl(forceNowEvenIfInteractive);
        }

        /// <summary>
        /// Stores the design values the abutment was built with in its meta data.
        /// </summary>
        private void StoreConstructionParamAsMetaData(AbutmentEditInterface ai, Tooth t)
        {
            AbutmentV2PropertiesVM.WriteAbutmentDesignDescriptorIntoMeshMetaData(ai, ai.AbutmentDesignCurrentName);
        }

        private bool IsAbutmentAllowedForTooth(Tooth t)
        {
            return PartIsInApplicableTeeth(t);
        }

        private List<AbutmentDesignLimitValidatorResult> ValidateAbutments()
        {
            bool editingAbutments = m_processor is AbutmentEditProcessor;
            return AbutmentDesignLimitValidator.ValidateAbutmentDesignLimitsAndShowErrorsDirectly(m_processor.ApplicableTeeth,
                t => editingAbutments ? t[ToothPartType.EmergenceProfile] : t[ToothPartType.Abutment], Title);
        }

        /// <summary>
        /// Applies the design slider change that waits for the dispatcher now, or drops it when asked.
        /// </summary>
        private void FinishAbutmentDesignSliderDelayDispatcherOperation(bool dropPendingChange)
        {
            var operation = _abutmentDesignSliderDelayDispatcherOperation;
            var action = _abutmentDesignSliderDelayAction;
            _abutmentDesignSliderDelayDispatcherOperation = null;
            _abutmentDesignSliderDelayAction = null;
            if (operation == null || operation.Status != DispatcherOperationStatus.Pending)
                return;
            operation.Abort();
            if (!dropPendingChange)
                action();
        }

        public void AbutmentV2Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (e.NewValue == null || AbutmentV2PropertiesVM == null)
                return;
            ConstructionParam cp;
            if (sender == AbutmentV2PropertiesVM.SliderAbutmentSideAngle)
                cp = ConstructionParam.AbutmentV2SideAngle;
            else if (sender == AbutmentV2PropertiesVM.SliderTopSideMarginSize)
                cp = ConstructionParam.TopSideMarginSize;
            else if (sender == AbutmentV2PropertiesVM.SliderTopSideAngularity)
                cp = ConstructionParam.TopSideAngularity;
            else
                return;
            double value = e.NewValue.Value;
            bool? preview = _abutmentDesignSliderIsDragged ? true : null;

            // Only the last change of a series is applied, once the dispatcher is idle.
            FinishAbutmentDesignSliderDelayDispatcherOperation(true);
            _abutmentDesignSliderDelayAction = () => cbAbutmentDesign_SelectionChanged(cp, value, preview);
            _abutmentDesignSliderDelayDispatcherOperation = Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                var action = _abutmentDesignSliderDelayAction;
                _abutmentDesignSliderDelayDispatcherOperation = null;
                _abutmentDesignSliderDelayAction = null;
                action?.Invoke();
            }));
        }

        public void AbutmentV2Slider_DragStart(object sender, RoutedEventArgs e)
        {
            _abutmentDesignSliderIsDragged = true;
        }

        public void AbutmentV2Slider_DragCompleted(object sender, RoutedEventArgs e)
        {
            _abutmentDesignSliderIsDragged = false;
            FinishAbutmentDesignSliderDelayDispatcherOperation(false);
        }

        private static void ResetToggle(ToggleButton toggle)
        {
            toggle.IsChecked = false;
        }

        /// <summary>
        /// Starts the screw channel angle editing while one of its modes is checked, else finishes it.
        /// </summary>
        private void UpdateAngulatedScrewChannelMode()
        {
            if (m_processor == null || !ApplicationSettings.AbutmentEditScrewChannelsWithArrows)
                return;
            if (angulatedScrewChannelMode_Clickable.IsChecked == true || angulatedScrewChannelMode_Draggable.IsChecked == true)
                m_angulatedScrewChannelEditor.StartAngleEditSession(m_processor.ApplicableTeeth);
            else
                m_angulatedScrewChannelEditor.FinishAngleEditSession(m_processor.ApplicableTeeth);
        }

        private void angulatedScrewChannelMode_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (suppressAngulatedScrewChannelMode_Unchecked)
                return;
            UpdateAngulatedScrewChannelMode();
        }

        /// <summary>
        /// Goes back to the screw channel angle editing on the advanced tab.
        /// </summary>
        private void ReturnToScrewChannelAngulation()
        {
            tabAbutmentAdvanced.IsSelected = true;
            angulatedScrewChannelMode_Clickable.IsChecked = true;
        }

        /// <summary>
        /// When a screw channel cuts through an emergence profile, asks whether to go back and angulate it;
        /// true when the user goes back.
        /// </summary>
        private bool AskUserHowToHandleScrewChannelEmergenceProfileIntersectionIfAny()
        {
            bool anyIntersection = m_processor.ApplicableTeeth
                .Select(t => (t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] ?? t[ToothPartType.Abutment]) as AbutmentEditInterface)
                .Any(ai => ai != null && ai.ScrewChannelIntersectsEmergenceProfile);
            if (!anyIntersection)
                return false;
            return SolverenMessageBox.Show(Translation["AbutmentScrewChannelIntersectsEmergenceProfile"], Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Scales the margins of the abutments as the top margin setting asks; done by the abutments' rebuild.
        /// </summary>
        private void HandleAbutmentMarginScale()
        {
            foreach (var ai in UndoRedoTopParts.OfType<AbutmentEditInterface>())
                ai.UpdateVisuals(0);
        }

        private void EnsureTransitionControlPointVisibilityInEmergenceProfileEditInterface(List<ToothPart> parts)
        {
            foreach (var emergenceProfile in parts.OfType<EmergenceProfileEditInterface>())
                emergenceProfile.EnsureTransitionControlPointVisibility();
        }

        /// <summary>
        /// True when a tooth has an emergence profile freeformed outside this step; the out value tells whether
        /// those freeformed parts are already editable emergence profiles (null when there are none).
        /// </summary>
        private bool CheckForFreeformedEmergenceProfiles(bool showMessage, out bool? isFreeformMaterialOfRightSubtype)
        {
            isFreeformMaterialOfRightSubtype = null;
            bool anyFreeformedElsewhere = false;
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                ToothPart freeform = t[ToothPartType.FreeformEmergence];
                if (freeform == null)
                    continue;
                bool editable = freeform is EmergenceProfileEditInterface;
                isFreeformMaterialOfRightSubtype = isFreeformMaterialOfRightSubtype.GetValueOrDefault(true) && editable;
                anyFreeformedElsewhere |= !editable;
            }
            return anyFreeformedElsewhere;
        }

        /// <summary>
        /// Gives every tooth with a freeformed emergence profile an editable one; returns the teeth changed.
        /// </summary>
        private List<Tooth> CreateNecessaryEmergenceProfiles(bool registerMeshChanges)
        {
            var changed = new List<Tooth>();
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                if (t[ToothPartType.FreeformEmergence] == null || t[ToothPartType.EmergenceProfile] is EmergenceProfileEditInterface)
                    continue;
                var emergenceProfile = new EmergenceProfileEditInterface { PartType = ToothPartType.EmergenceProfile, Scene = GetScene() };
                if (registerMeshChanges)
                    emergenceProfile.OnMeshChanged += ei_OnMeshChanged;
                t.AddPart(emergenceProfile);
                changed.Add(t);
            }
            return changed;
        }

        /// <summary>
        /// Shows the abutments as sticks (opaque, the other parts see-through) while the parts of the tab exist.
        /// </summary>
        private void IsInStickModeUpdateFromExistingParts()
        {
            bool stickMode = UndoRedoTopParts.Count > 0 || UndoRedoBottomParts.Count > 0;
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                foreach (ToothPart part in t.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts))
                {
                    if (stickMode)
                        part.Opacity = OpacityForEditing;
                    else
                        RestoreTransparencyAndMouseColliderFlag(part);
                }
            }
        }

        /// <summary>
        /// The library model of a bottom follows its freeformed emergence profile.
        /// </summary>
        private void UpdateLibraryModelsForBottomsWithFreeformedEmergenceProfileIfNecesarry()
        {
            if (m_processor == null)
                return;
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                if (t[ToothPartType.Bottom] != null && t[ToothPartType.FreeformEmergence] != null)
                    m_processor.UpdateLibraryModel(t, AsyncAwaitHelper?.WatchDog);
            }
        }

        private void checkBoxVisualizeDistanceToCrown_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            bool show = checkBoxVisualizeDistanceToCrown.IsChecked.GetValueOrDefault(false);
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                if ((t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] ?? t[ToothPartType.Abutment]) is AbutmentEditInterface ai)
                    ai.VisualizeDistanceOnThisObject = show ? t[ToothPartType.Crown] : null;
            }
        }

        private void OnRenderEffectDrawModeChanged(object sender, EventArgs e)
        {
            GetScene()?.EnforceDrawNow();
        }

        /// <summary>
        /// An emergence profile changed: its abutment follows at the next update.
        /// </summary>
        private void ei_OnMeshChanged(ViewerObject objThatChanged, bool meshCoordinateSystemTransformationChanged, bool vertexPositionDataChanged, bool triangleIndexDataChanged, int meshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            foreach (Tooth t in (objThatChanged as ToothPart)?.Teeth ?? new List<Tooth>())
                RegisterToothForUpdate(t, PendingUpdateType.AbutmentEditInterface);
        }

        /// <summary>
        /// Applies a change of an abutment parameter to one tooth: the value is set and the abutment rebuilt.
        /// </summary>
        private void ProcessParameterChangeAbutment_UpdateCurrentTooth(ConstructionParam cp, Tooth t, double newValue, bool doBackupForUndo, int level, bool dontUpdateVisualsNow, bool previewModeForInteraction)
        {
            m_processor.SetParameterForTooth(t, cp, newValue);
            if ((t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] ?? t[ToothPartType.Abutment]) is AbutmentEditInterface ai)
            {
                ai.CurrentMeshWasCreatedFastForInteractivity = previewModeForInteraction;
                if (!dontUpdateVisualsNow)
                    ai.UpdateVisuals(level);
            }
        }
    }
}
