using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.FeatureDetection;
using DentalData.SmileDesign.Helpers;
using DentalData.SmileDesign.ProportionGuideLibrary;
using DentalConfig;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.SecondaryViews;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.Views.DebugTool;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using DentalProcessorControls.SmileDesign.Utils;
using GalaSoft.MvvmLight.Command;
using VisualSetupLibrary = DentalData.SmileDesign.VisualSetupLibrary.VisualSetupLibrary;
using ApplicationSettings = DentalData.Config.ApplicationSettings;
using ColorParams = DentalData.Config.ColorParams;

namespace DentalProcessorControls.SmileDesign
{
    /// <summary>
    /// The smile design view's constructor, fields and the members its other halves call: the
    /// images and their registration, the depths images, markers and helpers are placed at, the
    /// helpers, the secondary views, the tooth models and the tooth colours.
    /// </summary>
    public partial class SmileDesignView : UserControl, IDisposable, ICanDropFilesToMainWindow, IHotkeyHandler, SmileDesignInterface, INotifyPropertyChanged
    {
        // In front of the visible parts: the registration image, then the markers and helpers.
        internal const double RegistrationImageDepthOffset = 1.0;
        internal const double HelperDepthOffset = 2.0;
        // Behind the visible parts: the retracted image.
        internal const double RetractedImageDepthOffset = 1.0;

        private readonly DentalCADWindow _mainwindow;
        private readonly Scene _scene;
        private readonly Jaw _jaw;

        private Image2DPart _smileImage;
        private Image2DPart _retractedImage;
        private Image2DPart _registrationImage;
        private Image2DPart recentlyAddedImage;
        private Image2DPart _previewImageSecondary;
        private bool _registrationImageWasLoaded;
        private bool _forceManualRegistration;
        private bool _usingAutoDetection;
        private RegistrationModes _imageRegistationMode = RegistrationModes.Off;
        private RegistrationModes _initialImageRegistationMode = RegistrationModes.Off;
        private readonly List<Marker> _registrationMarkersImage = new List<Marker>();
        private readonly List<Marker> _registrationMarkersSpace = new List<Marker>();
        private Marker _adjustImageMarkerMove;
        private Marker _adjustImageMarkerRotate;
        private Vec3 _adjustImageInitialViewAxisZ = Vec3.NaN;
        private Matrix4 _registeredOrientation = Matrix4.Identity;
        private bool _orientationRegistered;
        private Matrix4 _syncImageOrientationMatrix = Matrix4.Identity;
        private Matrix4 _orientation = Matrix4.Identity;
        private readonly Queue<Image2DPart> _enqueuedImages = new Queue<Image2DPart>();

        // The view depths (largest is nearest the viewer) of the parts' box, set by CalculateBoundaries.
        private double _partsViewMinZ;
        private double _partsViewMaxZ;

        private HelperCurve _lipCurve;
        private ProportionGuide _proportionGuide;

        private readonly VisualSetupLibrary _visualSetupLibrary;
        private SecondarySceneViewControl[] _secondaryViews;
        private SecondarySceneViewControl _sideBySideViewPreview;
        private SecondarySceneViewControl _sideBySideViewRegistration;
        private readonly Dictionary<Scene, bool> _secondaryViewOutlineState = new Dictionary<Scene, bool>();
        private readonly Dictionary<ToothPart, ToothPart> _sharedToothPartParentMap = new Dictionary<ToothPart, ToothPart>();
        private Matrix4[] SecondaryViewTransformations;

        private readonly BridgeModelsProcessor m_bridgeModelsProcessor;
        private readonly ToothLibraryProcessor m_toothLibraryProcessor;
        private readonly bool usebridgeModelsProcessor;
        private UndoRedoControlInformation m_UndoRedoInformation;
        private int ignoreModelLibrarySelectionChangedEventsLock;
        private bool _UpdateToothModelsCallPendingFlag;
        private readonly List<ToothPart> _measuredParts = new List<ToothPart>();
        private readonly List<ToothPart> _pickableParts = new List<ToothPart>();

        private readonly Dictionary<string, System.Drawing.Color> _smileColors;
        private System.Windows.Media.Color? _standardColorFromPipette;
        private System.Windows.Media.Color? _standardColorFromPalette;
        private bool showColorSelectionTip = true;

        private RoutedEventHandler delayPreviewInitAction;
        private bool _disposed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The view for the jaw's smile design, opened by the host in a tool window of its main
        /// window; a known initial state selects that step's tab.
        /// </summary>
        public SmileDesignView(DentalCADWindow mainwindow, Scene scene, Jaw jaw, SmileDesignState initialState = SmileDesignState.Unknown)
        {
            _mainwindow = mainwindow;
            _scene = scene;
            _jaw = jaw;
            _smileColors = jaw.SmileColors;
            _visualSetupLibrary = new VisualSetupLibrary();
            m_bridgeModelsProcessor = new BridgeModelsProcessor { Teeth = jaw.Teeth };
            m_toothLibraryProcessor = new ToothLibraryProcessor { Teeth = jaw.Teeth };
            // Decided once at construction; teeth that become applicable later do not change it.
            usebridgeModelsProcessor = m_bridgeModelsProcessor.ApplicableTeeth.Count > 0;
            // Lambdas are used so detection always reads the current photos after SetSmileImage or
            // SetRetractedImage.
            DetectionContext = new DetectionContext(new FaceFeatureDetector(), () => _smileImage, () => _retractedImage);
            ExitWizardCommand = new RelayCommand(ExitWizard);
            // The model of the smile design in progress, which its steps and the colour bar read.
            SmileDesignModel.Instance = new SmileDesignModel(mainwindow, scene, jaw);
            _wizardSteps = new Dictionary<SmileDesignState, WizardStepInfo>
            {
                [SmileDesignState.Image] = new WizardStepInfo(typeof(ImagesPageViewModel).FullName, "SmileDesignView.ImageTab", null, true),
                [SmileDesignState.Helper] = new WizardStepInfo(typeof(HelperPageViewModel).FullName, "SmileDesignView.HelperTab", null, true),
                [SmileDesignState.Modeling] = new WizardStepInfo(typeof(ModelingPageViewModel).FullName, "SmileDesignView.ModelingTab", null, true),
                [SmileDesignState.Preview] = new WizardStepInfo(typeof(PreviewPageViewModel).FullName, "SmileDesignView.PreviewTab", typeof(PreviewPageDebugView).FullName, true),
                [SmileDesignState.Report] = new WizardStepInfo(typeof(ReportPageViewModel).FullName, "SmileDesignView.ReportTab", null, true),
            };
            // The index is clamped to the last tab, so Next on the last step stays there. For
            // example, with five tabs at index 4 it stays 4.
            Messenger.Default.Register<NextStepMessage>(this, MessageTokens.MainWizard, m => Tabs.SelectedIndex = Math.Min(Tabs.SelectedIndex + 1, Tabs.Items.Count - 1));
            // Clamped at 0, so Previous on the first tab stays on it.
            Messenger.Default.Register<PreviousStepMessage>(this, MessageTokens.MainWizard, m => Tabs.SelectedIndex = Math.Max(Tabs.SelectedIndex - 1, 0));

            // Tabs and the other named controls exist only after this call, so the
            // SelectionChanged hook and UpdateImageList come after it.
            InitializeComponent();
            Tabs.SelectionChanged += ReportTabSelected;

            List<Image2DPart> images = SmileDesignUtils.GetJawImagesSmileDesignFirstThenRetractedThenAllOthers(jaw);
            // A photo's role is kept as mesh data on the image itself; the first image carrying
            // the tag wins.
            _smileImage = images.FirstOrDefault(i => i.GetMeshData_Int("SmileDesign.ImageType") == (int)RegistrationModes.SmileImage);
            _retractedImage = images.FirstOrDefault(i => i.GetMeshData_Int("SmileDesign.ImageType") == (int)RegistrationModes.Retracted);
            _lipCurve = jaw.AllPartsOfType(ToothPartType.Helper).OfType<HelperCurve>().FirstOrDefault();
            _helperPlacementScheme = HelperPlacementScheme.Load(this, scene);
            UpdateImageList();
            InitializePreviewToothColors();

            _scene.OnMouseDownObject += OnMouseDownObject;
            _scene.OnMouseUpObject += OnMouseUpObject;

            // If initialState differs from the field's current value, a step change already starts
            // here, before the view is loaded.
            CurrentSmileDesignState = initialState;
            // The tab is selected on Loaded, once the tabs are in the visual tree; WPF raises
            // Loaded again on re-attach, which reselects this tab.
            Loaded += (s, e) => SelectTabOfState(initialState);
        }

        #region wizard steps

        // The main wizard's steps of the tabs that have one, created when their tab is first shown.
        private readonly Dictionary<SmileDesignState, WizardStepInfo> _wizardSteps;

        // The change of step the last state change started.
        private Task _wizardStepChange = Task.CompletedTask;

        /// <summary>
        /// The report tab shows the report step: it enters the step, then fills the content popups of the reports the step
        /// offers (the smile creator report, or the two ortho reports when the ortho report is included).
        /// </summary>
        private async void ReportTabSelected(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors nested in the tabs; the source check
            // keeps their changes out.
            if (e.Source != Tabs || !ReportTab.IsSelected || !IsInitialized)
                return;
            var report = (ReportPageViewModel)_wizardSteps[SmileDesignState.Report].GetInstance();
            ReportTab.DataContext = report;
            AlternateTabHeading.Text = ReportTab.Header as string;
            // Setting the state starts the step change, and awaiting it configures the popups only
            // after the report step's Activate and AfterActivated have finished.
            CurrentSmileDesignState = SmileDesignState.Report;
            await _wizardStepChange;
            SmileCreatorReportPopup.Configure(report, ReportPageViewModel.ReportType.SmileCreatorReport, ConfigBase.Translation["NewSmileDesignReport"], null,
                report.ContentListSmileCreatorReport, report.IsSmileCreatorReportSelected);
            // The smile creator popup and the two ortho popups are never shown together.
            SmileCreatorReportPopup.Visibility = report.IncludeOrthoReport ? Visibility.Collapsed : Visibility.Visible;
            if (report.IncludeOrthoReport)
            {
                OrthoPatientReportPopup.Configure(report, ReportPageViewModel.ReportType.OrthoPatientReport, ConfigBase.Translation["SmileDesign.Report.OrthoPatientReport"], null,
                    report.ContentListOrthoPatientReport, report.IsOrthoPatientReportSelected);
                OrthoDoctorReportPopup.Configure(report, ReportPageViewModel.ReportType.OrthoDoctorReport, ConfigBase.Translation["SmileDesign.Report.OrthoDoctorReport"], null,
                    report.ContentListOrthoDoctorReport, report.IsOrthoDoctorReportSelected);
            }
            OrthoPatientReportPopup.Visibility = report.IncludeOrthoReport ? Visibility.Visible : Visibility.Collapsed;
            OrthoDoctorReportPopup.Visibility = report.IncludeOrthoReport ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Leaves the step of the tab left and enters the step of the tab shown, in the steps' order:
        /// Deactivate, AfterDeactivated, then BeforeActivate, Activate, AfterActivated.
        /// </summary>
        private async Task ChangeWizardStep(SmileDesignState previous, SmileDesignState next)
        {
            // Only a step that is active is left; the shown step is entered whether or not it was
            // active before.
            if (_wizardSteps.TryGetValue(previous, out WizardStepInfo left) && left.GetInstance() is WizardStepBase leftStep && leftStep.IsActive)
            {
                leftStep.Deactivate();
                leftStep.AfterDeactivated();
            }
            if (_wizardSteps.TryGetValue(next, out WizardStepInfo shown) && shown.GetInstance() is WizardStepBase shownStep)
            {
                shownStep.BeforeActivate();
                // AfterActivated runs only once Activate has finished.
                await shownStep.Activate();
                await shownStep.AfterActivated();
            }
        }

        #endregion

        #region state seen by the host

        private SmileDesignState _currentSmileDesignState;

        public SmileDesignState CurrentSmileDesignState
        {
            get { return _currentSmileDesignState; }
            set
            {
                SmileDesignState previous = _currentSmileDesignState;
                _currentSmileDesignState = value;
                // PropertyChanged is raised even for an unchanged value; a step change starts only
                // on a real change.
                RaisePropertyChanged(nameof(CurrentSmileDesignState));
                if (previous != value)
                    _wizardStepChange = ChangeWizardStep(previous, value);
            }
        }

        /// <summary>
        /// Whether closing the view ends the start smile design processor too; an abort by the user
        /// keeps it running.
        /// </summary>
        public bool TerminateStartSmileDesignProcessor { get; set; } = true;

        public CloseSmileCreatorReason? ClosingReason { get; private set; }

        public ICommand ExitWizardCommand { get; }

        private string _hintText;

        public string HintText
        {
            get { return _hintText; }
            set
            {
                _hintText = value;
                RaisePropertyChanged(nameof(HintText));
            }
        }

        private TextAlignment _hintTextAlignment = TextAlignment.Left;

        public TextAlignment HintTextAlignment
        {
            get { return _hintTextAlignment; }
            set
            {
                _hintTextAlignment = value;
                RaisePropertyChanged(nameof(HintTextAlignment));
            }
        }

        private bool _isClippingEffectActive;

        public bool IsClippingEffectActive
        {
            get { return _isClippingEffectActive; }
            set
            {
                _isClippingEffectActive = value;
                RaisePropertyChanged(nameof(IsClippingEffectActive));
            }
        }

        private DetectionContext DetectionContext { get; }

        /// <summary>
        /// The helpers of the jaw (planes, curves, proportion guides, the lip curve).
        /// </summary>
        private List<Helper> Helpers => _jaw.AllPartsOfType(ToothPartType.Helper).OfType<Helper>().ToList();

        private void ExitWizard()
        {
            // Exiting goes through the same path as the cancel button, with no event args.
            OnCancelButtonClicked(this, null);
        }

        // The gingiva generator sits in the modeling tab: it works while the tab shows it.
        private void VirtualGingivaGeneratorLoaded(object sender, RoutedEventArgs e) => VirtualGingivaGenerator.Activate();

        private void VirtualGingivaGeneratorUnloaded(object sender, RoutedEventArgs e) => VirtualGingivaGenerator.Deactivate();

        private void SelectTabOfState(SmileDesignState state)
        {
            switch (state)
            {
                case SmileDesignState.Helper: HelperTab.IsSelected = true; break;
                case SmileDesignState.Library: LibrarySelectionTab.IsSelected = true; break;
                case SmileDesignState.Modeling: ModelingTab.IsSelected = true; break;
                case SmileDesignState.Preview: PreviewTab.IsSelected = true; break;
                case SmileDesignState.Report: ReportTab.IsSelected = true; break;
                default: ImageTab.IsSelected = true; break;
            }
        }

        /// <summary>
        /// Marks the jaw as one the smile design was used on.
        /// </summary>
        private void StoreSmileDesignState()
        {
            _jaw.SmileDesignWasStartedOnce = true;
        }

        public bool HandleHotkey(object sender, Key key)
        {
            // Escape leaves a running registration or helper placement.
            if (key != Key.Escape)
                return false;
            // Outside a registration Escape is not taken, and false lets other handlers see it.
            if (_imageRegistationMode != RegistrationModes.Off)
            {
                CancelRegistration(true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Image files dropped on the main window are taken as photos: the first as the smile
        /// photo, a second as the retracted photo.
        /// </summary>
        public bool CanDropFiles(ref IList<FileInfo> loadableFiles, out IList<DragDropInfo> dragDropInfos, out bool allowMultipleSelection)
        {
            // Only picture files become drop infos; the ref list itself is left as it was. No
            // picture means the drop is refused.
            dragDropInfos = loadableFiles.Where(f => IsPictureFile(f.FullName)).Select(f => new DragDropInfo { FileInfo = f, DropTarget = typeof(SmileDesignView) }).ToList();
            allowMultipleSelection = true;
            return dragDropInfos.Count > 0;
        }

        public void DropFilesAs(IList<DragDropInfo> dragDropInfos)
        {
            DropFiles(dragDropInfos.Select(d => d.FileInfo).ToList());
        }

        public void DropFiles<T>(IList<T> loadableFiles)
        {
            foreach (T file in loadableFiles)
            {
                // Items may be FileInfo objects or path strings; anything else is skipped.
                string path = file is FileInfo fi ? fi.FullName : file as string;
                if (path == null || !IsPictureFile(path))
                    continue;
                // The image is put into the scene before it is queued; a load that yields null is
                // dropped in EnqueueImage.
                Image2DPart image = Image2DManager.AddImage2DToScene(_scene, _jaw, Image2DManager.LoadImage2DByFilename(_scene, path), true);
                EnqueueImage(image);
            }
            // One queued image is handled per call. With two photos dropped, the second waits
            // until the first registration ends and this runs again.
            ProcessEnqueuedImages();
        }

        private static bool IsPictureFile(string path)
        {
            return ExtensionManager.GetExtensionsForPictures().Contains(Path.GetExtension(path).ToLowerInvariant());
        }

        private void EnqueueImage(Image2DPart image)
        {
            if (image != null)
                _enqueuedImages.Enqueue(image);
        }

        /// <summary>
        /// Images that came in while a registration ran are registered one after the other once
        /// none runs: the smile photo slot is filled first, then the retracted one.
        /// </summary>
        private void ProcessEnqueuedImages()
        {
            // Nothing is taken while a registration runs, so two registrations never overlap.
            if (_imageRegistationMode != RegistrationModes.Off || _enqueuedImages.Count == 0)
                return;
            Image2DPart image = _enqueuedImages.Dequeue();
            // Once a smile photo exists, every further image takes the retracted path.
            if (_smileImage == null)
                AddImportedSmileImage(image, _scene, _jaw);
            else
                AddImportedRetractedImage(image, _scene, _jaw);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            // The flag is set before the teardown, so a second or re-entrant call returns at once.
            _disposed = true;
            // From a finalizer (disposing false) only the flag is set.
            if (!disposing)
                return;
            // The running registration is cancelled with the image reset, before the views it uses
            // are torn down.
            CancelRegistration(true);
            LeaveSideBySideViewPreview();
            RemoveSecondaryViewsFromMainWindow();
            ModelingTab_IntScrollEvents(false);
            ClearMeasurements();
            DeinitAdjustImage();
            _helperPlacementScheme?.Dispose();
            if (_scene != null)
            {
                _scene.OnMouseDownObject -= OnMouseDownObject;
                _scene.OnMouseUpObject -= OnMouseUpObject;
            }
            m_bridgeModelsProcessor.Dispose();
            m_toothLibraryProcessor.Dispose();
            m_UndoRedoInformation?.Dispose();
            // This drops the next and previous step handlers registered in the constructor, which
            // capture this view.
            Messenger.Default.Unregister(this);
            foreach (WizardStepInfo step in _wizardSteps.Values)
                step.Dispose();
            // This disposes the shared model, which its steps and the colour bar read.
            SmileDesignModel.Instance?.Dispose();
        }

        /// <summary>
        /// The preview light is the host's extra light of the preview tab; it is off once the view
        /// leaves.
        /// </summary>
        private void TurnOffPreviewLightIfOpen()
        {
            if (PreviewTab != null && PreviewTab.IsSelected)
                beforeAfterPopup.IsOpen = false;
        }

        #endregion

        #region images

        private void SetSmileImage(Image2DPart image)
        {
            // The old photo loses its tag, so at most one image is tagged as smile photo for the
            // constructor's lookup.
            _smileImage?.SetMeshData_Int("SmileDesign.ImageType", null);
            _smileImage = image;
            _smileImage?.SetMeshData_Int("SmileDesign.ImageType", (int)RegistrationModes.SmileImage);
            // true marks the smile photo; SetRetractedImage passes false.
            DetectionContext.NotifyRotationChanged(true);
            UpdateImageList();
        }

        private void SetRetractedImage(Image2DPart image)
        {
            _retractedImage?.SetMeshData_Int("SmileDesign.ImageType", null);
            _retractedImage = image;
            _retractedImage?.SetMeshData_Int("SmileDesign.ImageType", (int)RegistrationModes.Retracted);
            DetectionContext.NotifyRotationChanged(false);
            UpdateImageList();
        }

        private void UpdateImageList()
        {
            if (ImageList == null)
                return;
            // The selection is kept across the new item source; an item no longer listed ends up
            // unselected.
            object selected = ImageList.SelectedItem;
            ImageList.ItemsSource = SmileDesignUtils.GetJawImagesSmileDesignFirstThenRetractedThenAllOthers(_jaw);
            ImageList.SelectedItem = selected;
            // Checked only when the selected list item is the smile photo itself.
            SmileImageToggleButton.IsChecked = _smileImage != null && _smileImage == ImageList.SelectedItem;
        }

        /// <summary>
        /// A clipped image (the mouth cut out of the smile photo) is registered as its whole
        /// parent photo: the clipping is removed and the parent returned.
        /// </summary>
        private Image2DPart ResetImageIfClipped(Image2DPart image)
        {
            // An unclipped image, or null, comes back unchanged.
            if (image?.ParentImage == null)
                return image;
            Image2DPart parent = image.ParentImage;
            parent.ClippedParts.Remove(image);
            _jaw.AllParts.Remove(image);
            _scene.RemoveObject(image);
            // The parent is shown again, since it may be hidden while its clippings show the
            // clipping effect.
            parent.Visible = true;
            // Any role the clipping held passes to its parent.
            if (_smileImage == image)
                _smileImage = parent;
            if (_retractedImage == image)
                _retractedImage = parent;
            UpdateImageList();
            return parent;
        }

        /// <summary>
        /// Turns the photo by a quarter (or half) turn in its plane about its centre.
        /// </summary>
        private void RotateImageByType(Image2DPart image, System.Drawing.RotateFlipType type)
        {
            double angle;
            switch (type)
            {
                // Rotate90FlipNone is a clockwise turn in System.Drawing and maps to -π/2 about
                // the image normal; Rotate270 maps to +π/2. Flip types leave the image untouched.
                case System.Drawing.RotateFlipType.Rotate90FlipNone: angle = -Math.PI / 2; break;
                case System.Drawing.RotateFlipType.Rotate180FlipNone: angle = Math.PI; break;
                case System.Drawing.RotateFlipType.Rotate270FlipNone: angle = Math.PI / 2; break;
                default: return;
            }
            Vec3 center = image.MatrixToWorld * Vec3.Zero;
            Vec3 normal = image.MatrixToWorld.MultDirMatrix(Vec3.AxisZ);
            // The image is moved to the origin, turned, and moved back, so its world centre stays
            // put. For example, a centre at (10,0,0) is still at (10,0,0) afterwards.
            image.MatrixToWorld = image.MatrixToWorld * Matrix4.Translation(-center) * Matrix4.Rotation(normal, angle) * Matrix4.Translation(center);
            // The align-to-view matrix is refreshed to match the new placement.
            image.UpdateAlignImageToViewMatrix();
        }

        /// <summary>
        /// The clippings of the smile photo lie just in front of it.
        /// </summary>
        private void PlaceSmileImageClippings()
        {
            if (_smileImage == null)
                return;
            foreach (Image2DPart clipping in _smileImage.ClippedParts.OfType<Image2DPart>())
                SetImageDepth(clipping, SmileImageDepth + RegistrationImageDepthOffset * 0.1, false);
        }

        #endregion

        #region depths

        /// <summary>
        /// Takes the view depths of the parts' box; the images, markers and helpers are placed
        /// relative to them.
        /// </summary>
        private void CalculateBoundaries()
        {
            OBox3 box = GetPartsBox();
            // Without parts both depths are 0, which puts the registration image at 1, helpers at
            // 2 and the retracted image at -1.
            if (box == null || box.IsEmpty)
            {
                _partsViewMinZ = 0;
                _partsViewMaxZ = 0;
                return;
            }
            _partsViewMinZ = GetPartsViewMinZ(box);
            _partsViewMaxZ = GetPartsViewMaxZ(box);
        }

        private double RegistrationImageDepth => _partsViewMaxZ + RegistrationImageDepthOffset;

        /// <summary>
        /// Same depth as the registration image. For example, a max view depth of 12.5 gives 13.5,
        /// helpers 14.5, and a min of 3 puts the retracted image at 2.
        /// </summary>
        private double SmileImageDepth => _partsViewMaxZ + RegistrationImageDepthOffset;

        internal double HelperDepth => _partsViewMaxZ + HelperDepthOffset;

        private double RetractedImageDepth => _partsViewMinZ - RetractedImageDepthOffset;

        /// <summary>
        /// The point moved along the view axis to the given view depth; with keepInFront it is
        /// only moved when it lies behind that depth.
        /// </summary>
        internal Vec3 ProjectToViewDepth(Vec3 v, double depth, bool keepInFront)
        {
            Vec3 mapped = _scene.ViewMatrix * v;
            // With keepInFront a point already nearer the viewer stays. At depth 14.5, a point at
            // z 20 stays at 20, while one at 10 moves to 14.5.
            if (!keepInFront || mapped.z < depth)
                mapped.z = depth;
            // The view matrix is inverted on every call.
            return _scene.ViewMatrix.Inverse() * mapped;
        }

        /// <summary>
        /// Moves the image along the view axis so that its centre lies at the view depth.
        /// </summary>
        private void SetImageDepth(Image2DPart image, double depth, bool keepInFront = false)
        {
            if (image == null)
                return;
            Vec3 center = image.MatrixToWorld * Vec3.Zero;
            Vec3 moved = ProjectToViewDepth(center, depth, keepInFront);
            // Clippings get the same offset, so they keep their distance to the image.
            image.MatrixToWorld = image.MatrixToWorld * Matrix4.Translation(moved - center);
            foreach (ToothPart clipping in image.ClippedParts)
                clipping.MatrixToWorld = clipping.MatrixToWorld * Matrix4.Translation(moved - center);
        }

        private void SetMarkerObjectDepth(Marker marker, double depth, bool keepInFront)
        {
            if (marker == null)
                return;
            marker.Location = ProjectToViewDepth(marker.Location, depth, keepInFront);
        }

        #endregion

        #region view orientation

        private void StoreRegisteredOrientation()
        {
            // Only the rotation is kept; the translation comes from the view at the time it is
            // restored.
            _registeredOrientation = _scene.ViewMatrix.GetDirMatrix();
            _orientationRegistered = true;
            // Without any image the previous sync matrix is kept.
            _syncImageOrientationMatrix = (_registrationImage ?? CurrentImage())?.MatrixToWorld * _scene.ScreenMatrix ?? _syncImageOrientationMatrix;
            (_registrationImage ?? CurrentImage())?.SetMeshData_Matrix4("SmileDesign.RegisteredOrientation", _registeredOrientation);
        }

        private bool IsOrientationRegistered()
        {
            return _orientationRegistered;
        }

        /// <summary>
        /// Locks the view rotation, with turnToRegistered first back to the registered
        /// orientation.
        /// </summary>
        private void LockViewRotation(bool turnToRegistered = false)
        {
            if (turnToRegistered && _orientationRegistered)
                _scene.ViewMatrix = _registeredOrientation * Matrix4.Translation(_scene.ViewMatrix.GetRow3(3));
            _scene.ViewRotationByUserDisabled = true;
            // The check box is written only when it differs, so its handlers do not fire again;
            // null counts as different.
            if (LockViewOrientationCheckBox.IsChecked != true)
                LockViewOrientationCheckBox.IsChecked = true;
        }

        private void UnlockViewRotation()
        {
            _scene.ViewRotationByUserDisabled = false;
            if (LockViewOrientationCheckBox.IsChecked != false)
                LockViewOrientationCheckBox.IsChecked = false;
        }

        #endregion

        #region registration

        private void UpdateRegistrationControls()
        {
            bool registering = _imageRegistationMode != RegistrationModes.Off;
            RotateImageButtons.Visibility = registering ? Visibility.Visible : Visibility.Collapsed;
            // The manual alignment button is only ever hidden here, never shown.
            if (!registering || _usingAutoDetection)
                StartManualImageAlignmentButton.Visibility = Visibility.Collapsed;
            AdjustImageButton.IsEnabled = !registering;
            // During a registration only the image tab stays usable.
            Tabs.IsEnabled = !registering || ImageTab.IsSelected;
            // Points is tested as a flag before Clip, so any mode that includes Points shows the
            // points hint.
            if ((_imageRegistationMode & RegistrationModes.Points) != 0)
                HintText = "SmileDesignView.Hint.PointsRegistration";
            else if (_imageRegistationMode == RegistrationModes.Clip)
                HintText = "SmileDesignView.Hint.ClipImage";
            else if (registering)
                HintText = "SmileDesignView.Hint.AlignImageToView";
            else
                DisplayTabHint();
        }

        /// <summary>
        /// Stops a running registration: with resetImage the image gets the placement it had
        /// before.
        /// </summary>
        private void CancelRegistration(bool resetImage)
        {
            // With no registration running, nothing changes, so Escape and Dispose can call this
            // at any time.
            if (_imageRegistationMode == RegistrationModes.Off)
                return;
            CancelAdjustImageMode();
            CleanUpPointsRegistration();
            CleanUpRegistrationPoints();
            LeaveSideBySideViewRegistration();
            if (resetImage && _registrationImage != null)
            {
                _registrationImage.SetOpacity(1, true);
                PlaceImages();
            }
            // These are reset after the clean-up calls above, so those calls run while the mode
            // and image are still set.
            _imageRegistationMode = RegistrationModes.Off;
            _registrationImage = null;
            _forceManualRegistration = false;
            UpdateRegistrationControls();
        }

        /// <summary>
        /// Goes back one registration step: from the clip step to the alignment, else the
        /// registration is cancelled.
        /// </summary>
        private void BackRegistration()
        {
            Image2DPart image = _registrationImage;
            // Both are captured first, because CancelRegistration clears the image.
            RegistrationModes modes = _initialImageRegistationMode;
            CancelRegistration(true);
            // A restart happens only when the initial modes combined Clip with another step; a
            // clip-only registration is simply cancelled.
            if (image != null && _imageRegistationMode == RegistrationModes.Off && modes != RegistrationModes.Clip && (modes & RegistrationModes.Clip) != 0)
                BeginRegistration(image, modes);
        }

        private void BeginAlignImageToViewMode(Image2DPart image)
        {
            if (image == null)
                return;
            // The view is unlocked so the user can turn it to match the photo.
            UnlockViewRotation();
            AlignImageToView(_scene, image, AlignImageToViewZ.InfrontOfVisible);
            // At 0.6 opacity the parts behind the photo stay visible while aligning.
            image.SetOpacity(0.6);
        }

        private void ApplyAlignImageToViewMode()
        {
            if (_registrationImage == null)
                return;
            _registrationImage.UpdateAlignImageToViewMatrix();
            StoreRegisteredOrientation();
            LockViewRotation();
            _registrationImage.SetOpacity(1);
            // Only the ViewAligned flag is cleared; other requested steps remain.
            _imageRegistationMode &= ~RegistrationModes.ViewAligned;
        }

        private void BeginClipImageMode(Image2DPart image)
        {
            if (image == null)
                return;
            _imageRegistationMode = RegistrationModes.Clip;
            image.SetOpacity(1);
            UpdateRegistrationControls();
        }

        /// <summary>
        /// The clip needs a lip curve to cut the mouth out along; without one the clip step
        /// stays open.
        /// </summary>
        private bool ApplyClipMode()
        {
            // Without a registration image the clip step counts as done.
            if (_registrationImage == null)
                return true;
            if (_lipCurve == null)
                return false;
            _registrationImage.SetMeshData_Int("SmileDesign.ClippedByLipCurve", 1);
            return true;
        }

        private void EnterRegistrationSideBySideView(Image2DPart image)
        {
            if (image == null || _mainwindow == null)
                return;
            _sideBySideViewRegistration = ViewManager.EnterSideBySideView(_mainwindow, _scene, _jaw, "RegistrationImage", "SecondaryViewBorder");
            // Nothing is hooked when the side-by-side view could not be entered.
            if (_sideBySideViewRegistration == null)
                return;
            Image2DPart shown = new Image2DPart(_sideBySideViewRegistration.SceneSecondary, image);
            _sideBySideViewRegistration.AddObjectManualCreatedSecondary(image, shown);
            _sideBySideViewRegistration.SceneSecondary.OnMouseDownObject += OnMouseDownObjectRegistration;
        }

        private void LeaveSideBySideViewRegistration()
        {
            if (_sideBySideViewRegistration == null)
                return;
            // The handler is removed before the view is left, so its scene no longer calls back.
            _sideBySideViewRegistration.SceneSecondary.OnMouseDownObject -= OnMouseDownObjectRegistration;
            ViewManager.LeaveSideBySideView(_mainwindow, _sideBySideViewRegistration);
            _sideBySideViewRegistration = null;
        }

        private bool CheckIfAdjustLipCurveButtonShouldBeActive()
        {
            return _lipCurve != null && (_smileImage?.AlignedToGeometry ?? false);
        }

        #endregion

        #region objects of interest

        private static readonly ToothPartType[] PartTypesOfInterest =
        {
            ToothPartType.Waxup, ToothPartType.ToothLibraryModel, ToothPartType.Crown
        };

        private List<ToothPartType> GetPartTypesOfInterest()
        {
            // This returns a copy, so callers may change it without touching the shared array.
            return PartTypesOfInterest.ToList();
        }

        private List<ToothPart> GetObjectsOfInterest()
        {
            return _jaw.AllParts.Where(tp => PartTypesOfInterest.Contains(tp.PartType)).ToList();
        }

        private List<ToothPart> GetSecondaryViewObjectsOfInterest()
        {
            return GetObjectsOfInterest().Where(tp => tp.Visible).ToList();
        }

        /// <summary>
        /// The parts a placement (bridge models or library) processor has changed.
        /// </summary>
        private List<ToothPart> GetObjectsOfInterestModifiedByCorrectPlacementProcessor()
        {
            return GetObjectsOfInterest().Where(tp => tp.GetProcessorsUsed(typeof(BridgeModelsProcessor)) || tp.GetProcessorsUsed(typeof(ToothLibraryProcessor))).ToList();
        }

        private Vec3 GetCenterOfInterest(List<ToothPart> parts)
        {
            // Null means all objects of interest, with photos left out. The centre is the mean of
            // part origins, not of their boxes; origins at (0,0,0) and (10,0,0) give (5,0,0). With
            // no parts the result is Vec3.Zero.
            var parts3 = (parts ?? GetObjectsOfInterest()).Where(tp => !(tp is Image2DPart)).ToList();
            if (parts3.Count == 0)
                return Vec3.Zero;
            Vec3 sum = Vec3.Zero;
            foreach (ToothPart tp in parts3)
                sum += tp.MatrixToWorld * Vec3.Zero;
            return sum / parts3.Count;
        }

        private ABox3 GetBoxOfInterest(List<ToothPart> parts)
        {
            // The box is symmetric about the centre of interest, so it can exceed the tight
            // bounds. Parts spanning x 0 to 10 with centre 2 give a half width of 8, so x runs
            // from -6 to 10.
            OBox3 box = GetBoxOfInterest(GetCenterOfInterest(parts), parts ?? GetObjectsOfInterest());
            Vec3 min = new Vec3(double.MaxValue, double.MaxValue, double.MaxValue);
            Vec3 max = new Vec3(double.MinValue, double.MinValue, double.MinValue);
            foreach (Vec3 c in box.Corners)
            {
                min = new Vec3(Math.Min(min.x, c.x), Math.Min(min.y, c.y), Math.Min(min.z, c.z));
                max = new Vec3(Math.Max(max.x, c.x), Math.Max(max.y, c.y), Math.Max(max.z, c.z));
            }
            return new ABox3(min, max);
        }

        /// <summary>
        /// The box of the parts' world boxes (photos left out), centred on the centre of interest.
        /// </summary>
        private OBox3 GetBoxOfInterest(Vec3 center, List<ToothPart> parts)
        {
            List<Vec3> points = new List<Vec3>();
            foreach (ToothPart tp in parts.Where(tp => !(tp is Image2DPart)))
                points.AddRange(new OBox3(tp.BoundingBoxLocal.Center, Vec3.AxisX * tp.BoundingBoxLocal.Extends.x, Vec3.AxisY * tp.BoundingBoxLocal.Extends.y, Vec3.AxisZ * tp.BoundingBoxLocal.Extends.z).Corners.Select(c => tp.MatrixToWorld * c));
            if (points.Count == 0)
                return OBox3.EmptyBox;
            Vec3 half = Vec3.Zero;
            foreach (Vec3 p in points)
                half = new Vec3(Math.Max(half.x, Math.Abs(p.x - center.x)), Math.Max(half.y, Math.Abs(p.y - center.y)), Math.Max(half.z, Math.Abs(p.z - center.z)));
            return new OBox3(center, Vec3.AxisX * half.x, Vec3.AxisY * half.y, Vec3.AxisZ * half.z);
        }

        #endregion

        #region helpers

        internal bool IsMouthPresent()
        {
            // With neither a lip curve nor a placement scheme this is false, since the null
            // comparison with false fails.
            return _lipCurve != null || _helperPlacementScheme?.GetReferencePoint("Mouth").isNaN == false;
        }

        /// <summary>
        /// The centre of the mouth: the lip curve's centre, else the mean of the registered mouth
        /// corners, else the centre of the parts.
        /// </summary>
        internal Vec3 GetMouthPosition()
        {
            if (_lipCurve != null)
                return _lipCurve.CenterControlLocation();
            // A missing scheme counts as an unregistered corner.
            Vec3 left = _helperPlacementScheme?.GetReferencePoint("Left Mouth Corner") ?? Vec3.NaN;
            Vec3 right = _helperPlacementScheme?.GetReferencePoint("Right Mouth Corner") ?? Vec3.NaN;
            if (!left.isNaN && !right.isNaN)
                return (left + right) / 2;
            return GetCenterOfInterest(null);
        }

        internal ProportionGuide GetProportionGuide()
        {
            // The guide selected in the list wins over the one taken from the placed helper.
            return ProportionGuideSelection.SelectedItem as ProportionGuide ?? _proportionGuide;
        }

        internal Matrix4 GetHelperOrientation()
        {
            return _orientation;
        }

        /// <summary>
        /// The width and height of the smile the curves are drawn with: from the lip curve, else
        /// from the upper or lower teeth of interest in the view's plane.
        /// </summary>
        internal Vec3 GetSmileDimensions(bool upper)
        {
            if (_lipCurve != null)
                return new Vec3(_lipCurve.Width, upper ? -_lipCurve.Height : _lipCurve.Height, 0);
            var parts = GetObjectsOfInterest().Where(tp => tp.Tooth != null && tp.Tooth.IsUpper == upper).ToList();
            if (parts.Count == 0)
                return Vec3.Zero;
            ABox3 box = GetBoxOfInterest(parts);
            Vec3 size = box.Max - box.Min;
            // Projections of the box diagonal are used. For example, a size of (10,8,2) with right
            // along x and up along y gives (10,8,0).
            return new Vec3(Math.Abs(size.Dot(_scene.ViewAxisRight)), Math.Abs(size.Dot(_scene.ViewAxisUp)), 0);
        }

        internal void AddHelper(Helper helper)
        {
            if (helper == null)
                return;
            // A helper already in the jaw is not added twice.
            if (!_jaw.AllParts.Contains(helper))
                _jaw.AllParts.Add(helper);
            // Only a curve named exactly "LipCurve" becomes the lip curve, and only while none is
            // set.
            if (helper is HelperCurve curve && _lipCurve == null && helper.Name == "LipCurve")
                _lipCurve = curve;
            UpdateTeethOutlineColor();
        }

        internal void DeleteHelper(Helper helper)
        {
            if (helper == null)
                return;
            // With the lip curve gone, the mouth position and smile sizes fall back to the
            // placement points or the parts, and the clip step stays open.
            if (helper == _lipCurve)
                _lipCurve = null;
            _jaw.AllParts.Remove(helper);
            _scene.RemoveObject(helper);
        }

        private void ModifyHelpersEnable(bool enable)
        {
            foreach (Helper helper in Helpers)
                helper.Editable = enable;
            HelperButtonsPanel.IsEnabled = enable;
        }

        private void DisableAllEditModes()
        {
            addHorizontal.IsChecked = false;
            addVertical.IsChecked = false;
            addFree.IsChecked = false;
            proportionGuide.IsChecked = false;
            showMeasurement.IsChecked = false;
            ClearMeasurements();
        }

        private void backButtonHelperClicked(object sender, RoutedEventArgs e)
        {
            ImageTab.IsSelected = true;
        }

        private void nextButtonImageClicked(object sender, RoutedEventArgs e)
        {
            HelperTab.IsSelected = true;
        }

        private void UpdateTeethOutlineColor()
        {
            System.Drawing.Color outline = ColorParams.GetColor("SmileDesign.TeethOutline");
            foreach (ToothPart tp in GetObjectsOfInterest())
                tp.ColorDiffuse = outline;
        }

        #endregion

        #region measurements

        private void ClearMeasurements()
        {
            foreach (ToothPart tp in _measuredParts)
                tp.SetMeshData_String("SmileDesign.Measurement", null);
            _measuredParts.Clear();
        }

        private void UpdateMeasurements()
        {
            // A copy is needed because ClearMeasurements empties _measuredParts, which MeasurePart
            // then refills.
            List<ToothPart> measured = _measuredParts.ToList();
            ClearMeasurements();
            measured.ForEach(MeasurePart);
        }

        /// <summary>
        /// The width and height of the part in the view's plane, in mm, kept on the part.
        /// </summary>
        private void MeasurePart(ToothPart tp)
        {
            if (tp == null)
                return;
            ABox3 box = GetBoxOfInterest(new List<ToothPart> { tp });
            Vec3 size = box.Max - box.Min;
            double width = Math.Abs(size.Dot(_scene.ViewAxisRight));
            double height = Math.Abs(size.Dot(_scene.ViewAxisUp));
            // The number formats follow the current culture; a width of 8.46 and a height of 10
            // give "8.5 x 10.0" under a culture that uses a decimal point.
            tp.SetMeshData_String("SmileDesign.Measurement", width.ToString("0.0") + " x " + height.ToString("0.0"));
            _measuredParts.Add(tp);
        }

        #endregion

        #region modeling

        private void BeginModeling()
        {
            // The previous undo information is disposed before it is replaced.
            m_UndoRedoInformation?.Dispose();
            m_UndoRedoInformation = new UndoRedoControlInformation();
            foreach (ToothPart tp in GetObjectsOfInterest())
                m_UndoRedoInformation.AddPart(tp, true);
            StoreAdditionalBackup();
        }

        private void EndModeling()
        {
            ClearToothpartPicking();
            RemoveEditFrames();
            ClearMeasurements();
        }

        private void ActivateBasicPlacement(List<ToothPart> parts)
        {
            foreach (ToothPart tp in parts)
                tp.FreeformingAllowed = true;
        }

        private void InitToothpartPicking()
        {
            foreach (ToothPart tp in GetObjectsOfInterest())
            {
                tp.IsMouseCollider = MouseColliderState.Enabled;
                // ClearToothpartPicking turns off exactly the parts collected here.
                _pickableParts.Add(tp);
            }
        }

        private void ClearToothpartPicking()
        {
            foreach (ToothPart tp in _pickableParts)
                tp.IsMouseCollider = MouseColliderState.Disabled;
            _pickableParts.Clear();
        }

        private void RemoveEditFrames()
        {
            foreach (ToothPart tp in GetObjectsOfInterest())
                tp.FreeformingAllowed = false;
        }

        private bool PreplacedBridgePresent()
        {
            return m_bridgeModelsProcessor.ApplicableTeeth.Any(t => m_bridgeModelsProcessor.GetBridgeToothModel(t) != null);
        }

        /// <summary>
        /// The library is taken from the proportion guide the user placed; without one nothing is
        /// changed.
        /// </summary>
        private bool UpdateToothLibraryFromProportionGuide()
        {
            HelperProportionGuide guide = Helpers.OfType<HelperProportionGuide>().FirstOrDefault();
            if (guide?.ProportionGuide == null)
                return false;
            _proportionGuide = guide.ProportionGuide;
            return true;
        }

        private void UpdateToothModelLibraryFromSelection()
        {
            if (ModelLibrarySelection.SelectedItem is ToothLibrary library)
            {
                foreach (ToothPart tp in GetObjectsOfInterest())
                    tp.SetMeshData_String("SmileDesign.ToothLibrary", library.ToString());
            }
        }

        private void AddToothPartToSmileDesignHandlerAndSecondaryViews(ToothPart tp)
        {
            // This does nothing until the secondary views exist; a part already copied into a view
            // is skipped.
            if (_secondaryViews == null)
                return;
            foreach (SecondarySceneViewControl view in _secondaryViews)
            {
                if (view == null || view.GetSecondary(tp) != null)
                    continue;
                ToothPart copy = new ToothPart(tp.PartType, view.SceneSecondary) { MatrixToWorld = tp.MatrixToWorld };
                view.SceneSecondary.AddObject(copy);
                view.AddObjectManualCreatedSecondary(tp, copy);
                // Copies map back to their originals; the map is cleared with the views.
                _sharedToothPartParentMap[copy] = tp;
            }
        }

        #endregion

        #region secondary views

        private void AddViewsToMainWindow()
        {
            // The three views are created only once.
            if (_secondaryViews != null || _mainwindow == null)
                return;
            _secondaryViews = new SecondarySceneViewControl[3];
            for (int i = 0; i < _secondaryViews.Length; i++)
            {
                _secondaryViews[i] = new SecondarySceneViewControl(_scene, _jaw, false);
                _secondaryViews[i].SceneSecondary.ViewMatrix = GetSecondaryViewResetOrientation(i);
                _secondaryViews[i].SceneSecondary.OnMouseDownObject += OnMouseDownObjectSecondary;
            }
            foreach (ToothPart tp in GetSecondaryViewObjectsOfInterest())
                AddToothPartToSmileDesignHandlerAndSecondaryViews(tp);
        }

        private void RemoveSecondaryViewsFromMainWindow()
        {
            if (_secondaryViews == null)
                return;
            foreach (SecondarySceneViewControl view in _secondaryViews)
            {
                view.SceneSecondary.OnMouseDownObject -= OnMouseDownObjectSecondary;
                _secondaryViewOutlineState.Remove(view.SceneSecondary);
                view.Dispose();
            }
            _sharedToothPartParentMap.Clear();
            _secondaryViews = null;
        }

        private void UpdateSecondaryViewsViewerGridSettings(ScaleSettings settings)
        {
            if (_sideBySideViewPreview != null)
                _sideBySideViewPreview.SceneSecondary.ScaleSettings = settings;
            if (_secondaryViews == null)
                return;
            foreach (SecondarySceneViewControl view in _secondaryViews)
                view.SceneSecondary.ScaleSettings = settings;
        }

        private void UpdateBeforeAfterClipping()
        {
            if (_smileImage == null)
                return;
            // The smile photo is hidden only while the clipping effect is on and it has clippings.
            _smileImage.Visible = !IsClippingEffectActive || _smileImage.ClippedParts.Count == 0;
            _scene.EnforceDrawSoon();
        }

        private void OnMouseMovedOverObjectInScene(Scene scene, ViewerMouseEventArgs args)
        {
            // While a colour is picked, the hint tells what a click takes.
            if (args?.ViewerObject is ToothPart && (ToothColorPickerBase.IsChecked == true || ToothColorPickerHighlight.IsChecked == true || standardColorPipette.IsChecked == true))
                HintText = "SmileDesignView.Hint.PickColor";
        }

        #endregion

        #region colours

        /// <summary>
        /// Per channel (alpha, red, green, blue) the first colour less the second, down to 0.
        /// </summary>
        internal static int ArgbDifference(int argb1, int argb2)
        {
            int result = 0;
            for (int shift = 0; shift < 32; shift += 8)
            {
                // The & 0xff masks out the sign bits that >> carries in for negative ARGB values.
                int c1 = (argb1 >> shift) & 0xff;
                int c2 = (argb2 >> shift) & 0xff;
                // For example, 0xFF8040C0 less 0xFF9030A0 gives 0x00001020: alpha and red floor at
                // 0, green gives 0x10 and blue gives 0x20.
                result |= Math.Max(0, c1 - c2) << shift;
            }
            return result;
        }

        internal static System.Drawing.Color ColorFromArgb(int argb)
        {
            return System.Drawing.Color.FromArgb(argb);
        }

        /// <summary>
        /// The colour's brightness scaled by the standard colour slider (1: unchanged), each
        /// channel capped at 255.
        /// </summary>
        private System.Windows.Media.Color colStandardSliderAdjustColor(System.Windows.Media.Color c)
        {
            return AdjustBrightness(c, colStandardSlider.Value);
        }

        internal static System.Windows.Media.Color AdjustBrightness(System.Windows.Media.Color c, double factor)
        {
            // Alpha is kept. With factor 1.2, 100 becomes 120 and 230 becomes 255 instead of 276.
            byte Scale(byte v) => (byte)Math.Max(0, Math.Min(255, Math.Round(v * factor)));
            return System.Windows.Media.Color.FromArgb(c.A, Scale(c.R), Scale(c.G), Scale(c.B));
        }

        /// <summary>
        /// The standard colour (the pipette's, else the palette's) adjusted by the slider becomes
        /// the preview's base colour.
        /// </summary>
        private void colStandardSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The pipette colour wins over the palette colour.
            System.Windows.Media.Color? standard = _standardColorFromPipette ?? _standardColorFromPalette;
            if (standard == null || _smileColors == null)
                return;
            System.Windows.Media.Color adjusted = colStandardSliderAdjustColor(standard.Value);
            // Stored opaque; the alpha is dropped.
            _smileColors["SmileDesignPickedToothColorBase"] = System.Drawing.Color.FromArgb(adjusted.R, adjusted.G, adjusted.B);
            UpdatePickedToothColorDifference();
            UpdatePickerColors();
            EnforceDrawNowForAll();
        }

        private void standardColorPickerForPipetteSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (standardColorPickerForPipette.SelectedItem is System.Windows.Media.SolidColorBrush brush)
            {
                _standardColorFromPalette = brush.Color;
                _smileColors["StandardColorFromPalette"] = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
                // This reruns the slider path so the new palette colour takes effect at once; the
                // null args are not read there.
                colStandardSliderChanged(null, null);
            }
        }

        /// <summary>
        /// The colour of the photo or part under the mouse, read from the scene's last drawn image;
        /// null when nothing was drawn under it.
        /// </summary>
        private System.Drawing.Color? GetColorAtMouseLocation(Scene scene)
        {
            return scene?.GetColorAtScreenPosition(scene.GetMousePositionInScreenCoordinates());
        }

        /// <summary>
        /// Takes the colour under the click as the named picked tooth colour.
        /// </summary>
        private bool OnMouseDownObjectToothColorPick(Scene scene, ViewerMouseEventArgs args, string colorName)
        {
            if (args == null)
                return false;
            System.Drawing.Color? c = GetColorAtMouseLocation(scene);
            if (c == null)
                return false;
            // Stored opaque. Marking the event handled keeps the click from also selecting or
            // moving a part.
            _smileColors[colorName] = System.Drawing.Color.FromArgb(c.Value.R, c.Value.G, c.Value.B);
            args.IgnoreFurtherEvents = true;
            return true;
        }

        private void BaseHSL_ColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            BaseChanged(sender, e.NewValue);
        }

        private void HighlightHSL_ColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            HighlightChanged(sender, e.NewValue);
        }

        private void imageColorSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The smile photo is tinted when present, else the retracted one.
            Image2DPart image = _smileImage ?? _retractedImage;
            if (image == null)
                return;
            image.Tint = new Vec3(e.NewValue, e.NewValue, e.NewValue);
            _scene.EnforceDrawSoon();
        }

        #endregion

        #region visual setups

        /// <summary>
        /// Meta entries of the smile design setups: which photo, helpers and lip curve show.
        /// </summary>
        private void VisualSetupMetaInterpreter(string meta, Scene scene, Jaw jaw)
        {
            switch (meta)
            {
                // Unknown meta entries are ignored, and a missing photo or lip curve is skipped.
                case "ShowSmileImage": if (_smileImage != null) _smileImage.Visible = true; break;
                case "HideSmileImage": if (_smileImage != null) _smileImage.Visible = false; break;
                case "ShowRetractedImage": if (_retractedImage != null) _retractedImage.Visible = true; break;
                case "HideRetractedImage": if (_retractedImage != null) _retractedImage.Visible = false; break;
                case "ShowHelpers": Helpers.ForEach(h => h.Visible = true); break;
                case "HideHelpers": Helpers.ForEach(h => h.Visible = false); break;
                case "ShowLipCurve": if (_lipCurve != null) _lipCurve.Visible = true; break;
                case "HideLipCurve": if (_lipCurve != null) _lipCurve.Visible = false; break;
            }
        }

        private void VisualSetupSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Checking the source keeps selection changes routed up from other selectors from
            // committing a setup.
            if (e.Source is ComboBox box && box.SelectedItem is DentalData.SmileDesign.VisualSetupLibrary.VisualSetup setup)
                setup.commit(_scene, _jaw, VisualSetupMetaInterpreter);
        }

        #endregion
    }
}
