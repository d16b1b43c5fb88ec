using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using DentalServices;
using WPFToothSelectionControlv2;
using static DentalServices.CrownGeneration;

namespace DentalProcessorControls
{
    /// <summary>
    /// The main part of the crown generation control: its processor, the result lists per tooth, the state shown, the
    /// known styles and the tooth selection for submitting.
    /// </summary>
    public partial class CloudBackendCrownGenerationProcessorControl
    {
        /// <summary>
        /// The style sent when the user continues without choosing one.
        /// </summary>
        public const string DefaultSubmitTagValue = "default";

        /// <summary>
        /// Part types hidden while the step is open (alternatives the user did not choose).
        /// </summary>
        private static readonly ToothPartTypeCollection HidePartTypesOnStart = new ToothPartTypeCollection(ToothPartType.ToothModelAlternative, ToothPartType.IgnoredLaterReplaceMeWithAnEarlier);

        public enum State
        {
            None,
            Submitting,
            ShowingResult,
            RequestingFeedback,
        }

        private CloudBackendCrownGenerationProcessor m_processor;
        private bool m_PrepareControlActionMainInitializationDone;
        private bool _UpdateUIBasedOnCrownGenerationStatusOrJawRunning;
        private bool _AskToUseThisToothModelAlternativeIfRequiredRunning;
        private int _CrownGeneration_Events_Pending;
        private DispatcherOperation _UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp;
        private ScopedCounter _ignoreOnToothPartChangedEventCounter;
        private bool _DidInitUIWithFeedback;
        private int _StartCrownGenerationCallCountSinceStartAtAll;
        private readonly HashSet<int> _FindJobsTriedExecuteDownloadForToothNumbers = new HashSet<int>();
        private HashSet<ToothPart> _instantAnatomicToothMorphingBackupIdsInitial;
        private IInstantAnatomicToothMorphingViewModel _instantAnatomicToothMorphingViewModel;
        private bool _isCrownGenerationCalculating;
        private ICrownGenerationResultsForToothComboBoxEntry _currentResultTooth;
        private CrownGenerationToothPartInformation _currentToothPartInfo;
        private State _currentState;
        private int _selectedResultTabIndex;

        public CloudBackendCrownGenerationProcessorControl()
        {
            MyResultForAllTeeth = new CrownGenerationResultsForAllTooth(this);
            InstantAnatomicToothMorphingViewModel = DentalConfig.Ioc.DependencyLocator.GetDependency<DentalProcessors.ViewModels.IInstantAnatomicToothMorphingViewModelInAICrown>();
            InitializeComponent();
            DataContext = this;
        }

        public override IProcessor Processor
        {
            get => m_processor;
            set => m_processor = value as CloudBackendCrownGenerationProcessor;
        }

        /// <summary>
        /// The entries of the result combo box: one per tooth with results, sorted along the jaw, and the all-teeth entry last
        /// once two teeth have results.
        /// </summary>
        public ObservableCollection<ICrownGenerationResultsForToothComboBoxEntry> CrownGenerationResultsComboBoxItems { get; } = new ObservableCollection<ICrownGenerationResultsForToothComboBoxEntry>();

        /// <summary>
        /// The per-tooth entries of the result combo box.
        /// </summary>
        public List<CrownGenerationResultsForToothViewModel> CrownGenerationResults => CrownGenerationResultsComboBoxItems.OfType<CrownGenerationResultsForToothViewModel>().ToList();

        public CrownGenerationResultsForAllTooth MyResultForAllTeeth { get; }

        /// <summary>
        /// The generated parts received or found, with what crown generation stored on them.
        /// </summary>
        public Dictionary<ToothPart, CrownGenerationToothPartInformation> CrownGenerationFinishedToothPartInformationToParts { get; } = new Dictionary<ToothPart, CrownGenerationToothPartInformation>();

        public ObservableCollection<Tooth> CrownGenerationCalculatingForTeeth { get; } = new ObservableCollection<Tooth>();

        public ObservableCollection<Tooth> CrownGenerationNotStartedForTeeth { get; } = new ObservableCollection<Tooth>();

        /// <summary>
        /// The teeth the next submit sends.
        /// </summary>
        public ObservableCollection<Tooth> TeethSelectedForSubmit { get; } = new ObservableCollection<Tooth>();

        private List<ToothPart> PartsReceivedWhileProcessorWasOpen { get; } = new List<ToothPart>();

        private List<ToothPart> HiddenPartTypesOnStart { get; } = new List<ToothPart>();

        private List<ToothPart> LockedAdaptedCrownsOnStartThatMustBeAcceptedOrRejected { get; set; }

        private Dictionary<ToothPart, bool> AskedToUseThisToothModelAlternative { get; } = new Dictionary<ToothPart, bool>();

        private bool? AskedToUseThisToothModelAlternativeCancelHappened { get; set; }

        private Dictionary<ToothPart, bool> AskToUseThisToothModelAlternativeIfRequiredAdjustedVisibilityBecauseOfFinishedToothPart { get; } = new Dictionary<ToothPart, bool>();

        /// <summary>
        /// Whether a calculation runs, also while its start or end events still wait for the UI thread.
        /// </summary>
        public bool IsCrownGenerationCalculating
        {
            get => _isCrownGenerationCalculating || _CrownGeneration_Events_Pending > 0;
            private set => _isCrownGenerationCalculating = value;
        }

        /// <summary>
        /// The upload state of a running job is the service's; none is reported to the control.
        /// </summary>
        public bool IsCrownGenerationCurrentlyUploading { get; private set; }

        public State CurrentState
        {
            get => _currentState;
            set
            {
                _currentState = value;
                RaisePropertyChanged();
            }
        }

        public bool UserRejectedTooth { get; set; }

        public bool WasInsideWizardInPrepareAction { get; private set; }

        public bool AllowCrownFeedback { get; private set; }

        public int SelectedResultTabIndex
        {
            get => _selectedResultTabIndex;
            set
            {
                _selectedResultTabIndex = value;
                RaisePropertyChanged();
            }
        }

        public bool SingleToothNumberMode { get; set; }

        public string ToothNumberText { get; set; }

        public string TabSubmitHeader { get; set; }

        public bool HasApplicableTeethInBothJaws { get; set; }

        public bool ShowUpperJaw { get; set; }

        public List<CrownStyle> KnownStyles { get; set; }

        public string CurrentStyleText { get; set; }

        public CrownStyle SelectedStyleItem { get; set; }

        /// <summary>
        /// The teeth of the all-teeth entry.
        /// </summary>
        public string AllTeethDisplayString => ToothList.ToothNumbersForDisplay(CrownGenerationResults.Select(r => r.Tooth), true);

        public IInstantAnatomicToothMorphingViewModel InstantAnatomicToothMorphingViewModel
        {
            get => _instantAnatomicToothMorphingViewModel;
            set
            {
                if (_instantAnatomicToothMorphingViewModel != null)
                    _instantAnatomicToothMorphingViewModel.PropertyChanged -= InstantAnatomicToothMorphingViewModel_PropertyChanged;
                _instantAnatomicToothMorphingViewModel = value;
                if (_instantAnatomicToothMorphingViewModel != null)
                    _instantAnatomicToothMorphingViewModel.PropertyChanged += InstantAnatomicToothMorphingViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// The entry shown: a tooth's results or the all-teeth entry.
        /// </summary>
        public ICrownGenerationResultsForToothComboBoxEntry CurrentResultTooth
        {
            get => _currentResultTooth;
            set
            {
                _currentResultTooth = value;
                if (value is CrownGenerationResultsForToothViewModel toothResult)
                {
                    _currentToothPartInfo = toothResult.CurrentToothPartInfo;
                }
                else if (value is CrownGenerationResultsForAllTooth allTeeth)
                {
                    allTeeth.RebuildStyleGroups();
                }
                UpdatePartVisibilities();
                UpdateCurrentState();
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(CurrentToothPartInfo));
            }
        }

        /// <summary>
        /// The result shown for the current tooth; setting it selects it in the tooth's entry.
        /// </summary>
        public CrownGenerationToothPartInformation CurrentToothPartInfo
        {
            get => _currentToothPartInfo;
            set
            {
                _currentToothPartInfo = value;
                if (value != null && CurrentResultTooth is CrownGenerationResultsForToothViewModel toothResult && toothResult.GeneratedPartsInfos.Contains(value))
                {
                    toothResult.CurrentToothPartInfo = value;
                }
                UpdatePartVisibilities();
                RaisePropertyChanged();
            }
        }

        private void UpdateUIBasedOnCrownGenerationStatusOrJawSoon()
        {
            if (_UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp?.Status != DispatcherOperationStatus.Pending)
            {
                _UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp = Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
                {
                    UpdateUIBasedOnCrownGenerationStatusOrJaw();
                });
            }
        }

        /// <summary>
        /// Calculating: submitting; no results: none; every tooth with results has an answer: showing the result;
        /// otherwise the user's feedback is asked for.
        /// </summary>
        private void UpdateCurrentState()
        {
            List<CrownGenerationResultsForToothViewModel> results = CrownGenerationResults;
            if (IsCrownGenerationCalculating)
            {
                CurrentState = State.Submitting;
            }
            else if (results.Count == 0)
            {
                CurrentState = State.None;
            }
            else if (results.All(r => r.CurrentUserAcceptedSelection != CrownGenerationResultsForToothViewModel.UserAcceptedSelection.None))
            {
                CurrentState = State.ShowingResult;
            }
            else
            {
                CurrentState = State.RequestingFeedback;
            }
        }

        private void RaisePropertyChangedForCrownGenerationCalculatingForTeethTextAndOtherDisplayInformation()
        {
            RaisePropertyChanged(nameof(IsCrownGenerationCalculating));
            RaisePropertyChanged(nameof(CrownGenerationCalculatingForTeeth));
            RaisePropertyChanged(nameof(CrownGenerationNotStartedForTeeth));
            RaisePropertyChanged(nameof(AllTeethDisplayString));
        }

        /// <summary>
        /// The finished generated parts of a tooth (with triangles).
        /// </summary>
        private List<ToothPart> CrownGenerationFinishedForToothPartsInTooth(Tooth tooth)
        {
            return tooth.Parts.Where(p => p.TriangleCount > 0 && (CrownGenerationFinishedToothPartInformationToParts.ContainsKey(p) || CrownGenerationToothPartInformation.IsCrownGenerationToothPart(p))).ToList();
        }

        /// <summary>
        /// Forgets a part: its information leaves the map and the tooth entries.
        /// </summary>
        private void CrownGenerationFinishedToothPartInformationToPartsRemovePart(ToothPart part)
        {
            if (part == null || !CrownGenerationFinishedToothPartInformationToParts.TryGetValue(part, out var info))
            {
                return;
            }
            CrownGenerationFinishedToothPartInformationToParts.Remove(part);
            foreach (var result in CrownGenerationResults)
            {
                if (result.GeneratedPartsInfos.Remove(info))
                {
                    result.CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(false);
                }
            }
        }

        private ToothPart GetToothPartFromCrownGenerationToothPartInformation(Tooth tooth, CrownGenerationToothPartInformation info)
        {
            return CrownGenerationFinishedToothPartInformationToParts.FirstOrDefault(pair => pair.Value == info && (tooth == null || pair.Key.Tooth == tooth)).Key;
        }

        /// <summary>
        /// Keeps the selection of each tooth entry valid and shows the current entry's selection.
        /// </summary>
        private void CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(bool forceNewSelection)
        {
            foreach (var result in CrownGenerationResults)
            {
                result.CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(forceNewSelection);
            }
            if (CurrentResultTooth is CrownGenerationResultsForToothViewModel toothResult)
            {
                _currentToothPartInfo = toothResult.CurrentToothPartInfo;
                RaisePropertyChanged(nameof(CurrentToothPartInfo));
            }
            MyResultForAllTeeth.RebuildStyleGroups();
            UpdatePartVisibilities();
        }

        /// <summary>
        /// Shows the selected result of each tooth and hides the tooth's other results.
        /// </summary>
        private void UpdatePartVisibilities()
        {
            if (m_processor == null || IsHiddenProcessorControlMode)
            {
                return;
            }
            foreach (var result in CrownGenerationResults)
            {
                foreach (var info in result.GeneratedPartsInfos)
                {
                    ToothPart part = GetToothPartFromCrownGenerationToothPartInformation(result.Tooth, info);
                    if (part != null)
                    {
                        part.Visible = info == result.CurrentToothPartInfo;
                    }
                }
            }
            AllowCrownFeedbackUpdate(true);
        }

        private void UpdatePartVisibilitiesAndZoomToScene()
        {
            UpdatePartVisibilities();
        }

        private void CloudBackendCrownGenerationProcessorControl_OnVisibilityOfObjectChanged(DentalBaseDotNet.ViewerObject obj, bool visible)
        {
            if (m_processor == null)
            {
                return;
            }
            AllowCrownFeedbackUpdate(true);
        }

        private void AllowCrownFeedbackUpdate(bool raise)
        {
            AllowCrownFeedbackCalculateCurrentValue(raise, null);
        }

        /// <summary>
        /// Feedback is allowed while a selected result is shown. An accepted result whose part is hidden is collected
        /// into <paramref name="hiddenAcceptedParts"/>: accepting then is not possible.
        /// </summary>
        private void AllowCrownFeedbackCalculateCurrentValue(bool raise, List<ToothPart> hiddenAcceptedParts)
        {
            bool allow = false;
            foreach (var result in CrownGenerationResults)
            {
                ToothPart part = GetToothPartFromCrownGenerationToothPartInformation(result.Tooth, result.CurrentToothPartInfo);
                if (part == null)
                {
                    continue;
                }
                if (part.Visible)
                {
                    allow = true;
                }
                else if (result.CurrentUserAcceptedSelection == CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Accept)
                {
                    hiddenAcceptedParts?.Add(part);
                }
            }
            AllowCrownFeedback = allow;
            if (raise)
            {
                RaisePropertyChanged(nameof(AllowCrownFeedback));
            }
        }

        private string GetDisplayStyleAndTimeAgoFinished(CrownGenerationToothPartInformation info)
        {
            if (info == null)
            {
                return "";
            }
            string style = CrownStyle.GetDisplayName(info.Style);
            if (info.CloudCrownGenerationFinishTimeUtc == null)
            {
                return style;
            }
            int minutesAgo = (int)Math.Max(0, Math.Round((DateTime.UtcNow - info.CloudCrownGenerationFinishTimeUtc.Value).TotalMinutes));
            return $"{style} ({minutesAgo} min)";
        }

        /// <summary>
        /// The styles known: those of the style list setting, in its order (the construction parameter holds the index + 1).
        /// </summary>
        public void InitKnownStyles()
        {
            KnownStyles = (ApplicationSettings.CloudBackendCrownGenerationStyleListForConstructionParam ?? "")
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(name => new CrownStyle(name))
                .ToList();
            if (string.IsNullOrWhiteSpace(CurrentStyleText))
            {
                CurrentStyleText = m_processor?.SubmitStyle;
            }
            SelectedStyleItem = KnownStyles.FirstOrDefault(style => style.Name == CurrentStyleText);
            RaisePropertyChanged(nameof(KnownStyles));
        }

        /// <summary>
        /// Shows the teeth's crown generation options on the sliders; options the teeth do not share stay unset.
        /// </summary>
        public void ConfigureSliderForTeeth(List<Tooth> teeth)
        {
            if (teeth == null || teeth.Count == 0)
            {
                return;
            }
            double? Shared(Func<Tooth, double> value) => teeth.Select(value).Distinct().Count() == 1 ? value(teeth[0]) : null;
            bool? SharedFlag(Func<Tooth, bool> value) => teeth.Select(value).Distinct().Count() == 1 ? value(teeth[0]) : null;
            sliderCrownGenDistanceToAntagonist.Value = Shared(t => t.CrownGenDistanceToAntagonist);
            sliderCrownGenDistanceToNeighbor.Value = Shared(t => t.CrownGenDistanceToNeighbor);
            sliderCrownGenStyleTransferStrength.Value = Shared(t => t.CrownGenStyleTransferStrength);
            sliderCrownGenDoArealInterproximalContacts.Value = Shared(t => t.CrownGenDoArealInterproximalContacts);
            sliderCrownGenStyleRequestedSurfaceDetails.Value = Shared(t => t.CrownGenStyleRequestedSurfaceDetails);
            cbCrownGenDoMaxDepth.IsChecked = SharedFlag(t => t.CrownGenDoMaxDepth);
            cbCrownGenDoHighResStyle.IsChecked = SharedFlag(t => t.CrownGenDoTransferHighResStyle);
            cbCrownGenEnforceInterproximalContacts.IsChecked = SharedFlag(t => t.CrownGenEnforceInterproximalContacts);
        }

        /// <summary>
        /// The teeth selected for the next submit become the teeth not started yet.
        /// </summary>
        private void TeethSelectedForSubmitSetToCrownGenerationNotStartedForTeeth(bool updateToothSelectionControls)
        {
            TeethSelectedForSubmit.Clear();
            foreach (var t in CrownGenerationNotStartedForTeeth)
            {
                TeethSelectedForSubmit.Add(t);
            }
            if (updateToothSelectionControls)
            {
                UpdateToothSelectionControlSelection(tsc);
                UpdateToothSelectionControlSelection(tsc2);
            }
            RaisePropertyChanged(nameof(TeethSelectedForSubmit));
        }

        private void UpdateToothSelectionControlSelection(ToothSelectionControl control)
        {
            if (control == null || m_processor == null)
            {
                return;
            }
            foreach (var t in m_processor.ApplicableTeeth)
            {
                control[t.ToothNumber.ToString()].ColorKey = TeethSelectedForSubmit.Contains(t) ? "Selected" : null;
            }
        }

        /// <summary>
        /// Shows the applicable teeth of one jaw on a tooth chart and wires its clicks.
        /// </summary>
        private void SetupToothSelectionControlFromApplicableTeeth(ToothSelectionControl control, bool upper, ToothClickedEventHandler toothClicked)
        {
            control.DisplayMode = upper ? JawDisplayMode.UpperOnly : JawDisplayMode.LowerOnly;
            control.ToothClicked -= toothClicked;
            control.ToothClicked += toothClicked;
            UpdateToothSelectionControlSelection(control);
        }

        private void TscToothClicked(ToothEventArgs e) => ToggleToothSelectedForSubmit(e.ToothNumber, tsc);

        private void Tsc2ToothClicked(ToothEventArgs e) => ToggleToothSelectedForSubmit(e.ToothNumber, tsc2);

        /// <summary>
        /// A click on a tooth not started yet adds it to the submit or takes it out again.
        /// </summary>
        private void ToggleToothSelectedForSubmit(int toothNumber, ToothSelectionControl control)
        {
            Tooth tooth = CrownGenerationNotStartedForTeeth.FirstOrDefault(t => t.ToothNumber == toothNumber);
            if (tooth == null)
            {
                return;
            }
            if (!TeethSelectedForSubmit.Remove(tooth))
            {
                TeethSelectedForSubmit.Add(tooth);
            }
            UpdateToothSelectionControlSelection(control);
            RaisePropertyChanged(nameof(TeethSelectedForSubmit));
        }

        /// <summary>
        /// Submit starts crown generation for the teeth selected, in the style of the submit box.
        /// </summary>
        private async void bSubmit_Click(object sender, RoutedEventArgs e)
        {
            _ = await startCrownGenForAll("CloudBackendCrownGenerationSubmitClick", false);
        }

        /// <summary>
        /// Resubmit starts it again for the teeth of the result shown (one tooth or all), in the style of the resubmit box.
        /// </summary>
        private async void bResubmit_Click(object sender, RoutedEventArgs e)
        {
            CrownStyle submitStyle = SelectedStyleItem;
            SelectedStyleItem = ResubmitStyleComboBox.SelectedItem as CrownStyle ?? submitStyle;
            List<Tooth> teeth = CurrentResultTooth is CrownGenerationResultsForToothViewModel toothResult ? new List<Tooth> { toothResult.Tooth } : CrownGenerationResults.Select(r => r.Tooth).ToList();
            try
            {
                _ = await StartCrownGeneration(teeth, StartCrownGenerationFlags.None, "CloudBackendCrownGenerationResubmitClick", false, false);
            }
            finally
            {
                SelectedStyleItem = submitStyle;
            }
        }

        /// <summary>
        /// Whether earlier jobs are still looked for: only once per tooth number.
        /// </summary>
        private bool ShallFindExistingResults(Tooth tooth)
        {
            return !_FindJobsTriedExecuteDownloadForToothNumbers.Contains(tooth.ToothNumber);
        }

        /// <summary>
        /// Starts crown generation for the teeth selected for submit.
        /// </summary>
        private Task<List<RunningTaskInformation>> startCrownGenForAll(string requestReason, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard)
        {
            return StartCrownGeneration(TeethSelectedForSubmit.ToList(), StartCrownGenerationFlags.None, requestReason, false, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard);
        }

        private Task<List<RunningTaskInformation>> StartCrownGeneration(IEnumerable<Tooth> teeth, StartCrownGenerationFlags startCrownGenerationFlags, string requestReason, bool isPrepareAction, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard)
        {
            return StartCrownGeneration(teeth, null, null, requestReason, startCrownGenerationFlags, isPrepareAction, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard, null);
        }

        // The form the preparation margin control calls, with the window and helper of its own step.
        public Task<List<RunningTaskInformation>> StartCrownGeneration(IEnumerable<Tooth> teeth, StartCrownGenerationFlags startCrownGenerationFlags, string requestReason, bool isPrepareAction, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard, DentalCADWindow dentalCADWindow, AsyncAwaitHelper asyncAwaitHelper)
        {
            return StartCrownGeneration(teeth, asyncAwaitHelper, dentalCADWindow, requestReason, startCrownGenerationFlags, isPrepareAction, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard, null);
        }

        /// <summary>
        /// Looks for earlier jobs of the teeth; with <paramref name="onlyPeekInsteadOfWaiting"/> it does not wait for
        /// running ones and tells the user they are still calculating.
        /// </summary>
        private async Task<(bool? indeedRunning, IReadOnlyCollection<int> waitForToothNumbers)> CloudBackendCrownGenerationFindExistingJobsWaitToFinish(
            IEnumerable<Tooth> teeth, string requestReason, DentalCADWindow dentalCADWindow, AsyncAwaitHelper asyncAwaitHelper, CancellationToken? cancelTokenForThisAction, bool onlyPeekInsteadOfWaiting)
        {
            var result = await FindExistingJobResultsToothNumbersOnlyAndWaitToFinish(asyncAwaitHelper, dentalCADWindow, requestReason, teeth, cancelTokenForThisAction, onlyPeekInsteadOfWaiting);
            if (onlyPeekInsteadOfWaiting && result.IndeedRunning == false && m_processor != null)
            {
                SolverenNotification.Show("DentalServices.CrownGeneration.ExistingPreviouslyStartedCrownOperationsStillCalculating", Title, MessageBoxImage.Information, true);
            }
            return (result.IndeedRunning, result.DownloadableResultsForTeeth);
        }

        /// <summary>
        /// Loads the instant anatomic morphing for the generated parts to modify, where it is switched on.
        /// </summary>
        private async Task LoadInstantAnatomicToothMorphing()
        {
            if (m_processor == null || InstantAnatomicToothMorphingViewModel == null || IsCrownGenerationCalculating
                || !ApplicationSettings.CloudBackendCrownGenerationInstantAnatomicToothMorphingActive)
            {
                return;
            }
            List<ToothPart> parts = m_processor.GetAllPartsToModify().Where(p => CrownGenerationFinishedToothPartInformationToParts.ContainsKey(p)).ToList();
            if (parts.Count == 0)
            {
                return;
            }
            _instantAnatomicToothMorphingBackupIdsInitial ??= new HashSet<ToothPart>(parts);
            await InstantAnatomicToothMorphingViewModel.LoadAsync(new InstantAnatomicToothMorphingModel(parts, AsyncAwaitHelper, null,
                m_processor.UsedAutoArticulatorProcessor as DentalProcessors.Models.Interface.IAutoArticulatorProcessor));
        }

        /// <summary>
        /// Detaches the control from the scene and the crown generation service and shows the parts hidden on start again.
        /// </summary>
        public override void Cleanup()
        {
            if (m_processor != null)
            {
                Scene scene = GetScene();
                if (scene != null)
                {
                    scene.OnVisibilityOfObjectChanged -= CloudBackendCrownGenerationProcessorControl_OnVisibilityOfObjectChanged;
                }
                Jaw jaw = GetJaw();
                if (jaw != null)
                {
                    jaw.OnToothPartChanged -= Jaw_OnToothPartChanged;
                }
            }
            if (CrownGeneration.Instance != null)
            {
                CrownGeneration.Instance.OnCalculationEndedEvent -= CrownGeneration_OnCalculationEndedEvent;
                CrownGeneration.Instance.OnCalculationStartedEvent -= CrownGeneration_OnCalculationStartedEvent;
                CrownGeneration.Instance.OnCalculationProgress -= CrownGeneration_OnCalculationProgressEvent;
            }
            foreach (ToothPart part in HiddenPartTypesOnStart)
            {
                part.Visible = true;
            }
            HiddenPartTypesOnStart.Clear();
            base.Cleanup();
        }

        /// <summary>
        /// Marks an entry of the result combo box.
        /// </summary>
        public interface ICrownGenerationResultsForToothComboBoxEntry
        {
        }

        /// <summary>
        /// An entry the user gives acceptance feedback on.
        /// </summary>
        public interface IUserFeedback
        {
            AcceptanceType? UserAcceptanceType { get; set; }
        }

        /// <summary>
        /// The crown generation results of one tooth and which of them is selected.
        /// </summary>
        public class CrownGenerationResultsForToothViewModel : ICrownGenerationResultsForToothComboBoxEntry, INotifyPropertyChanged
        {
            /// <summary>
            /// The user's verdict on a tooth's result (values as in <see cref="AcceptanceType"/>).
            /// </summary>
            public enum UserAcceptedSelection
            {
                None = AcceptanceType.None,
                Accept = AcceptanceType.Accept,
                Reject = AcceptanceType.Reject,
                Adjust = AcceptanceType.Adjust,
            }

            private int _currentToothPartInfoIndex = -1;
            private UserAcceptedSelection _currentUserAcceptedSelection;

            public Tooth Tooth { get; set; }

            public int ToothNumber => Tooth?.ToothNumber ?? 0;

            public string ToothNumberForDisplay => Tooth?.ToothNumberForDisplay;

            public ObservableCollection<CrownGenerationToothPartInformation> GeneratedPartsInfos { get; } = new ObservableCollection<CrownGenerationToothPartInformation>();

            /// <summary>
            /// The index of the selected result (-1: none).
            /// </summary>
            public int CurrentToothPartInfoIndex
            {
                get => _currentToothPartInfoIndex;
                set
                {
                    _currentToothPartInfoIndex = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(CurrentToothPartInfo));
                }
            }

            public CrownGenerationToothPartInformation CurrentToothPartInfo
            {
                get => _currentToothPartInfoIndex >= 0 && _currentToothPartInfoIndex < GeneratedPartsInfos.Count ? GeneratedPartsInfos[_currentToothPartInfoIndex] : null;
                set => CurrentToothPartInfoIndex = value == null ? -1 : GeneratedPartsInfos.IndexOf(value);
            }

            public UserAcceptedSelection CurrentUserAcceptedSelection
            {
                get => _currentUserAcceptedSelection;
                set
                {
                    _currentUserAcceptedSelection = value;
                    RaisePropertyChanged();
                }
            }

            /// <summary>
            /// Keeps a valid selection: when none is valid (or a new one is asked for) the newest result is selected;
            /// without results none is.
            /// </summary>
            public void CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(bool forceNewSelection)
            {
                if (GeneratedPartsInfos.Count == 0)
                {
                    CurrentToothPartInfoIndex = -1;
                }
                else if (forceNewSelection || _currentToothPartInfoIndex < 0 || _currentToothPartInfoIndex >= GeneratedPartsInfos.Count)
                {
                    CurrentToothPartInfoIndex = GeneratedPartsInfos.Count - 1;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The combo box entry of all teeth: its style groups and the user's acceptance for all of them.
        /// </summary>
        public partial class CrownGenerationResultsForAllTooth
        {
            private int _currentStyleGroupIndex = -1;
            private AcceptanceType? _userAcceptanceType;

            public CrownGenerationResultsForAllTooth(CloudBackendCrownGenerationProcessorControl parent)
            {
                Parent = parent;
            }

            public CloudBackendCrownGenerationProcessorControl Parent { get; }

            public ObservableCollection<AllTeethStyleGroup> StyleGroups { get; } = new ObservableCollection<AllTeethStyleGroup>();

            public AcceptanceType? UserAcceptanceType
            {
                get => _userAcceptanceType;
                set
                {
                    _userAcceptanceType = value;
                    RaisePropertyChanged();
                }
            }

            /// <summary>
            /// The acceptance as the segment selection shows it.
            /// </summary>
            public CrownGenerationResultsForToothViewModel.UserAcceptedSelection UserAccepted
                => _userAcceptanceType switch
                {
                    AcceptanceType.Accept => CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Accept,
                    AcceptanceType.Reject => CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Reject,
                    AcceptanceType.Adjust => CrownGenerationResultsForToothViewModel.UserAcceptedSelection.Adjust,
                    _ => CrownGenerationResultsForToothViewModel.UserAcceptedSelection.None,
                };
        }

        /// <summary>
        /// A crown style the user can submit with.
        /// </summary>
        public class CrownStyle
        {
            public CrownStyle(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public string ModelPath { get; set; }

            public string InstitutionIDListText { get; set; }

            /// <summary>
            /// The group of the style in the style list (0: the top group).
            /// </summary>
            public int SortingGroupID { get; set; }

            public static string GetDisplayName(string style) => string.IsNullOrWhiteSpace(style) ? "" : style.Trim();

            public override string ToString() => Name;
        }
    }
}
