using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;
using DentalProcessors.Models.Interface;
using EnumerableExtensions;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice
{
    /// <summary>
    /// ViewModel for the <see cref="DefineOcclusalPlaneToolWindow"/>.
    /// </summary>
    public partial class DefineOcclusalPlaneToolViewModel : ViewModelWithModel<ProstheticPlaneRegistrationDeviceModel>, IDisposable
    {
        #region Private parts

        // indicator if already disposed
        private bool m_IsDisposed;
        
        // service that handles copy process
        private IDefineOcclusalPlaneToolCopyService m_CopyService;

        // service handling visual update to plane
        private IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService m_VisualizeService;

        // private fields
        private ProstheticPlaneRegistrationDeviceModel m_Backup;

        // commands
        private ICommand m_Accept, m_Reject, m_ApplyAverageHeight, m_Clear;

        // model internal object name
        private string m_ProstheticPlaneRegistrationDevice;

        // indicator if we are in average height mode
        private bool m_IsInAverageHeightMode;

        // indicator if radio button for setting sphere on upper jaw is activated
        private bool m_IsInRadioButtonUpperActivated;

        // indicator if radio button for setting sphere on lower jaw is activated
        private bool m_IsInRadioButtonLowerActivated;

        /// <summary>
        /// True when the latest change to the upper sphere replaced a valid position, false when
        /// the sphere was placed from nothing. Set only in the position setter.
        /// </summary>
        private bool m_WasSphereUpperOnlyMoved;

        /// <summary>
        /// Lower-jaw counterpart of m_WasSphereUpperOnlyMoved.
        /// </summary>
        private bool m_WasSphereLowerOnlyMoved;

        // indicator if we are in tilted front view on upper and lower jaw
        private bool m_IsInTiltedFrontView;

        // indicator if average height operations are applicable
        private bool m_IsAverageHeightApplicable;

        // strings for text indicator
        private string m_UpperSphereText;

        private string m_LowerSphereText;

        // brushes for color indicator
        private Brush m_SpherePlacedColorIndicatorUpper;

        private Brush m_SpherePlacedColorIndicatorLower;

        /// <summary>
        /// NaN marks "no sphere placed"; any NaN or infinite component counts as not placed.
        /// </summary>
        private Vec3 m_SpherePositionUpperJaw = Vec3.NaN;
        private Vec3 m_SpherePositionLowerJaw = Vec3.NaN;

        private readonly System.Drawing.Color m_NotPlacedColor =
            DentalData.Config.ColorParams.GetColor("DefineOcclusalPlaneToolAverageHeightUndefined");

        private readonly System.Drawing.Color m_PlacedColor =
            DentalData.Config.ColorParams.GetColor("DefineOcclusalPlaneToolAverageHeightDefined");

        // service for average height
        private IDefineOcclusalPlaneToolAverageHeightService m_AverageHeightService;

        /// <summary>
        /// Looked up once, when the view model is created.
        /// </summary>
        private string m_SphereNeedsPlacementText =
            ConfigBase.Translation["ProstheticModelAnalysis.SetByProstheticPlaneRegistrationDevice.AverageHeightSphereNeedsPlacement"];
        private string m_SphereHasBeenPlacedText =
            ConfigBase.Translation["ProstheticModelAnalysis.SetByProstheticPlaneRegistrationDevice.AverageHeightSpherePlaced"];

        #endregion

        // service of current ProstheticModelAnalysis
        public IProstheticPlaneRegistrationDeviceService ProstheticPlaneRegistrationDeviceService { get; }

        // service to copy OcclusalPlane
        public IDefineOcclusalPlaneToolCopyService CopyService => m_CopyService;

        // service for visualizing occlusal plane
        public IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService VisualizeService => m_VisualizeService;

        public IDefineOcclusalPlaneToolGetOcclusalPlaneService GetOcclusalPlaneService { get; }

        // service to set view axes
        public ISetViewOnJawToothPartService SetViewService { get; }

        public IDefineOcclusalPlaneToolAverageHeightService AverageHeightService => m_AverageHeightService;

        /// <summary>
        /// Backup of the original <see cref="ProstheticPlaneRegistrationDeviceModel"/>.
        /// </summary>
        public ProstheticPlaneRegistrationDeviceModel Backup => m_Backup;

        /// <inheritdoc cref="ProstheticPlaneRegistrationDeviceModel.CurrentAngleBPInDeg" />
        public double CurrentAngleBPInDeg
        {
            get => ModelInternal.CurrentAngleBPInDeg;
            set
            {
                // The model value is stored before the service adjusts the device to it. The
                // model's change notification re-raises CurrentAngleBPInDeg here.
                ModelInternal.Set(m => m.CurrentAngleBPInDeg, value);
                ProstheticPlaneRegistrationDeviceService.AdjustAngleBP(ModelInternal, value);
            }
        }

        /// <inheritdoc cref="ProstheticPlaneRegistrationDeviceModel.CurrentAngleCEInDeg" />
        public double CurrentAngleCEInDeg
        {
            get => ModelInternal.CurrentAngleCEInDeg;
            set
            {
                // Same order as for the BP angle: store the value first, then adjust the device.
                ModelInternal.Set(m => m.CurrentAngleCEInDeg, value);
                ProstheticPlaneRegistrationDeviceService.AdjustAngleCE(ModelInternal, value);
            }
        }

        /// <inheritdoc cref="ProstheticPlaneRegistrationDeviceOcclusalPlane.CurrentHeight" />
        public double HeightOffset
        {
            get => ModelInternal.OcclusalPlane.CurrentHeight;
            // The height lives on the occlusal plane, not on the model itself.
            set => ModelInternal.OcclusalPlane.Set(m => m.CurrentHeight, value);
        }

        /// <summary>
        /// Header for the GroupBox.
        /// </summary>
        public string GroupBoxHeader => string.Format(ConfigBase.Translation["ProstheticModelAnalysis.SetByProstheticPlaneRegistrationDevice.Title"], ModelInternal.Name);

        /// <summary>
        /// The current interface to process.
        /// </summary>
        public IIProcessor Processor { get; set; }

        /// <summary>
        /// True if average height mode is applicable
        /// </summary>
        public bool IsAverageHeightApplicable
        {
            get => m_IsAverageHeightApplicable;
            set
            {
                if (m_IsAverageHeightApplicable == value) return;
                m_IsAverageHeightApplicable = value;
                RaisePropertyChanged(nameof(IsAverageHeightApplicable));
            }
        }

        /// <summary>
        /// command to trigger calculating average height
        /// </summary>
        public ICommand ApplyAverageHeightCommand => m_ApplyAverageHeight ??= new RelayCommand(o => UpdateHeightOffsetFromPoints());

        /// <summary>
        /// Command to re-apply angle/plane-positions and close window.
        /// </summary>
        public ICommand AcceptCommand => m_Accept ??= new RelayCommand((o) => HandleAccept());

        /// <summary>
        /// Command to clear the placed spheres.
        /// </summary>
        public ICommand ClearCommand => m_Clear ??= new RelayCommand(o => HandleClear());


        /// <summary>
        /// Command to reset values and close window.
        /// </summary>
        public ICommand RejectCommand => m_Reject ??= new RelayCommand(o => HandleReject());

        /// <summary>
        /// indicates if we are in average height mode
        /// </summary>
        public bool IsInAverageHeightMode
        {
            get => m_IsInAverageHeightMode;
            set
            {
                if (value == m_IsInAverageHeightMode) return;
                m_IsInAverageHeightMode = value;
                RaisePropertyChanged(nameof(IsInAverageHeightMode));
            }
        }

        /// <summary>
        /// edit interface of upper jaw
        /// </summary>
        public SpheresOnMeshEditInterface EditInterfaceUpperJaw { get; set; }

        /// <summary>
        /// edit interface of lower jaw
        /// </summary>
        public SpheresOnMeshEditInterface EditInterfaceLowerJaw { get; set; }

        /// <summary>
        /// current sphere position on upper jaw, NaN if not placed
        /// </summary>
        public Vec3 SpherePositionUpperJaw
        {
            get => m_SpherePositionUpperJaw;
            set
            {
                if (value != m_SpherePositionUpperJaw)
                {
                    // A valid previous position means this change moved or deleted an existing
                    // sphere, and a NaN previous position means a first placement. The view is
                    // restored only for a first placement.
                    m_WasSphereUpperOnlyMoved = m_SpherePositionUpperJaw.isNaN_Or_Infinity == false;
                    m_SpherePositionUpperJaw = value;
                    RaisePropertyChanged(nameof(SpherePositionUpperJaw));
                    RaisePropertyChanged(nameof(SpherePositionFoundOnUpperAndLowerJaw));
                }
            }
        }

        public string UpperSphereText
        {
            // A null text reads as empty.
            get => m_UpperSphereText ?? string.Empty;
            set
            {
                if (value != m_UpperSphereText)
                {
                    m_UpperSphereText = value;
                    RaisePropertyChanged(nameof(UpperSphereText));
                }
            }
        }

        public string LowerSphereText
        {
            get => m_LowerSphereText ?? string.Empty;
            set
            {
                if (value != m_LowerSphereText)
                {
                    m_LowerSphereText = value;
                    RaisePropertyChanged(nameof(LowerSphereText));
                }
            }
        }

        /// <summary>
        /// current sphere position on lower jaw, NaN if not placed
        /// </summary>
        public Vec3 SpherePositionLowerJaw
        {
            get => m_SpherePositionLowerJaw;
            set
            {
                if (value != m_SpherePositionLowerJaw)
                {
                    // Same rule as for the upper sphere: the flag is true when a valid position is
                    // replaced, including by NaN on deletion.
                    m_WasSphereLowerOnlyMoved = m_SpherePositionLowerJaw.isNaN_Or_Infinity == false;
                    m_SpherePositionLowerJaw = value;
                    RaisePropertyChanged(nameof(SpherePositionLowerJaw));
                    RaisePropertyChanged(nameof(SpherePositionFoundOnUpperAndLowerJaw));
                }
            }
        }

        /// <summary>
        /// returns a list of upper jaw toothparts
        /// </summary>
        public List<ToothPart> UpperJaws => Processor?.GetJaw()?.AllPartsOfType(new ToothPartTypeCollection()
        {
            ToothPartType.Jaw,
            ToothPartType.AntagonistJaw,
        })
        ?.Where(x => x.IsUpper ?? false)
        ?.ToList() ?? [];

        /// <summary>
        /// returns a list of lower jaw toothparts
        /// </summary>
        public List<ToothPart> LowerJaws => Processor?.GetJaw()?.AllPartsOfType(new ToothPartTypeCollection()
        {
            ToothPartType.Jaw,
            ToothPartType.AntagonistJaw,
        })?.Where(y => y.IsLower ?? false)
        ?.ToList() ?? [];

        /// <summary>
        /// returns a list of aesthetic plates if any available
        /// </summary>
        public List<ToothPart> AestheticPlates => Processor?.GetJaw()?.AllPartsOfType(
            ToothPartType.AestheticPlate)
                                               ?? [];

        /// <summary>
        /// returns a list of prosthetic plane registrations if any available
        /// </summary>
        public List<ToothPart> ProstheticPlaneRegistrations => Processor?.GetJaw()?.AllPartsOfType(
            ToothPartType.ProstheticPlaneregistrationDevice)
                               ?? [];

        /// <summary>
        /// Current brush of spherePlacedColorIndicator
        /// </summary>
        public Brush SpherePlacedColorIndicatorUpper
        {
            get => m_SpherePlacedColorIndicatorUpper;
            set
            {
                if (value == m_SpherePlacedColorIndicatorUpper) return;
                m_SpherePlacedColorIndicatorUpper = value;
                RaisePropertyChanged(nameof(SpherePlacedColorIndicatorUpper));
            }
        }

        /// <summary>
        /// Current brush of spherePlacedColorIndicator
        /// </summary>
        public Brush SpherePlacedColorIndicatorLower
        {
            get => m_SpherePlacedColorIndicatorLower;
            set
            {
                if (value == m_SpherePlacedColorIndicatorLower) return;
                m_SpherePlacedColorIndicatorLower = value;
                RaisePropertyChanged(nameof(SpherePlacedColorIndicatorLower));
            }
        }

        /// <summary>
        /// minimum angle of BP axis in degrees
        /// </summary>
        public double BPMinValue => ModelInternal.RotationAxisBP.AngleMinValue;

        /// maximum angle of BP axis in degrees
        public double BPMaxvalue => ModelInternal.RotationAxisBP.AngleMaxValue;

        /// minimum angle of CE axis in degrees
        public double CEMinValue => ModelInternal.RotationAxisCE.AngleMinValue;

        /// maximum angle of CE axis in degrees
        public double CEMaxvalue => ModelInternal.RotationAxisCE.AngleMaxValue;

        /// <summary>
        /// contains a record with all relevant viewObjects necessary to store, so they later on can be hidden/set transparent/adjusted
        /// before entering average height mode and stored for later on restoring
        /// </summary>
        public readonly record struct BackupViewRecord(
            Dictionary<ToothPart, ToothPartInfo> LowerJaws,
            Dictionary<ToothPart, ToothPartInfo> UpperJaws,
            Dictionary<ToothPart, ToothPartInfo> AestheticPlates,
            Dictionary<ToothPart, ToothPartInfo> ProstheticPlaneRegistrations,
            Vec3[] View);

        /// <summary>
        /// Opacity and visibility of one part at the time of the backup.
        /// </summary>
        public readonly record struct ToothPartInfo(double Opacity, bool Visible);

        /// <summary>
        /// State right after tilting for a sphere placement. It is compared later to detect user
        /// changes to the view.
        /// </summary>
        public BackupViewRecord TiltedViewBackup { get; set; }

        /// <summary>
        /// State from before the special view. It is restored when the view is left.
        /// </summary>
        public BackupViewRecord BackupView { get; set; }

        /// <summary>
        /// whether or not spheres have been placed on both upper and lower jaw
        /// </summary>
        public bool SpherePositionFoundOnUpperAndLowerJaw => !(SpherePositionUpperJaw.isNaN_Or_Infinity || SpherePositionLowerJaw.isNaN_Or_Infinity);

        /// <summary>
        /// Handlers return false to cancel the action. Without subscribers the action proceeds.
        /// </summary>
        public event OnAcceptEventHandler Accept;
        public event OnRejectEventHandler Reject;
        public event OnClearEventHandler Clear;

        /// <summary>
        /// Raised only after the action has completed.
        /// </summary>
        public event OnAcceptSuccessEventHandler AcceptSuccess;
        public event OnRejectSuccessEventHandler RejectSuccess;

        public DefineOcclusalPlaneToolViewModel(IProstheticPlaneRegistrationDeviceService utsCADService, IDefineOcclusalPlaneToolCopyService copyService, IDefineOcclusalPlaneToolVisualizeOcclusalPlaneService visualizeService, IDefineOcclusalPlaneToolGetOcclusalPlaneService getOcclusalPlaneService, ISetViewOnJawToothPartService setViewService, IDefineOcclusalPlaneToolAverageHeightService averageHeightService)
        {
            m_CopyService = copyService;
            m_VisualizeService = visualizeService;
            this.GetOcclusalPlaneService = getOcclusalPlaneService;
            // With no service given, a default one is created with all dependencies null.
            ProstheticPlaneRegistrationDeviceService = utsCADService ?? new ProstheticPlaneRegistrationDeviceService(null, null, null, null, null, null, null);
            this.SetViewService = setViewService;
            this.m_AverageHeightService = averageHeightService;
        }

        /// <summary>
        /// Used by the designer only; all services stay null.
        /// </summary>
        private DefineOcclusalPlaneToolViewModel()
        {
            // just for designer
        }

        protected override void OnModelLoaded()
        {
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) => RaisePropertyChanged(nameof(CurrentAngleBPInDeg)), nameof(ProstheticPlaneRegistrationDeviceModel.CurrentAngleBPInDeg));
            ModelInternal.RegisterOnPropertyChanged(this, (o, args) => RaisePropertyChanged(nameof(CurrentAngleCEInDeg)), nameof(ProstheticPlaneRegistrationDeviceModel.CurrentAngleCEInDeg));
            ModelInternal.OcclusalPlane.RegisterOnPropertyChanged(this, (o, args) => RaisePropertyChanged(nameof(HeightOffset)), nameof(ProstheticPlaneRegistrationDeviceOcclusalPlane.CurrentHeight));

            // Removing first keeps exactly one subscription if the model is loaded more than once.
            PropertyChanged -= DefineOcclusalPlaneToolViewModel_PropertyChanged;
            PropertyChanged += DefineOcclusalPlaneToolViewModel_PropertyChanged;

            // store original
            m_Backup = CopyService.CopyModel(ModelInternal);
            // The group name becomes the prefix of the plane viewer object's name.
            m_ProstheticPlaneRegistrationDevice = string.Format(ConfigBase.Translation["DentalProcessorControls.ProstheticPlaneRegistrationDeviceService.VisibilityGroupName"], ModelInternal?.Name ?? string.Empty);

            // Must run before the stored positions are loaded, because it creates the edit
            // interfaces that receive them.
            InitAverageHeightMode();

            // re-init existing positions if applicable
            m_SpherePositionUpperJaw = this.m_AverageHeightService.LoadPositionFromMetaData(UpperJaws.FirstOrDefault());
            m_SpherePositionLowerJaw = this.m_AverageHeightService.LoadPositionFromMetaData(LowerJaws.FirstOrDefault());

            if (!m_SpherePositionUpperJaw.isNaN_Or_Infinity)
            {
                EditInterfaceUpperJaw?.SetSphereLocations([m_SpherePositionUpperJaw]);
            }
            if (!m_SpherePositionLowerJaw.isNaN_Or_Infinity)
            {
                EditInterfaceLowerJaw?.SetSphereLocations([m_SpherePositionLowerJaw]);
            }

            // Taken before average height mode is entered, so leaving it can restore visibility,
            // opacity and view axes.
            StoreBackupForSpecialView();

            // Set last, so the property change that enters average height mode fires only after
            // the edit interfaces, spheres and view backup exist.
            IsInAverageHeightMode = !m_SpherePositionUpperJaw.isNaN_Or_Infinity || !m_SpherePositionLowerJaw.isNaN_Or_Infinity;
        }

        private void StoreBackupForSpecialView()
        {
            // Skipped while in the tilted front view, so the backup keeps the state from before
            // the special view. RestoreViewFromBackup returns to that state.
            if (m_IsInTiltedFrontView) return;

            BackupView = new BackupViewRecord(
                LowerJaws.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                UpperJaws.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                AestheticPlates.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                ProstheticPlaneRegistrations.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                Processor.GetScene().GetViewAxes());
        }

        /// <summary>
        /// init all based on config or user entry - in case the user did switch anything do prepare change event
        /// so though changes are reflected
        /// </summary>
        private void InitAverageHeightMode()
        {
            IsInAverageHeightMode = false;

            ToothPart upperPart = UpperJaws.FirstOrDefault();
            ToothPart lowerPart = LowerJaws.FirstOrDefault();

            UpperSphereText = (SpherePositionUpperJaw.isNaN_Or_Infinity) ? m_SphereNeedsPlacementText : m_SphereHasBeenPlacedText;
            LowerSphereText = (SpherePositionLowerJaw.isNaN_Or_Infinity) ? m_SphereNeedsPlacementText : m_SphereHasBeenPlacedText;

            UpdateSphereColors();

            RaisePropertyChanged(nameof(SpherePositionFoundOnUpperAndLowerJaw));

            // Created once, and only when the jaw exists. A missing jaw leaves the interface null,
            // which turns off the average height handling in the property-changed handler.
            if (upperPart != null && EditInterfaceUpperJaw == null)
            {
                EditInterfaceUpperJaw = new SpheresOnMeshEditInterface(Processor.GetScene(), upperPart, new SpheresOnMeshEditInterface.SpheresOnMeshEditObjectSettings()
                {
                    ColorOfSpheres = m_PlacedColor,
                    RadiusOfSpheres = DentalData.Config.ApplicationSettings.SpheresOnMeshEditInterfaceRadius
                });

                // Removing before adding keeps exactly one subscription per event. The position is
                // read both when an edit starts and when it finishes.
                EditInterfaceUpperJaw.EditActionFinishedEvent -= GetSphereCoordinate;
                EditInterfaceUpperJaw.DeleteActionEvent -= OnSphereWasDeleted;
                EditInterfaceUpperJaw.EditActionStartEvent -= GetSphereCoordinate;

                EditInterfaceUpperJaw.EditActionFinishedEvent += GetSphereCoordinate;
                EditInterfaceUpperJaw.EditActionStartEvent += GetSphereCoordinate;
                EditInterfaceUpperJaw.DeleteActionEvent += OnSphereWasDeleted;
            }

            if (lowerPart != null && EditInterfaceLowerJaw == null)
            {
                EditInterfaceLowerJaw = new SpheresOnMeshEditInterface(Processor.GetScene(), lowerPart, new SpheresOnMeshEditInterface.SpheresOnMeshEditObjectSettings()
                {
                    ColorOfSpheres = m_PlacedColor,
                    RadiusOfSpheres = DentalData.Config.ApplicationSettings.SpheresOnMeshEditInterfaceRadius
                });

                EditInterfaceLowerJaw.EditActionFinishedEvent -= GetSphereCoordinate;
                EditInterfaceLowerJaw.EditActionStartEvent -= GetSphereCoordinate;
                EditInterfaceLowerJaw.DeleteActionEvent -= OnSphereWasDeleted;

                EditInterfaceLowerJaw.EditActionFinishedEvent += GetSphereCoordinate;
                EditInterfaceLowerJaw.EditActionStartEvent += GetSphereCoordinate;
                EditInterfaceLowerJaw.DeleteActionEvent += OnSphereWasDeleted;
            }
        }


        /// <summary>
        /// New brushes are created on each call, so the setters always see a different reference
        /// and raise change events.
        /// </summary>
        private void UpdateSphereColors()
        {
            var notPlacedColor = DentalConfig.ColorProvider.GetWindowsMediaColor(m_NotPlacedColor);
            var placedColor = DentalConfig.ColorProvider.GetWindowsMediaColor(m_PlacedColor);
            var notPlacedBrush = new SolidColorBrush(notPlacedColor);
            var placedBrush = new SolidColorBrush(placedColor);
            SpherePlacedColorIndicatorUpper = (SpherePositionUpperJaw.isNaN_Or_Infinity) ? notPlacedBrush : placedBrush;
            SpherePlacedColorIndicatorLower = (SpherePositionLowerJaw.isNaN_Or_Infinity) ? notPlacedBrush : placedBrush;
        }

        private void DefineOcclusalPlaneToolViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every property change of this view model, including texts and brushes, so
            // the plane object is created or updated each time.
            m_VisualizeService.CreateOrUpdateOcclusalPlaneViewerObject(Processor.GetScene(), GetOcclusalPlaneService.GetOcclusalPlaneAsCPlane(ModelInternal, ProstheticPlaneRegistrationDeviceService),
                Processor.GetJaw().AllPartsOfType(ToothPartType.Jaw).Cast<ViewerObject>().ToList(), $"{m_ProstheticPlaneRegistrationDevice}\\OcclusalPlane$");

            // other parts are only relevant if average height mode is present
            if (EditInterfaceLowerJaw == null || EditInterfaceUpperJaw == null) return;

            // Reached only when both jaws exist, since each edit interface is created only for a
            // jaw that is present.
            if (e.PropertyName == nameof(this.IsInAverageHeightMode))
            {
                HandleToggleAverageHeightMode();
            }

            // While in average height mode with a sphere missing, the plane stays hidden until
            // both spheres are placed.
            if (IsInAverageHeightMode)
            {
                // in case we are in average height mode and one of both spheres hasnt been given yet hide occlusal plane sheet
                if (SpherePositionLowerJaw.isNaN_Or_Infinity || SpherePositionUpperJaw.isNaN_Or_Infinity)
                {
                    m_VisualizeService.HideOcclusalPlaneViewerObject(Processor.GetScene());
                }
            }

            if (IsInAverageHeightMode == true)
            {
                // Spheres are placed upper first, then lower. The tilted view targets whichever is
                // still missing.
                if (SpherePositionUpperJaw.isNaN_Or_Infinity) // no entry on upper jaw has been made yet
                {
                    PrepareEditInterfaceForPointPlacing(true);
                }
                else if (SpherePositionLowerJaw.isNaN_Or_Infinity) // upper jaw is already established, lower spot hasn't been defined yet
                {
                    PrepareEditInterfaceForPointPlacing(isUpperJaw: false);
                }
                else if (m_WasSphereLowerOnlyMoved == false && m_WasSphereUpperOnlyMoved == false) // both exist
                {
                    // Both spheres are present and neither was just moved, so the normal view
                    // returns.
                    RestoreViewFromBackup();
                }

                if (e.PropertyName == nameof(SpherePositionUpperJaw))
                {
                    HandleChangeSpherePosition(isUpper: true);
                }

                if (e.PropertyName == nameof(SpherePositionLowerJaw))
                {
                    HandleChangeSpherePosition(isUpper: false);
                }

                IsAverageHeightApplicable = !(SpherePositionUpperJaw.isNaN_Or_Infinity || SpherePositionLowerJaw.isNaN_Or_Infinity);

                if (IsAverageHeightApplicable)
                {
                    // Visual helpers follow every change while both spheres exist.
                    m_AverageHeightService.AddOrUpdateVisualHelpersInScene(Processor.GetScene(),
                        GetOcclusalPlaneService.GetOcclusalPlaneAsCPlane(ModelInternal, ProstheticPlaneRegistrationDeviceService),
                        SpherePositionUpperJaw, SpherePositionLowerJaw);
                }
            }
        }

        /// <summary>
        /// based on given isUpperJaw parameter shoots a tilted front view of upper/lower jaw, split aestheticplates/ProstheticPlane
        /// registration devices from scene objects visualization. Sets opacity to lower value and immovable state base on provided isUpperJaw parameter
        /// </summary>
        private void PrepareEditInterfaceForPointPlacing(bool isUpperJaw)
        {
            var scene = Processor.GetScene();
            // Math.PI / 5 is 36 degrees. The tilt is negative for the upper jaw and positive for
            // the lower jaw.
            double thirtySixDegreesInRadians = Math.PI / 5d;

            SetViewService.SetTiltedFrontView(scene, UpperJaws.FirstOrDefault(),
                LowerJaws.FirstOrDefault(), Vec3.AxisZ, Vec3.AxisX, isUpperJaw
                    ? -thirtySixDegreesInRadians
                    : thirtySixDegreesInRadians);

            m_IsInTiltedFrontView = true;

            VisualizeService.HideOcclusalPlaneViewerObject(Processor.GetScene());

            // The jaw receiving the sphere is fully opaque; the other is at half opacity so it
            // does not cover the target.
            double upperJawOpacity = isUpperJaw ? 1 : 0.5;
            double lowerJawOpacity = isUpperJaw ? 0.5 : 1;

            LowerJaws.ForEach(o => o.Opacity = lowerJawOpacity);
            LowerJaws.ForEach(o => o.Visible = true);

            UpperJaws.ForEach(o => o.Opacity = upperJawOpacity);
            UpperJaws.ForEach(o => o.Visible = true);

            ProstheticPlaneRegistrations.ForEach(o => o.Visible = false);

            // Snapshot taken right after tilting.
            // IsViewAlteredSinceEnteringAverageHeightTiltedView compares against it to tell
            // whether the user changed the view.
            TiltedViewBackup = new BackupViewRecord(
                LowerJaws.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                UpperJaws.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                AestheticPlates.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                ProstheticPlaneRegistrations.ToDictionary(p => p, p => new ToothPartInfo(p.Opacity, p.Visible)),
                scene.GetViewAxes());
        }

        private void HandleChangeSpherePosition(bool isUpper)
        {
            // Only a first placement on this jaw restores the view. Moving or deleting an existing
            // sphere keeps the tilted view.
            if (isUpper && m_WasSphereUpperOnlyMoved == false || isUpper == false && m_WasSphereLowerOnlyMoved == false)
            {
                RestoreViewFromBackup();
            }

            IsAverageHeightApplicable = !(SpherePositionUpperJaw.isNaN_Or_Infinity || SpherePositionLowerJaw.isNaN_Or_Infinity);

            UpperSphereText = (SpherePositionUpperJaw.isNaN_Or_Infinity) ? m_SphereNeedsPlacementText : m_SphereHasBeenPlacedText;
            LowerSphereText = (SpherePositionLowerJaw.isNaN_Or_Infinity) ? m_SphereNeedsPlacementText : m_SphereHasBeenPlacedText;

            UpdateSphereColors();

            var jaw = isUpper ? UpperJaws.FirstOrDefault() : LowerJaws.FirstOrDefault();
            var spherePosition = isUpper ? SpherePositionUpperJaw : SpherePositionLowerJaw;

            UpdateVisibilityOfModelParts();

            // NaN positions are not written. Metadata of jaws without a sphere is removed on
            // accept.
            if (!spherePosition.isNaN_Or_Infinity)
            {
                m_AverageHeightService.SavePositionToMetaData(jaw, spherePosition);
            }
        }

        /// <summary>
        /// private helper to calculate offset to plane based on given sphere points
        /// </summary>
        private void UpdateHeightOffsetFromPoints()
        {
            // Runs only when both spheres are placed. If either position is NaN, the height stays
            // unchanged.
            Vec3 temporaryCurrentValue = SpherePositionUpperJaw;

            if (!temporaryCurrentValue.isNaN_Or_Infinity)
            {
                temporaryCurrentValue = SpherePositionLowerJaw;

                if (!temporaryCurrentValue.isNaN_Or_Infinity)
                {
                    var plane = GetOcclusalPlaneService.GetOcclusalPlaneAsCPlane(this.ModelInternal, ProstheticPlaneRegistrationDeviceService);
                    double averageHeightDelta = m_AverageHeightService.ComputeAverageHeightDelta(plane, SpherePositionUpperJaw, SpherePositionLowerJaw);
                    // The average height delta is measured along the plane normal, but
                    // HeightOffset moves along the model's occlusal plane normal in world space,
                    // so the delta is divided by the cosine between the two. Example: a delta of 2
                    // with a dot product of 0.8 changes the offset by 2.5.
                    temporaryCurrentValue = ModelInternal.MatrixToWorld.MultDirMatrix(ModelInternal.OcclusalPlane.Normal);
                    double dotProduct = temporaryCurrentValue.Dot(plane.Normal.GetNormalized());
                    HeightOffset += averageHeightDelta / dotProduct;
                }
            }
        }

        /// <summary>
        /// hide/show all plane spheres and jaws if in average height mode but parts are getting removed
        /// </summary>
        private void HandleToggleAverageHeightMode()
        {
            // The edit interfaces accept input and show their spheres only in average height mode.
            EditInterfaceUpperJaw.IsEnabled = IsInAverageHeightMode;
            EditInterfaceUpperJaw.Visible = IsInAverageHeightMode;
            EditInterfaceLowerJaw.IsEnabled = IsInAverageHeightMode;
            EditInterfaceLowerJaw.Visible = IsInAverageHeightMode;

            UpdateVisibilityOfModelParts();

            if (IsInAverageHeightMode)
            {
                // The backup is stored before the jaws are made opaque and the plates hidden, so
                // it holds the state the user had.
                StoreBackupForSpecialView();

                SetUpperAndLowerJawFullyOpaque();

                m_AverageHeightService.ShowVisualHelpersInScene(Processor.GetScene());

                // hide other important parts
                AestheticPlates.ForEach(o => o.Visible = false);

                IsAverageHeightApplicable = !(SpherePositionUpperJaw.isNaN_Or_Infinity || SpherePositionLowerJaw.isNaN_Or_Infinity);
                ProstheticPlaneRegistrations.ForEach(o => o.Visible = false);
            }

            if (IsInAverageHeightMode == false)
            {
                m_AverageHeightService.HideVisualHelpersInScene(Processor.GetScene());
                RestoreViewFromBackup();
            }
        }

        /// <summary>
        /// given the sphereSet is apparently active, sets the inner model presentation parts to become visible or invisible
        /// based on if sphereSet is active or not
        /// </summary>
        private void UpdateVisibilityOfModelParts()
        {
            var spheresSet = !SpherePositionUpperJaw.isNaN_Or_Infinity && !SpherePositionLowerJaw.isNaN_Or_Infinity;

            ModelInternal.ProstheticPlaneRegistrationDeviceModelParts.ForEach(x =>
            {
                // A part is shown only outside average height mode or once both spheres exist, and
                // never when its own Visible flag is false. Example: in the mode with only the
                // upper sphere placed, every part is hidden.
                if (x.ToothPartObject != null) x.ToothPartObject.Visible =
                    (IsInAverageHeightMode == false || spheresSet) && x.Visible;
            });
        }

        /// <summary>
        /// helper to restore previous view at non-special view time - should be called everytime the user is trying to leave
        /// tilted view. It can already be considered as left if no configured indicator is givem.
        /// </summary>
        private void RestoreViewFromBackup()
        {
            var scene = Processor.GetScene();
            // The saved axes are re-applied only if the user left the tilted view untouched. A
            // view the user changed on purpose is kept.
            if (m_IsInTiltedFrontView && !IsViewAlteredSinceEnteringAverageHeightTiltedView(scene))
            {
                SetViewService.SetViewAxes(scene, BackupView.View);
                SetViewService.ZoomToObjects(scene, [UpperJaws.FirstOrDefault(), LowerJaws.FirstOrDefault()]);
                m_IsInTiltedFrontView = false;
            }

            // In average height mode, only the first jaws are made opaque. The backed-up
            // visibility and opacity return only after the mode is left.
            if (IsInAverageHeightMode == true)
            {
                SetUpperAndLowerJawFullyOpaque();
            }
            else
            {
                m_VisualizeService.ShowOcclusalPlaneViewerObject(scene);

                // restore view from backup
                void RestoreVisibilityOfToothParts(KeyValuePair<ToothPart, ToothPartInfo> i)
                {
                    i.Key.Visible = i.Value.Visible;
                    i.Key.Opacity = i.Value.Opacity;
                }

                BackupView.LowerJaws.ForEach(RestoreVisibilityOfToothParts);
                BackupView.UpperJaws.ForEach(RestoreVisibilityOfToothParts);
                BackupView.AestheticPlates.ForEach(RestoreVisibilityOfToothParts);
                BackupView.ProstheticPlaneRegistrations.ForEach(RestoreVisibilityOfToothParts);
            }
        }

        /// <summary>
        /// helper to set upper and lower jaws first instance back to full opacity
        /// </summary>
        private void SetUpperAndLowerJawFullyOpaque()
        {
            // Requires at least one lower and one upper jaw, since First throws on an empty list.
            // Only the first jaw on each side is changed.
            LowerJaws.First().Visible = true;
            LowerJaws.First().Opacity = 1;

            UpperJaws.First().Visible = true;
            UpperJaws.First().Opacity = 1;

            // Also sets the tilted front view flag, so StoreBackupForSpecialView skips and the
            // next RestoreViewFromBackup may reset the view axes.
            m_IsInTiltedFrontView = true;
        }

        /// <summary>
        /// a helper to ignore everything where the user got to decide to click on our plane positions before it is even done changing views
        /// at all
        /// </summary>
        /// <param name="viewer"></param>
        private bool IsViewAlteredSinceEnteringAverageHeightTiltedView(Scene viewer)
        {
            // Any empty or unset backup list counts as "view not altered". So with no aesthetic
            // plates or registration devices in the scene, this always returns false.
            if (TiltedViewBackup.UpperJaws.IsNullOrEmpty() || TiltedViewBackup.View.IsNullOrEmpty() ||
                   TiltedViewBackup.LowerJaws.IsNullOrEmpty() || TiltedViewBackup.AestheticPlates.IsNullOrEmpty() ||
                   TiltedViewBackup.ProstheticPlaneRegistrations.IsNullOrEmpty()) return false;

            var currentView = viewer.GetViewAxes();
            // SequenceEqual is true while the view axes still match the tilted view. A mismatch
            // means the user rotated or moved the view.
            var differentView = currentView.SequenceEqual(TiltedViewBackup.View, new Vec3Comparer());

            if (differentView == false) return true;

            // Even with identical axes, the view counts as altered if any backed-up part changed
            // its visibility or opacity.
            bool stillInSameView =
                TiltedViewBackup.UpperJaws.Any(e => e.Key.Visible != e.Value.Visible ||
                                                    e.Key.Opacity != e.Value.Opacity) == false &&
                TiltedViewBackup.LowerJaws.Any(e => e.Key.Visible != e.Value.Visible ||
                                                    e.Key.Opacity != e.Value.Opacity) == false &&
                TiltedViewBackup.AestheticPlates.Any(e => e.Key.Visible != e.Value.Visible ||
                                                          e.Key.Opacity != e.Value.Opacity) == false &&
                TiltedViewBackup.ProstheticPlaneRegistrations.Any(e => e.Key.Visible != e.Value.Visible ||
                                                                       e.Key.Opacity != e.Value.Opacity) == false;

            return !stillInSameView;
        }

        /// <summary>
        /// callback for when inner jaw spheres are being deleted
        /// </summary>
        /// <param name="sender"></param>
        private void OnSphereWasDeleted(BasicEditInterface sender)
        {
            if (sender is SpheresOnMeshEditInterface sphereOnMeshSender)
            {
                if (sphereOnMeshSender == EditInterfaceUpperJaw)
                {
                    // Setting NaN raises change events, which update texts, colours and the view
                    // through the property-changed handler.
                    SpherePositionUpperJaw = Vec3.NaN;
                }

                if (sphereOnMeshSender == EditInterfaceLowerJaw)
                {
                    SpherePositionLowerJaw = Vec3.NaN;
                }
            }

            // Helpers need both positions, so they are removed whenever a sphere is deleted.
            m_AverageHeightService.RemoveVisualHelpersInScene(Processor.GetScene());
            UpdateVisibilityOfModelParts();
        }

        /// <summary>
        /// private function to be triggered on edit action
        /// </summary>
        /// <param name="sender"></param>
        private void GetSphereCoordinate(BasicEditInterface sender)
        {
            if (sender is SpheresOnMeshEditInterface sphereOnMeshSender)
            {
                if (sphereOnMeshSender == EditInterfaceUpperJaw)
                {
                    // Only the first sphere counts. An empty list gives NaN, which is treated as
                    // not placed.
                    SpherePositionUpperJaw = sphereOnMeshSender.GetSphereLocations().FirstOrDefault(Vec3.NaN);
                }

                if (sphereOnMeshSender == EditInterfaceLowerJaw)
                {
                    SpherePositionLowerJaw = sphereOnMeshSender.GetSphereLocations().FirstOrDefault(Vec3.NaN);
                }
            }
        }

        /// <summary>
        /// Public implementation to support IDisposable
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// handles the cleanup for the current window object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (!m_IsDisposed)
            {
                if (disposing)
                {
                    // remove visible sheet if defined
                    m_VisualizeService.RemoveOcclusalPlaneViewerObjectFromViewer(Processor.GetScene());
                    m_AverageHeightService.RemoveVisualHelpersInScene(Processor.GetScene());

                    // remove editinterface
                    if (EditInterfaceLowerJaw != null)
                    {
                        EditInterfaceLowerJaw.EditActionFinishedEvent -= GetSphereCoordinate;
                        EditInterfaceLowerJaw.EditActionStartEvent -= GetSphereCoordinate;
                        EditInterfaceLowerJaw.DeleteActionEvent -= OnSphereWasDeleted;
                        EditInterfaceLowerJaw.Dispose();
                        EditInterfaceLowerJaw = null;
                    }

                    if (EditInterfaceUpperJaw != null)
                    {
                        EditInterfaceUpperJaw.EditActionFinishedEvent -= GetSphereCoordinate;
                        EditInterfaceUpperJaw.EditActionStartEvent -= GetSphereCoordinate;
                        EditInterfaceUpperJaw.DeleteActionEvent -= OnSphereWasDeleted;
                        EditInterfaceUpperJaw.Dispose();
                        EditInterfaceUpperJaw = null;
                    }

                    this.m_AverageHeightService.RemoveVisualHelpersInScene(Processor.GetScene());

                    // The edit interfaces are already null here, so the property-changed handler
                    // stops after the plane update. RestoreViewFromBackup then restores the
                    // backed-up visibility, since the mode is off.
                    IsInAverageHeightMode = false;
                    RestoreViewFromBackup();

                    // Unsubscribed last, so the mode change above is still handled.
                    PropertyChanged -= DefineOcclusalPlaneToolViewModel_PropertyChanged;
                }

                m_IsDisposed = true;
            }
        }

        /// <summary>
        /// function to trigger accept event from command
        /// </summary>
        public bool HandleAccept()
        {
            // A handler returning false cancels. With no subscriber the result is null, and accept
            // goes ahead.
            if (Accept?.Invoke(ModelInternal) == false) return false;

            // Leaving the mode first restores the view before metadata is cleaned up.
            IsInAverageHeightMode = false;

            // Positions of placed spheres were saved when they changed. Here, only jaws without a
            // sphere have their stored position removed.
            if (this.m_SpherePositionUpperJaw.isNaN_Or_Infinity)
            {
                this.m_AverageHeightService.RemovePositionFromMetadata(UpperJaws?.FirstOrDefault());
            }

            if (this.m_SpherePositionLowerJaw.isNaN_Or_Infinity)
            {
                this.m_AverageHeightService.RemovePositionFromMetadata(LowerJaws?.FirstOrDefault());
            }

            AcceptSuccess?.Invoke();

            return true;
        }

        /// <summary>
        /// function to trigger reject event from command
        /// </summary>
        public bool HandleReject()
        {
            // Same cancel rule as accept: only an explicit false stops the reject.
            if (Reject?.Invoke() == false) return false;

            Reset();

            RejectSuccess?.Invoke();

            return true;
        }


        /// <summary>
        /// handles clear scenario from commands clear button
        /// </summary>
        public bool HandleClear()
        {
            // Same cancel rule: only an explicit false stops clearing.
            if (Clear?.Invoke() == false) return false;

            EditInterfaceLowerJaw?.Clear();
            EditInterfaceUpperJaw?.Clear();

            // The setters raise change events, so texts, colours, moved flags and the view follow
            // the cleared state.
            SpherePositionUpperJaw = Vec3.NaN;
            SpherePositionLowerJaw = Vec3.NaN;

            this.m_AverageHeightService.RemoveVisualHelpersInScene(Processor.GetScene());

            return true;
        }

        /// <summary>
        /// resets current viewmodel
        /// </summary>
        public void Reset()
        {
            ResetValuesToInitial();
            IsInAverageHeightMode = false;
        }

        /// <summary>
        /// reset all values back to their initial backup values
        /// </summary>
        private void ResetValuesToInitial()
        {
            // Backup is null until a model has been loaded.
            if (Backup == null) return;

            // Goes through the property setters, so the device service re-adjusts each axis rather
            // than only the stored values changing.
            CurrentAngleBPInDeg = Backup.CurrentAngleBPInDeg;
            CurrentAngleCEInDeg = Backup.CurrentAngleCEInDeg;
            HeightOffset = Backup.OcclusalPlane.CurrentHeight;
        }

        /// <summary>
        /// Handler for Editing acceptance.
        /// </summary>
        /// <param name="model">The edited model.</param>
        /// <returns>True if window should be closed, false otherwise.</returns>
        public delegate bool OnAcceptEventHandler(ProstheticPlaneRegistrationDeviceModel model);

        /// <summary>
        /// Handler for rejection.
        /// </summary>
        /// <returns>True if window should be closed, false otherwise.</returns>
        public delegate bool OnRejectEventHandler();

        /// <summary>
        /// Handler for accept success.
        /// </summary>
        public delegate void OnAcceptSuccessEventHandler();

        /// <summary>
        /// Handler for reject success.
        /// </summary>
        public delegate void OnRejectSuccessEventHandler();

        /// <summary>
        /// Handler for clear.
        /// </summary>
        /// <returns>True if clearing should proceed, false otherwise.</returns>
        public delegate bool OnClearEventHandler();
    }
}
