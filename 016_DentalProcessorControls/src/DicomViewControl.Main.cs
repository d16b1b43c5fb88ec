using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DentalBaseDotNet;
using static DentalBaseDotNet.VoxelationObject;
using DentalData;
using DentalProcessors.Helpers;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using DentalProcessorControls.Helpers;
using DentalProcessorControls.Utility.Scheduler;

namespace DentalProcessorControls
{
    /// <summary>
    /// The rest of DicomViewControl that none of its files holds: the XAML-generated fields and InitializeComponent (its
    /// Connect is in DicomViewControl.xaml.cs), the constructor, the state the other rests use and the handlers the
    /// layout wires.
    /// </summary>
    public partial class DicomViewControl
    {
        /// <summary>
        /// These fields are set when InitializeComponent loads the layout and are null until then.
        /// </summary>
        internal DicomViewControl @this;
        internal System.Windows.Controls.ContentControl gridCompactMode;
        internal System.Windows.Controls.Label notMedicalDeviceWarning;
        internal System.Windows.Controls.TabControl tbControl;
        internal System.Windows.Controls.TabItem tabData;
        internal System.Windows.Controls.TreeView dicomTree;
        internal System.Windows.Controls.ItemsControl dicomInfoBox;
        internal System.Windows.Controls.Button bSelectDicomData;
        internal System.Windows.Controls.Button bLoadDicomData;
        internal System.Windows.Controls.Button bUnloadDicomData;
        internal System.Windows.Controls.StackPanel spProgress;
        internal DentalGUIHelper.ExostyleProgressBar progressBarLoad;
        internal System.Windows.Controls.Button bCancelDataVis;
        internal System.Windows.Controls.TabItem tiView;
        internal System.Windows.Controls.Primitives.UniformGrid ModeButtonsGrid;
        internal System.Windows.Controls.RadioButton VisualizationToggleButton_Iso;
        internal System.Windows.Controls.RadioButton VisualizationToggleButton_XRay;
        internal System.Windows.Controls.RadioButton VisualizationToggleButton_Media;
        internal System.Windows.Controls.RadioButton VisualizationToggleButton_MediaCustom;
        internal System.Windows.Controls.RadioButton VisualizationToggleButton_Solid;
        internal System.Windows.Controls.RadioButton VisualizationToggleButton_SolidFalseColor;
        internal System.Windows.Controls.ContentControl gridNormalMode;
        internal System.Windows.Controls.StackPanel spSettingsXRay;
        internal DentalGUIHelper.ValueSlider vsXRayBlacklevel;
        internal System.Windows.Controls.Expander XRayOptionsExpander;
        internal DentalGUIHelper.ValueSlider vsXRayDensity;
        internal System.Windows.Controls.StackPanel spSettingsIsosurfaces;
        internal DentalGUIHelper.ValueSlider vsIsoInnerThreshold;
        internal System.Windows.Controls.DockPanel SetDensityReferencesDockPanel;
        internal System.Windows.Controls.StackPanel IsoSetSliderToTissueReferenceStackPanel;
        internal System.Windows.Controls.MenuItem MenuItemSetReferenceForTissue;
        internal DentalGUIHelper.IconAndTextButton isoSliderToTissueButton;
        internal System.Windows.Controls.StackPanel IsoSetSliderToBoneReferenceStackPanel;
        internal System.Windows.Controls.MenuItem MenuItemSetReferenceForBone;
        internal DentalGUIHelper.IconAndTextButton isoSliderToBoneButton;
        internal System.Windows.Controls.StackPanel IsoSetSliderToToothReferenceStackPanel;
        internal System.Windows.Controls.MenuItem MenuItemSetReferenceForTooth;
        internal DentalGUIHelper.IconAndTextButton isoSliderToToothButton;
        internal System.Windows.Controls.Primitives.ToggleButton addSecondThresholdButton;
        internal DentalGUIHelper.ValueSlider vsIsoOuterThreshold;
        internal DentalGUIHelper.ValueSlider vsIsoOuterTransparency;
        internal System.Windows.Controls.StackPanel spSettingsMedia;
        internal DentalGUIHelper.ValueSlider vsMediaThreshold;
        internal DentalGUIHelper.ValueSlider vsMediaDenseThreshold;
        internal DentalGUIHelper.ValueSlider vsMediaScale;
        internal DentalGUIHelper.ValueSlider vsMediaExponent;
        internal DentalGUIHelper.ValueSlider vsMediaDensity;
        internal System.Windows.Controls.StackPanel spSettingsSolid;
        internal System.Windows.Controls.CheckBox cbActivateHighlighting;
        internal System.Windows.Controls.CheckBox cbActivateNearestMode;
        internal DentalGUIHelper.ValueSlider vsSolidHighlightValue;
        internal DentalGUIHelper.ValueSlider vsSolidHighlightWidth;
        internal System.Windows.Controls.StackPanel spSettingsMediaCustom;
        internal DentalGUIHelper.ValueSlider vsMediaCustomThreshold;
        internal System.Windows.Controls.StackPanel MediaCustomDefinitionHintStackPanel;
        internal DentalGUIHelper.ValueSlider vsMediaCustomOpacity;
        internal System.Windows.Controls.ComboBox MediaCustomTextureComboBox;
        internal System.Windows.Controls.StackPanel spSettingsSolidFalseColor;
        internal DentalGUIHelper.ValueSlider vsSolidFalseColorGradientContrast;
        internal System.Windows.Controls.Expander OptionsExpander;
        internal DentalGUIHelper.RangeSlider rsCurrentWindow;
        internal DentalGUIHelper.ValueSlider vsBrightness;
        internal DentalGUIHelper.ValueSlider vsContrast;
        internal System.Windows.Controls.CheckBox cbStippleAlpha;
        internal System.Windows.Controls.CheckBox cbPreviewChanges;
        internal System.Windows.Controls.Button bSaveSeries;
        internal System.Windows.Controls.Expander RegistrationExpander;
        internal System.Windows.Controls.TextBox registrationMatrixText;
        internal System.Windows.Controls.CheckBox registrationIsInverse;
        internal DentalGUIHelper.ImageAndTextButton buttonRegistrationReset;
        internal System.Windows.Controls.Button buttonRegistrationOk;
        internal System.Windows.Controls.Expander ClipExpander;
        internal DentalGUIHelper.RangeSlider rsClipPlaneX;
        internal DentalGUIHelper.RangeSlider rsClipPlaneY;
        internal DentalGUIHelper.RangeSlider rsClipPlaneZ;
        internal System.Windows.Controls.TabItem tabSurfaceGeneration;
        internal System.Windows.Controls.GroupBox SurfaceTypeSelection;
        internal System.Windows.Controls.ListBoxItem radioGenerateFaceSurface;
        internal System.Windows.Controls.ListBoxItem radioGenerateGingivaSurface;
        internal System.Windows.Controls.ListBoxItem radioGenerateTeethSurface;
        internal System.Windows.Controls.ListBoxItem radioGenerateBoneSurface;
        internal System.Windows.Controls.Button buttonGenerateSurface;
        internal DentalHelperLib.AsyncAwaitHelperControl asyncAwaitHelperGenerateSurface;
        internal System.Windows.Controls.GroupBox panelLastSurface;
        internal System.Windows.Controls.Button buttonDeleteSurface;
        internal System.Windows.Controls.Button buttonFlipSurface;
        internal System.Windows.Controls.Button buttonToggleLookThroughSurface;
        internal System.Windows.Controls.TabItem tabAutoRegistrationToMesh;
        internal System.Windows.Controls.ListBoxItem registrationDebug_jawSelected;
        internal System.Windows.Controls.ListBoxItem registrationDebug_antagonistSelected;
        internal System.Windows.Controls.Button registrationDebug_run_lean;
        internal System.Windows.Controls.Button registrationDebug_run;
        internal System.Windows.Controls.Button registrationDebug_transform;
        internal DentalGUIHelper.ValueSlider registrationDebug_solutionsSlider;
        internal System.Windows.Controls.TextBox registrationDebug_LogMsgBox;
        internal System.Windows.Controls.Primitives.ToggleButton registrationDebug_analyze;
        internal System.Windows.Controls.Primitives.ToggleButton registrationDebug_showTrafoSpace;
        internal System.Windows.Controls.Primitives.ToggleButton registrationDebug_changeTrafoSpaceColor;
        internal System.Windows.Controls.Primitives.ToggleButton registrationDebug_showClusterTrajectories;
        internal DentalGUIHelper.ValueSlider registrationDebug_scanTrisSlider;
        internal DentalGUIHelper.ValueSlider registrationDebug_dicomTrisSlider;
        internal System.Windows.Controls.Button registrationDebug_applyCurrentTransformation;

        /// <summary>
        /// Keeps InitializeComponent from loading the layout a second time.
        /// </summary>
        private bool _contentLoaded;

        // Below this much video memory (1 GiB) the media modes ask before they are switched on.
        private readonly uint _minimumMediaGraphicMemory = 1024u * 1024u * 1024u;

        private bool _mediaGraphicMemoryWarningShown;

        private readonly DicomDataProvider _dicomDataProvider = new DicomDataProvider();

        private readonly DicomBrightnessContrastHelper _dicomBrightnessContrastHelper = new DicomBrightnessContrastHelper();

        /// <summary>
        /// Surfaces extracted here, oldest first.
        /// </summary>
        private List<ToothPart> _extractedDICOMParts = new List<ToothPart>();

        // Display name of each transfer function texture of the media custom mode, with its file.
        private readonly Dictionary<string, FileInfo> _functionDictionary = new Dictionary<string, FileInfo>();

        /// <summary>
        /// Tree text blocks passed to dgn on every change of IsIncognitoModeActive.
        /// </summary>
        private List<TextBlock> _treeTextBlocksToHideInIncognitoMode = new List<TextBlock>();

        private readonly List<RadioButton> visualizationModeButtons = new List<RadioButton>();

        private DicomPatient _selectedPatient;

        /// <summary>
        /// Each finished scan replaces this with a list of at most one entry.
        /// </summary>
        private List<DicomInfo> _dicomInfos = new List<DicomInfo>();

        private bool _isIncognitoModeActive;

        /// <summary>
        /// While true, the window, brightness, contrast and clip handlers return at once; code sets
        /// it around its own slider updates so they do not write back.
        /// </summary>
        private bool ignore_slider_changed_events;

        public event PropertyChangedEventHandler PropertyChanged;

        public DicomViewControl()
        {
            // InitializeComponent comes first; the named fields are null until it has loaded the
            // layout.
            InitializeComponent();
            PopulateVisualizationModeButtonList();
            PopulateTextureComboBox();
            // The handler is on a static event, so the scheduler keeps this control alive until
            // Dispose unsubscribes.
            ScanForDicomDataTaskScheduler.TaskFinished += OnScanForDicomDataTaskFinished;
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DentalProcessorControls;component/src/dicomviewcontrol.xaml", UriKind.Relative));
        }

        /// <summary>
        /// The scene whose jaw holds the DICOM head scans; set by the window that shows the viewer.
        /// </summary>
        public Scene Scene { get; set; }

        public Jaw Jaw => Scene?.Jaw;

        /// <summary>
        /// Without a jaw a new empty list is returned on each call, so adding to it has no effect.
        /// </summary>
        public List<DicomScan> AllDicomScans => Jaw != null ? Jaw.DicomHeadScans : new List<DicomScan>();

        /// <summary>
        /// Resolved from the dependency locator when the control is built; the setter allows
        /// another service.
        /// </summary>
        internal IDicomDisplaySettingsService DicomDisplaySettingsService { get; set; } = DentalConfig.Ioc.DependencyLocator.GetDependency<IDicomDisplaySettingsService>();

        /// <summary>
        /// Looked up on every access, for the jaw of the current scene.
        /// </summary>
        public IDicomDisplaySettingsModel DicomDisplaySettingsModel => DicomDisplaySettingsService.GetOrCreateDicomDisplaySettingsModel(Jaw);

        public DicomDataSettings DicomDataSettings { get; set; }

        /// <summary>
        /// Series UIDs the project asks for; the first one is preselected in the tree.
        /// </summary>
        public List<string> RestrictToDICOMSeriesUIDs { get; set; } = new List<string>();

        public DicomSeries CurrentSelectedSeriesForPatientHeadScan { get; set; }

        public ObservableCollection<DicomInformationItem> DicomInformation { get; } = new ObservableCollection<DicomInformationItem>();

        public VisualizationMode CurrentMode { get; private set; } = VisualizationMode.ISO;

        public bool IsDicomDataLoadingInPending { get; private set; }

        // Surfaces are generated at the isosurface threshold, so only in the isosurface modes and with data loaded.
        public bool IsTabSurfaceGenerationEnabled => AllDicomScans.Count > 0 && (CurrentMode == VisualizationMode.ISO || CurrentMode == VisualizationMode.ISO_OUTER);

        /// <summary>
        /// Folder of the transfer function textures (*.png) of the media custom mode.
        /// </summary>
        public string TexturePath { get; set; }

        public List<DicomScan.Window> WindowList { get; } = new List<DicomScan.Window>();

        public DicomScan.Window SelectedWindow { get; set; }

        /// <summary>
        /// All scans share the full range window of the first scan.
        /// </summary>
        public DicomScan.Window FullRangeDicomWindow => AllDicomScans.Count > 0 ? AllDicomScans[0].LoadedSeries.FullRangeWindow : null;

        public bool IsIncognitoModeActive
        {
            get { return _isIncognitoModeActive; }
            // Applied on every set, even when the value is unchanged, and PropertyChanged is
            // raised each time.
            set
            {
                _isIncognitoModeActive = value;
                foreach (TextBlock textBlock in _treeTextBlocksToHideInIncognitoMode)
                {
                    dgn(textBlock);
                }
                foreach (DicomInformationItem item in DicomInformation)
                {
                    item.IncognitoBlurActive = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsIncognitoModeActive)));
            }
        }

        /// <summary>
        /// A second call moves nothing, since gridNormalMode is empty after the first; the tabs are
        /// only collapsed again.
        /// </summary>
        public void SwitchToCompactMode()
        {
            // The view settings move into the compact area above the tabs.
            if (gridNormalMode.Content is UIElement settings)
            {
                gridNormalMode.Content = null;
                gridCompactMode.Content = settings;
            }
            tbControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// result may be null, which empties the tree just as a failed read does.
        /// </summary>
        private void OnScanForDicomDataTaskFinished(Tuple<DicomInfo, string> result)
        {
            // The scan ends on the scheduler's worker, so the tree is filled on the UI thread;
            // Invoke blocks the worker until that is done.
            Dispatcher.Invoke(() =>
            {
                // A failed read hands back no DicomInfo.
                _dicomInfos = result?.Item1 != null ? new List<DicomInfo> { result.Item1 } : new List<DicomInfo>();
                spProgress.Visibility = Visibility.Collapsed;
                PopulateTreeView(_dicomInfos, dicomTree, dicomInfoBox);
            });
        }

        private void SetDicomViewerObjectSettings(VisualizationMode mode)
        {
            // Every scan gets the same window and only the settings of the given mode; the others
            // keep their values.
            foreach (DicomScan dicomScan in AllDicomScans)
            {
                dicomScan.CurrentWindow = SelectedWindow;
                switch (mode)
                {
                    case VisualizationMode.XRAY:
                        // A slider without a value leaves the scan's own value in place.
                        dicomScan.XRayBlacklevel = vsXRayBlacklevel.Value ?? dicomScan.XRayBlacklevel;
                        dicomScan.XRayDensity = vsXRayDensity.Value ?? dicomScan.XRayDensity;
                        break;
                    case VisualizationMode.ISO:
                    case VisualizationMode.ISO_OUTER:
                        // The inner threshold is stored as float, so the slider's double is
                        // narrowed.
                        dicomScan.IsoInnerThreshold = (float)(vsIsoInnerThreshold.Value ?? dicomScan.IsoInnerThreshold);
                        dicomScan.IsoOuterThreshold = vsIsoOuterThreshold.Value ?? dicomScan.IsoOuterThreshold;
                        dicomScan.IsoOuterOpacity = vsIsoOuterTransparency.Value ?? dicomScan.IsoOuterOpacity;
                        dicomScan.StippleAlpha = cbStippleAlpha.IsChecked.GetValueOrDefault(false);
                        break;
                    case VisualizationMode.MEDIA:
                        dicomScan.MediaThreshold = vsMediaThreshold.Value ?? dicomScan.MediaThreshold;
                        dicomScan.MediaDenseThreshold = vsMediaDenseThreshold.Value ?? dicomScan.MediaDenseThreshold;
                        dicomScan.MediaScale = vsMediaScale.Value ?? dicomScan.MediaScale;
                        dicomScan.MediaExponent = vsMediaExponent.Value ?? dicomScan.MediaExponent;
                        dicomScan.MediaDensity = vsMediaDensity.Value ?? dicomScan.MediaDensity;
                        break;
                    case VisualizationMode.MEDIA_CUSTOM:
                        dicomScan.MediaCustomThreshold = vsMediaCustomThreshold.Value ?? dicomScan.MediaCustomThreshold;
                        dicomScan.MediaCustomOpacity = vsMediaCustomOpacity.Value ?? dicomScan.MediaCustomOpacity;
                        // A texture name not in _functionDictionary leaves the transfer function
                        // as it was.
                        if (MediaCustomTextureComboBox.SelectedItem is string name && _functionDictionary.TryGetValue(name, out FileInfo file))
                        {
                            dicomScan.MediaCustomTransferFunction = file.FullName;
                        }
                        break;
                    case VisualizationMode.SOLID:
                        dicomScan.SolidHighlighting = cbActivateHighlighting.IsChecked.GetValueOrDefault(false);
                        dicomScan.NearestMode = cbActivateNearestMode.IsChecked.GetValueOrDefault(false);
                        dicomScan.SolidHighlightValue = vsSolidHighlightValue.Value ?? dicomScan.SolidHighlightValue;
                        dicomScan.SolidHighlightWidth = vsSolidHighlightWidth.Value ?? dicomScan.SolidHighlightWidth;
                        break;
                    case VisualizationMode.SOLID_FALSECOLOR:
                        dicomScan.SolidFalseColorGradientContrast = vsSolidFalseColorGradientContrast.Value ?? dicomScan.SolidFalseColorGradientContrast;
                        break;
                }
            }
        }

        /// <summary>
        /// Every slider and checkbox handler ends here: the current mode's settings go to all scans
        /// and a redraw is asked for.
        /// </summary>
        private void ApplySliderSettings()
        {
            SetDicomViewerObjectSettings(CurrentMode);
            Scene?.EnforceDrawSoon();
        }

        private void ShowSettingsOfMode(VisualizationMode mode)
        {
            spSettingsXRay.Visibility = mode == VisualizationMode.XRAY ? Visibility.Visible : Visibility.Collapsed;
            spSettingsIsosurfaces.Visibility = mode == VisualizationMode.ISO || mode == VisualizationMode.ISO_OUTER ? Visibility.Visible : Visibility.Collapsed;
            spSettingsMedia.Visibility = mode == VisualizationMode.MEDIA ? Visibility.Visible : Visibility.Collapsed;
            spSettingsMediaCustom.Visibility = mode == VisualizationMode.MEDIA_CUSTOM ? Visibility.Visible : Visibility.Collapsed;
            spSettingsSolid.Visibility = mode == VisualizationMode.SOLID ? Visibility.Visible : Visibility.Collapsed;
            spSettingsSolidFalseColor.Visibility = mode == VisualizationMode.SOLID_FALSECOLOR ? Visibility.Visible : Visibility.Collapsed;
            // The iso panel shows in both iso modes, but its outer threshold and transparency
            // sliders only in ISO_OUTER.
            bool outer = mode == VisualizationMode.ISO_OUTER;
            vsIsoOuterThreshold.Visibility = outer ? Visibility.Visible : Visibility.Collapsed;
            vsIsoOuterTransparency.Visibility = outer ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ComposeDicomSeriesInformationForDisplay()
        {
            if (CurrentSelectedSeriesForPatientHeadScan != null)
            {
                UpdateDicomInfoBox(CurrentSelectedSeriesForPatientHeadScan);
            }
        }

        private void UpdateValueSliderBrightnessContrastTooltips()
        {
            if (SelectedWindow == null)
            {
                return;
            }
            // The brightness tip is the window centre, without decimals: Min -1000 and Max 3000
            // give 1000.
            vsBrightness.ToolTip = ((SelectedWindow.Min + SelectedWindow.Max) / 2.0).ToString("F0", CultureInfo.CurrentCulture);
            vsContrast.ToolTip = SelectedWindow.Width.ToString("F0", CultureInfo.CurrentCulture);
        }

        private void updateClippingSliderValues()
        {
            // While the sliders are set from the stored bounds, rsClip_RangeChanged returns at
            // once.
            ignore_slider_changed_events = true;
            // The stored bounds hold fractions of each axis, as rsClip_RangeChanged writes them.
            ABox3 cp = DicomDisplaySettingsModel.GetBounds();

            rsClipPlaneX.SetClippingFractions(cp.Min.x, cp.Max.x);
            rsClipPlaneY.SetClippingFractions(cp.Min.y, cp.Max.y);
            rsClipPlaneZ.SetClippingFractions(cp.Min.z, cp.Max.z);

            ignore_slider_changed_events = false;
        }

        /// <summary>
        /// Shows the panels of CurrentMode, which starts as ISO, before any mode button is clicked.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ShowSettingsOfMode(CurrentMode);
            UpdateListOfExtractedDICOMParts();
            UpdateDicomWindowIndependentSliderBoundaries();
        }

        private void dicomTree_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The tree scrolls with its scroll viewer instead of swallowing the wheel.
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            // Delta is positive on wheel up, so subtracting it moves the view up; one notch of 120
            // moves the offset by 120. The sender must be a ScrollViewer, or the cast throws.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void dicomTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only a series changes CurrentSelectedSeriesForPatientHeadScan; picking a patient or
            // study keeps the series chosen before, so Load stays enabled.
            switch ((e.NewValue as TreeViewItem)?.Tag)
            {
                case DicomPatient patient:
                    UpdateDicomInfoBox(patient);
                    break;
                case DicomStudy study:
                    UpdateDicomInfoBox(study);
                    break;
                case DicomSeries series:
                    CurrentSelectedSeriesForPatientHeadScan = series;
                    UpdateDicomInfoBox(series);
                    break;
            }
            bLoadDicomData.IsEnabled = CurrentSelectedSeriesForPatientHeadScan != null;
        }

        private void bSelectDicomData_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // The previous series is dropped before the new folder is scanned.
                CurrentSelectedSeriesForPatientHeadScan = null;
                spProgress.Visibility = Visibility.Visible;
                // The headers are read on the scheduler's worker; OnScanForDicomDataTaskFinished fills the tree.
                ScanForDicomDataTaskScheduler.Instance.NextTask = new Tuple<DicomInfo, string>(new DicomInfo(dialog.SelectedPath), dialog.SelectedPath);
            }
        }

        private void bLoadDicomData_Click(object sender, RoutedEventArgs e)
        {
            DicomSeries series = CurrentSelectedSeriesForPatientHeadScan;
            // Loading needs a selected series and a jaw to hold the scan; otherwise nothing
            // happens.
            if (series == null || Jaw == null)
            {
                return;
            }
            IsDicomDataLoadingInPending = true;
            DicomScan dicomScan = new DicomScan { LoadedSeriesUID = series.UID };
            // Scans add up: a second load keeps the earlier scans, while the window list is reset
            // below.
            Jaw.DicomHeadScans.Add(dicomScan);
            Scene.AddObject(dicomScan);
            WindowList.Clear();
            // The window list then holds only the new scan's full range, which becomes the
            // selected window.
            WindowList.Add(dicomScan.LoadedSeries.FullRangeWindow);
            SelectedWindow = WindowList[0];
            IsDicomDataLoadingInPending = false;
            UpdateDicomWindowIndependentSliderBoundaries();
            InitializeDicomSliderBoundaries();
            ApplyCurrentSettings();
            UpdateListOfExtractedDICOMParts();
            bUnloadDicomData.IsEnabled = true;
        }

        private void bLoadDicomData_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateControlForManipulationOfExtractedDICOMParts();
        }

        private void bUnloadDicomData_Click(object sender, RoutedEventArgs e)
        {
            if (Jaw == null)
            {
                return;
            }
            // Every head scan leaves the scene before the list is cleared; extracted surfaces
            // stay.
            foreach (DicomScan dicomScan in Jaw.DicomHeadScans)
            {
                Scene.RemoveObject(dicomScan, true);
            }
            Jaw.DicomHeadScans.Clear();
            WindowList.Clear();
            SelectedWindow = null;
            CurrentSelectedSeriesForPatientHeadScan = null;
            DicomInformation.Clear();
            bUnloadDicomData.IsEnabled = false;
            UpdateControlForManipulationOfExtractedDICOMParts();
            Scene?.EnforceDrawSoon();
        }

        private void bCancelDataVis_Click(object sender, RoutedEventArgs e)
        {
            // Only the flag and the progress panel are reset; a scan already handed to the
            // scheduler still finishes and fills the tree.
            IsDicomDataLoadingInPending = false;
            spProgress.Visibility = Visibility.Collapsed;
        }

        private void VisualizationToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Any other sender, the iso button among them, selects an iso mode: ISO_OUTER when the
            // second threshold is on, else ISO.
            VisualizationMode mode;
            if (sender == VisualizationToggleButton_XRay) { mode = VisualizationMode.XRAY; }
            else if (sender == VisualizationToggleButton_Media) { mode = VisualizationMode.MEDIA; }
            else if (sender == VisualizationToggleButton_MediaCustom) { mode = VisualizationMode.MEDIA_CUSTOM; }
            else if (sender == VisualizationToggleButton_Solid) { mode = VisualizationMode.SOLID; }
            else if (sender == VisualizationToggleButton_SolidFalseColor) { mode = VisualizationMode.SOLID_FALSECOLOR; }
            else { mode = addSecondThresholdButton.IsChecked.GetValueOrDefault(false) ? VisualizationMode.ISO_OUTER : VisualizationMode.ISO; }

            // The media modes need enough video memory; when the user declines, the previous mode's button is checked again.
            if ((mode == VisualizationMode.MEDIA || mode == VisualizationMode.MEDIA_CUSTOM) && !MediaGraphicMemoryWarning())
            {
                return;
            }
            // CurrentMode changes only once the memory check has passed.
            CurrentMode = mode;
            ShowSettingsOfMode(mode);
            ApplyCurrentSettings();
        }

        private void XRaySettingsChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            UpdateXRayThresholdInDicomDataSettings();
            ApplySliderSettings();
        }

        private void IsoSurfaceInnerThresholdChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // The outer threshold stays below the inner one.
            if (vsIsoInnerThreshold.Value.HasValue)
            {
                // Without an inner value the outer slider's maximum stays as it was.
                vsIsoOuterThreshold.MaxSlider = vsIsoInnerThreshold.Value.Value;
            }
            ApplySliderSettings();
        }

        private void SetDensityReferenceToInnerThreshold(density_t referenceType)
        {
            if (!vsIsoInnerThreshold.Value.HasValue)
            {
                return;
            }
            // Each loaded scan takes the inner threshold, narrowed to float, as its reference for
            // the given density type.
            ApplyMethodOnDicomData((dicomScan) => dicomScan.SetDensityReferenceValue(referenceType, (float)vsIsoInnerThreshold.Value.Value));
        }

        private void MenuItemSetReferenceForTissue_Click(object sender, RoutedEventArgs e)
        {
            SetDensityReferenceToInnerThreshold(density_t.Tissue);
        }

        private void MenuItemSetReferenceForBone_Click(object sender, RoutedEventArgs e)
        {
            SetDensityReferenceToInnerThreshold(density_t.Bone);
        }

        private void MenuItemSetReferenceForTooth_Click(object sender, RoutedEventArgs e)
        {
            SetDensityReferenceToInnerThreshold(density_t.Tooth);
        }

        private void IsoSetSliderToTissueReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            SetIsoThresholdSliderToReference(density_t.Tissue);
        }

        private void IsoSetSliderToBoneReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            SetIsoThresholdSliderToReference(density_t.Bone);
        }

        private void IsoSetSliderToToothReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            SetIsoThresholdSliderToReference(density_t.Tooth);
        }

        private void addSecondThresholdButton_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // The second (outer) threshold turns the isosurface mode into ISO_OUTER.
            if (CurrentMode != VisualizationMode.ISO && CurrentMode != VisualizationMode.ISO_OUTER)
            {
                return;
            }
            CurrentMode = addSecondThresholdButton.IsChecked.GetValueOrDefault(false) ? VisualizationMode.ISO_OUTER : VisualizationMode.ISO;
            ShowSettingsOfMode(CurrentMode);
            ApplyCurrentSettings();
        }

        private void IsoSurfaceOuterThresholdChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ApplySliderSettings();
        }

        private void IsosurfaceOuterOpacityChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ApplySliderSettings();
        }

        private void MediaSettingsChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ApplySliderSettings();
        }

        private void cbActivateHighlighting_Click(object sender, RoutedEventArgs e)
        {
            ApplySliderSettings();
        }

        private void cbActivateNearestMode_Click(object sender, RoutedEventArgs e)
        {
            ApplySliderSettings();
        }

        private void SolidSettingsChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ApplySliderSettings();
        }

        private void MediaCustomSettingsChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ApplySliderSettings();
        }

        private void MediaCustomTextureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ApplySliderSettings();
        }

        private void SolidFalseColorSettingsChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            ApplySliderSettings();
        }

        private void rsCurrentWindowChanged(object sender, double rmin, double rmax)
        {
            if (ignore_slider_changed_events)
            {
                return;
            }
            // The range slider's two ends become a new window, which the scans take in
            // ApplySliderSettings.
            SelectedWindow = new DicomScan.Window { Min = rmin, Max = rmax };
            // Without a loaded scan there is no full range, so brightness and contrast stay as
            // they are.
            if (FullRangeDicomWindow != null)
            {
                // Brightness and contrast follow the window without changing it back.
                ignore_slider_changed_events = true;
                // Brightness and contrast are relative to the first scan's full range.
                vsBrightness.Value = _dicomBrightnessContrastHelper.GetRelativeBrightness(rmin, rmax, FullRangeDicomWindow.Min, FullRangeDicomWindow.Max);
                vsContrast.Value = _dicomBrightnessContrastHelper.GetRelativeContrast(rmin, rmax, FullRangeDicomWindow.Min, FullRangeDicomWindow.Max);
                ignore_slider_changed_events = false;
            }
            UpdateValueSliderBrightnessContrastTooltips();
            ApplySliderSettings();
        }

        private void ValueSliderBrightnessContrastChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // Both sliders need a value; with one empty, the window stays unchanged.
            if (ignore_slider_changed_events || FullRangeDicomWindow == null || !vsBrightness.Value.HasValue || !vsContrast.Value.HasValue)
            {
                return;
            }
            // Relative brightness and contrast become absolute window ends, using the full range.
            Tuple<double, double> window = _dicomBrightnessContrastHelper.GetWindow(vsBrightness.Value.Value, vsContrast.Value.Value, FullRangeDicomWindow.Min, FullRangeDicomWindow.Max);
            SelectedWindow = new DicomScan.Window { Min = window.Item1, Max = window.Item2 };
            // The window slider follows brightness and contrast without changing them back.
            ignore_slider_changed_events = true;
            rsCurrentWindow.LowerValue = window.Item1;
            rsCurrentWindow.UpperValue = window.Item2;
            ignore_slider_changed_events = false;
            UpdateValueSliderBrightnessContrastTooltips();
            ApplySliderSettings();
        }

        private void cbStippleAlpha_Click(object sender, RoutedEventArgs e)
        {
            UpdateIsoSurfaceOpacitySliderState();
            ApplySliderSettings();
        }

        private void cbPreviewChanges_Click(object sender, RoutedEventArgs e)
        {
            // Applies to every loaded scan; unchecked and indeterminate both mean off.
            ApplyMethodOnDicomData((dicomScan) => dicomScan.FastPreview = cbPreviewChanges.IsChecked ?? false);
        }

        private void bSaveSeries_Click(object sender, RoutedEventArgs e)
        {
            // The current X-ray threshold is kept with the loaded series' settings.
            UpdateXRayThresholdInDicomDataSettings();
        }

        private void buttonRegistrationReset_Click(object sender, RoutedEventArgs e)
        {
            // Clears the entry, unchecks the inverse box and sets every scan back to the identity.
            registrationMatrixText.Text = string.Empty;
            registrationIsInverse.IsChecked = false;
            ApplyMethodOnDicomData((dicomScan) => dicomScan.MatrixToWorld = Matrix4.Identity);
        }

        private void buttonRegistrationOk_Click(object sender, RoutedEventArgs e)
        {
            // The matrix is entered as 16 numbers, row by row.
            string[] parts = registrationMatrixText.Text.Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Numbers use the invariant culture, so the dot is the decimal mark and a comma always
            // separates. With a wrong count, || skips the parsing; Any stops at the first token
            // that does not parse.
            double[] values = new double[parts.Length];
            if (parts.Length != 16 || parts.Where((part, index) => !double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out values[index])).Any())
            {
                SolverenMessageBox.Show(ConfigBase.Translation["DicomViewControl.Registration.InvalidMatrix"], ConfigBase.Translation["DicomViewControl.Registration"], MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            Matrix4 matrix = new Matrix4(values);
            // With the inverse box checked, the typed matrix is inverted before it is applied.
            if (registrationIsInverse.IsChecked.GetValueOrDefault(false))
            {
                matrix = matrix.Inverse();
            }
            Jaw?.TransformDicomHeadScans(matrix);
            Scene?.EnforceDrawSoon();
        }

        private void rsClip_RangeChanged(object sender, double rmin, double rmax)
        {
            if (ignore_slider_changed_events || Scene == null)
            {
                return;
            }

            // The inverse of the mapping in updateClippingSliderValues: slider positions become fractions of the absolute range.
            Vec3 pmin = new Vec3((rsClipPlaneX.LowerValue - rsClipPlaneX.AbsoluteMin) / (rsClipPlaneX.AbsoluteMax - rsClipPlaneX.AbsoluteMin),
                (rsClipPlaneY.LowerValue - rsClipPlaneY.AbsoluteMin) / (rsClipPlaneY.AbsoluteMax - rsClipPlaneY.AbsoluteMin),
                (rsClipPlaneZ.LowerValue - rsClipPlaneZ.AbsoluteMin) / (rsClipPlaneZ.AbsoluteMax - rsClipPlaneZ.AbsoluteMin));
            // Example: AbsoluteMin -100, AbsoluteMax 100 and UpperValue 50 give (50 + 100) / 200 =
            // 0.75 on that axis.
            Vec3 pmax = new Vec3((rsClipPlaneX.UpperValue - rsClipPlaneX.AbsoluteMin) / (rsClipPlaneX.AbsoluteMax - rsClipPlaneX.AbsoluteMin),
                (rsClipPlaneY.UpperValue - rsClipPlaneY.AbsoluteMin) / (rsClipPlaneY.AbsoluteMax - rsClipPlaneY.AbsoluteMin),
                (rsClipPlaneZ.UpperValue - rsClipPlaneZ.AbsoluteMin) / (rsClipPlaneZ.AbsoluteMax - rsClipPlaneZ.AbsoluteMin));

            DicomDisplaySettingsService.ApplyDicomScanClipping(new ABox3(pmin, pmax), DicomDisplaySettingsModel);
            Scene.EnforceDrawSoon();
        }

        private void radioSelectSurfaceType_Click(object sender, SelectionChangedEventArgs e)
        {
            // The threshold starts at the density reference of the chosen surface.
            if (radioGenerateBoneSurface.IsSelected)
            {
                SetIsoThresholdSliderToReference(density_t.Bone);
            }
            else if (radioGenerateTeethSurface.IsSelected)
            {
                SetIsoThresholdSliderToReference(density_t.Tooth);
            }
            else if (radioGenerateFaceSurface.IsSelected || radioGenerateGingivaSurface.IsSelected)
            {
                SetIsoThresholdSliderToReference(density_t.Tissue);
            }
        }

        private void buttonGenerateSurface_Click(object sender, RoutedEventArgs e)
        {
            // Extraction needs a scene, at least one scan and an inner threshold.
            if (Scene == null || AllDicomScans.Count == 0 || !vsIsoInnerThreshold.Value.HasValue)
            {
                return;
            }
            // The hourglass covers only the extraction; the list update and redraw come after.
            using (new HourGlassHolder())
            {
                foreach (DicomScan dicomScan in AllDicomScans)
                {
                    // Every scan is cut at the same inner threshold; a scan that yields no surface
                    // adds nothing.
                    ToothPart surface = dicomScan.ExtractIsoSurface(vsIsoInnerThreshold.Value.Value);
                    if (surface != null)
                    {
                        Scene.AddObject(surface);
                        // Added at the end, so LastExtractedDICOMPart is the newest surface.
                        _extractedDICOMParts.Add(surface);
                    }
                }
            }
            UpdateListOfExtractedDICOMParts();
            Scene.EnforceDrawSoon();
        }

        /// <summary>
        /// Delete, flip and look-through act only on the newest surface; after a delete, the one
        /// before it becomes the target.
        /// </summary>
        private ToothPart LastExtractedDICOMPart => _extractedDICOMParts.Count > 0 ? _extractedDICOMParts[_extractedDICOMParts.Count - 1] : null;

        private void buttonDeleteSurface_Click(object sender, RoutedEventArgs e)
        {
            ToothPart last = LastExtractedDICOMPart;
            if (last == null || Scene == null)
            {
                return;
            }
            Scene.RemoveObject(last, true);
            _extractedDICOMParts.Remove(last);
            UpdateListOfExtractedDICOMParts();
            Scene.EnforceDrawSoon();
        }

        private void buttonFlipSurface_Click(object sender, RoutedEventArgs e)
        {
            ToothPart last = LastExtractedDICOMPart;
            if (last == null)
            {
                return;
            }
            last.FlipNormals();
            Scene?.EnforceDrawSoon();
        }

        /// <summary>
        /// Any opacity below 1 counts as looking through: 0.5 goes to 1, and 1 goes to 0.5.
        /// </summary>
        private void buttonToggleLookThroughSurface_Click(object sender, RoutedEventArgs e)
        {
            ToothPart last = LastExtractedDICOMPart;
            if (last == null)
            {
                return;
            }
            // Looking through shows the surface half transparent.
            last.Opacity = last.Opacity < 1 ? 1 : 0.5;
            Scene?.EnforceDrawSoon();
        }

        // The tab for the automatic registration of the DICOM data to a mesh is a debugging tool of the host's registration
        // kernel, which is not part of this build: its handlers run nothing.
        private void registrationDebug_jawSelected_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_antagonistSelected_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_run_lean_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_run_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_transform_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_solutionsSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) { }

        private void registrationDebug_analyze_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_showTrafoSpace_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_changeTrafoSpaceColor_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_showClusterTrajectories_Click(object sender, RoutedEventArgs e) { }

        private void registrationDebug_scanTrisSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) { }

        private void registrationDebug_dicomTrisSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) { }

        private void registrationDebug_applyCurrentTransformation_Click(object sender, RoutedEventArgs e) { }

        private void ButtonLoadedDICOMDataHasIssues_Click(object sender, RoutedEventArgs e)
        {
            SolverenMessageBox.Show(ConfigBase.Translation["DicomViewControl.LoadedDICOMDataHasIssues"], ConfigBase.Translation["DicomViewControl.LoadedDICOMDataHasIssues.Caption"], MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Unsubscribing from the static event lets the control be collected; extracted surfaces
        /// stay in the scene, only this list is cleared.
        /// </summary>
        public void Dispose()
        {
            ScanForDicomDataTaskScheduler.TaskFinished -= OnScanForDicomDataTaskFinished;
            _extractedDICOMParts.Clear();
            _functionDictionary.Clear();
        }

        /// <summary>
        /// Shows (expands) or hides the clip plane sliders of the left panel; the density threshold step shows them while it runs.
        /// </summary>
        public void ShowHideClippingSliders(bool show)
        {
            ClipExpander.IsExpanded = show;
        }
    }
}
