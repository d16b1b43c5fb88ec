namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalHelperLib;
    using DentalProcessors;

    /// <summary>
    /// The rest of the add/remove mesh control: its processor, the part type and jaw selection, the parts to modify, the
    /// correction state and the entry points of loading.
    /// </summary>
    public partial class AddRemoveMeshProcessorControl
    {
        /// <summary>
        /// Raised by the registration tool button when a host (the nesting window) shows its own registration tool.
        /// </summary>
        public event DentalProcessorControls.NestingControls.OnShowRegisrationToolEventHandler OnShowRegisrationTool;

        /// <summary>
        /// What to do when several meshes are loaded at once and a part of their kind exists: ask for each, load all or skip all.
        /// </summary>
        private enum LoadMultipleMeshes
        {
            AskBeforeLoadingOfEverySingleMesh,
            LoadAllWithoutFurtherQuestions,
            SkipAllWithoutFurtherQuestions,
        }

        private AddRemoveMeshProcessor m_processor;
        private Jaw jaw;
        private bool m_Initialized;
        private bool disposed;

        /// <summary>
        /// The registration tool window and the window listing the parts to remove, while open.
        /// </summary>
        private DentalToolWindow rToolWindow;
        private DentalToolWindow rmsw;

        /// <summary>
        /// The freeform settings of the scene before a tool window changed them; restored when it closes.
        /// </summary>
        private FreeformSettings _actualFreeformSettingsBackup;

        /// <summary>
        /// Recreates generated geometry a moment after the last scaling step (set by the controls that generate geometry).
        /// </summary>
        private DispatcherTimer _RecreateGeometryTimer;

        /// <summary>
        /// How many of the next UpdateCorrection calls are ignored (a load of several parts updates once, at its last part).
        /// </summary>
        private int _UpdateCorrectionIgnore;

        private bool? cbAutoAdjustGingivaLastState;
        private bool _isCollectionChangedInProgress;
        private ToothPart _PartToModifyCurrentlySelected;

        /// <summary>
        /// The jaw part being corrected and the one of the antagonist jaw.
        /// </summary>
        private ToothPart _actualCorrectJaw;
        private ToothPart _antagonistJaw;

        /// <summary>
        /// Placeholder teeth added for antagonists loaded where no tooth was.
        /// </summary>
        private readonly List<Tooth> addedTeeth = new List<Tooth>();

        /// <summary>
        /// The removal list entry of each part.
        /// </summary>
        private readonly Dictionary<ToothPart, SelectableToothPart> _cache = new Dictionary<ToothPart, SelectableToothPart>();

        /// <summary>
        /// The entry of the mesh list that stands for every part.
        /// </summary>
        private readonly object _entryAll = new object();

        private CoordinateSystemVisualizer _coordinateSystemVisualizer;
        private readonly AxisVisualizationState _axisVisualizationState = new AxisVisualizationState();

        private ObservableCollection<JawType> _availableJaws = new ObservableCollection<JawType>();
        private bool _isGenerateGeometryMode;
        private bool _isGenericVisualizationMode;
        private bool _editAnyMeshFromAllowedPerClick;

        public AddRemoveMeshProcessorControl()
        {
            InitializeComponent();
            cbJawSelection.ItemsSource = _availableJaws;
            cbChooseMeshToEdit.SelectionChanged += (s, e) =>
            {
                foreach (var removed in e.RemovedItems)
                    MultipleGeometryObjectAvailableToEditSelectedItems.Remove(removed);
                foreach (var added in e.AddedItems)
                    MultipleGeometryObjectAvailableToEditSelectedItems.Add(added);
            };
            MultipleGeometryObjectAvailableToEditSelectedItems.CollectionChanged += MultipleGeometryObjectAvailableToEditSelectedItems_CollectionChanged;
        }

        /// <summary>
        /// The undo steps of the parts moved or scaled here.
        /// </summary>
        public UndoRedoControlInformation UndoRedoControlInformation { get; set; } = new UndoRedoControlInformation();

        /// <summary>
        /// Whether the step ended with accept or with reject (IAcceptedOrRejected).
        /// </summary>
        public bool IsAccepted { get; private set; }

        public bool IsRejected { get; private set; }

        /// <summary>
        /// The jaws the selected part type can be loaded onto (the items of the jaw box).
        /// </summary>
        public ObservableCollection<JawType> AvailableJaws
        {
            get => _availableJaws;
            set
            {
                _availableJaws = value;
                cbJawSelection.ItemsSource = value;
                RaisePropertyChanged();
            }
        }

        public ToothPartType SelectedPartType
        {
            get => cbToothPartType2Load.SelectedItem is ToothPartType type ? type : ToothPartType.None;
            set => cbToothPartType2Load.SelectedItem = value;
        }

        public JawType SelectedJawType
        {
            get => cbJawSelection.SelectedItem as JawType;
            set => cbJawSelection.SelectedItem = value;
        }

        public int SelectedJawTypeIndex
        {
            get => cbJawSelection.SelectedIndex;
            set => cbJawSelection.SelectedIndex = value;
        }

        /// <summary>
        /// In the restricted one-jaw mode the jaw of the processor's teeth, else null.
        /// </summary>
        public JawType JawTypeApplicableTeethRestriction
        {
            get
            {
                if (!SpecialRestrictedTeethInOneJawMode)
                    return null;
                return m_processor.ApplicableTeethUpper.Count > 0 ? JawType.UPPER : JawType.LOWER;
            }
        }

        /// <summary>
        /// Whether the processor's teeth (the antagonists aside) all lie in one jaw.
        /// </summary>
        private bool AllTeethExceptAntagonistInSameJaw()
        {
            if (m_processor == null)
                return false;
            return m_processor.ApplicableTeethUpper.Count == 0 || m_processor.ApplicableTeethLower.Count == 0;
        }

        private bool UpperJawsContainsTeethExceptAntagonist => m_processor != null && m_processor.ApplicableTeethUpper.Count > 0;

        private Jaw TheJaw => GetJaw();

        public bool IsCorrectJawProcessor => m_processor is CorrectJawRelationProcessor;

        private bool AreCurrentJawsBoth => SelectedJawType == JawType.BOTH;

        /// <summary>
        /// Both jaws hold teeth, so one can be moved against the other.
        /// </summary>
        private bool IsTwoJawsModePossible => GetJaw() != null && GetJaw().UpperTeeth.Count > 0 && GetJaw().LowerTeeth.Count > 0;

        private bool IsCorrectJawRelationAllowToKeepRelativeToothPlacementFixedAllowGingivaDeformerPossible =>
            ApplicationSettings.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed && IsTwoJawsModePossible;

        /// <summary>
        /// Whether every tooth of the step is a prosthesis (no restorations on natural teeth).
        /// </summary>
        private bool ThereAreProstheticTeethOnly => m_processor != null && m_processor.ApplicableTeeth.All(t => t.ReconstructionType == ReconstructionType.Prosthesis);

        private static bool TeethApplicableForDentureScan(List<Tooth> teeth) => teeth != null && teeth.Count > 0;

        private ToothPart GetExistingPartOfType(ToothPartType type) => CurrentSelectedJawTeeth.SelectMany(t => t.GetAllPartsByType(type)).FirstOrDefault();

        private bool AntagonistExists => GetExistingPartOfType(ToothPartType.CHANGE_JAW_ANTAGONIST) != null;

        private bool SituScanExists => GetExistingPartOfType(ToothPartType.CHANGE_JAW_SITU_SCAN) != null;

        private bool GingivaExists => GetExistingPartOfType(ToothPartType.CHANGE_JAW_GINGIVA_CONTOUR) != null;

        private bool SituScanExistsInBothJaws => GetJaw() != null
            && GetJaw().UpperTeeth.Any(t => t.GetAllPartsByType(ToothPartType.CHANGE_JAW_SITU_SCAN).Count > 0)
            && GetJaw().LowerTeeth.Any(t => t.GetAllPartsByType(ToothPartType.CHANGE_JAW_SITU_SCAN).Count > 0);

        /// <summary>
        /// The removal list is open.
        /// </summary>
        private bool IsInRemoveMode => rmsw != null;

        public bool IsGenerateGeometryMode
        {
            get => _isGenerateGeometryMode;
            set { _isGenerateGeometryMode = value; RaisePropertyChanged(); }
        }

        public bool IsGenericVisualizationMode
        {
            get => _isGenericVisualizationMode;
            set { _isGenericVisualizationMode = value; RaisePropertyChanged(); }
        }

        public bool ShowAdditionalToolsInGenerateGeometryMode => IsGenerateGeometryMode;

        public bool IsCheckBoxAutoApplyVisible => IsCorrectJawProcessor;

        public bool IsGenerateConeMode => SelectedPartType == ToothPartType.CONE;

        public bool IsSelectedPartTypeAntagonist => SelectedPartType == ToothPartType.ANTAGONIST;

        public bool ShowRenamePanel => PartsToModifyCurrentlySelected.Count > 0;

        public bool IsRenameAllowed => PartsToModifyCurrentlySelected.Count == 1;

        private void UpdateIsRenameButtonVisible() => RaisePropertyChanged(nameof(IsRenameAllowed));

        /// <summary>
        /// Any part allowed to be edited can be picked in the viewer (the "all" entry of the mesh list is selected).
        /// </summary>
        public bool EditAnyMeshFromAllowedPerClick
        {
            get => _editAnyMeshFromAllowedPerClick;
            set { _editAnyMeshFromAllowedPerClick = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// The entries selected in the mesh list: parts, or the entry for all of them.
        /// </summary>
        public ObservableCollection<object> MultipleGeometryObjectAvailableToEditSelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>
        /// The parts the processor may modify.
        /// </summary>
        private List<ToothPart> PartsToModify => m_processor == null ? new List<ToothPart>() : m_processor.GetAllPartsToModify(false);

        /// <summary>
        /// The parts to modify of the selected part type on the teeth of the selected jaw.
        /// </summary>
        public List<ToothPart> PartsToModifyCurrentlySelected
        {
            get
            {
                var teeth = CurrentSelectedJawTeeth;
                return PartsToModify.Where(p => p.PartType == SelectedPartType && teeth.Contains(p.Tooth)).ToList();
            }
        }

        private List<ToothPart> PartsToModifyCurrentlySelectedWithFreeforming => PartsToModifyCurrentlySelected.Where(p => p.FreeformingAllowed).ToList();

        /// <summary>
        /// The part chosen in the mesh list, else the first part to modify of the selection.
        /// </summary>
        public ToothPart PartToModifyCurrentlySelected
        {
            get => _PartToModifyCurrentlySelected ?? MultipleGeometryObjectAvailableToEditSelectedItems.OfType<ToothPart>().FirstOrDefault() ?? PartsToModifyCurrentlySelected.FirstOrDefault();
            set
            {
                _PartToModifyCurrentlySelected = value;
                RaisePropertyChanged();
                RaisePropertyChanged("IsPartToModifyCurrentlySelectedValid");
            }
        }

        public bool IsPartToModifyCurrentlySelectedValid => PartToModifyCurrentlySelected != null;

        /// <summary>
        /// The part types found in both jaws, and those of them chosen to move with the corrected jaw.
        /// </summary>
        public List<ToothPartTypeTranslated> PartTypesWhatAreSimultaneouslyLocatedLnBothJaws
        {
            get
            {
                if (GetJaw() == null)
                    return new List<ToothPartTypeTranslated>();
                var upper = GetJaw().UpperTeeth.SelectMany(t => t.Parts).Select(p => p.PartType).Distinct();
                var lower = GetJaw().LowerTeeth.SelectMany(t => t.Parts).Select(p => p.PartType).Distinct();
                return upper.Intersect(lower).Select(t => new ToothPartTypeTranslated(t)).ToList();
            }
        }

        public ObservableCollection<ToothPartTypeTranslated> SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws { get; } = new ObservableCollection<ToothPartTypeTranslated>();

        /// <summary>
        /// Every dropped file can be loaded, several at once, as the selected part type.
        /// </summary>
        public bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
        {
            allowMultipleSelection = true;
            dragDropInfos = new List<DragDropInfo>();
            foreach (var fileInfo in loadableFiles)
                dragDropInfos.Add(new DragDropInfo { FileInfo = fileInfo, DropTarget = typeof(AddRemoveMeshProcessorControl), LoadAsPartType = SelectedPartType });
            return loadableFiles.Count > 0;
        }

        public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
        {
            SetupForDragAndDropFunctionality(dragDropInfos);
        }

        /// <summary>
        /// Loads a file (or, with no name, the files chosen in a dialog) or parts already loaded as the selected part type.
        /// </summary>
        private Task Load(LoadParams loadParams)
        {
            return AddRemoveMeshLoadClick(loadParams.in_filenameOrNull, loadParams.in_out_alreadyLoadedParts);
        }

        private Task Load(string in_filenameOrNull, List<ToothPart> alreadyLoadedParts)
        {
            return Load(new LoadParams { in_filenameOrNull = in_filenameOrNull, in_out_alreadyLoadedParts = alreadyLoadedParts });
        }

        private async void buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            await Load(null, null);
        }

        /// <summary>
        /// Takes the processor, offers its part types and selects the first.
        /// </summary>
        public override void PrepareControlAction()
        {
            m_processor = Processor as AddRemoveMeshProcessor;
            if (m_processor == null)
                return;
            jaw = GetJaw();
            cbToothPartType2Load.ItemsSource = m_processor.GetModifiedParts();
            m_Initialized = true;
            cbToothPartType2Load.SelectedIndex = 0;
        }

        public override bool Accept()
        {
            UpdateCorrection(false, 0);
            closeRegistrationTool();
            IsAccepted = true;
            return true;
        }

        public override bool Reject()
        {
            UpdateCorrection(false, 0);
            closeRegistrationTool();
            IsRejected = true;
            return true;
        }

        /// <summary>
        /// Closes the registration tool and drops the axis markers; the registration tool's closing then no longer updates
        /// the correction.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            disposed = true;
            closeRegistrationTool();
            DeleteCoordinateSystemVisualizer();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Ends listening to the selected part (switchOffListeningToPartChangedEvent) or starts it again; calls while
        /// _UpdateCorrectionIgnore is above zero are skipped, and ignoreNextCalls of the next calls are skipped.
        /// </summary>
        private void UpdateCorrection(bool switchOffListeningToPartChangedEvent = true, int ignoreNextCalls = 0)
        {
            if (_UpdateCorrectionIgnore > 0)
                return;
            _UpdateCorrectionIgnore = ignoreNextCalls;
            var part = PartToModifyCurrentlySelected;
            if (part == null)
                return;
            part.OnMeshChanged -= p_OnMeshChanged;
            if (!switchOffListeningToPartChangedEvent)
                part.OnMeshChanged += p_OnMeshChanged;
        }

        /// <summary>
        /// A moved or changed part: the axis markers follow it.
        /// </summary>
        private void p_OnMeshChanged(ViewerObject objThatChanged, bool meshCoordinateSystemTransformationChanged, bool vertexPositionDataChanged, bool triangleIndexDataChanged, int meshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            RestartAxisVisualizationUpdateTimer();
        }

        private void m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undo_otherwise_redo)
        {
            RaisePartsToModifyCurrentlySelectedEvents();
            GetScene()?.EnforceDrawNow();
        }

        /// <summary>
        /// The correction tools can be used when parts of the selected type are there.
        /// </summary>
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool partsThere = PartsToModifyCurrentlySelected.Count > 0;
            buttonCorrectAntagonistOC.IsEnabled = partsThere;
            buttonCorrectAntagonistXY.IsEnabled = partsThere;
            buttonCorrectAntagonistFree.IsEnabled = partsThere;
            buttonRemove.IsEnabled = partsThere;
        }

        /// <summary>
        /// Shows the parts of the current selection in the mesh list and tells the bindings.
        /// </summary>
        private void RaisePartsToModifyCurrentlySelectedEvents()
        {
            var parts = PartsToModifyCurrentlySelected;
            cbChooseMeshToEdit.ItemsSource = parts;
            buttonRemove.IsEnabled = parts.Count > 0;
            RaisePropertyChanged(nameof(PartsToModifyCurrentlySelected));
            RaisePropertyChanged(nameof(PartToModifyCurrentlySelected));
            RaisePropertyChanged(nameof(IsPartToModifyCurrentlySelectedValid));
        }

        private static void DisableListBoxItem(ListBoxItem item)
        {
            item.IsSelected = false;
            item.IsEnabled = false;
        }

        private static void EnableListBoxItem(ListBoxItem item)
        {
            item.IsEnabled = true;
        }

        private void ExpandParametricRepositioning(bool expand)
        {
            expParametricRepositioning.IsExpanded = expand;
        }

        /// <summary>
        /// The sliders start at zero steps.
        /// </summary>
        private void InitValueSliderState()
        {
            vsCorrectPlacementX.Value = 0;
            vsCorrectPlacementY.Value = 0;
            vsPlacementZ.Value = 0;
            vsCorrectJawPlacementZ.Value = 0;
        }

        /// <summary>
        /// Shows the coordinate system of the selected part at its centre.
        /// </summary>
        private void InitObjectPropertyVisualizer()
        {
            var part = PartToModifyCurrentlySelected;
            var viewer = GetScene()?.Viewer;
            if (part == null || viewer == null)
                return;
            _coordinateSystemVisualizer = new CoordinateSystemVisualizer(viewer, part.GetCenter());
        }

        private void DeleteObjectPropertyVisualizer()
        {
            AxisVisualizationHideOrShowMarkerParts(false);
        }

        private void DeleteCoordinateSystemVisualizer()
        {
            _coordinateSystemVisualizer?.Dispose();
            _coordinateSystemVisualizer = null;
        }

        /// <summary>
        /// The axis markers are drawn again at the selected part.
        /// </summary>
        private void RestartAxisVisualizationUpdateTimer()
        {
            var part = PartToModifyCurrentlySelected;
            var viewer = GetScene()?.Viewer;
            if (_coordinateSystemVisualizer == null || part == null || viewer == null)
                return;
            _coordinateSystemVisualizer.UpdateChanged(viewer, part.GetCenter());
        }

        private void AxisVisualizationHideOrShowMarkerParts(bool show)
        {
            if (!show)
                DeleteCoordinateSystemVisualizer();
            else if (_coordinateSystemVisualizer == null)
                InitObjectPropertyVisualizer();
        }

        private void InitMatrixButtons()
        {
            rbMatrix.IsEnabled = PartToModifyCurrentlySelected != null;
        }

        private void CreateRotationControl()
        {
            RestartAxisVisualizationUpdateTimer();
        }

        /// <summary>
        /// The jaw to correct is the one of the selected part.
        /// </summary>
        private void SetCorrectJawDependingOnSelectedMesh()
        {
            var part = PartToModifyCurrentlySelected;
            if (part?.Tooth == null || !cbJawSelection.IsEnabled)
                return;
            SelectedJawType = part.Tooth.IsUpper == true ? JawType.UPPER : JawType.LOWER;
        }

        private void ClearFittingMarkers()
        {
            DeleteCoordinateSystemVisualizer();
        }

        private void UpdateTransparencyAndVisibilityFlag()
        {
            PartsToModify.ForEach(ApplyToothPartColor);
        }

        /// <summary>
        /// Stores the original file name of each selected part in its metadata.
        /// </summary>
        private void PartsToModifyCurrentlySelectedSaveOrigialInfoToMetadata()
        {
            foreach (var part in PartsToModifyCurrentlySelected)
            {
                if (part.GetMeshData_String("AddRemoveMeshOriginalFileName") == null && part.FileName != null)
                    part.SetMeshData_String("AddRemoveMeshOriginalFileName", part.FileName);
            }
        }

        private static void ClearArticulatorResultsOnDemand(AddRemoveMeshProcessorControl control)
        {
            control.GetJaw()?.ArticulatorResults?.Clear();
        }

        /// <summary>
        /// Backs up the jaw part to correct before it is moved.
        /// </summary>
        private void SetCorrectJawRelationProcessorMatrixBeforTransformation(ToothPart actualCorrectJaw)
        {
            _actualCorrectJaw = actualCorrectJaw;
            _antagonistJaw = GetJaw()?.AllParts.FirstOrDefault(p => p.PartType == actualCorrectJaw.PartType && p.IsLower != actualCorrectJaw.IsLower);
            actualCorrectJaw.Backup_StoreData(true);
        }

        private Task<ToothPart> CreateVirtualGingivaWithTeethDeformer(ToothPart jawPart)
        {
            return Task.FromResult(jawPart);
        }

        private void SetToothPartColor(ToothPart part, System.Drawing.Color color)
        {
            part.SetColorDiffuseAndSpecular(color);
        }

        private void DoWPFUpdateEventsAfterMeshChange(bool forced)
        {
            RaisePartsToModifyCurrentlySelectedEvents();
            GetScene()?.EnforceDrawNow();
        }

        /// <summary>
        /// The parts to modify of the selected part type only, or all of them.
        /// </summary>
        private List<ToothPart> GetAllPartsToModifyDependingOnConfiguration(bool activeMeshOnly)
        {
            return activeMeshOnly ? PartsToModifyCurrentlySelected : PartsToModify;
        }

        /// <summary>
        /// A part was added to the scene: it is one of the parts to modify and the lists are refreshed.
        /// </summary>
        private void OnAddPart(ToothPart part)
        {
            m_processor?.AddPossiblyApplicableTooth(part);
            RaisePartsToModifyCurrentlySelectedEvents();
            UpdateCorrection();
        }

        private void OnRemovePart(ToothPart part)
        {
            _cache.Remove(part);
            RaisePartsToModifyCurrentlySelectedEvents();
        }

        /// <summary>
        /// A part checked in the removal list becomes the part to modify.
        /// </summary>
        private void stp_ToothPartSelected(ToothPart part, bool newState)
        {
            if (newState)
                PartToModifyCurrentlySelected = part;
        }

        /// <summary>
        /// Loads a treatment image set for the teeth into the scene of the control's jaw.
        /// </summary>
        public static List<ToothPart> ProcessTreatmentImagesFile(Scene s, string tifilename, List<Tooth> teeth, AddRemoveMeshProcessorControl updateThisControl)
        {
            var parts = new List<ToothPart>();
            return ProcessTreatmentImagesFile(s, updateThisControl.GetJaw(), tifilename, teeth, ref parts, updateThisControl);
        }

        /// <summary>
        /// Puts an image on the teeth and shows it; the control (when given) takes it as an added part.
        /// </summary>
        public static void AddImage2D(ToothPart image, Scene s, List<Tooth> teeth, AddRemoveMeshProcessorControl updateThisControl, bool taskIsDropImageFile = true)
        {
            foreach (var tooth in teeth)
            {
                if (!tooth.IsPart(image))
                    tooth.AddPart(image);
            }
            image.IsAddedToViewer = true;
            updateThisControl?.OnAddPart(image);
        }

        /// <summary>
        /// Places an image by its top left and top right corners.
        /// </summary>
        private static void Position2DImageByTwoPoints(ToothPart image, Vec3 topLeft, Vec3 topRight, bool keepAspectRatio)
        {
            Image2DPart.Position2DImageByTwoPointsFromTreatmentImage(image, topLeft, topRight);
        }

        /// <summary>
        /// The teeth of a partial framework come from its construction file.
        /// </summary>
        private static void ImportPartialFrameworkInfoApplyMetaDataFromConstuctionInfo(ToothPart part, ConstructionInfoFileXML.ConstuctionInfo pi, ConstructionInfoFileXML.ConstructionFile piFile)
        {
            part.SetMeshData_IntArray("LoadParts_ToothNumber", piFile.ToothNumbers);
        }

        /// <summary>
        /// The matrix that takes a partial framework from the construction's scan data coordinates (its file's matrix, else the
        /// info's, else none, with the file's Z rotation) into the jaw's.
        /// </summary>
        private static Matrix4 ImportPartialWithPartialInfoCalculateMatrix(IDentalCADWindow window, Jaw jaw, bool upper, ConstructionInfoFileXML.ConstuctionInfo pi, ConstructionInfoFileXML.ConstructionFile piFile, ToothPart part)
        {
            var piM = piFile.MatrixToScanDataFiles;
            if (piM.isNaN_Or_Infinity || piM.isZero)
                piM = pi.MatrixToScanDataFiles;
            if (piM.isNaN_Or_Infinity || piM.isZero)
                piM = Matrix4.Identity;
            return (piM * piFile.ZRotationMatrix).Inverse() * jaw.TiltProjectMatrix;
        }

        /// <summary>
        /// The landmark fix of a face scan is requested by the host's face registration; without one the scan keeps the
        /// position it was loaded with.
        /// </summary>
        private static void FixFaceScanPositionIfRequested(Jaw jaw, ToothPart faceScan)
        {
        }

        /// <summary>
        /// Joins the loaded parts into the first one.
        /// </summary>
        private void Merge(List<ToothPart> parts, ToothPartType partType)
        {
            var first = parts[0];
            foreach (var part in parts.Skip(1))
            {
                first.CopyIntoMesh(part);
                part.Dispose();
            }
            parts.RemoveRange(1, parts.Count - 1);
        }

        /// <summary>
        /// Adds a part to the teeth of the given jaw (all of them for BOTH or no jaw), replacing parts of its type.
        /// </summary>
        private void AddSituOrGingiva(ref LoadMultipleMeshes loadMultipleMeshesOption, ref string retMessage, ToothPart part, JawType jawType, bool removeOldParts, bool placePartPerTooth, bool detectWelnodorSTLFeatures)
        {
            if (part == null || GetJaw() == null)
                return;
            part.SetProcessorsUsed(typeof(AddRemoveMeshProcessor));
            var teeth = jawType == JawType.UPPER ? GetJaw().UpperTeeth : jawType == JawType.LOWER ? GetJaw().LowerTeeth : CurrentSelectedJawTeeth;
            foreach (var tooth in teeth)
            {
                if (removeOldParts)
                {
                    foreach (var old in tooth.GetAllPartsByType(part.PartType).Where(p => p != part))
                    {
                        OnRemovePart(old);
                        tooth.RemovePart(old);
                    }
                }
                if (!tooth.IsPart(part))
                    tooth.AddPart(part);
                if (placePartPerTooth)
                    break;
            }
            OnAddPart(part);
        }

        private void AddPartialFramework(ToothPart part, JawType jawType, bool isFirstUpdate) => AddSituOrGingiva(part, jawType, isFirstUpdate);

        private void AddExtraJawScan(ToothPart part, JawType jawType, bool isFirstUpdate) => AddSituOrGingiva(part, jawType, isFirstUpdate);

        private void AddJawScan(ToothPart part) => AddSituOrGingiva(part, JawType.BOTH, false);

        private void AddDicomRegistration(ToothPart part, JawType jawType) => AddSituOrGingiva(part, jawType, false);

        private void AddAestheticPlate(ToothPart part, JawType jawType) => AddSituOrGingiva(part, jawType);

        private void AddGenericVisualization(ToothPart part) => AddSituOrGingiva(part, SelectedJawType, false);

        private void AddImplantPlanningGenericCollisionObject(ToothPart part) => AddSituOrGingiva(part, SelectedJawType, false);
    }
}
