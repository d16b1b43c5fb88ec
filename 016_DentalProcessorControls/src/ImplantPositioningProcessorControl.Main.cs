/*
 * Runs the implant positioning step: it keeps the current tooth or anchor pin, the implant,
 * abutment and interface selections, the placement previews and the manipulation widgets in step.
 * Picking a tooth, whether from the combo box, the context menu or at start-up, goes through
 * SetCurrentActiveComponent. That method focuses the tooth's implant, recomputes the processor
 * state, rewires the scene's mouse-down handler for that state, aligns the selection lists and
 * rebuilds the widgets. The Selected* properties read and write the configuration of whichever
 * library tab _libraryTab names, so the tab must be switched before they are used. Accepting runs
 * checks that show messages and can stop the accept.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;
using DentalData;
using DentalData.ImplantPlanning;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Service;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning.LibraryViewPopup;
using DentalProcessorControls.Utility;
using DentalProcessors;

namespace DentalProcessorControls
{
    /// <summary>
    /// The implant positioning step: the teeth to plan with their implant, abutment and interface selection, the
    /// anchor pins, the viewer handlers of placing and moving implants, and the widgets of the current implant.
    /// This part holds the fields, the constructor, the processor, the current tooth and its selection lists, the
    /// widget helpers and the checks of the accept; the other parts hold the handlers.
    /// </summary>
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {
        /// <summary>Which rows the tooth/anchor pin list shows.</summary>
        public enum TeethAnchorPinsFilterState
        {
            ShowTeeth,
            /// <summary>
            /// ShowAnchorPinEntries also needs invasive parts to be unlocked, so choosing this
            /// filter in a locked case shows no pin rows.
            /// </summary>
            ShowAnchorPins
        }

        /// <summary>Which library the Selected* properties and the entry lists work on.</summary>
        private enum LibraryTab
        {
            Implants,
            Abutments,
            /// <summary>
            /// The interface library: PopulateTitanBaseEntries fills it with the library entries of
            /// type other, placed after the no-interface entry.
            /// </summary>
            TitanBases
        }

        /// <summary>One entry of the implant mesh visualization combo box.</summary>
        public class ImplantVisualizationModeItem
        {
            public ImplantVisualizationModeItem(ImplantMeshVisualizationMode visualizationMode)
            {
                VisualizationMode = visualizationMode;
            }

            public ImplantMeshVisualizationMode VisualizationMode { get; }

            /// <summary>
            /// The combo box handler sets this so that only the chosen item is true.
            /// PopulateImplantMeshVisualizationComboBox reads it to keep that choice when it
            /// rebuilds the items.
            /// </summary>
            public bool IsSelected { get; set; }
        }

        // Mouse wheel type switches closer together than this (ticks, 0.2 s) are dropped.
        private readonly long _mouseWheelImplantSwitchInterval = TimeSpan.FromMilliseconds(200).Ticks;
        /// <summary>
        /// Tick count of the last accepted mouse wheel switch, against which
        /// _mouseWheelImplantSwitchInterval is measured; it is zero until the first switch.
        /// </summary>
        private long _lastMouseWheelImplantSwitch;

        /// <summary>
        /// Starts as Locked, so no placement or move handler counts as wired before
        /// UpdateProcessorState has run. AdjustEventsAccordingToProcessorState sets it each time it
        /// rewires the handlers.
        /// </summary>
        private ImplantPositioningProcessorState _currentProcessorState = ImplantPositioningProcessorState.Locked;
        /// <summary>
        /// Each SetCurrentActiveComponent overload clears the tooth or the anchor pin before it
        /// sets the other, so the two are not current together through them.
        /// </summary>
        private Tooth _currentTooth;
        /// <summary>
        /// Mirrors the tooth combo box's selection; the setter pushes a value into the combo box
        /// only when it differs from the box's current item.
        /// </summary>
        private Tooth _selectedToothFromComboBox;
        private ImplantPositioningProcessorControlAnchorPinEntry _currentlySelectedAnchorPinEntry;
        /// <summary>
        /// Chooses the configuration that CurrentlySelectedConfigurationOfTab returns, so every
        /// Selected* property follows it. SwitchToLibraryTab changes it.
        /// </summary>
        private LibraryTab _libraryTab = LibraryTab.Implants;
        private TeethAnchorPinsFilterState _teethAnchorPinsFilter = TeethAnchorPinsFilterState.ShowTeeth;
        private bool _isComboBoxLocked;
        private bool _useToothModelsForImplantPlacement;

        private bool _changedSomething;
        /// <summary>
        /// While true, the tooth combo box and tooth-changed handlers return at once, so updates
        /// made by code are not taken as user choices.
        /// </summary>
        private bool _suppressUserControlEvents;
        /// <summary>
        /// Set by ReattachExistingProcessorAsync. Once it is true, the first-start methods for the
        /// group selector and the bone density threshold do nothing.
        /// </summary>
        private bool _reattachedProcessor;
        private bool _dirtyMeshes;
        private bool _freeformingInProgress;
        private bool _isMouseOnViewerObject;
        private bool _superstructureWidget;
        private bool _isUpperJawCase;
        private bool _isLowerJawCase;
        /// <summary>
        /// When true, setting a library entry selects its first type, and that setter then selects
        /// the type's first subtype, so one assignment cascades down the chain.
        /// </summary>
        private bool automaticallyselectchild = true;

        // -1 or 1: which implant end the freeform rotation pivots about (set from the end the mouse grabbed).
        private double _rotationPointDirectionFactor = 1.0;

        private ArrowObject _axisOcclusalDebugArrow;
        private SphereObject voRotationPoint;
        /// <summary>
        /// Created on the first type or subtype switch that goes ahead; a switch rejected at either
        /// end of the list creates none.
        /// </summary>
        private HourGlassHolder _changeTypeHourglass;

        // The preview of the implant to place, in the primary scene and (as a secondary copy) in each open view.
        private ToothPart _previewImplant;
        /// <summary>
        /// Keyed by each view's secondary scene. It is null until the first secondary preview is
        /// added and is set back to null on disposal, so null means no secondary preview exists.
        /// </summary>
        private Dictionary<Viewer, ViewerObject> _activeImplantPreviews;
        // The previews of a template placement, with the configuration each shows.
        private readonly Dictionary<ToothPart, ImplantConfig> _templatePreviews = new Dictionary<ToothPart, ImplantConfig>();

        /// <summary>
        /// These widgets are owned here: RemoveSleeveWidgets disposes each one before clearing the
        /// list.
        /// </summary>
        private readonly List<ViewerObject> _sleeveWidgets = new List<ViewerObject>();
        /// <summary>
        /// ResetBoneLevelVisualisation disposes and clears these.
        /// </summary>
        private readonly List<ViewerObject> bonelevelVisualisations = new List<ViewerObject>();
        private readonly List<ImplantPlanningGeneralReferencePlane> boneMaskPlanes = new List<ImplantPlanningGeneralReferencePlane>();
        private readonly List<PlanningImplant> _untouchedImplantFocusedOnAccept = new List<PlanningImplant>();
        // The implant type of each planned tooth when the step started, by tooth number.
        private readonly Dictionary<int, ImplantType> teethNumbersBeforeProcessorStart = new Dictionary<int, ImplantType>();
        // The view arrangement each processor state was left with.
        private static readonly Dictionary<ImplantPositioningProcessorState, ImplantPlanningVisualizationPreset> _savedArrangements = new Dictionary<ImplantPositioningProcessorState, ImplantPlanningVisualizationPreset>();

        private ImplantConfigEngineer _implantConfigEngineer = new ImplantConfigEngineer();
        private ImplantConfigEngineer _abutmentConfigEngineer = new ImplantConfigEngineer();
        private ImplantConfigEngineer _interfaceConfigEngineer = new ImplantConfigEngineer();

        private LibraryViewPopupImplants _implantLibraryViewPopup;
        // The implant library entries the selection offers (the library's implant planning entries).
        private List<ImplantLibraryEntry> _popupFilteredImplantLibrary = new List<ImplantLibraryEntry>();

        public ImplantPositioningProcessorControl()
        {
            InitializeComponent();
            // The combo box is bound to the mode collection, which stays empty until
            // PopulateImplantMeshVisualizationComboBox fills it.
            ImplantMeshVisualizationComboBox.ItemsSource = ImplantVisualizationModes;
        }

        /// <summary>
        /// Null when no processor is set or when it is of another type; most members below return
        /// early or fall back when it is null.
        /// </summary>
        private ImplantPositioningProcessor m_processor => Processor as ImplantPositioningProcessor;

        /// <summary>Prepares the step: the loaded handler wires the processor, views, widgets and sliders.</summary>
        public override async Task PrepareControlActionAsync()
        {
            // The base preparation runs first. Without an implant positioning processor, the
            // loaded handler is not run at all.
            await base.PrepareControlActionAsync();
            if (m_processor == null)
                return;
            await AsyncProcessorControlLoaded();
        }

        public override async Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            await base.ReattachExistingProcessorAsync(processor);
            // Recorded so that the first-start setup (group selector, threshold) is skipped from
            // now on.
            _reattachedProcessor = true;
        }

        /// <summary>Accepting runs the checks of the step (AssignWorkflow_Clicked); it closes the step only when they pass.</summary>
        public override Task<bool> AcceptAsync() => AssignWorkflow_Clicked();

        /// <summary>
        /// Resolved from the dependency locator when the control is built; the setter allows
        /// another service to be put in.
        /// </summary>
        public IDownloadLibrariesService DownloadLibrariesService { get; set; } = DependencyLocator.GetDependency<IDownloadLibrariesService>();

        /// <summary>Where the implant libraries are downloaded from (the application's setting).</summary>
        public string LibraryDownloadURL => Config.ApplicationSettings.ImplantLibraryDownloadURL;

        #region State

        public ImplantPositioningProcessorState CurrentProcessorState => _currentProcessorState;

        public bool ChangedSomething
        {
            get => _changedSomething;
            set => _changedSomething = value;
        }

        public bool IsRejecting { get; set; }

        public bool IsTabSwitchOrBackupOngoing { get; set; }

        // Whether the reject asks the user before discarding changes.
        public bool AskUserOnAcceptOrReject { get; set; }

        public bool IsComboBoxLocked
        {
            get => _isComboBoxLocked;
            set
            {
                _isComboBoxLocked = value;
                // Raised so that bindings see the lock change.
                RaisePropertyChanged(nameof(IsComboBoxLocked));
            }
        }

        /// <summary>Set by the processor when the implants were imported with a precise registration (or the wizard has no model teeth).</summary>
        public bool LockInvasivePartsModificationMode => m_processor?.LockInvasivePartsModificationMode ?? false;

        /// <summary>
        /// Null while the case is not locked, so no tooltip is shown then.
        /// </summary>
        public string LockInvasivePartsTooltip => LockInvasivePartsModificationMode ? ConfigBase.Translation["ImplantPositioningProcessor.LockInvasivePartsModificationMode.Tooltip"] : null;

        /// <summary>
        /// The three add-pin buttons exclude each other. With both jaws only the combined button
        /// shows, with one jaw only that jaw's button, and in a locked case none shows.
        /// </summary>
        public bool ShowAddUpperAndLowerJawAnchorPinButton => !LockInvasivePartsModificationMode && _isUpperJawCase && _isLowerJawCase;

        public bool ShowAddUpperJawAnchorPinButton => !LockInvasivePartsModificationMode && _isUpperJawCase && !_isLowerJawCase;

        public bool ShowAddLowerJawAnchorPinButton => !LockInvasivePartsModificationMode && _isLowerJawCase && !_isUpperJawCase;

        public bool UseToothModelsForImplantPlacement
        {
            get => _useToothModelsForImplantPlacement;
            set
            {
                _useToothModelsForImplantPlacement = value;
                RaisePropertyChanged(nameof(UseToothModelsForImplantPlacement));
            }
        }

        public TeethAnchorPinsFilterState TeethAnchorPinsFilter
        {
            get => _teethAnchorPinsFilter;
            set
            {
                _teethAnchorPinsFilter = value;
                RaisePropertyChanged(nameof(TeethAnchorPinsFilter));
            }
        }

        /// <summary>
        /// Both values are computed from the filter; their change notices come from
        /// UpdateToothSelectionFilter.
        /// </summary>
        public bool ShowTeethEntries => TeethAnchorPinsFilter == TeethAnchorPinsFilterState.ShowTeeth;

        public bool ShowAnchorPinEntries => TeethAnchorPinsFilter == TeethAnchorPinsFilterState.ShowAnchorPins && !LockInvasivePartsModificationMode;

        private void UpdateToothSelectionFilter()
        {
            RaisePropertyChanged(nameof(ShowTeethEntries));
            RaisePropertyChanged(nameof(ShowAnchorPinEntries));
        }

        /// <summary>
        /// Also raises the two collection names, so views bound to the rows refresh after a filter
        /// change.
        /// </summary>
        private void UpdateAllFiltersVisibility()
        {
            UpdateToothSelectionFilter();
            RaisePropertyChanged(nameof(ToothEntries));
            RaisePropertyChanged(nameof(AnchorPinEntries));
        }

        /// <summary>
        /// Locked while invasive parts may not be changed or nothing is selected; else placing a new implant while the
        /// current tooth has none, and positioning it once it has one.
        /// </summary>
        private void UpdateProcessorState()
        {
            ImplantPositioningProcessorState state;
            // Worked cases: a locked case or no current tooth gives Locked, a current tooth with
            // its implant set gives PositionImplant, and a tooth without one gives SetNewImplant.
            // Choosing an anchor pin clears CurrentTooth, so the state is Locked while a pin is
            // worked on.
            if (m_processor == null || LockInvasivePartsModificationMode || CurrentTooth == null)
                state = ImplantPositioningProcessorState.Locked;
            else if (ImplantPlanningHelper.HasImplant(CurrentTooth))
                state = ImplantPositioningProcessorState.PositionImplant;
            else
                state = ImplantPositioningProcessorState.SetNewImplant;

            // The state is stored and the handlers are rewired in one call, so the two stay in
            // agreement.
            AdjustEventsAccordingToProcessorState(state);
        }

        /// <summary>Wires the viewer handlers of the state in the primary scene and in every open planning view.</summary>
        private void AdjustEventsAccordingToProcessorState(ImplantPositioningProcessorState processorState)
        {
            _currentProcessorState = processorState;
            var scene = GetScene();
            // Without a primary scene the state is still recorded, but no handler is touched, not
            // even in the open views.
            if (scene == null)
                return;

            // Both handlers are removed before one is added back, so repeated calls do not add a
            // handler twice and at most one of the two stays wired from here.
            scene.OnMouseDownObject -= AddNewImplant_OnMouseDownObject;
            scene.OnMouseDownObject -= ImplantToothpartUpdateFreeformSettings_OnMouseDownObject;
            // Locked wires neither handler, so clicks then neither place nor move an implant.
            if (processorState == ImplantPositioningProcessorState.SetNewImplant)
                scene.OnMouseDownObject += AddNewImplant_OnMouseDownObject;
            else if (processorState == ImplantPositioningProcessorState.PositionImplant)
                scene.OnMouseDownObject += ImplantToothpartUpdateFreeformSettings_OnMouseDownObject;

            // The primary scene also goes through the secondary-view wiring, and then each open
            // planning view's secondary scene does, always with add set to true.
            AdjustEventsAccordingToProcessorStateSecondaryView(processorState, scene, true);
            foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
                AdjustEventsAccordingToProcessorStateSecondaryView(processorState, ipv.SceneSecondary, true);
        }

        private void AddRemoveProcessorEventsForAllScenes(bool add)
        {
            // The primary scene is handled first, then the secondary scene of each open view.
            if (GetScene() != null)
                AddRemoveProcessorEventsForScene(add, GetScene());
            foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
                AddRemoveProcessorEventsForScene(add, ipv.SceneSecondary);
        }

        private void AddRemoveProcessorEventsForScene(bool add, Scene scene)
        {
            if (scene == null)
                return;
            AdjustEventsAccordingToProcessorStateSecondaryView(_currentProcessorState, scene, add);
            // Only removal detaches the primary scene's placement and move handlers; when adding,
            // those are left to AdjustEventsAccordingToProcessorState.
            if (!add && ReferenceEquals(scene, GetScene()))
            {
                scene.OnMouseDownObject -= AddNewImplant_OnMouseDownObject;
                scene.OnMouseDownObject -= ImplantToothpartUpdateFreeformSettings_OnMouseDownObject;
            }
        }

        private void AddRemoveImplantEventHandling(PlanningImplant implant, bool add)
        {
            if (implant == null)
                return;
            // Removing before adding keeps each handler attached once however often this runs with
            // add true; with add false the handlers end detached.
            implant.OnMouseEnterObject -= Implant_OnMouseEnterObject;
            implant.OnMouseLeaveObject -= Implant_OnMouseLeaveObject;
            if (add)
            {
                implant.OnMouseEnterObject += Implant_OnMouseEnterObject;
                implant.OnMouseLeaveObject += Implant_OnMouseLeaveObject;
            }
        }

        private void AddRemoveAnchorPinEventHandling(AnchorPin pin, bool add)
        {
            if (pin == null)
                return;
            // Uses the same remove-then-add pattern as for implants, so a pin carries at most one
            // of these handlers from here.
            pin.OnMouseDownObject -= AnchorPin_OnMouseDownObject;
            if (add)
                pin.OnMouseDownObject += AnchorPin_OnMouseDownObject;
        }

        #endregion

        #region Current tooth and anchor pin

        public ObservableCollection<ImplantPositioningProcessorControlToothEntry> ToothEntries { get; } = new ObservableCollection<ImplantPositioningProcessorControlToothEntry>();

        public ObservableCollection<ImplantPositioningProcessorControlAnchorPinEntry> AnchorPinEntries { get; } = new ObservableCollection<ImplantPositioningProcessorControlAnchorPinEntry>();

        /// <summary>The applicable teeth that carry an implant type.</summary>
        public List<Tooth> SelectableTeeth => m_processor?.ApplicableTeeth.Where(t => t.ImplantType != ImplantType.None).ToList() ?? new List<Tooth>();

        /// <summary>
        /// Rows without a pin are left out, so this list can be shorter than AnchorPinEntries.
        /// </summary>
        public List<AnchorPin> SelectableAnchorPins => AnchorPinEntries.Select(e => e.CurrentAnchorPin).Where(p => p != null).ToList();

        /// <summary>The implants of the selectable teeth.</summary>
        private List<PlanningImplant> ListWithPlanningImplantsToWorkOn => SelectableTeeth.Select(GetImplantOfTooth).Where(i => i != null).ToList();

        public Tooth CurrentTooth
        {
            get => _currentTooth;
            set
            {
                _currentTooth = value;
                RaisePropertyChanged(nameof(CurrentTooth));
                RaisePropertyChanged(nameof(CurrentToothEntry));
            }
        }

        /// <summary>
        /// Found by tooth reference; null when no row holds the current tooth.
        /// </summary>
        public ImplantPositioningProcessorControlToothEntry CurrentToothEntry => ToothEntries.FirstOrDefault(e => e.Tooth == CurrentTooth);

        public ImplantPositioningProcessorControlAnchorPinEntry CurrentlySelectedAnchorPinEntry
        {
            get => _currentlySelectedAnchorPinEntry;
            set
            {
                _currentlySelectedAnchorPinEntry = value;
                RaisePropertyChanged(nameof(CurrentlySelectedAnchorPinEntry));
            }
        }

        public Tooth SelectedToothFromComboBox
        {
            get => _selectedToothFromComboBox;
            set
            {
                _selectedToothFromComboBox = value;
                // The equality check stops a write back into the combo box when it already shows
                // this tooth.
                if (currentToothComboBox.SelectedItem != value)
                    currentToothComboBox.SelectedItem = value;
                RaisePropertyChanged(nameof(SelectedToothFromComboBox));
            }
        }

        // The implant the mouse is over (set by the implants' enter and leave handlers).
        private PlanningImplant MouseOverImplant { get; set; }

        /// <summary>
        /// Null when the tooth is null or its implant part is missing or is not a PlanningImplant.
        /// </summary>
        private static PlanningImplant GetImplantOfTooth(Tooth tooth) => tooth?[ToothPartType.Implant] as PlanningImplant;

        /// <summary>Fills the tooth combo box and the tooth rows with the selectable teeth, and the anchor pin rows.</summary>
        private void PopulateCurrentToothComboBox()
        {
            // Sorted by tooth number, so the combo box and the rows list the teeth in the same
            // order, for example 14, 21, 36.
            var teeth = SelectableTeeth.OrderBy(t => t.ToothNumber).ToList();
            currentToothComboBox.Items.Clear();
            teeth.ForEach(t => currentToothComboBox.Items.Add(t));

            ToothEntries.Clear();
            foreach (var tooth in teeth)
            {
                var entry = new ImplantPositioningProcessorControlToothEntry(tooth);
                // The row starts with the tooth's implant planning configuration, which is null
                // when the tooth has no configurations.
                entry.ImplantConfig = tooth.ImplantConfigs?.ImplantForImplantPlanningConfig;
                ToothEntries.Add(entry);
            }
            RaisePropertyChanged(nameof(ToothEntries));
        }

        private void PopulateAnchorPinEntries()
        {
            AnchorPinEntries.Clear();
            var pins = ImplantPlanningHelper.AnchorPins;
            // The index i is handed to each row, so the rows follow the order of the helper's pin
            // list; every row gets the same flag for the planned jaw.
            for (int i = 0; i < pins.Count; i++)
                AnchorPinEntries.Add(new ImplantPositioningProcessorControlAnchorPinEntry(null, pins[i], ImplantPlanningHelper.ImplantPlanningOnUpperJaw(GetJaw()), i));
            RaisePropertyChanged(nameof(AnchorPinEntries));
        }

        /// <summary>Starts on the tooth worked on last if it can still be selected, else on the first selectable tooth.</summary>
        private void SelectToothToWorkOn()
        {
            var teeth = SelectableTeeth.OrderBy(t => t.ToothNumber).ToList();
            // Example: with selectable teeth 14 and 36 and a last tooth of 36, tooth 36 is chosen.
            // If the last tooth is no longer selectable, 14, the lowest number, is chosen.
            var tooth = m_processor?.LastToothWorkedOn != null && teeth.Contains(m_processor.LastToothWorkedOn)
                ? m_processor.LastToothWorkedOn
                : teeth.FirstOrDefault();

            // With no selectable tooth only the state is recomputed, so the handlers match
            // whatever tooth is still current.
            if (tooth != null)
                SetCurrentActiveComponent(tooth);
            else
                UpdateProcessorState();
        }

        /// <summary>Makes the tooth the one worked on: its implant gets the focus, the selection lists follow its configuration.</summary>
        private void SetCurrentActiveComponent(Tooth tooth)
        {
            // The pin selection is cleared first, because a tooth and a pin are not worked on
            // together.
            CurrentlySelectedAnchorPinEntry = null;
            CurrentTooth = tooth;
            // CurrentTooth is already set, so the SelectionChanged event this may raise finds the
            // tooth equal to CurrentTooth and does not call back into this method.
            SelectedToothFromComboBox = tooth;

            var implant = GetImplantOfTooth(tooth);
            // The focus is set only when it changes, so the focus setter does not run again for
            // the implant already focused.
            if (implant != null && !ReferenceEquals(ImplantPlanningHelper.FocusedImplant, implant))
                ImplantPlanningHelper.FocusedImplant = implant;

            AddSessionEventAboutCurrentToothSelection(CurrentToothEntry);
            // The state must be recomputed before the selection is adjusted, because
            // AdjustSelectionAndPreviewToCurrentState disposes the previews unless the new state
            // is SetNewImplant.
            UpdateProcessorState();
            AdjustSelectionAndPreviewToCurrentState();
            // AddImplantWidgets checks the same setting itself, and it adds no widgets when the
            // tooth has no implant yet.
            if (!ApplicationSettingsProviderImplantPlanning.Instance.DisableImplantPositioningWidgets)
                AddImplantWidgets();
        }

        /// <summary>Sets the planning on the anchor pin: no tooth is current then.</summary>
        private void SetCurrentActiveComponent(ImplantPositioningProcessorControlAnchorPinEntry anchorPinEntry)
        {
            // Clearing CurrentTooth makes UpdateProcessorState give Locked, so neither the
            // placement handler nor the move handler is wired while a pin is worked on.
            CurrentTooth = null;
            CurrentlySelectedAnchorPinEntry = anchorPinEntry;
            if (anchorPinEntry?.CurrentAnchorPin != null)
                ImplantPlanningHelper.FocusedImplant = anchorPinEntry.CurrentAnchorPin;

            AddSessionEventAboutCurrentAnchorPin(anchorPinEntry);
            UpdateProcessorState();
            // The implant rotation widgets go, and ResetAnchorPinWidgets then gives the pin its
            // translation widget.
            RotationWidgetHelper?.RemoveRotationWidgets();
            ResetAnchorPinWidgets();
            if (anchorPinEntry?.CurrentAnchorPin != null)
                ActivateFreeformingForAnchorPin(anchorPinEntry.CurrentAnchorPin);
        }

        private void AnchorPin_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            // Matched by reference to the clicked object; a click on an object that is not a
            // listed pin finds no row and is ignored.
            var entry = AnchorPinEntries.FirstOrDefault(e => ReferenceEquals(e.CurrentAnchorPin, args?.ViewerObject));
            if (entry != null && entry != CurrentlySelectedAnchorPinEntry)
                SetCurrentActiveComponent(entry);
        }

        private void currentToothComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Ignores selection changes made by code under _suppressUserControlEvents and those
            // made before a processor is set.
            if (_suppressUserControlEvents || m_processor == null)
                return;
            // Reselecting the current tooth does nothing, and items that are not teeth fail the
            // pattern and are ignored.
            if (currentToothComboBox.SelectedItem is Tooth tooth && tooth != CurrentTooth)
                SetCurrentActiveComponent(tooth);
        }

        private void UpdateCurrentToothEntryTypeSubtype(ImplantTypeConfig type, ImplantSubtypeConfig subtype)
        {
            // The library popup, when it exists, is kept on the same type and subtype.
            if (_implantLibraryViewPopup != null)
            {
                _implantLibraryViewPopup.SelectedType = type;
                _implantLibraryViewPopup.SelectedSubtype = subtype;
            }
            var entry = CurrentToothEntry;
            // The row is then given the selected implant configuration, so its display follows the
            // selection.
            if (entry != null)
                entry.ImplantConfig = CurrentlySelectedImplantConfiguration;
        }

        private void UpdateCurrentToothEntrySubtype(ImplantSubtypeConfig subtype)
        {
            // The popup's type is used when the popup exists, so only the subtype changes.
            UpdateCurrentToothEntryTypeSubtype(_implantLibraryViewPopup?.SelectedType ?? SelectedType, subtype);
        }

        /// <summary>Each selectable tooth has its implant.</summary>
        private bool AllImplantsSet => SelectableTeeth.All(ImplantPlanningHelper.HasImplant);

        /// <summary>Each tooth row has its sleeve and kit.</summary>
        private bool AllSleeveAndKitsSet => ToothEntries.All(e => e.SleeveConfig != null && e.KitConfig != null);

        /// <summary>
        /// A null or empty info gives an empty string; an info of "abc" gives " (abc)".
        /// </summary>
        private static string FormatSignatureInfo(string info) => string.IsNullOrEmpty(info) ? string.Empty : " (" + info + ")";

        #endregion

        #region Library selection

        public ObservableCollection<ImplantLibraryEntry> ImplantEntries { get; } = new ObservableCollection<ImplantLibraryEntry>();

        public ObservableCollection<ImplantLibraryEntry> AbutmentEntries { get; } = new ObservableCollection<ImplantLibraryEntry>();

        public ObservableCollection<ImplantLibraryEntry> TitanBaseEntries { get; } = new ObservableCollection<ImplantLibraryEntry>();

        // The first entries of the abutment and interface lists: no part of that kind.
        public ImplantLibraryEntry NoAbutmentEntry { get; } = new ImplantLibraryEntry { DisplayInformation = ConfigBase.Translation["ImplantPositioningProcessor.NoAbutment"] };

        /// <summary>
        /// PopulateTitanBaseEntries puts this entry first, just as PopulateAbutmentEntries does
        /// with NoAbutmentEntry.
        /// </summary>
        public ImplantLibraryEntry NoTiBaseEntry { get; } = new ImplantLibraryEntry { DisplayInformation = ConfigBase.Translation["ImplantPositioningProcessor.NoTiBase"] };

        public ImplantConfig CurrentlySelectedImplantConfiguration { get; set; } = new ImplantConfig();

        /// <summary>
        /// Each library tab has its own configuration object. Replacing one, as
        /// ClearAbutmentAndTitanBaseEntriesIfImplantIsChanged does, drops that tab's whole
        /// selection.
        /// </summary>
        public ImplantConfig CurrentlySelectedAbutmentConfiguration { get; set; } = new ImplantConfig();

        public ImplantConfig CurrentlySelectedTitanBaseConfiguration { get; set; } = new ImplantConfig();

        // The implant chosen in the selection: none while no library entry is selected.
        private ImplantConfig MenuSelectionImplant => CurrentlySelectedImplantConfiguration?.SelectedLibraryEntry != null ? CurrentlySelectedImplantConfiguration : null;

        /// <summary>The configuration of the library the radio buttons select (implants, abutments or interfaces).</summary>
        private ImplantConfig CurrentlySelectedConfigurationOfTab
        {
            get
            {
                // A null configuration is replaced by a new empty one before it is returned, so
                // the Selected* properties never get null from here.
                switch (_libraryTab)
                {
                    case LibraryTab.Abutments:
                        return CurrentlySelectedAbutmentConfiguration ??= new ImplantConfig();
                    case LibraryTab.TitanBases:
                        return CurrentlySelectedTitanBaseConfiguration ??= new ImplantConfig();
                    default:
                        return CurrentlySelectedImplantConfiguration ??= new ImplantConfig();
                }
            }
        }

        /// <summary>
        /// The library entry of the current library; with automaticallyselectchild its first type is selected too.
        /// </summary>
        public ImplantLibraryEntry SelectedLibraryEntry
        {
            get => CurrentlySelectedConfigurationOfTab.SelectedLibraryEntry;
            set
            {
                // The configuration is read once, and the value goes into the configuration of the
                // tab that is current at that moment.
                var config = CurrentlySelectedConfigurationOfTab;
                config.SelectedLibraryEntry = value;
                // Example: an entry with types A and B selects A, and A's first subtype as well. A
                // null entry sets both the type and the subtype to null.
                if (automaticallyselectchild)
                    SelectedType = value?.TypeConfig.FirstOrDefault();
                RaisePropertyChanged(nameof(SelectedLibraryEntry));
            }
        }

        /// <summary>The type of the current library; with automaticallyselectchild its first subtype is selected too.</summary>
        public ImplantTypeConfig SelectedType
        {
            get => CurrentlySelectedConfigurationOfTab.SelectedType;
            set
            {
                var config = CurrentlySelectedConfigurationOfTab;
                config.SelectedType = value;
                // With automaticallyselectchild, a null type or a type with no subtypes leaves the
                // subtype null.
                if (automaticallyselectchild)
                    SelectedSubtype = value?.SubtypeConfig.FirstOrDefault();
                RaisePropertyChanged(nameof(SelectedType));
            }
        }

        public ImplantSubtypeConfig SelectedSubtype
        {
            get => CurrentlySelectedConfigurationOfTab.SelectedSubtype;
            set
            {
                CurrentlySelectedConfigurationOfTab.SelectedSubtype = value;
                RaisePropertyChanged(nameof(SelectedSubtype));
            }
        }

        private void SwitchToImplants() => SwitchToLibraryTab(LibraryTab.Implants);

        private void SwitchToAbutments() => SwitchToLibraryTab(LibraryTab.Abutments);

        private void SwitchToTitanBases() => SwitchToLibraryTab(LibraryTab.TitanBases);

        private void SwitchToLibraryTab(LibraryTab tab)
        {
            _libraryTab = tab;
            // The radio buttons are set from the tab, and the implant tab unchecks both of them.
            rbAbutments.IsChecked = tab == LibraryTab.Abutments;
            rbTitanBase.IsChecked = tab == LibraryTab.TitanBases;
            // The three change notices make bindings read again through the new tab's
            // configuration.
            RaisePropertyChanged(nameof(SelectedLibraryEntry));
            RaisePropertyChanged(nameof(SelectedType));
            RaisePropertyChanged(nameof(SelectedSubtype));
        }

        private void rbAbutments_Checked(object sender, RoutedEventArgs e)
        {
            // The guard makes this a no-op when the button was checked by SwitchToLibraryTab
            // itself, which has already set _libraryTab.
            if (_libraryTab != LibraryTab.Abutments)
                SwitchToAbutments();
        }

        private void rbTitanBase_Checked(object sender, RoutedEventArgs e)
        {
            if (_libraryTab != LibraryTab.TitanBases)
                SwitchToTitanBases();
        }

        private void SelectImplantTab()
        {
            // The loading tab is shown and the library tab is set to implants, so the Selected*
            // properties work on the implant configuration.
            ImplantLoadingTabItem.IsSelected = true;
            SwitchToImplants();
        }

        /// <summary>Opens the implant library selection: its entries are the library's implant planning entries.</summary>
        private void InitImplantLibraryPopup()
        {
            // A missing entry list counts as empty.
            _popupFilteredImplantLibrary = (ImplantLibrary.Entries ?? new List<ImplantLibraryEntry>())
                .Where(e => e.LibraryType == ImplantLibraryType.implantPlanning).ToList();

            ImplantEntries.Clear();
            _popupFilteredImplantLibrary.ForEach(ImplantEntries.Add);

            _implantLibraryViewPopup = new LibraryViewPopupImplants();
        }

        private void ClosePopup()
        {
            if (_implantLibraryViewPopup != null)
                _implantLibraryViewPopup.IsOpen = false;
        }

        private void PopulateAbutmentEntries()
        {
            AbutmentEntries.Clear();
            // The no-abutment entry always comes first, even when the library has no abutment
            // entries.
            AbutmentEntries.Add(NoAbutmentEntry);
            // Both abutment library types are taken.
            foreach (var entry in (ImplantLibrary.Entries ?? new List<ImplantLibraryEntry>()).Where(e => e.LibraryType == ImplantLibraryType.Abutment || e.LibraryType == ImplantLibraryType.Abutments))
                AbutmentEntries.Add(entry);
        }

        private void PopulateTitanBaseEntries()
        {
            TitanBaseEntries.Clear();
            TitanBaseEntries.Add(NoTiBaseEntry);
            foreach (var entry in (ImplantLibrary.Entries ?? new List<ImplantLibraryEntry>()).Where(e => e.LibraryType == ImplantLibraryType.other))
                TitanBaseEntries.Add(entry);
        }

        /// <summary>When the selected implant is not the one of the current tooth, its abutment and interface selections start over.</summary>
        private void ClearAbutmentAndTitanBaseEntriesIfImplantIsChanged()
        {
            var toothImplantConfig = CurrentTooth?.ImplantConfigs?.ImplantForImplantPlanningConfig;
            // When the tooth has no configuration, or its configuration differs from the
            // selection, the abutment and interface selections are replaced and their lists are
            // emptied.
            if (toothImplantConfig != null && toothImplantConfig.ConfigurationEquals(CurrentlySelectedImplantConfiguration, false))
                return;

            CurrentlySelectedAbutmentConfiguration = new ImplantConfig();
            CurrentlySelectedTitanBaseConfiguration = new ImplantConfig();
            // The lists are emptied, not refilled; PopulateAbutmentEntries and
            // PopulateTitanBaseEntries put them back with their no-part entries.
            AbutmentEntries.Clear();
            TitanBaseEntries.Clear();
        }

        /// <summary>The abutment and interface lists follow the current tooth's configuration; the implant tab stays selected.</summary>
        private void AdjustAbutmentAndInterfaceSelection()
        {
            if (CurrentTooth == null)
                return;

            // Each Adjust call runs with its own tab set, because the Selected* properties follow
            // the tab. The sequence ends on the implant tab, so later selection code works on the
            // implant.
            SwitchToAbutments();
            AdjustComboboxesToAbutmentConfig();
            SwitchToTitanBases();
            AdjustComboBoxesToTitanBaseConfig();
            SwitchToImplants();
        }

        /// <summary>The implant lists follow the current tooth; a preview follows the cursor only while a new implant is placed.</summary>
        private void AdjustSelectionAndPreviewToCurrentState()
        {
            if (CurrentTooth == null)
                return;

            AdjustComboBoxesToImplantConfig();
            // Previews are kept only while the state is SetNewImplant. Template previews stay
            // either way, because false is passed.
            if (_currentProcessorState != ImplantPositioningProcessorState.SetNewImplant)
                DisposeImplantPreviews(false);
        }

        /// <summary>
        /// Steps to the next (or previous) type of the selected implant's library entry; false at either end or when the
        /// type is not allowed for the current tooth.
        /// </summary>
        private bool SwitchToNextImplantType(bool forward)
        {
            var types = CurrentlySelectedImplantConfiguration?.SelectedLibraryEntry?.TypeConfig;
            if (types == null || types.Count == 0)
                return false;

            // Worked example: for types [A, B, C] with B selected, forward gives index 2 (C) and
            // backward gives 0 (A). Forward from C gives 3, which is out of range, so the method
            // returns false. A selected type that is not in the list gives IndexOf -1, so forward
            // picks A and backward gives -2, which also returns false.
            int index = types.IndexOf(CurrentlySelectedImplantConfiguration.SelectedType) + (forward ? 1 : -1);
            if (index < 0 || index >= types.Count)
                return false;

            // The hourglass is created only when a switch actually takes place.
            _changeTypeHourglass ??= new HourGlassHolder();
            // With automaticallyselectchild, the first subtype of the new type is selected as
            // well.
            SelectedType = types[index];
            return true;
        }

        private bool SwitchToNextImplantSubtype(bool forward)
        {
            var subtypes = CurrentlySelectedImplantConfiguration?.SelectedType?.SubtypeConfig;
            if (subtypes == null || subtypes.Count == 0)
                return false;

            // Stepping works as it does for types: for subtypes [S1, S2] with S2 selected, forward
            // gives 2, so the method returns false.
            int index = subtypes.IndexOf(CurrentlySelectedImplantConfiguration.SelectedSubtype) + (forward ? 1 : -1);
            if (index < 0 || index >= subtypes.Count)
                return false;

            _changeTypeHourglass ??= new HourGlassHolder();
            SelectedSubtype = subtypes[index];
            return true;
        }

        /// <summary>A switch that is not possible is answered with the system sound (the location is where it was tried).</summary>
        private void ForbiddenTypeSwitchAnimation(Vec3 location, Scene scene)
        {
            SystemSounds.Beep.Play();
        }

        #endregion

        #region Parts of the current tooth

        /// <summary>The abutment of the current tooth goes, with its configuration.</summary>
        private void RemoveAbutmentFromToothAndViewers()
        {
            RemovePartFromToothAndViewers(ToothPartType.ImplantAbutment);
            // The configuration is cleared even when the tooth had no abutment part.
            if (CurrentTooth?.ImplantConfigs != null)
                CurrentTooth.ImplantConfigs.StockAbutmentConfig = null;
        }

        /// <summary>The interface (titanium base) of the current tooth goes, with its configuration.</summary>
        private void RemoveInterfaceFromToothAndViewers()
        {
            RemovePartFromToothAndViewers(ToothPartType.AbutmentInterface);
            if (CurrentTooth?.ImplantConfigs != null)
                CurrentTooth.ImplantConfigs.AbutmentInterfaceConfig = null;
        }

        /// <summary>
        /// The secondary copies in the open views go first; then the part leaves the tooth and the
        /// primary scene.
        /// </summary>
        private void RemovePartFromToothAndViewers(ToothPartType type)
        {
            var part = CurrentTooth?[type];
            if (part == null)
                return;

            foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                var secondary = ipv.GetSecondary(part);
                if (secondary != null)
                    ipv.RemoveObject(secondary);
            }
            CurrentTooth.RemovePart(part);
            GetScene()?.RemoveObject(part, true);
        }

        /// <summary>The abutment's support part is hidden while the implant is positioned.</summary>
        private void HideAbutmentSupportIfAvailable()
        {
            var support = CurrentTooth?[ToothPartType.ImplantAbutmentSupport];
            if (support != null)
                support.Visible = false;
        }

        /// <summary>The topmost part above the implant (abutment, else interface) with its configuration; an empty pair when there is none.</summary>
        private KeyValuePair<ToothPart, ImplantConfig> GetTopSuperstructureAndConfigBelowSupport()
        {
            var configs = CurrentTooth?.ImplantConfigs;
            var abutment = CurrentTooth?[ToothPartType.ImplantAbutment];
            // An abutment takes precedence over an interface: with both present, the abutment and
            // its stock configuration are returned.
            if (abutment != null)
                return new KeyValuePair<ToothPart, ImplantConfig>(abutment, configs?.StockAbutmentConfig);

            var tiBase = CurrentTooth?[ToothPartType.AbutmentInterface];
            if (tiBase != null)
                return new KeyValuePair<ToothPart, ImplantConfig>(tiBase, configs?.AbutmentInterfaceConfig);

            // Callers test the key for null to learn that there is no superstructure.
            return new KeyValuePair<ToothPart, ImplantConfig>(null, null);
        }

        #endregion

        #region Previews

        private ToothPart PreviewImplant => _previewImplant;

        private void AddPreviewToSecondaryView(ImplantPlanningView ipv, ToothPart preview)
        {
            if (ipv == null || preview == null)
                return;

            _activeImplantPreviews ??= new Dictionary<Viewer, ViewerObject>();
            // A view gets at most one preview; a second call for the same view adds nothing.
            if (_activeImplantPreviews.ContainsKey(ipv.SceneSecondary))
                return;

            var secondary = ipv.AddObject(preview);
            // The secondary copy starts hidden.
            secondary.Visible = false;
            _activeImplantPreviews[ipv.SceneSecondary] = secondary;
        }

        private void UpdatePreviewLocation(Vec3 location)
        {
            if (_previewImplant != null)
                _previewImplant.Location = location;
            // Without secondary previews only the primary preview moves; otherwise every secondary
            // preview takes the same location.
            if (_activeImplantPreviews == null)
                return;
            foreach (var preview in _activeImplantPreviews.Values)
                preview.Location = location;
        }

        /// <summary>The previews go; with all also those of a template placement.</summary>
        private void DisposeImplantPreviews(bool all)
        {
            // The secondary copies are disposed first, then the primary preview leaves the scene;
            // the map is set to null.
            if (_activeImplantPreviews != null)
            {
                foreach (var preview in _activeImplantPreviews.Values)
                    preview?.Dispose();
                _activeImplantPreviews = null;
            }

            if (_previewImplant != null)
            {
                GetScene()?.RemoveObject(_previewImplant, true);
                _previewImplant = null;
            }

            // Template previews are kept unless all is true, so a state change through
            // AdjustSelectionAndPreviewToCurrentState leaves them, while a template reset removes
            // them.
            if (all)
            {
                foreach (var templatePreview in _templatePreviews.Keys)
                    templatePreview.Dispose();
                _templatePreviews.Clear();
            }
        }

        #endregion

        #region Widgets

        public LibraryPartRotationHelper RotationWidgetHelper { get; set; }

        public AxialTranslationWidgetHelper ProstheticTranslationWidgetHelper { get; set; }

        public AxialTranslationWidgetHelper OcclusalTranslationWidgetHelper { get; set; }

        public ImplantLengthManipulatorHelper ImplantLengthManipulator { get; set; }

        /// <summary>The rotation, length and prosthetic widgets of the current tooth's implant (none while widgets are switched off).</summary>
        private void AddImplantWidgets()
        {
            // The guard also returns when the rotation helper is not set yet, so a tooth chosen
            // before the helpers exist gets no widgets.
            if (RotationWidgetHelper == null || CurrentTooth == null || ApplicationSettingsProviderImplantPlanning.Instance.DisableImplantPositioningWidgets)
                return;

            // The old widgets go first, so a tooth without an implant is left with none and a
            // tooth switch does not keep the previous tooth's widgets.
            RotationWidgetHelper.RemoveRotationWidgets();
            ProstheticTranslationWidgetHelper?.RemoveProstheticWidget();
            // Reset before the checks, so it is false whenever this call adds no prosthetic
            // widget.
            _superstructureWidget = false;

            var implant = CurrentTooth[ToothPartType.Implant];
            if (implant == null)
                return;

            RotationWidgetHelper.AddRotationWidget(implant, CurrentTooth.ImplantConfigs?.ImplantForImplantPlanningConfig);
            ImplantLengthManipulator?.AddRemoveLengthManipulatorWidget(CurrentTooth);

            var superstructureAndConfig = GetTopSuperstructureAndConfigBelowSupport();
            // With an abutment or an interface present, the prosthetic widget goes onto the
            // topmost of them, together with that part's configuration.
            if (superstructureAndConfig.Key != null && ProstheticTranslationWidgetHelper != null)
            {
                ProstheticTranslationWidgetHelper.AddProstheticWidget(superstructureAndConfig.Key, superstructureAndConfig.Value);
                _superstructureWidget = true;
            }
        }

        /// <summary>The translation widget of the selected anchor pin (none while no pin is selected).</summary>
        private void ResetAnchorPinWidgets()
        {
            RotationWidgetHelper?.ResetRotationControls();
            OcclusalTranslationWidgetHelper?.RemoveProstheticWidget();

            var pin = CurrentlySelectedAnchorPinEntry?.CurrentAnchorPin;
            // In a locked case the pin is left without a widget.
            if (pin != null && OcclusalTranslationWidgetHelper != null && !LockInvasivePartsModificationMode)
                OcclusalTranslationWidgetHelper.AddProstheticWidget(pin);
        }

        /// <summary>The sleeve widget of the current tooth, in the scene given (the primary scene when null).</summary>
        private void ResetSleeveWidgets(Scene scene)
        {
            RemoveSleeveWidgets();
            var sleeve = CurrentTooth?[ToothPartType.Sleeve];
            // The old widgets are already gone at this point, so a locked case or a tooth without
            // a sleeve ends with none.
            if (sleeve == null || LockInvasivePartsModificationMode)
                return;

            // The widget takes the sleeve's matrix and is placed in the given scene or the primary
            // one.
            var widget = new ViewerObject(scene ?? GetScene()) { MatrixToWorld = sleeve.MatrixToWorld };
            widget.IsAddedToViewer = true;
            _sleeveWidgets.Add(widget);
        }

        private void RemoveSleeveWidgets()
        {
            foreach (var widget in _sleeveWidgets)
                widget.Dispose();
            _sleeveWidgets.Clear();
        }

        private void InitManualSleeveEditControl()
        {
            RemoveSleeveWidgets();
        }

        /// <summary>The bone level indicators of the last move go; the views draw theirs again.</summary>
        private void ResetBoneLevelVisualisation()
        {
            foreach (var visualisation in bonelevelVisualisations)
                visualisation.Dispose();
            bonelevelVisualisations.Clear();
        }

        private void ActivateFreeformingForAnchorPin(AnchorPin pin)
        {
            if (pin == null)
                return;
            // A pin can be moved freehand only while invasive parts are not locked.
            pin.FreeformingAllowed = !LockInvasivePartsModificationMode;
            var scene = GetScene();
            if (scene != null)
            {
                // The settings are read, changed and assigned back, so the rotation centre becomes
                // the pin's centre.
                var settings = scene.FreeformSettings;
                settings.CenterPoint = pin.GetCenter();
                scene.FreeformSettings = settings;
            }
        }

        private void SetFreeformingSettingsOfImplants(bool freeformingAllowed)
        {
            if (m_processor == null)
                return;
            // Only the current tooth's implant can be moved, and only while moving is allowed and
            // the case is not locked; with no current tooth, no implant can be moved.
            foreach (var implant in m_processor.ApplicableImplants)
                implant.FreeformingAllowed = freeformingAllowed && !LockInvasivePartsModificationMode && GetImplantOfTooth(CurrentTooth) == implant;
        }

        /// <summary>With reset the implants can no longer be moved; else the current implant can.</summary>
        private void UpdateFreeformSettings(bool reset)
        {
            SetFreeformingSettingsOfImplants(!reset);
            // With reset no pivot is computed; otherwise the pivot is set in the primary scene.
            if (!reset)
                UpdateFreeformSettingsOfViewer(null);
        }

        /// <summary>
        /// The freeform rotation of the current implant pivots about the end opposite the one grabbed (the view's scene,
        /// or the primary scene when null).
        /// </summary>
        private void UpdateFreeformSettingsOfViewer(ImplantPlanningView ipv)
        {
            var implant = GetImplantOfTooth(CurrentTooth);
            var scene = ipv?.SceneSecondary ?? GetScene();
            if (implant == null || scene == null)
                return;

            // The half length is the bounding box extent projected on the implant axis; Abs keeps
            // it positive when the axis points against the extents. Worked example: extents (1, 1,
            // 6) with axis (0, 0, 1) give 6, so with a factor of 1 the pivot lies 6 along the axis
            // from the centre, and with -1 it lies 6 the other way.
            var halfLength = Math.Abs(implant.BoundingBox.Extends.Dot(implant.AxisUp));
            var settings = scene.FreeformSettings;
            settings.CenterPoint = implant.GetCenter() + implant.AxisUp * (_rotationPointDirectionFactor * halfLength);
            scene.FreeformSettings = settings;
        }

        private void UpdateImplantDirectionsInAllViewersForCurrentTooth()
        {
            var implant = GetImplantOfTooth(CurrentTooth);
            if (implant != null)
                ImplantPlanningHelper.UpdateImplantTextObject(implant, true);
            // The direction objects in every secondary view are updated even when the current
            // tooth has no implant.
            ImplantPlanningHelper.UpdateImplantDirectionObjectsInAllSecondaryViews();
        }

        /// <summary>The buttons that show or hide the other implants are shown while there are other implants.</summary>
        private void UpdateInactiveImplantButtonsGridVisibility()
        {
            // Example: a single implant hides the buttons, while two or more show them.
            InactiveImplantButtonsGrid.Visibility = m_processor != null && m_processor.ApplicableImplants.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RunCollisionDetection()
        {
            // Tests the part types of the implant planning collision set on the current jaw and
            // colours the parts according to the result.
            ImplantPositioningProcessor.RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection.TestForCollisionsInImplantPlanning, GetJaw());
        }

        #endregion

        #region Visualization

        public ObservableCollection<ImplantVisualizationModeItem> ImplantVisualizationModes { get; } = new ObservableCollection<ImplantVisualizationModeItem>();

        /// <summary>The modes of the implant mesh visualization; the selected one stays selected, else the first is.</summary>
        private void PopulateImplantMeshVisualizationComboBox()
        {
            // The selected mode is read before the items are cleared, falling back to Standard
            // when none is selected, so a rebuild keeps the user's choice.
            var selected = ImplantVisualizationModes.FirstOrDefault(m => m.IsSelected)?.VisualizationMode ?? ImplantMeshVisualizationMode.Standard;
            ImplantVisualizationModes.Clear();
            foreach (var mode in new[] { ImplantMeshVisualizationMode.Standard, ImplantMeshVisualizationMode.NaturalTexturing, ImplantMeshVisualizationMode.ThresholdVisualization })
                ImplantVisualizationModes.Add(new ImplantVisualizationModeItem(mode) { IsSelected = mode == selected });
            RaisePropertyChanged(nameof(ImplantVisualizationModes));
        }

        private void UpdateImplantVisualizationMode(ImplantMeshVisualizationMode mode)
        {
            if (m_processor != null)
                m_processor.ImplantMeshVisualizationMode = mode;
        }

        private void UpdateInvasivePartVisualizationMode(ImplantMeshVisualizationMode mode) => UpdateImplantVisualizationMode(mode);

        private void ImplantMeshVisualizationComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A cleared selection changes nothing.
            if (!(ImplantMeshVisualizationComboBox.SelectedItem is ImplantVisualizationModeItem item))
                return;
            foreach (var mode in ImplantVisualizationModes)
                mode.IsSelected = mode == item;
            UpdateImplantVisualizationMode(item.VisualizationMode);
        }

        private void InitViewForProcessor()
        {
            // A fresh default preset replaces the current one before the rows are filled.
            ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = new ImplantPlanningVisualizationPreset(ImplantPlanningViewTypeCollection.ImplantPositioningProcessorDefaultPositioning);
            PopulateCurrentToothComboBox();
            PopulateAnchorPinEntries();
        }

        private void SaveArrangementForCurrentProcessorState()
        {
            // The dictionary is static, so arrangements saved for a state outlive this control and
            // are shared by all its instances.
            _savedArrangements[_currentProcessorState] = ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset;
        }

        /// <summary>The scan of the planned jaw: the upper jaw's or the lower one's.</summary>
        private ToothPart GetBaseMeshForCurrentJaw(bool includeInvisible)
        {
            // With includeInvisible false, the first visible scan is taken; when there is none the
            // result is null.
            return GetBaseMeshesOfJaw(ImplantPlanningHelper.ImplantPlanningOnUpperJaw(GetJaw()))
                .FirstOrDefault(p => includeInvisible || p.Visible);
        }

        private IEnumerable<ToothPart> GetBaseMeshesOfJaw(bool upper)
        {
            var jaw = GetJaw();
            if (jaw == null)
                return Enumerable.Empty<ToothPart>();
            // Each tooth on that side of the jaw contributes its jaw scan part, and teeth without
            // one are skipped; no jaw yields nothing.
            return (upper ? jaw.UpperTeeth : jaw.LowerTeeth).Select(t => t[ToothPartType.JawScan]).Where(p => p != null);
        }

        private void ShowBaseMeshOfJawUpperOrLower(bool upper)
        {
            foreach (var mesh in GetBaseMeshesOfJaw(upper))
                mesh.Visible = true;
        }

        /// <summary>On the first start of the step (not when the processor was attached again) the main window shows the group selector.</summary>
        private void SetVisibilityOfGroupSelectorOnFirstStartOfProcessor()
        {
            // Also skipped when the main window is not of the expected window type.
            if (!_reattachedProcessor)
                (DentalCADWindow as DentalCADWindow)?.ShowGroupSelector();
        }

        /// <summary>On the first start the iso surface threshold of the DICOM data starts at its X-ray threshold.</summary>
        private void SetBoneDensityThresholdOnFirstStartOfProcessor()
        {
            var settings = GetJaw()?.DicomDataSettings;
            // The value is kept after a reattach, without DICOM settings, or when a threshold is
            // already set; only a null threshold is replaced.
            if (_reattachedProcessor || settings == null || settings.CurrentIsoSurfaceThresholdValue != null)
                return;
            settings.CurrentIsoSurfaceThresholdValue = settings.CurrentXRayThreshold;
        }

        #endregion

        #region Handlers written with the XAML

        private void Implant_OnMouseEnterObject(ViewerMouseEventArgs args)
        {
            // Null when the object under the mouse is not a PlanningImplant.
            MouseOverImplant = args?.ViewerObject as PlanningImplant;
        }

        private void Implant_OnMouseLeaveObject(ViewerMouseEventArgs args)
        {
            MouseOverImplant = null;
        }

        private void ImplantPositioning_OnMouseEnterObject(ViewerMouseEventArgs args)
        {
            var viewerObject = args?.ViewerObject;
            var ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(viewerObject);
            // For an object of a secondary view its primary object is looked up, so
            // MouseOverImplant holds the primary implant; objects of the primary scene are taken
            // as they are.
            MouseOverImplant = (ipv != null ? ipv.GetPrimary(viewerObject) : viewerObject) as PlanningImplant;
            ImplantToothPartUpdateFreeformSettings_OnMouseEnterObject(args);
        }

        private void ImplantPositioning_OnMouseLeaveObject(ViewerMouseEventArgs args)
        {
            MouseOverImplant = null;
            var ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(args?.ViewerObject);
            // While freeforming is in progress, the view's cursor indicator is left as it is.
            if (ipv != null && !_freeformingInProgress)
                ipv.HideCursorIndicator = false;
        }

        private void ImplantPositioningProcessorControl_OnToothChanged(object sender, ChangedEventArgs e)
        {
            if (m_processor == null || _suppressUserControlEvents)
                return;
            // A change without a part or a tooth finds no row and changes nothing.
            var tooth = e?.Part?.Tooth;
            var entry = ToothEntries.FirstOrDefault(te => te.Tooth == tooth);
            if (entry != null)
                entry.ImplantConfig = tooth.ImplantConfigs?.ImplantForImplantPlanningConfig;
        }

        private void ImplantPlanningHelper_OnTemplateResetEvent()
        {
            // All previews go, the template ones too, and then the handlers are rewired for the
            // new state.
            DisposeImplantPreviews(true);
            UpdateProcessorState();
        }

        private void undoRedoControl_OnUndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
        {
            // A failed undo or redo changes nothing here.
            if (!result || m_processor == null)
                return;
            ChangedSomething = true;
            // The state is recomputed because the undo or redo may have changed whether the
            // current tooth has an implant.
            UpdateProcessorState();
            ImplantPlanningHelper.UpdateImplantTextObjects();
            if (CurrentTooth != null)
                AddImplantWidgets();
            RunCollisionDetection();
        }

        private void ImplantLengthManipulator_ImplantLengthInitiatedEvent(Tooth tooth)
        {
            // The implant's data is stored as the change starts, before any length is changed.
            GetImplantOfTooth(tooth)?.Backup_StoreData(true);
        }

        private void ImplantLengthManipulator_ImplantLengthChangedEvent(Tooth tooth)
        {
            ChangedSomething = true;
            var implant = GetImplantOfTooth(tooth);
            if (implant != null)
                ImplantPlanningHelper.UpdateImplantTextObject(implant, true);
            RunCollisionDetection();
        }

        /// <summary>
        /// A diameter change is handled exactly like a length change.
        /// </summary>
        private void ImplantLengthManipulator_ImplantDiameterChangedEvent(Tooth tooth) => ImplantLengthManipulator_ImplantLengthChangedEvent(tooth);

        /// <summary>Aligns the target implants as the set asks; the moved implants are stored for undo first.</summary>
        private void Parallelization_ImplantParallelizeEvent(ImplantAlignmentParameterSet iaps)
        {
            if (m_processor == null || iaps == null || LockInvasivePartsModificationMode)
                return;

            foreach (var implant in iaps.TargetImplants.Keys)
                implant.Backup_StoreData(true);

            m_processor.AlignImplants(iaps);
            ChangedSomething = true;
            foreach (var implant in iaps.TargetImplants.Keys)
            {
                // Aligned implants count as placed by the user, so the initially-placed check no
                // longer lists them.
                implant.IsOnlyInitiallyPlaced = false;
                ImplantPlanningHelper.UpdateImplantTextObject(implant, true);
            }
            ImplantPlanningHelper.UpdateImplantDirectionObjectsInAllSecondaryViews();
            if (CurrentTooth != null)
                AddImplantWidgets();
            RunCollisionDetection();
        }

        /// <summary>A context menu entry that aligns as the set asks when it is clicked.</summary>
        private System.Windows.Forms.ToolStripMenuItem CreateParallelizationContextMenuEntry(string text, ImplantAlignmentParameterSet iaps, System.Drawing.Image image)
        {
            // The click handler captures the set, so each click aligns with the same set.
            return new System.Windows.Forms.ToolStripMenuItem(text, image, (s, e) => Parallelization_ImplantParallelizeEvent(iaps));
        }

        /// <summary>
        /// The context menu of an implant of another selectable tooth offers to work on that tooth.
        /// </summary>
        private void Scene_GetContextMenuStripContent(System.Windows.Forms.ToolStripItemCollection items, ObjectPartInfo objectPartInfo)
        {
            if (m_processor == null || items == null)
                return;

            var tooth = (objectPartInfo?.ViewerObject as PlanningImplant)?.Tooth;
            // No entry is added for objects that are not implants, for the current tooth's own
            // implant, or for teeth that are not selectable.
            if (tooth == null || tooth == CurrentTooth || !SelectableTeeth.Contains(tooth))
                return;

            // The label is the translated text, a space and the tooth's display number; clicking
            // it makes that tooth current.
            items.Add(new System.Windows.Forms.ToolStripMenuItem(
                ConfigBase.Translation["ImplantPositioningProcessor.ContextMenu.SelectTooth"] + " " + tooth.ToothNumberForDisplay,
                null, (s, e) => SetCurrentActiveComponent(tooth)));
        }

        private static bool hasAngulatedProsthetic(PlanningImplant implant) => ImplantPlanningHelper.ImplantInsertionDirectionDiffersFromTopPartProstheticAxis(implant);

        private static bool isAngulatedImplant(PlanningImplant implant) => implant?.Tooth?.ImplantConfigs?.ImplantForImplantPlanningConfig?.SelectedMatrixToSecondaryConnection != null;

        /// <summary>The implants not placed by the user yet: the user is told (at most once a minute); false while there are any.</summary>
        private bool RunInitiallyPlacedImplantsCheckAndInformUserAboutResult(bool insideWizard)
        {
            // Worked example: if the implants of teeth 14 and 36 are still only initially placed,
            // the message lists "14, 36".
            var initiallyPlaced = ImplantPlanningHelper.PlanningImplants.Where(pi => pi.IsOnlyInitiallyPlaced).ToList();
            if (initiallyPlaced.Count == 0)
                return true;

            var last = ImplantPlanningHelper.LastDateTimeOfWarningMessageAboutInitiallyPlacedImplantsInScene;
            // Example: after a warning 30 seconds ago nothing is shown, but the method still
            // returns false; once more than a minute has passed, the warning shows again.
            if (last == null || DateTime.Now - last.Value > TimeSpan.FromMinutes(1))
            {
                string teeth = string.Join(", ", initiallyPlaced.Select(pi => pi.ToothNumberForDisplay));
                string message = string.Format(ConfigBase.Translation["ImplantPositioningProcessor.InitiallyPlacedImplants.Message"], teeth);
                string title = ConfigBase.Translation["ImplantPositioningProcessor.InitiallyPlacedImplants.Title"];
                // Inside the wizard a warning notification is shown; otherwise a message box is
                // shown.
                if (insideWizard)
                    SolverenNotification.Show(message, title, MessageBoxImage.Warning, true);
                else
                    SolverenMessageBox.Show(message, title);
                // The time is stored only when a message is actually shown.
                ImplantPlanningHelper.LastDateTimeOfWarningMessageAboutInitiallyPlacedImplantsInScene = DateTime.Now;
            }
            return false;
        }

        /// <summary>The invasive parts (implants, sleeves, pins) whose center lies outside the DICOM scan.</summary>
        private List<ImplantPlanningToothPart> RunInvasivePartOutsideOfDicomScanCheck()
        {
            var dicom = m_processor?.DicomObject;
            if (dicom == null)
                return new List<ImplantPlanningToothPart>();

            var box = dicom.BoundingBox;
            // Only the centre is tested, so a part whose centre lies inside the scan but which
            // reaches outside it is not listed. Without a jaw the list is empty.
            return (GetJaw()?.Teeth ?? new List<Tooth>()).SelectMany(t => t.Parts)
                .OfType<ImplantPlanningToothPart>()
                .Where(p => !box.Contains(p.GetCenter()))
                .ToList();
        }

        /// <summary>Asks whether to go on with parts outside the DICOM scan; true when the user goes on.</summary>
        private bool InformUserAboutInvasivePartOutsideOfDicomScan(List<ImplantPlanningToothPart> partsOutside)
        {
            var choices = new List<MultiMessageBoxItemData>
            {
                new MultiMessageBoxItemData(ConfigBase.Translation["Ok"], ConfigBase.Translation["ImplantPositioningProcessor.InvasivePartOutsideOfDicomScan.Ok.Description"], (ImageSource)ConfigBase.Icon["Ok.Icon"]),
                new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], ConfigBase.Translation["ImplantPositioningProcessor.InvasivePartOutsideOfDicomScan.Cancel.Description"], (ImageSource)ConfigBase.Icon["Cancel.Icon"])
            };
            // A part without a tooth adds an empty name to the list.
            string teeth = string.Join(", ", partsOutside.Select(p => p.Tooth?.ToothNumberForDisplay));
            int result = MultiMessageBoxMoveable.Show(ConfigBase.Translation["ImplantPositioningProcessor.InvasivePartOutsideOfDicomScan.Title"],
                string.Format(ConfigBase.Translation["ImplantPositioningProcessor.InvasivePartOutsideOfDicomScan.Message"], teeth), choices);
            // Index 0 is the Ok choice; Cancel or any other result counts as stopping.
            return result == 0;
        }

        /// <summary>Zygomatic implants (their library entries are of the zygomatic kind) need the user's confirmation; true without them or when confirmed.</summary>
        private bool RunZygomaticImplantUsedCheckAndInformUseAboutResult()
        {
            // Only teeth that have an implant and whose library entry is zygomatic count; a null
            // anywhere in the chain counts as not zygomatic.
            var zygomatic = SelectableTeeth.Where(t => ImplantPlanningHelper.HasImplant(t) && t.ImplantConfigs?.ImplantForImplantPlanningConfig?.SelectedLibraryEntry?.IsZygomatic == true).ToList();
            if (zygomatic.Count == 0)
                return true;

            var choices = new List<MultiMessageBoxItemData>
            {
                new MultiMessageBoxItemData(ConfigBase.Translation["Ok"], ConfigBase.Translation["ImplantPositioningProcessor.ZygomaticImplantUsed.Ok.Description"], (ImageSource)ConfigBase.Icon["Ok.Icon"]),
                new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], ConfigBase.Translation["ImplantPositioningProcessor.ZygomaticImplantUsed.Cancel.Description"], (ImageSource)ConfigBase.Icon["Cancel.Icon"])
            };
            int result = MultiMessageBoxMoveable.Show(ConfigBase.Translation["ImplantPositioningProcessor.ZygomaticImplantUsed.Title"],
                ConfigBase.Translation["ImplantPositioningProcessor.ZygomaticImplantUsed.Message"], choices);
            return result == 0;
        }

        /// <summary>
        /// A DICOM scan that is not registered with the jaw yet has to be registered first: the user is told and the
        /// accept stops; true when there is nothing to register.
        /// </summary>
        private Task<bool> ShoudRegistrationCheckBeDoneAndDoIfNecessaryAsync()
        {
            var jaw = GetJaw();
            // There is nothing to register when there is no jaw, no DICOM object, or when
            // registration information exists already.
            if (jaw == null || DicomObject == null || jaw.ImplantPlanningData?.RegistrationInformation != null)
                return Task.FromResult(true);

            SolverenMessageBox.Show(ConfigBase.Translation["ImplantPositioningProcessor.RegistrationMissing.Message"],
                ConfigBase.Translation["ImplantPositioningProcessor.RegistrationMissing.Title"]);
            // The task completes synchronously; the message has been closed by the time the task
            // is returned.
            return Task.FromResult(false);
        }

        #endregion
    }
}
