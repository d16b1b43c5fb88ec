/*
 * Drives the modeling step of the smile-design wizard. It selects the tooth library and reloads
 * tooth models, switches basic placement, tooth-part picking and measurements on and off, and
 * keeps the secondary scene views in step with the primary jaw. All of its state on scene, jaw,
 * main window and view settings comes from the shared SmileDesignModel singleton. The wizard calls
 * BeforeActivate, Activate, AfterActivated and Deactivate in that order. The first three reset
 * flags, attach event handlers and start modeling. Deactivate detaches those handlers and disposes
 * the undo/redo information, the model analysis and the library processors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CorrectProstheticToothPlacementProcessorControl;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalData.Utils;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewerObjects;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.Utility;
using DentalProcessors;
using DentalProcessors.Models;
using DentalProcessors.ViewModels;
using EnumerableExtensions;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Grid = System.Windows.Controls.Grid;
using Keyboard = System.Windows.Input.Keyboard;
using MaterialDesignThemes.Wpf;
using Point = System.Drawing.Point;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps {
    public partial class ModelingPageViewModel : WizardStepBase {
        private bool _disposed;

        private List<ViewerObject> _debugObjects = new();
        private bool isFreeforming;
        private bool isFreeformEnabled;
        private bool _perspectiveModeEnabled;
        private ToothLibraryComboBoxEntry modelLibrarySelectionValue;
        private bool librarySelectionControlsVisible;
        private bool librarySelectionControlsEnabled;
        /// <summary>
        /// A null value reads as false through UpdateToothModelsCallPendingFlag.
        /// </summary>
        private bool? _updateToothModelsCallPendingFlag;

        private ProstheticModelAnalysisData _mModelAnalysis;
        private PosteriorMovementGroup _leftPosteriors;
        private PosteriorMovementGroup _rightPosteriors;
        private List<MeasurementTool> _measurementTools;
        private string _setupName;

        public static readonly string SetupNameOutline;
        private Vec3 _frontalAxis;
        private Vec3 _upDownAxis;
        private Vec3 _sideAxis;

        private bool orthoEditMode;

        private bool? _SetModelingProcessorsInOrthoMode;
        private Dictionary<Tooth, bool?> _orthoMovementAcceptedByUser;
        private MessageBoxResult? _orthoMovementCheckboxResult;

        /// <summary>
        /// Every instance reads the same SmileDesignModel.Instance, and Scene and Jaw are derived
        /// from it, so they change whenever the singleton's scene or jaw changes.
        /// </summary>
        protected static SmileDesignModel _model => SmileDesignModel.Instance;

        /// <summary>
        /// Uses string equality against SetupNameOutline.
        /// </summary>
        public bool VisualSetupWasOutline => _setupName == SetupNameOutline;

        public UndoRedoControlInformation UndoRedoInformation { get; private set; }

        public bool IsModelingTabSelected { get; set; }

        /// <summary>
        /// Counter rather than flag, so nested increments stay balanced. While it is above zero,
        /// assigning ModelLibrarySelectionValue still stores the value and prunes the unknown
        /// entry, but skips reloading tooth models. Callers increment and decrement it inside
        /// try/finally.
        /// </summary>
        public int IgnoreModelLibrarySelectionChangedEventsLock = 0;

        private DentalProcessors.LoadCustomToothmodelProcessor ToothLibraryProcessor = null;

        private DentalProcessors.LoadBridgeModelsProcessor BridgeModelsProcessor = null;

        public ObservableCollection<ToothLibraryComboBoxEntry> ModelLibraries {
            get => modelLibraries;
            set => SetProperty(ref modelLibraries, value);
        }

        public bool BridgeModelNotDetectedWarningVisible {
            get => bridgeModelNotDetectedWarningVisible;
            set => SetProperty(ref bridgeModelNotDetectedWarningVisible, value);
        }

        public bool BridgeModelNotDetectedWarningEnabled {
            get => bridgeModelNotDetectedWarningEnabled;
            set => SetProperty(ref bridgeModelNotDetectedWarningEnabled, value);
        }

        public bool LibrarySelectionControlsVisible {
            get => librarySelectionControlsVisible;
            set => SetProperty(ref librarySelectionControlsVisible, value);
        }

        public bool LibrarySelectionControlsEnabled {
            get => librarySelectionControlsEnabled;
            set => SetProperty(ref librarySelectionControlsEnabled, value);
        }

        public bool OrthoEditMode {
            get => orthoEditMode;
            set => SetProperty(ref orthoEditMode, value);
        }

        /// <summary>
        /// The getter maps null to false, so it never yields null. ModelLibrarySelectionUpDown sets
        /// it to true before changing the selection. The selection setter resets it to false once
        /// it has reloaded the models, so a value that is still true tells the caller it must
        /// reload them itself.
        /// </summary>
        public bool? UpdateToothModelsCallPendingFlag {
            get => _updateToothModelsCallPendingFlag ?? false;
            set => _updateToothModelsCallPendingFlag = value;
        }

        /// <summary>
        /// The side effects run on every assignment, even when the value is unchanged. Enabling
        /// picking switches basic placement off and prepares picking only while the modeling tab is
        /// selected. Disabling picking clears it.
        /// </summary>
        public bool IsPickToothparts {
            get => isPickToothparts;
            set {
                SetProperty(ref isPickToothparts, value);

                if (value) {
                    IsBasicPlacement = false;

                    if (IsModelingTabSelected) {
                        InitToothpartPicking();
                    }
                } else {
                    ClearToothpartPicking();
                }
            }
        }

        /// <summary>
        /// Any assignment, true or false, discards the current measurements.
        /// </summary>
        public bool IsShowMeasurement {
            get => isShowMeasurement;
            set {
                SetProperty(ref isShowMeasurement, value);
                ClearMeasurements();
            }
        }

        /// <summary>
        /// OnBasicPlacementChanged runs on every assignment, including one that repeats the current
        /// value.
        /// </summary>
        public bool IsBasicPlacement {
            get => isBasicPlacement;
            set {
                SetProperty(ref isBasicPlacement, value);

                OnBasicPlacementChanged(value);
            }
        }

        /// <summary>
        /// Works as a one-shot trigger. Setting it to true cancels basic placement and switches it
        /// off, then sets itself back to false. That nested assignment re-enters the setter and
        /// stops at the early return.
        /// </summary>
        public bool IsCancelBasicPlacement {
            get => isCancelBasicPlacement;
            set {
                SetProperty(ref isCancelBasicPlacement, value);

                if (!value) {
                    return;
                }

                DeactivateBasicPlacement(true);
                IsBasicPlacement = false;
                IsCancelBasicPlacement = false;
            }
        }

        public bool IsPreserveSymmetry {
            get => isPreserveSymmetry;
            set => SetProperty(ref isPreserveSymmetry, value);
        }

        /// <summary>
        /// The property pattern is false when Jaw is null.
        /// </summary>
        public bool IsFullDentureOrSingleArchDentureCase => Jaw is { IsFullDentureOrSingleArchDentureCase: true };

        private bool IsFullDentureOrSingleArchDentureCaseMovePosteriorsInGroups
            => IsFullDentureOrSingleArchDentureCase && CorrectProstheticToothPlacementProcessor.MovePosteriorsInGroups(Jaw);

        public ProstheticModelAnalysisData ModelAnalysis {
            get => _mModelAnalysis;
            set => _mModelAnalysis = value;
        }

        private bool? UseBridgeModelsProcessor { get; set; }

        public override object MessageToken => MessageTokens.MainWizard;
        private Scene Scene => _model?.Scene;
        private Jaw Jaw => _model?.Jaw;

        /// <summary>
        /// The value is stored on the model singleton rather than in a field. Perspective mode
        /// follows it, so locking also enables perspective.
        /// </summary>
        public bool LockViewOrientation {
            get => SmileDesignModel.Instance.IsOrientationLocked;
            set {
                SmileDesignModel.Instance.IsOrientationLocked = value;
                RaisePropertyChanged(nameof(LockViewOrientation));
                PerspectiveModeEnabled = value;
            }
        }

        /// <summary>
        /// Each assignment is forwarded to the FovSyncTool, even when the value is unchanged.
        /// </summary>
        public bool PerspectiveModeEnabled {
            get => _perspectiveModeEnabled;
            set {
                SetProperty(ref _perspectiveModeEnabled, value);

                _model.FovSyncTool.SetPerspectiveImageViewerMode(value);
            }
        }

        public ToothLibraryComboBoxEntry ModelLibrarySelectionValue {
            get => modelLibrarySelectionValue;
            set {
                // Captured before the new value is stored. The first assignment from null, such as
                // initial population, only stores the entry and loads nothing.
                var updateToothModels = modelLibrarySelectionValue != null;

                // SetProperty returns false when the value is unchanged, and then nothing else
                // happens.
                if (!SetProperty(ref modelLibrarySelectionValue, value)) {
                    return;
                }

                if (value == null) {
                    return;
                }

                if (!updateToothModels) {
                    return;
                }

                var lModelLibrarySelectionValue = value?.LibraryEntry;

                // Selecting the placeholder for an unrecognized library never loads models.
                if (lModelLibrarySelectionValue == ToothLibrary.ToothLibraryUnknown) {
                    return;
                }

                // Once a real library is chosen, the first unknown placeholder entry is removed
                // from the list. This also happens under the ignore lock, because the lock is
                // checked afterwards.
                if (lModelLibrarySelectionValue != null) {
                    var keepEntry = ModelLibraries.Where(x => x.LibraryEntry == ToothLibrary.ToothLibraryUnknown).FirstOrDefault();

                    if (keepEntry != null) {
                        ModelLibraries.Remove(keepEntry);
                    }
                }

                if (IgnoreModelLibrarySelectionChangedEventsLock > 0) {
                    return;
                }

                // The hourglass and the draw locks last for the whole reload. The main scene and
                // each secondary scene are kept from redrawing until the finally block releases
                // them, so intermediate states are not rendered.
                using var _ = new DentalBaseDotNet.HourGlassHolder();
                var secondaryViewDrawLocks = Scene.GetSuppressDrawLock();
                var secondaryViewDrawLocks2 = new List<Viewer.SuppressDrawLock>();

                foreach (var secondaryView in SecondaryViews) {
                    var secondaryViewLock = secondaryView.SceneSecondary.GetSuppressDrawLock();
                    secondaryViewDrawLocks2.Add(secondaryViewLock);
                }

                try {
                    // The order matters. Secondary jaws are emptied first, then primary tooth
                    // models are reloaded without forcing, then the secondary views are rebuilt
                    // from the primary jaw, and finally visibility is reapplied. Resetting the
                    // pending flag tells ModelLibrarySelectionUpDown that the reload has already
                    // happened.
                    CleanSecondaryView();

                    UpdateToothModels(false);

                    SyncSecondaryTeeth();

                    ResetVisibilityOfPartsAndOptionallyConsiderAutoHideViewObstructionsIfRequired();
                    UpdateToothModelsCallPendingFlag = false;

                    StoreAdditionalBackup();
                } catch (Exception e) {
                    // Failures are wrapped and reported but not rethrown. The finally block still
                    // releases every draw lock.
                    ErrorReporting.HandleException(new Exception("ModelLibrarySelectionValue changed", e));
                } finally {
                    secondaryViewDrawLocks.Dispose();
                    DisposeSecondaryViewDrawLocks(secondaryViewDrawLocks2);
                    secondaryViewDrawLocks2.Clear();

                    // Runs after the locks are released, so the refreshed visibilities and render
                    // effect are drawn.
                    UpdateSecondaryViewPartVisibilities(UpdateSecondaryViewPartVisibilitiesMode.AllowMakeInvisible);
                    RefreshSecondaryViewsRenderEffect();
                }
            }
        }

        /// <summary>
        /// Uses the parts that the current jaw offers for editing.
        /// </summary>
        public int ModelLibrarySelectionValueUpdateByToothModels() {
            return ModelLibrarySelectionValueUpdateByToothModels(SmileDesignUtils.GetObjectsOfInterestForEditing(Jaw));
        }

        /// <summary>
        /// Picks the library entry that matches the given tooth models. If none matches, it finds
        /// or inserts the unknown entry and selects that. The assignment is made under the ignore
        /// lock, so the models are not reloaded. It returns the selected index, or -1 for a null or
        /// empty list or when neither a match nor an unknown entry exists.
        /// </summary>
        public int ModelLibrarySelectionValueUpdateByToothModels(List<ToothPart> tootModels) {
            if (tootModels != null && tootModels.Count > 0) {
                var selectedLibraryIndex = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(ModelLibraries, tootModels);

                if (selectedLibraryIndex < 0) {
                    var unknownLibraryEntry = ToothLibraryComboBoxEntry.FindOrCreateTheUnknownLibraryEntry(ModelLibraries, insertIfNotExists: true);

                    if (unknownLibraryEntry != null) {
                        selectedLibraryIndex = ModelLibraries.IndexOf(unknownLibraryEntry);
                    }
                }

                if (selectedLibraryIndex >= 0) {
                    IgnoreModelLibrarySelectionChangedEventsLock++;

                    try {
                        ModelLibrarySelectionValue = ModelLibraries[selectedLibraryIndex];
                    } finally {
                        IgnoreModelLibrarySelectionChangedEventsLock--;
                    }
                }

                return selectedLibraryIndex;
            } else {
                return -1;
            }
        }

        public ToothLibraryComboBoxEntry FindNextPossibleModelLibrarySelectionUpDown(int dir) {
            return ToothLibraryComboBoxEntry.FindNextPossibleModelLibrarySelectionUpDown(ModelLibraries, ModelLibrarySelectionValue, dir);
        }

        /// <summary>
        /// A zero direction throws an exception, and any other direction is reduced to its sign, so
        /// -5 becomes -1. It returns null when there are no libraries or no further entry in that
        /// direction.
        /// </summary>
        public ToothLibraryComboBoxEntry ModelLibrarySelectionUpDown(int dir) {
            if (dir == 0) {
                throw new ArgumentException("dir must be non-zero");
            }

            dir = Math.Sign(dir);

            if (ModelLibraries.Count == 0) {
                // Not yet configured
                return null;
            }

            var nextSelection = FindNextPossibleModelLibrarySelectionUpDown(dir);

            if (nextSelection == null) {
                return null;
            }

            // Set before the assignment. If the setter returns early, for example under the ignore
            // lock, the flag stays true and the forced reload below runs instead.
            UpdateToothModelsCallPendingFlag = true;

            ModelLibrarySelectionValue = nextSelection;

            if (UpdateToothModelsCallPendingFlag.GetValueOrDefault(false)) {
                UpdateToothModels(forceUpdate: true, doCheckIfScanIsAvailable: true);
            }


            // Returns the entry only if it is still the current selection after the assignment and
            // reload.
            return ModelLibrarySelectionValue != nextSelection ? null : nextSelection;
        }

        /// <summary>
        /// Down passes +1 and Up passes -1 to ModelLibrarySelectionUpDown.
        /// </summary>
        public ToothLibraryComboBoxEntry ModelLibrarySelectionDown() {
            return ModelLibrarySelectionUpDown(+1);
        }

        public ToothLibraryComboBoxEntry ModelLibrarySelectionUp() {
            return ModelLibrarySelectionUpDown(-1);
        }

        /// <summary>
        /// Disposes each lock; the caller clears the list afterwards.
        /// </summary>
        private static void DisposeSecondaryViewDrawLocks(List<Viewer.SuppressDrawLock> secondaryViewDrawLocks) {
            foreach (var lock0 in secondaryViewDrawLocks) {
                lock0.Dispose();
            }
        }

        /// <summary>
        /// Each secondary part is removed from its viewer and its secondary jaw, and then the jaw
        /// is cleared.
        /// </summary>
        private void CleanSecondaryView() {
            foreach (var secondaryView in SecondaryViews) {
                foreach (var secondaryPart in secondaryView.JawSecondary.AllParts) {
                    secondaryView.RemoveObject(secondaryPart);
                    secondaryView.JawSecondary.RemovePart(secondaryPart);
                }

                secondaryView.JawSecondary.Clear();
            }
        }

        /// <summary>
        /// Copies the current primary jaw into each secondary view, passing null as the argument.
        /// </summary>
        private void SyncSecondaryTeeth() {
            foreach (var secondaryView in SecondaryViews) {
                secondaryView.SynchronizePrimaryJawToSecondaryJawWithAllAssignedParts(null);
            }
        }

        public bool IsFreeforming {
            get => isFreeforming;

            set => SetProperty(ref isFreeforming, value);
        }

        public bool IsFreeformEnabled {
            get => isFreeformEnabled;

            set => SetProperty(ref isFreeformEnabled, value);
        }

        /// <summary>
        /// Each assignment reapplies visibility in the secondary views. AfterActivated assigns the
        /// property to itself only to rerun this step.
        /// </summary>
        public bool IsAutoHideViewObstructions {
            get => isAutoHideViewObstructions;

            set {
                SetProperty(ref isAutoHideViewObstructions, value);
                ResetVisibilityOfPartsAndOptionallyConsiderAutoHideViewObstructionsIfRequired();
            }
        }

        /// <summary>
        /// Applies the opposing-jaw auto-hide rule with the current flag to each secondary view and
        /// schedules a redraw. With no secondary views it does nothing.
        /// </summary>
        public void ResetVisibilityOfPartsAndOptionallyConsiderAutoHideViewObstructionsIfRequired() {
            foreach (var secondaryView in SecondaryViews) {
                ApplyAutoHideOpposingJawLogic(secondaryView, isAutoHideViewObstructions);

                secondaryView.SceneSecondary.EnforceDrawSoon();
            }
        }

        public bool IsSyncSecondaryView {
            get => isSyncSecondaryView;
            set => SetProperty(ref isSyncSecondaryView, value);
        }

        public bool SyncSecondaryViewVisible =>
            DentalData.Config.ApplicationSettings.SmileDesignSyncSecondaryVisualOptionsVisible;

        public bool LockViewOrientationCheckBoxVisible =>
            DentalData.Config.ApplicationSettings.SmileDesignOrientationLockCheckBoxVisible;

        /// <summary>
        /// Needs both the application setting and at least one scanned-jaw part. When Jaw is null
        /// the count is null and the comparison is false.
        /// </summary>
        public bool OutlineWithSituVisible =>
            DentalData.Config.ApplicationSettings.SmileDesignSollaDorShowSituScanOutline && Jaw?.AllPartsOfTypes((ToothPartTypeCollection)ToothPartType.ScannedJaw).Count > 0;

        /// <summary>
        /// Two rows when the situ outline option is shown, otherwise one. ExpanderGroupName below
        /// uses the reverse mapping, 1 or 2.
        /// </summary>
        public int VisualPropsNumberOfRows => OutlineWithSituVisible ? 2 : 1;

        public int ExpanderGroupName => OutlineWithSituVisible ? 1 : 2;

        /// <summary>
        /// The backing value is returned as it is, and null reads as true.
        /// </summary>
        public bool IsVisualPropsExpanded {
            get => isVisualPropsNotExpanded ?? true;
            set => SetProperty(ref isVisualPropsNotExpanded, value);
        }

        private bool _basicPlacementPartsModified = false;

        /// <summary>
        /// Starts empty, so the loops over secondary views do nothing until an array is assigned.
        /// </summary>
        public SecondarySceneViewControl[] SecondaryViews = Array.Empty<SecondarySceneViewControl>();
        public Dictionary<Viewer, bool> SecondaryViewOutlineState = new Dictionary<Viewer, bool>();
        public Dictionary<SecondarySceneViewControl, bool?> SecondaryViewShowOrthoState = new Dictionary<SecondarySceneViewControl, bool?>();
        public Dictionary<SecondarySceneViewControl, bool?> SecondaryViewShowIntendedRestorationsState = new Dictionary<SecondarySceneViewControl, bool?>();

        /// <summary>
        /// Deactivate detaches the opacity and visibility handlers from every key of this map.
        /// </summary>
        public Dictionary<ToothPart, List<ToothPart>> SharedToothPartMap = new Dictionary<ToothPart, List<ToothPart>>();
        public Dictionary<ToothPart, ToothPart> SharedToothPartParentMap = new Dictionary<ToothPart, ToothPart>();
        private List<ToothPart> _basicPlacementParts = new List<ToothPart>();
        private readonly List<EditFrame> _editFrames = new List<EditFrame>();
        private bool _editFrameSymmetryValid;
        private Vec3 _editFrameSymmetryCenter;
        private Matrix4 _editFrameSymmetryOrientation;
        private MouseRect _primaryPickRect;
        private readonly List<ToothPart> _deselectCandidates = new List<ToothPart>();
        private readonly List<ToothPart> _selectCandidates = new List<ToothPart>();
        private readonly List<MouseRect> _secondaryPickRects = new List<MouseRect>();

        private RenderEffectDrawMode _selectedDrawMode = RenderEffectDrawMode.Default;

        private RenderEffectDrawMode SecondaryViewDrawMode;
        private SmileDesignDrawMode SecondaryViewSmileDesignDrawMode;

        private Matrix4[] _secondaryViewTransformations;
        private bool isPickToothparts;
        private bool isBasicPlacement;
        private bool isCancelBasicPlacement;
        private bool isPreserveSymmetry;
        private bool isAutoHideViewObstructions;
        private bool isSyncSecondaryView;
        private ObservableCollection<ToothLibraryComboBoxEntry> modelLibraries;
        private bool isShowMeasurement;
        private bool bridgeModelNotDetectedWarningVisible;
        private bool bridgeModelNotDetectedWarningEnabled;
        private bool? isVisualPropsNotExpanded;

        /// <summary>
        /// Field initializers have already run, so SecondaryViews is empty here. Setting
        /// IsAutoHideViewObstructions therefore triggers a visibility reset over no views.
        /// </summary>
        public ModelingPageViewModel() {
            _disposed = false;
            IsFreeforming = false;
            IsFreeformEnabled = false;
            IsPreserveSymmetry = false;
            IsAutoHideViewObstructions = true;
            LibrarySelectionControlsVisible = true;
            LibrarySelectionControlsEnabled = true;
            ModelLibraries = new();
        }

        /// <summary>
        /// Keeps only the part types that are both editable for this jaw and reported as modified
        /// by the correct-placement processor.
        /// </summary>
        public ToothPartTypeCollection PartTypesOfInterestForCorrectPlacement {
            get {
                var possiblePartsOfInterest = SmileDesignUtils.GetPartTypesOfInterestForEditing(Jaw);
                var modifiedParts = DentalProcessors.CorrectPlacementProcessorNew.GetModifiedPartsStatic();

                var res = possiblePartsOfInterest.Intersection(modifiedParts);

                return res;
            }
        }

        /// <summary>
        /// Restores the same defaults as the constructor, turns secondary-view sync off and creates
        /// fresh undo/redo information on every activation.
        /// </summary>
        public override void BeforeActivate() {
            IsFreeforming = false;
            IsFreeformEnabled = false;
            IsPreserveSymmetry = false;
            IsAutoHideViewObstructions = true;
            LibrarySelectionControlsVisible = true;
            LibrarySelectionControlsEnabled = true;
            IsSyncSecondaryView = false;
            SecondaryViewDrawMode = RenderEffectDrawMode.None;
            UndoRedoInformation = new DentalHelperLib.UndoRedoControlInformation();

            PrepareForOtherProcessors();
            UpdateSecondaryViewTransformations();

            SetModelingProcessors(false);


            // Removing the handler before adding it keeps at most one subscription of it.
            UndoRedoInformation.OnUndoRedoActionEnd -= undoRedoInformation_OnUndoRedoActionEnd;
            UndoRedoInformation.OnUndoRedoActionEnd += undoRedoInformation_OnUndoRedoActionEnd;

            _measurementTools = new();

            _model.PropertyChanged += SmileDesignModel_PropertyChanged;

            _model.MainWindow.OnColorScanButtonChanged += Mainwindow_OnColorScanButtonChanged;
            Scene.OnMouseDownObject += OnMouseDownObject;

            // Library teeth are placed only when the jaw has nothing available for editing, with
            // the hourglass shown meanwhile.
            using (new DentalBaseDotNet.HourGlassHolder()) {
                if (!SmileDesignUtils.AreObjectsForEditingAvailable(Jaw)) {
                    PlaceLibraryTeeth();
                }
            }

            base.BeforeActivate();
        }

        /// <summary>
        /// Stores the current global draw mode in _selectedDrawMode before setting both global draw
        /// modes to None. IsModelingTabSelected is assigned only after picking is enabled, so this
        /// assignment switches basic placement off but does not normally prepare picking.
        /// AfterActivated does that explicitly.
        /// </summary>
        public override Task Activate() {
            _selectedDrawMode = DentalHelperLib.RenderEffectProvider.DrawMode;

            DentalHelperLib.RenderEffectProvider.SetDrawModes(RenderEffectDrawMode.None, SmileDesignDrawMode.None);

            IsPickToothparts = true;

            IsModelingTabSelected = true;

            _model.CalculateMouthShadingSettings();


            return base.Activate();
        }

        /// <summary>
        /// Clears earlier picking answers and picking state before modeling begins. Basic placement
        /// is then switched on and picking is prepared, in that order. The messenger registrations
        /// added here are removed by Unregister in Deactivate.
        /// </summary>
        public override Task AfterActivated() {
            _model.EnableTeethRenderingInFrontOfMouthPart(true);

            ClearPickingMessageBoxQuestionResults();
            ClearToothpartPicking();
            BeginModeling();

            IsAutoHideViewObstructions = IsAutoHideViewObstructions;

            IsBasicPlacement = true;
            InitToothpartPicking();

            SetStartFreeformButtonState();

            DentalHelperLib.RenderEffectProvider.RenderEffectDrawModeChanged += RenderEffectProvider_RenderEffectDrawModeChanged;
            RaisePropertyChanged(nameof(OutlineWithSituVisible));
            RaisePropertyChanged(nameof(VisualPropsNumberOfRows));

            // This setter also enables perspective mode.
            LockViewOrientation = true;
            SecondaryViewOutlineState.Clear();


            Messenger.Default.Register<EnterCriticalModeMessage>(this, EnterCriticalMode);
            Messenger.Default.Register<LeaveCriticalModeMessage>(this, LeaveCriticalMode);

            return base.AfterActivated();
        }

        /// <summary>
        /// Modeling ends before basic placement and picking are switched off.
        /// </summary>
        public override void Deactivate() {
            IsModelingTabSelected = false;

            EndModeling();
            IsBasicPlacement = false;
            IsPickToothparts = false;
            ClearMeasurements();

            _model.EnableTeethRenderingInFrontOfMouthPart(false);

            _model.MainWindow?.ShowNotificationBell(false, 0);

            DentalHelperLib.RenderEffectProvider.RenderEffectDrawModeChanged -= RenderEffectProvider_RenderEffectDrawModeChanged;

            // The setter turns PerspectiveModeEnabled on, and the next line switches the image
            // viewer's perspective mode off again, leaving the property true.
            LockViewOrientation = true;
            _model.FovSyncTool.SetPerspectiveImageViewerMode(false);

            // Removes every messenger registration of this instance, including the critical-mode
            // handlers.
            Messenger.Default.Unregister(this);

            // Each handler is detached only if its event source still exists.
            if (_model != null) {
                if (Scene != null) {
                    Scene.OnMouseDownObject -= OnMouseDownObject;
                }

                if (_model.MainWindow != null) {
                    _model.MainWindow.OnColorScanButtonChanged -= Mainwindow_OnColorScanButtonChanged;
                }

                _model.PropertyChanged -= SmileDesignModel_PropertyChanged;
            }

            // UndoRedoInformation stays null if BeforeActivate never ran. Both undo/redo handlers
            // are detached before its parts are removed and it is disposed.
            if (UndoRedoInformation != null) {
                UndoRedoInformation.OnUndoRedoActionEnd -= undoRedoInformation_OnUndoRedoActionEnd;
                UndoRedoInformation.OnUndoRedoActionEnd -= OnUndoRedoActionEnd;
                UndoRedoInformation.RemoveParts();
                UndoRedoInformation.Dispose();
            }

            if (ModelAnalysis != null) {
                ModelAnalysis.Dispose();
                ModelAnalysis = null;
            }

            _leftPosteriors = null;
            _rightPosteriors = null;
            // Left null until the field is assigned again.
            _basicPlacementParts = null;

            SharedToothPartMap.Keys.ForEach(part => {
                part.OnOpacityChanged -= OpacityChanged;
                part.OnVisibilityChanged -= VisibilityChanged;
            });

            // Both library processors are disposed through IProcessor and their fields cleared.
            if (ToothLibraryProcessor != null) {
                ((IProcessor)ToothLibraryProcessor).Dispose();
                ToothLibraryProcessor = null;
            }
            if (BridgeModelsProcessor != null) {
                ((IProcessor)BridgeModelsProcessor).Dispose();
                BridgeModelsProcessor = null;
            }

            base.Deactivate();
        }

        /// <summary>
        /// Hides the edit frames for web export. CleanUpWebExport shows them again and reapplies
        /// the visual setup with null.
        /// </summary>
        public void PrepareForWebExport() {
            SetEditFramesVisible(false);
        }

        public void CleanUpWebExport() {
            SetEditFramesVisible(true);
            ApplySelectedVisualSetup(null);
        }
    }
}
