/*
 * Builds the WPF panel where the user places, lists, shows or hides, applies and discards
 * bone-reduction mask cubes for the lower jaw, the upper jaw or both. Mask geometry and editing
 * are delegated to the processor's ReductionProfileController, and the reduction itself runs on
 * the processor through its AsyncAwaitHelper. Initialise must run before anything else: it builds
 * the XAML content, creates one BoneReductionJawMode per planned jaw and wires the controller,
 * helper, undo/redo and view events that CleanupBoneReductionProfileControl later detaches. Each
 * jaw mode keeps a backup of its last saved mask set, which LoadMasks restores into the controller
 * and HaveReductionMasksChangedSinceBackup compares against. Masks can also be saved to and read
 * from a tooth part's mesh metadata, and a "show more" toggle opens PopupContent in a satellite
 * window that follows the owning window.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Util;
using DentalProcessors;
using EnumerableExtensions;
using Window = System.Windows.Window;

namespace DentalProcessorControls
{
    public partial class ReductionProfileControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the satellite window created by ShowMoreToggledOn; Popup_OnClosed sets it back to
        /// null, so a non-null value means the popup is open.
        /// </summary>
        public DentalToolWindow? ShowMorePopup;
        private IProcessor? _processor;
        private ReductionProfileController? _reductionProfileController;

        /// <summary>
        /// Dependency property so the popup's content can be supplied from XAML; ShowMoreToggledOn
        /// hosts this control inside the satellite window.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(System.Windows.Controls.UserControl), typeof(ReductionProfileControl));

        public UserControl? PopupContent
        {
            // ReSharper disable once PossibleNullReferenceException
            get { return (UserControl?) GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        /// <summary>
        /// The setter only replaces the field; the controller reference and event wiring set up by
        /// Initialise are not refreshed.
        /// </summary>
        public IProcessor? Processor
        {
            get { return _processor; }
            set { _processor = value; }
        }

        /// <summary>
        /// Null when the processor does not implement IReductionProfileProcessor;
        /// InputToothPartType and RunReduction dereference it with !, so they need such a
        /// processor.
        /// </summary>
        public IReductionProfileProcessor? ReductionProfileProcessor
        {
            get { return _processor as IReductionProfileProcessor; }
        }

        public ReductionProfileController? ReductionProfileController
        {
            get { return _reductionProfileController; }
        }
        public ToothPartType InputToothPartType
        {
            get
            {
                return ReductionProfileProcessor!.ReductionInputToothPartType;
            }
        }

        /// <summary>
        /// True only after Initialise with JawType.Both, because each jaw data object is created
        /// only for a requested jaw.
        /// </summary>
        public bool IsDualJawPlanning
        {
            get { return LowerJawBoneReductionProfileJawData != null && UpperJawBoneReductionProfileJawData != null; }
        }

        private List<BoneReductionJawMode> _boneReductionJawModes;

        public List<ReductionProfileControl.BoneReductionJawMode> BoneReductionJawModes
        {
            get { return _boneReductionJawModes; }
            set
            {
                _boneReductionJawModes = value; 
                RaisePropertyChanged("BoneReductionJawModes");

            }
        }

        public BoneReductionJawMode? UpperJawBoneReductionProfileJawData { get; private set; }
        public BoneReductionJawMode? LowerJawBoneReductionProfileJawData { get; private set; }

        /// <summary>
        /// The jaw of the active mode, falling back to the first mode when none is active; it
        /// relies on Initialise having filled BoneReductionJawModes.
        /// </summary>
        public JawToWorkOn CurrentJawForBoneReduction => BoneReductionJawModes.FirstOrDefault(jm => jm.IsActive)?.JawModeType ?? BoneReductionJawModes.First().JawModeType;

        private BoneReductionJawMode? CurrentJaw => CurrentJawForBoneReduction == JawToWorkOn.Upper ? UpperJawBoneReductionProfileJawData : LowerJawBoneReductionProfileJawData;

        /// <summary>
        /// Null in single-jaw planning, which JawMode_ToggleButton_OnChecked uses to ignore jaw
        /// toggles.
        /// </summary>
        private BoneReductionJawMode? OppositeJaw => CurrentJawForBoneReduction != JawToWorkOn.Upper ? UpperJawBoneReductionProfileJawData : LowerJawBoneReductionProfileJawData;

        public enum JawToWorkOn
        {
            Upper,
            Lower
        }

        /// <summary>
        /// Starts true so masks are visible from the start.
        /// </summary>
        private bool _isShowMasks = true;

        public bool IsShowMasks
        {
            get
            {
                return _isShowMasks;
            }
            set
            {
                // Returning on an unchanged value means ShowHideMasks on the controller is called
                // only on a real change; the controller must exist by then.
                if (value == _isShowMasks)
                    return;
                _isShowMasks = value;
                RaisePropertyChanged();
                ReductionProfileController!.ShowHideMasks(IsShowMasks);
            }
        }

        /// <summary>
        /// Set during mask placement and during a reduction run; cleared by the placement-finished
        /// handler, the end of RunReduction and the helper's cancel button.
        /// </summary>
        private bool _isUiLocked = false;

        public bool IsUiLocked
        {
            get { return _isUiLocked; }
            set
            {
                if (value == _isUiLocked) 
                    return;
                _isUiLocked = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Changed only together with IsUiLocked by LockUiForMaskCreation, so it separates mask
        /// placement from a reduction run, which sets IsUiLocked alone.
        /// </summary>
        private bool _isMaskCreationRunning = false;
        public bool IsMaskCreationRunning
        {
            get { return _isMaskCreationRunning; }
            set
            {
                if (value == _isMaskCreationRunning) 
                    return;
                _isMaskCreationRunning = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from the processor on every access, so it follows whichever helper is responsible
        /// for the current processor run; null without a processor.
        /// </summary>
        private AsyncAwaitHelper? AsyncHelper => _processor?.AsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun;

        public delegate void JawChangedEventHandler();
        public event JawChangedEventHandler? JawChanged;

        /// <summary>
        /// Raised with true when a mask cube placement begins and with false when it ends or is
        /// cancelled.
        /// </summary>
        public delegate void MaskCubePlacemenStartStopEventHandler(bool start);
        public event MaskCubePlacemenStartStopEventHandler? MaskCubePlacemenStartStop;

        // fires when user runs reduction or discards reduction
        public delegate void ReductionAppliedEventHandler(bool applied);
        public event ReductionAppliedEventHandler? ReductionAppliedOrReverted;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// False when there is no controller or no mask list; being computed, it is refreshed by
        /// raising "HasReductionMasks" by name after every mask operation.
        /// </summary>
        public bool HasReductionMasks => ReductionProfileController?.ReductionMasks?.Any() ?? false;

        public string? GroupBoxHeader { get; set; }

        private bool _showContentInGroupBox = false;

        public bool ShowContentInGroupBox
        {
            get { return _showContentInGroupBox; }
            // Restyles at once; Initialise applies the style again because the group box exists
            // only after InitializeComponent.
            set
            {
                if (value == _showContentInGroupBox) return;
                _showContentInGroupBox = value;
                UpdateReductionProfileControlGroupBoxStyle();
            }
        }

        /// <summary>
        /// False without a controller, but true for an empty mask list because All on an empty
        /// sequence is true.
        /// </summary>
        public bool AreAllMasksValid => ReductionProfileController?.ReductionMasks.All(m => !m.IsInvalid) ?? false;
        /// <summary>
        /// The recalculation handler raises this name together with AreAllMasksValid so the tooltip
        /// text stays in step with validity.
        /// </summary>
        public string ApplyButtonToolTip => AreAllMasksValid
            ? ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.ReduceButton.Tooltip.Ok"]
            : ConfigBase.Translation["DentalProcessors.BoneReductionProcessor.ReduceButton.Tooltip.Invalid"];

        /// <summary>
        /// The single reduction mode offered; Initialise marks it active.
        /// </summary>
        public ReductionMode ReductionModeDefineManually { get; set; } = new(
            "ReductionProfileControl.DrawManually",
           "ImplantPositioningProcessorRefObjectsControl.BoneReductionProfiles.ManuallyDrawn"
        );

        // ReSharper disable line InconsistentNaming
        public class ReductionMode : System.ComponentModel.INotifyPropertyChanged
        {
            public System.Windows.Media.Imaging.BitmapSource Image { get; } 
            public string Description { get; }

            private bool _isActive = false;

            public bool IsActive
            {
                get { return _isActive; }
                set
                {
                    _isActive = value;
                    RaisePropertyChanged();
                }
            }


            public ReductionMode(string imageKey, string text)
            {
                Image = ConfigBase.Icon[imageKey];
                Description = ConfigBase.Translation[text];
            }

            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            protected void RaisePropertyChanged([CallerMemberName] string? pname = null)
            {
                PropertyChanged?.Invoke(
                    this,
                    new System.ComponentModel.PropertyChangedEventArgs(pname));
            }
        }



        /// <summary>
        /// One instance per planned jaw; besides the toggle state it carries that jaw's last saved
        /// mask set.
        /// </summary>
        public class BoneReductionJawMode : System.ComponentModel.INotifyPropertyChanged
        {
            public JawToWorkOn JawModeType { get; }
            public System.Windows.Media.Imaging.BitmapSource Image { get; }
            public string Description { get; }

            private bool _isActive = false;

            public bool IsActive
            {
                get { return _isActive; }
                set
                {
                    _isActive = value;
                    RaisePropertyChanged();
                }
            }

            private Jaw _jaw;
            /// <summary>
            /// Starts empty and is replaced as a whole by LoadMasks and BackupBoneReductionMasks();
            /// it is what HaveReductionMasksChangedSinceBackup compares with.
            /// </summary>
            public IEnumerable<BoneReductionMask> BackupBoneReductionMasks = ReadOnlyCollection<BoneReductionMask>.Empty;

            public BoneReductionJawMode(Jaw jaw, JawToWorkOn jawType, string imageKey, string text)
            {
                Image = ConfigBase.Icon[imageKey];
                Description = ConfigBase.Translation[text];
                JawModeType = jawType;
                _jaw = jaw;
            }

            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            protected void RaisePropertyChanged([CallerMemberName] string? pname = null)
            {
                PropertyChanged?.Invoke(
                    this,
                    new System.ComponentModel.PropertyChangedEventArgs(pname));
            }
        }

        /// <summary>
        /// XAML markup extension that yields every value of EnumType as a list of boxed enum
        /// values, or null when EnumType is unset; for JawToWorkOn it yields [Upper, Lower].
        /// </summary>
        public class BoneReductionEnumCollectionExtension : System.Windows.Markup.MarkupExtension
        {
            public Type? EnumType { get; set; }

            public override object? ProvideValue(IServiceProvider a)
            {
                if (EnumType != null)
                    return CreateEnumValueList(EnumType);
                return null;
            }

            private List<object> CreateEnumValueList(Type enumType)
            {
                return Enum.GetNames(enumType).Select(name => Enum.Parse(enumType, name)).ToList();
            }
        }

        /// <summary>
        /// Picks the part of the given type whose teeth include any upper (or lower) tooth, a null
        /// IsUpper/IsLower counting as false; SingleOrDefault returns null when none matches and
        /// throws when two parts match.
        /// </summary>
        private ToothPart? GetToothPartForJaw(ToothPartType tpt, BoneReductionJawMode jawMode)
        {
            var toothParts = _processor!.GetJaw().AllPartsOfType(tpt);
            return jawMode.JawModeType == JawToWorkOn.Upper ? 
                toothParts.SingleOrDefault(tp => tp.Teeth.Any(t => t.IsUpper ?? false)) : 
                toothParts.SingleOrDefault(tp => tp.Teeth.Any(t => t.IsLower ?? false));
        }

        private void DeleteBoneReductionMask(ReductionMaskCube? rmc)
        {
            ReductionProfileController!.RemoveMask(rmc!);
        }

        /// <summary>
        /// Both lists are stored as backups for whichever jaws exist, but only the current jaw's
        /// set is pushed into the controller; withInteraction chooses between the controller's two
        /// restore paths.
        /// </summary>
        internal void LoadMasks(IEnumerable<BoneReductionMask> lowerJawMasks,  IEnumerable<BoneReductionMask> upperJawMasks, bool withInteraction)
        {
            if (LowerJawBoneReductionProfileJawData != null)
                LowerJawBoneReductionProfileJawData.BackupBoneReductionMasks = lowerJawMasks;
            if (UpperJawBoneReductionProfileJawData != null)
                UpperJawBoneReductionProfileJawData.BackupBoneReductionMasks = upperJawMasks;
            
            if (withInteraction)
                ReductionProfileController!.restoreMasks(CurrentJaw!.BackupBoneReductionMasks, true, CurrentJaw.JawModeType == JawToWorkOn.Upper);
            else
                ReductionProfileController!.restoreMasksWithoutInteraction(CurrentJaw!.BackupBoneReductionMasks, CurrentJaw.JawModeType == JawToWorkOn.Upper);
            
            RaisePropertyChanged("HasReductionMasks");
        }

        /// <summary>
        /// Cancelling first also runs OnMaskCubePlacementFinished(null), so a pending placement is
        /// ended and the UI unlocked before the masks are cleared.
        /// </summary>
        internal void RemoveAllMasks()
        {
            CancelMaskCubeCreation();
            ReductionProfileController!.RemoveAllMasks();
            RaisePropertyChanged("HasReductionMasks");
        }

        /// <summary>
        /// With JawType.Both the predicate matches the first mode, which is Lower because
        /// Initialise adds the lower jaw first.
        /// </summary>
        private void SetCurrentJawForBoneReduction(JawType jawForPlanning)
        {
            BoneReductionJawModes.First(jm =>
                (jawForPlanning == JawType.Both)
                || (jawForPlanning == JawType.Upper && jm.JawModeType == JawToWorkOn.Upper)
                || (jawForPlanning == JawType.Lower && jm.JawModeType == JawToWorkOn.Lower)).IsActive = true;
        }

        /// <summary>
        /// Returns silently without a processor or current jaw; otherwise the new cube is centred
        /// on the input tooth part and the UI stays locked until the controller reports the
        /// placement finished.
        /// </summary>
        private void AddBoneReductionMask()
        {
            if (_processor == null || CurrentJaw == null)
                return;

            ClosePopups();

            // Forces masks visible so the cube being placed can be seen.
            IsShowMasks = true;
            
            var jawPlaneForView = _processor.GetJaw().ImplantPlanningData.JawPlane.Normal;
            // The gum direction is the jaw plane normal for the upper jaw and its negation for the
            // lower; a normal of (0,0,1) gives (0,0,-1) for the lower jaw.
            var gum = CurrentJawForBoneReduction == JawToWorkOn.Upper ? (Vec3)jawPlaneForView : ((Vec3)jawPlaneForView).MultiplyComponents(new Vec3(-1, -1, -1));
            
            var inputToothPart = GetToothPartForJaw(InputToothPartType, CurrentJaw);
            ReductionProfileController!.AddBoneReductionMask(inputToothPart!, gum, inputToothPart!.GetCenter());

            LockUiForMaskCreation(true);
            RaisePropertyChanged("HasReductionMasks");
        }
        
        private void ClosePopups()
        {
            if (ShowMoreToggleButton.IsChecked == true)
                ShowMoreToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Single place that switches both lock flags and tells subscribers placement started
        /// (true) or stopped (false).
        /// </summary>
        private void LockUiForMaskCreation(bool LockUi)
        {
            IsUiLocked = LockUi;
            IsMaskCreationRunning = LockUi;
            MaskCubePlacemenStartStop?.Invoke(LockUi);
        }

        /// <summary>
        /// Snapshots the controller's current masks as the current jaw's read-only backup.
        /// </summary>
        public void BackupBoneReductionMasks()
        {
            CurrentJaw!.BackupBoneReductionMasks = ReductionProfileController!.backupMasks().AsReadOnly();
        }

        /// <summary>
        /// With no masks the run becomes DiscardAll; otherwise the processor reduces the current
        /// jaw's input tooth part on the async helper, passing true for the lower jaw and the
        /// helper's watchdog.
        /// </summary>
        internal async Task RunReduction()
        {
            if (ReductionProfileController!.ReductionMasks.Count == 0)
            {
                DiscardAll();
                return;
            }

            IsUiLocked = true;
            var inputTp = GetToothPartForJaw(InputToothPartType, CurrentJaw!);

            var retVal = RetVal.OK;
            try
            {
                // The lambda writes the captured retVal so the processor's result is available
                // here after the await.
                await AsyncHelper!.callFuncAsync( () => retVal = ReductionProfileProcessor!.RunReduction(inputTp!, CurrentJawForBoneReduction == JawToWorkOn.Lower, AsyncHelper.WatchDog));
            }
            catch (UserBreakException)
            {
                // A user break is treated as a failed result, which leads to the revert below.
                retVal = RetVal.USER_BREAK;
            }

            bool success = retVal == RetVal.OK;

            // Any result other than OK undoes the partial reduction for the current jaw.
            if (!success)
                RevertReductionInternal();

            // After success the masks are hidden; after failure they stay shown for editing.
            IsShowMasks = !success;
            // Taking the backup in both outcomes means HaveReductionMasksChangedSinceBackup
            // reports false right after a run.
            BackupBoneReductionMasks();

            ReductionAppliedOrReverted?.Invoke(success);

            IsUiLocked = false;
        }

        /// <summary>
        /// Passing null to the finish handler unlocks the UI and fires the stop event even though
        /// no mask was placed.
        /// </summary>
        internal void CancelMaskCubeCreation()
        {
            ReductionProfileController!.cancel();
            OnMaskCubePlacementFinished(null);
        }

        /// <summary>
        /// Maps the current jaw to JawType; does nothing when the processor lacks the reduction
        /// interface.
        /// </summary>
        private void RevertReductionInternal()
        {
            
            var jt = (CurrentJawForBoneReduction == JawToWorkOn.Upper ? JawType.Upper : JawType.Lower);
            ReductionProfileProcessor?.RevertReduction(jt);
        
        }

        /// <summary>
        /// Order matters: masks are cleared, the reduction reverted, the show toggle reset, an
        /// empty backup stored, and then subscribers are told true, the same value as a successful
        /// apply.
        /// </summary>
        internal void DiscardAll()
        {
            RemoveAllMasks();
            RevertReductionInternal();
            IsShowMasks = true;
            BackupBoneReductionMasks();
            ReductionAppliedOrReverted?.Invoke(true);
        }

        /// <summary>
        /// Writes the mask count under "Number_Of_Masks" and each mask under indexed keys; two
        /// masks give Mask_points_0, Mask_matrix_0, Mask_points_1 and Mask_matrix_1, the scheme
        /// LoadMasksFromMeshMetaData reads back.
        /// </summary>
        public void SaveMasksToMeshMetaData(ToothPart tp)
        {
            if (ReductionProfileController == null)
                return;

            // Taking an immutable snapshot keeps the count and the indexed entries consistent
            // while writing.
            var backupMasks = ReductionProfileController.backupMasks().ToImmutableList();
            tp.SetMeshData_Int("Number_Of_Masks", backupMasks.Count);

            for (int i = 0; i < backupMasks.Count; i++)
            {
                tp.SetMeshData_PointArray($"Mask_points_{i}", backupMasks[i].points, true);
                tp.SetMeshData_Matrix4($"Mask_matrix_{i}", backupMasks[i].placement_matrix);
            }

        }

        /// <summary>
        /// Reads the scheme written by SaveMasksToMeshMetaData; a count of zero returns without
        /// touching the controller, so masks already present stay.
        /// </summary>
        public void LoadMasksFromMeshMetaData(ToothPart tp)
        {
            if (ReductionProfileController == null)
                return;

            List<BoneReductionMask> restoredMasks = new();

            var numberOfMasks = tp.GetMeshData_Int("Number_Of_Masks");
            if(numberOfMasks == 0)
                return;
                 
            for (int i = 0; i < numberOfMasks; i++)
            {
                var maskPoints = tp.GetMeshData_PointArray($"Mask_points_{i}", true);
                var mStackingMatrix = tp.GetMeshData_Matrix4($"Mask_matrix_{i}");

                // A missing matrix becomes the default matrix through GetValueOrDefault.
                restoredMasks.Add(new BoneReductionMask() { placement_matrix = mStackingMatrix.GetValueOrDefault(), points = maskPoints });
            }

            // Restores with the non-interactive flag for the jaw the tooth part belongs to, a null
            // IsUpper meaning lower; jaw backups are left unchanged.
            ReductionProfileController?.restoreMasks(restoredMasks, false, tp.IsUpper ?? false);
            RaisePropertyChanged("HasReductionMasks");
        }

        /// <summary>
        /// Adds a cube to another planning view as a fully opaque pink object whose visibility
        /// follows the caller.
        /// </summary>
        private void AddMaskToSecondaryView(ImplantPlanningView? ipv, ReductionMaskCube? profile, bool isVisible)
        {
            if (ipv == null || profile == null)
                return;
            
            ViewerObject viewerObject = ipv.AddObject(profile);
            viewerObject.Opacity = 1;
            viewerObject.Visible = isVisible;
            viewerObject.SetColorDiffuseAndSpecular(Color.Pink);
        }

        /// <summary>
        /// Whenever a non-panoramic planning view opens, every current mask is copied into it,
        /// visible according to the show/hide button.
        /// </summary>
        private void ImplantPlanningHelperOnOpenImplantPlanningViewEvent(object sender, ImplantPlanningEventArgs e)
        {
            var ipv = e.ipv;
            if (ipv == null || ipv.IsPanoramic)
                return;

            ReductionProfileController!.ReductionMasks.ForEach(profile =>
                AddMaskToSecondaryView(ipv, profile, ShowHideMasksButton.IsChecked ?? false));
        }

        private void AddBoneReductionMaskButton_OnClick(object sender, RoutedEventArgs e)
        {
            AddBoneReductionMask();
        }

        #region Apply Butto

        /// <summary>
        /// The finally block unlocks the UI even if RunReduction throws.
        /// </summary>
        private async void BoneReductionProfileDrawManuallyApplyButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                await RunReduction();
            }
            finally
            {
                IsUiLocked = false;
            }
        }

        private void BoneReductionProfileDiscardAllButton_OnClick(object sender, RoutedEventArgs e)
        {   
            DiscardAll();
        }
        
        /// <summary>
        /// Only acts in dual-jaw planning; switching jaws clears the controller's masks and raises
        /// JawChanged, without itself restoring the newly active jaw's backup.
        /// </summary>
        private void JawMode_ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (OppositeJaw == null)
                return;
            RemoveAllMasks();
            JawChanged?.Invoke();
        }

        #endregion

        /// <summary>
        /// Does nothing further if the processor is not an IProcessor or has no profile controller,
        /// leaving the XAML content unbuilt.
        /// </summary>
        public void Initialise(IReductionProfileProcessor processor, JawType jawForPlanning)
        {
            _processor = processor as IProcessor;
            _reductionProfileController = processor?.ProfileController;

            if (_processor == null || ReductionProfileController == null)
                return;
            
            Jaw jaw = _processor.GetJaw();

            // InitializeComponent runs here rather than in a constructor, so named XAML elements
            // exist only after this call.
            InitializeComponent();
            DataContext = this;
            VisualTreeConfigurator.Walk(this);
            
            // The undo/redo control works on the controller's own undo/redo information.
            maskUndoRedoControl.UndoRedoControlInformation = ReductionProfileController.m_maskUndoRedoControlInformation;

            List<BoneReductionJawMode> modes = new();
            // The lower jaw is created first, which fixes the order of the modes list and the
            // default picked for JawType.Both.
            if (jawForPlanning == JawType.Both || jawForPlanning == JawType.Lower)
            {
                LowerJawBoneReductionProfileJawData = new BoneReductionJawMode(jaw,JawToWorkOn.Lower, "ImplantPlanning.UpperorLower.LowerJawWhite", "SelectDICOMAlignmentWorkflowProcessorControl.DualJawPlanning.LowerJawButton");
                modes.Add(LowerJawBoneReductionProfileJawData);
            }
            if (jawForPlanning == JawType.Both || jawForPlanning == JawType.Upper)
            {
                UpperJawBoneReductionProfileJawData = new BoneReductionJawMode(jaw,JawToWorkOn.Upper, "ImplantPlanning.UpperorLower.UpperJawWhite", "SelectDICOMAlignmentWorkflowProcessorControl.DualJawPlanning.UpperJawButton");
                modes.Add(UpperJawBoneReductionProfileJawData);
            }
            BoneReductionJawModes = modes;
            SetCurrentJawForBoneReduction(jawForPlanning);
            
            ReductionModeDefineManually.IsActive = true;
            
            // Each handler is removed before it is added, so calling Initialise again does not
            // subscribe twice.
            ReductionProfileController.MaskCubePlacementFinished -= OnMaskCubePlacementFinished;
            ReductionProfileController.MaskCubePlacementFinished += OnMaskCubePlacementFinished;
            ReductionProfileController.AnythingChangedThatRequiresRecalculation -= _processor_AnythingChangedThatRequiresRecalculation;
            ReductionProfileController.AnythingChangedThatRequiresRecalculation += _processor_AnythingChangedThatRequiresRecalculation;
            
            // ImplantPlanningHelper's event is referenced through the type, so it keeps this
            // control reachable until CleanupBoneReductionProfileControl unsubscribes.
            ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelperOnOpenImplantPlanningViewEvent;
            ImplantPlanningHelper.OpenImplantPlanningViewEvent += ImplantPlanningHelperOnOpenImplantPlanningViewEvent;
            
            AsyncHelper!.HelperControl = reductionAsyncHelperControl;
            AsyncHelper.CancelButtonClickedByInHelperControlUser -= AsyncHelperOnCancelButtonClickedByInHelperControlUser;
            AsyncHelper.CancelButtonClickedByInHelperControlUser += AsyncHelperOnCancelButtonClickedByInHelperControlUser;
            
            maskUndoRedoControl.OnUndoRedoAfter -= MaskUndoRedoControlOnOnUndoRedoAfter;
            maskUndoRedoControl.OnUndoRedoAfter += MaskUndoRedoControlOnOnUndoRedoAfter;
            
            // IsDualJawPlanning is computed, so it is announced once the jaw data objects exist.
            RaisePropertyChanged(nameof(IsDualJawPlanning));
            RaisePropertyChanged("HasReductionMasks");
            UpdateReductionProfileControlGroupBoxStyle();
        }

        /// <summary>
        /// Reports a change when the counts differ or when any backed-up mask has no matching
        /// current mask, matching meaning almost-equal placement matrices, the same point count and
        /// every point almost equal in single precision.
        /// </summary>
        public bool HaveReductionMasksChangedSinceBackup()
        {
            var backupmasks = CurrentJaw?.BackupBoneReductionMasks;
            var currentMasks = ReductionProfileController!.backupMasks();

            if (backupmasks!.Count() != currentMasks.Count)
            {
                // mask have been added or removed since backup
                return true;
            }

            for (int i = 0; i < backupmasks!.Count(); i++)
            {
                var newMask = backupmasks!.ElementAt(i);
                bool found = false;
                for (int j = 0; j < currentMasks.Count; ++j)
                {
                    var currentMask = currentMasks[j];
                    if (newMask.placement_matrix.isAlmostEqual(currentMask.placement_matrix) && 
                        newMask.points.Count == currentMask.points.Count)
                    {
                        var point = newMask.points;
                        var currentPoint = currentMask.points;
                        bool same = true;
                        for (int k = 0; k < point.Count; ++k)
                        {
                            if (!point[k].isAlmostEqual_SinglePrecision(currentPoint[k]))
                            {
                                same = false;
                                break;
                            }
                        }

                        if (same)
                        {
                            found = true;
                            // Removing the matched current mask makes the comparison
                            // order-independent yet count duplicates: backup [A,B] against current
                            // [B,A] gives false, while backup [A,A] against current [A,B] gives
                            // true.
                            currentMasks.RemoveAt(j);
                            break;
                        }
                    }
                }
                
                if (!found)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// The null check covers calls from the ShowContentInGroupBox setter before
        /// InitializeComponent has created the group box.
        /// </summary>
        private void UpdateReductionProfileControlGroupBoxStyle()
        {
            if (ReductionProfileControlGroupBox != null)
            {
                // Inside a group box the raised card style gets 4-unit vertical margins on the
                // info box; otherwise the flat headerless style gets 12-unit horizontal margins.
                ReductionProfileControlGroupBox.Style = _showContentInGroupBox
                    ? TryFindResource("MaterialDesignNoColorRaisedCardGroupBox") as Style
                    : TryFindResource("MaterialDesignFlatNoHeaderGroupBox") as Style;
                
                drawMasksInfoBox.Margin = _showContentInGroupBox
                    ? new Thickness(0, 4, 0, 4)
                    : new Thickness(12, 0, 12, 0);
            }
        }

        /// <summary>
        /// These properties are computed, so a controller change is passed on by raising their
        /// names.
        /// </summary>
        private void _processor_AnythingChangedThatRequiresRecalculation()
        {
            RaisePropertyChanged("AreAllMasksValid");
            RaisePropertyChanged("ApplyButtonToolTip");
            RaisePropertyChanged("HasReductionMasks");
        }

        /// <summary>
        /// Detaches the controller, async helper and planning-view handlers attached in Initialise,
        /// then clears all masks.
        /// </summary>
        internal void CleanupBoneReductionProfileControl()
        {
            if (ReductionProfileController == null)
                return;

            ReductionProfileController!.MaskCubePlacementFinished -= OnMaskCubePlacementFinished;
            ReductionProfileController.AnythingChangedThatRequiresRecalculation -= _processor_AnythingChangedThatRequiresRecalculation;
            AsyncHelper!.CancelButtonClickedByInHelperControlUser -= AsyncHelperOnCancelButtonClickedByInHelperControlUser;
            ImplantPlanningHelper.OpenImplantPlanningViewEvent -= ImplantPlanningHelperOnOpenImplantPlanningViewEvent;
            
            RemoveAllMasks();
        }

        /// <summary>
        /// The mask comes from the clicked button's DataContext, its row in the mask list;
        /// Items.Refresh updates the list afterwards.
        /// </summary>
        private void RemoveBoneReductionMaskButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
                return;

            var rmc = (sender as Button)?.DataContext as ReductionMaskCube;
            DeleteBoneReductionMask(rmc);
            maskListBox.Items.Refresh();
        }

        private void RemoveBoneReductionMasksButton_OnClick(object sender, RoutedEventArgs e)
        {
            RemoveAllMasks();
        }

        /// <summary>
        /// After cancelling, the mask selected in the list is made the active mask again.
        /// </summary>
        private void CancelBoneReductionMaskButton_OnClick(object sender, RoutedEventArgs e)
        {
            CancelMaskCubeCreation();
            ReductionProfileController!.SetActiveBoneReductionMask(maskListBox.SelectedItem as ReductionMaskCube);
        }

        private void MaskListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_processor == null)
                return;
                
            ReductionProfileController!.SetActiveBoneReductionMask(maskListBox.SelectedItem as ReductionMaskCube);
        }
        
        private void MaskListBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e != null && e.Key == Key.Space)
            {
                RemoveBoneReductionMaskButton_OnClick(null, null);
            }
        }

        /// <summary>
        /// Selects the new mask in the list by equality with the list's source items; the null
        /// passed on cancel skips the selection, but the UI is always unlocked.
        /// </summary>
        private void OnMaskCubePlacementFinished(ReductionMaskCube? mask)
        {
            if (mask != null)
            {
                var maskEntry = maskListBox.Items.SourceCollection.Cast<ReductionMaskCube>().SingleOrDefault(mask.Equals);
                maskListBox.SelectedItem = maskEntry;
            }

            LockUiForMaskCreation(false);
            RaisePropertyChanged("HasReductionMasks");
        }
        
        /// <summary>
        /// Copies the masks' visibility into IsShowMasks only when all masks agree; with mixed
        /// visibility or no masks the flag stays as it is.
        /// </summary>
        private void UpdateShowHideMaskButton()
        {
            var masks = ReductionProfileController!.ReductionMasks.ToList();

            if (!masks.Any())
                return;
            
            var firstMaskIsVisible = masks.First().IsProfileVisible;

            if(masks.All(m => m.IsProfileVisible == firstMaskIsVisible))
                IsShowMasks = masks.FirstOrDefault()?.IsProfileVisible ?? false;
        }

        /// <summary>
        /// Unlocks only when the cancel came from the helper control this panel assigned in
        /// Initialise.
        /// </summary>
        private void AsyncHelperOnCancelButtonClickedByInHelperControlUser(object sender, RoutedEventArgs e)
        {
            var _asyncHelper = sender as AsyncAwaitHelper;
            if(_asyncHelper != null && Equals(_asyncHelper.HelperControl, reductionAsyncHelperControl))
                IsUiLocked = false;
        }

        /// <summary>
        /// Creates the satellite window with PopupContent anchored at the right bottom of the
        /// owning window and subscribes to that window's moves so the popup follows it.
        /// </summary>
        private void ShowMoreToggledOn(object? sender, RoutedEventArgs e)
        {
            if (PopupContent == null)
                return;
            const AnchorPositon anchor = AnchorPositon.RightBottom;

            // ReSharper disable once PossibleNullReferenceException
            PopupContent.Visibility = Visibility.Visible;

            ShowMorePopup = SatelliteWindowFactory.Create(Window.GetWindow(this), PopupContent, null, null, anchor);
            ShowMorePopup.Closed -= Popup_OnClosed;
            ShowMorePopup.Closed += Popup_OnClosed;
            //Make the window stick to the master window
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.LocationChanged -= ToolWindow_OnLocationChanged;
                window.LocationChanged += ToolWindow_OnLocationChanged;
            }

            ShowMorePopup.ResizeMode = ResizeMode.NoResize;
            ShowMorePopup.SizeToContent = SizeToContent.WidthAndHeight;
            ShowMorePopup.DockingAllowed = true;
            ShowMorePopup.ContentRendered -= ToolWindow_OnContentRendered;
            ShowMorePopup.ContentRendered += ToolWindow_OnContentRendered;
            ShowMorePopup.UpdateAnchorFromWindowPosition();
            ShowMorePopup.XOffset = 0;

            ShowMorePopup.Show();

            // Positions the popup once straight after Show, before any move or render event
            // arrives.
            ToolWindow_OnLocationChanged(null, null); // prevent weird first time positioning
        }

        private void ShowMoreToggledOff(object sender, RoutedEventArgs e)
        {
            ShowMorePopup?.Close();
        }
        
        /// <summary>
        /// With SizeToContent the final size is known only after rendering, so the popup is
        /// positioned again then.
        /// </summary>
        private void ToolWindow_OnContentRendered(object sender, EventArgs e)
        {
            ToolWindow_OnLocationChanged(this, null);
        }

        private void ToolWindow_OnLocationChanged(object? sender, EventArgs? e)
        {
            if (ShowMorePopup != null)
            {
                ShowMorePopup.UpdateAnchorFromWindowPosition();
                ShowMorePopup.CalculateAndPositionAsStickyChildWindow();
            }
        }

        /// <summary>
        /// Detaches the popup's own handlers and clears the field; the owner window's move handler
        /// stays attached but does nothing while the field is null.
        /// </summary>
        private void Popup_OnClosed(object sender, EventArgs e)
        {
            if (ShowMorePopup != null)
            {
                ShowMorePopup.Closed -= Popup_OnClosed;
                ShowMorePopup.ContentRendered -= ToolWindow_OnContentRendered;
                ShowMorePopup = null;
            }
        }

        /// <summary>
        /// After an undo or redo the controller recomputes all masks from the restored state.
        /// </summary>
        private void MaskUndoRedoControlOnOnUndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
        {
            ReductionProfileController!.UpdateAllMasks();
        
        }

        protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        { 
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region Button Events

        private void MaskVisibilityToggleButton_OnChecked(object anyCheckbox, RoutedEventArgs e)
        {
            UpdateShowHideMaskButton();
        }

        #endregion

        /// <summary>
        /// Hiding the panel unchecks the show-more toggle so its popup does not remain on screen.
        /// </summary>
        private void Control_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                ClosePopups();
        }
    }
}
