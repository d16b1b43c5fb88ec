using DentalBaseDotNet;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    public class PatientDicomInfo
    {
        private string _studyName;

        private string _seriesName;

        private int _seriesID;

        private string _seriesImages;

        public PatientDicomInfo(string study, string series, int seriesID, string seriesImages)
        {
            this.Study = study;
            this.Series = series;
            this.SeriesID = seriesID;
            this.SeriesImages = seriesImages;
        }

        public string Study { get => this._studyName; set => this._studyName = value; }
        public string Series { get => this._seriesName; set => this._seriesName = value; }
        public int SeriesID { get => this._seriesID; set => this._seriesID = value; }
        public string SeriesImages { get => this._seriesImages; set => this._seriesImages = value; }
    }

    public partial class DicomViewControl : UserControl, IDisposable, System.ComponentModel.INotifyPropertyChanged, IOnPartAddedOrRemoved, System.Windows.Markup.IComponentConnector
    {
        public delegate void OnDicomDataLoadedEventHandler(DicomInfo dicomInfo, DicomScan dicomScan);  //delegate

        public delegate void OnDicomDataUnloadedEventHandler();  //delegate

        private void dgn(TextBlock t)
        {
            t?.SetValue(IncognitoBlur.ActiveProperty, IsIncognitoModeActive);
        }

        private enum FullDicomHashCheckResult
        {
            MatchedOrAccepted,
            MismatchedLoadNewDataset,
            MismatchedCloseProject,
        }

        // dicom selection and loading that processes a entire folder of dicom image data
        public delegate void DicomFolderSelectionDialogCallDelegate(object sender, RoutedEventArgs e);

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.@this = ((DicomViewControl)(target));
                    this.@this.Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
                    return;
                case 2:
                    this.gridCompactMode = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 3:
                    this.notMedicalDeviceWarning = ((System.Windows.Controls.Label)(target));
                    return;
                case 4:
                    this.tbControl = ((System.Windows.Controls.TabControl)(target));
                    return;
                case 5:
                    this.tabData = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 6:
                    ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.dicomTree_PreviewMouseWheel);
                    return;
                case 7:
                    this.dicomTree = ((System.Windows.Controls.TreeView)(target));
                    this.dicomTree.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.dicomTree_SelectedItemChanged);
                    return;
                case 8:
                    this.dicomInfoBox = ((System.Windows.Controls.ItemsControl)(target));
                    return;
                case 9:
                    this.bSelectDicomData = ((System.Windows.Controls.Button)(target));
                    this.bSelectDicomData.Click += new System.Windows.RoutedEventHandler(this.bSelectDicomData_Click);
                    return;
                case 10:
                    this.bLoadDicomData = ((System.Windows.Controls.Button)(target));
                    this.bLoadDicomData.Click += new System.Windows.RoutedEventHandler(this.bLoadDicomData_Click);
                    this.bLoadDicomData.IsEnabledChanged += new System.Windows.DependencyPropertyChangedEventHandler(this.bLoadDicomData_IsEnabledChanged);
                    return;
                case 11:
                    this.bUnloadDicomData = ((System.Windows.Controls.Button)(target));
                    this.bUnloadDicomData.Click += new System.Windows.RoutedEventHandler(this.bUnloadDicomData_Click);
                    return;
                case 12:
                    this.spProgress = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 13:
                    this.progressBarLoad = ((DentalGUIHelper.ExostyleProgressBar)(target));
                    return;
                case 14:
                    this.bCancelDataVis = ((System.Windows.Controls.Button)(target));
                    this.bCancelDataVis.Click += new System.Windows.RoutedEventHandler(this.bCancelDataVis_Click);
                    return;
                case 15:
                    this.tiView = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 16:
                    this.ModeButtonsGrid = ((System.Windows.Controls.Primitives.UniformGrid)(target));
                    return;
                case 17:
                    this.VisualizationToggleButton_Iso = ((System.Windows.Controls.RadioButton)(target));
                    this.VisualizationToggleButton_Iso.Checked += new System.Windows.RoutedEventHandler(this.VisualizationToggleButton_Checked);
                    return;
                case 18:
                    this.VisualizationToggleButton_XRay = ((System.Windows.Controls.RadioButton)(target));
                    this.VisualizationToggleButton_XRay.Checked += new System.Windows.RoutedEventHandler(this.VisualizationToggleButton_Checked);
                    return;
                case 19:
                    this.VisualizationToggleButton_Media = ((System.Windows.Controls.RadioButton)(target));
                    this.VisualizationToggleButton_Media.Checked += new System.Windows.RoutedEventHandler(this.VisualizationToggleButton_Checked);
                    return;
                case 20:
                    this.VisualizationToggleButton_MediaCustom = ((System.Windows.Controls.RadioButton)(target));
                    this.VisualizationToggleButton_MediaCustom.Checked += new System.Windows.RoutedEventHandler(this.VisualizationToggleButton_Checked);
                    return;
                case 21:
                    this.VisualizationToggleButton_Solid = ((System.Windows.Controls.RadioButton)(target));
                    this.VisualizationToggleButton_Solid.Checked += new System.Windows.RoutedEventHandler(this.VisualizationToggleButton_Checked);
                    return;
                case 22:
                    this.VisualizationToggleButton_SolidFalseColor = ((System.Windows.Controls.RadioButton)(target));
                    this.VisualizationToggleButton_SolidFalseColor.Checked += new System.Windows.RoutedEventHandler(this.VisualizationToggleButton_Checked);
                    return;
                case 23:
                    this.gridNormalMode = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 24:
                    this.spSettingsXRay = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 25:
                    this.vsXRayBlacklevel = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsXRayBlacklevel.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.XRaySettingsChanged);
                    return;
                case 26:
                    this.XRayOptionsExpander = ((System.Windows.Controls.Expander)(target));
                    return;
                case 27:
                    this.vsXRayDensity = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsXRayDensity.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.XRaySettingsChanged);
                    return;
                case 28:
                    this.spSettingsIsosurfaces = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 29:
                    this.vsIsoInnerThreshold = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsIsoInnerThreshold.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.IsoSurfaceInnerThresholdChanged);
                    return;
                case 30:
                    this.SetDensityReferencesDockPanel = ((System.Windows.Controls.DockPanel)(target));
                    return;
                case 31:
                    this.IsoSetSliderToTissueReferenceStackPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 32:
                    this.MenuItemSetReferenceForTissue = ((System.Windows.Controls.MenuItem)(target));
                    this.MenuItemSetReferenceForTissue.Click += new System.Windows.RoutedEventHandler(this.MenuItemSetReferenceForTissue_Click);
                    return;
                case 33:
                    this.isoSliderToTissueButton = ((DentalGUIHelper.IconAndTextButton)(target));
                    this.isoSliderToTissueButton.Click += new System.Windows.RoutedEventHandler(this.IsoSetSliderToTissueReferenceButton_Click);
                    return;
                case 34:
                    this.IsoSetSliderToBoneReferenceStackPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 35:
                    this.MenuItemSetReferenceForBone = ((System.Windows.Controls.MenuItem)(target));
                    this.MenuItemSetReferenceForBone.Click += new System.Windows.RoutedEventHandler(this.MenuItemSetReferenceForBone_Click);
                    return;
                case 36:
                    this.isoSliderToBoneButton = ((DentalGUIHelper.IconAndTextButton)(target));
                    this.isoSliderToBoneButton.Click += new System.Windows.RoutedEventHandler(this.IsoSetSliderToBoneReferenceButton_Click);
                    return;
                case 37:
                    this.IsoSetSliderToToothReferenceStackPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 38:
                    this.MenuItemSetReferenceForTooth = ((System.Windows.Controls.MenuItem)(target));
                    this.MenuItemSetReferenceForTooth.Click += new System.Windows.RoutedEventHandler(this.MenuItemSetReferenceForTooth_Click);
                    return;
                case 39:
                    this.isoSliderToToothButton = ((DentalGUIHelper.IconAndTextButton)(target));
                    this.isoSliderToToothButton.Click += new System.Windows.RoutedEventHandler(this.IsoSetSliderToToothReferenceButton_Click);
                    return;
                case 40:
                    this.addSecondThresholdButton = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.addSecondThresholdButton.Checked += new System.Windows.RoutedEventHandler(this.addSecondThresholdButton_CheckedUnchecked);
                    this.addSecondThresholdButton.Unchecked += new System.Windows.RoutedEventHandler(this.addSecondThresholdButton_CheckedUnchecked);
                    return;
                case 41:
                    this.vsIsoOuterThreshold = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsIsoOuterThreshold.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.IsoSurfaceOuterThresholdChanged);
                    return;
                case 42:
                    this.vsIsoOuterTransparency = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsIsoOuterTransparency.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.IsosurfaceOuterOpacityChanged);
                    return;
                case 43:
                    this.spSettingsMedia = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 44:
                    this.vsMediaThreshold = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaThreshold.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaSettingsChanged);
                    return;
                case 45:
                    this.vsMediaDenseThreshold = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaDenseThreshold.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaSettingsChanged);
                    return;
                case 46:
                    this.vsMediaScale = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaScale.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaSettingsChanged);
                    return;
                case 47:
                    this.vsMediaExponent = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaExponent.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaSettingsChanged);
                    return;
                case 48:
                    this.vsMediaDensity = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaDensity.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaSettingsChanged);
                    return;
                case 49:
                    this.spSettingsSolid = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 50:
                    this.cbActivateHighlighting = ((System.Windows.Controls.CheckBox)(target));
                    this.cbActivateHighlighting.Click += new System.Windows.RoutedEventHandler(this.cbActivateHighlighting_Click);
                    return;
                case 51:
                    this.cbActivateNearestMode = ((System.Windows.Controls.CheckBox)(target));
                    this.cbActivateNearestMode.Click += new System.Windows.RoutedEventHandler(this.cbActivateNearestMode_Click);
                    return;
                case 52:
                    this.vsSolidHighlightValue = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsSolidHighlightValue.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.SolidSettingsChanged);
                    return;
                case 53:
                    this.vsSolidHighlightWidth = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsSolidHighlightWidth.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.SolidSettingsChanged);
                    return;
                case 54:
                    this.spSettingsMediaCustom = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 55:
                    this.vsMediaCustomThreshold = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaCustomThreshold.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaCustomSettingsChanged);
                    return;
                case 56:
                    this.MediaCustomDefinitionHintStackPanel = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 57:
                    this.vsMediaCustomOpacity = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsMediaCustomOpacity.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.MediaCustomSettingsChanged);
                    return;
                case 58:
                    this.MediaCustomTextureComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.MediaCustomTextureComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.MediaCustomTextureComboBox_SelectionChanged);
                    return;
                case 59:
                    this.spSettingsSolidFalseColor = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 60:
                    this.vsSolidFalseColorGradientContrast = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsSolidFalseColorGradientContrast.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.SolidFalseColorSettingsChanged);
                    return;
                case 61:
                    this.OptionsExpander = ((System.Windows.Controls.Expander)(target));
                    return;
                case 62:
                    this.rsCurrentWindow = ((DentalGUIHelper.RangeSlider)(target));
                    this.rsCurrentWindow.RangeChanged += new DentalGUIHelper.RangeSliderChangedEventHandler(this.rsCurrentWindowChanged);
                    return;
                case 63:
                    this.vsBrightness = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsBrightness.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.ValueSliderBrightnessContrastChanged);
                    return;
                case 64:
                    this.vsContrast = ((DentalGUIHelper.ValueSlider)(target));
                    this.vsContrast.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.ValueSliderBrightnessContrastChanged);
                    return;
                case 65:
                    this.cbStippleAlpha = ((System.Windows.Controls.CheckBox)(target));
                    this.cbStippleAlpha.Click += new System.Windows.RoutedEventHandler(this.cbStippleAlpha_Click);
                    return;
                case 66:
                    this.cbPreviewChanges = ((System.Windows.Controls.CheckBox)(target));
                    this.cbPreviewChanges.Click += new System.Windows.RoutedEventHandler(this.cbPreviewChanges_Click);
                    return;
                case 67:
                    this.bSaveSeries = ((System.Windows.Controls.Button)(target));
                    this.bSaveSeries.Click += new System.Windows.RoutedEventHandler(this.bSaveSeries_Click);
                    return;
                case 68:
                    this.RegistrationExpander = ((System.Windows.Controls.Expander)(target));
                    return;
                case 69:
                    this.registrationMatrixText = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 70:
                    this.registrationIsInverse = ((System.Windows.Controls.CheckBox)(target));
                    return;
                case 71:
                    this.buttonRegistrationReset = ((DentalGUIHelper.ImageAndTextButton)(target));
                    this.buttonRegistrationReset.Click += new System.Windows.RoutedEventHandler(this.buttonRegistrationReset_Click);
                    return;
                case 72:
                    this.buttonRegistrationOk = ((System.Windows.Controls.Button)(target));
                    this.buttonRegistrationOk.Click += new System.Windows.RoutedEventHandler(this.buttonRegistrationOk_Click);
                    return;
                case 73:
                    this.ClipExpander = ((System.Windows.Controls.Expander)(target));
                    return;
                case 74:
                    this.rsClipPlaneX = ((DentalGUIHelper.RangeSlider)(target));
                    this.rsClipPlaneX.RangeChanged += new DentalGUIHelper.RangeSliderChangedEventHandler(this.rsClip_RangeChanged);
                    return;
                case 75:
                    this.rsClipPlaneY = ((DentalGUIHelper.RangeSlider)(target));
                    this.rsClipPlaneY.RangeChanged += new DentalGUIHelper.RangeSliderChangedEventHandler(this.rsClip_RangeChanged);
                    return;
                case 76:
                    this.rsClipPlaneZ = ((DentalGUIHelper.RangeSlider)(target));
                    this.rsClipPlaneZ.RangeChanged += new DentalGUIHelper.RangeSliderChangedEventHandler(this.rsClip_RangeChanged);
                    return;
                case 77:
                    this.tabSurfaceGeneration = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 78:
                    this.SurfaceTypeSelection = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 79:
                    ((System.Windows.Controls.ListBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.radioSelectSurfaceType_Click);
                    return;
                case 80:
                    this.radioGenerateFaceSurface = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 81:
                    this.radioGenerateGingivaSurface = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 82:
                    this.radioGenerateTeethSurface = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 83:
                    this.radioGenerateBoneSurface = ((System.Windows.Controls.ListBoxItem)(target));
                    return;
                case 84:
                    this.buttonGenerateSurface = ((System.Windows.Controls.Button)(target));
                    this.buttonGenerateSurface.Click += new System.Windows.RoutedEventHandler(this.buttonGenerateSurface_Click);
                    return;
                case 85:
                    this.asyncAwaitHelperGenerateSurface = ((DentalHelperLib.AsyncAwaitHelperControl)(target));
                    return;
                case 86:
                    this.panelLastSurface = ((System.Windows.Controls.GroupBox)(target));
                    return;
                case 87:
                    this.buttonDeleteSurface = ((System.Windows.Controls.Button)(target));
                    this.buttonDeleteSurface.Click += new System.Windows.RoutedEventHandler(this.buttonDeleteSurface_Click);
                    return;
                case 88:
                    this.buttonFlipSurface = ((System.Windows.Controls.Button)(target));
                    this.buttonFlipSurface.Click += new System.Windows.RoutedEventHandler(this.buttonFlipSurface_Click);
                    return;
                case 89:
                    this.buttonToggleLookThroughSurface = ((System.Windows.Controls.Button)(target));
                    this.buttonToggleLookThroughSurface.Click += new System.Windows.RoutedEventHandler(this.buttonToggleLookThroughSurface_Click);
                    return;
                case 90:
                    this.tabAutoRegistrationToMesh = ((System.Windows.Controls.TabItem)(target));
                    return;
                case 91:
                    this.registrationDebug_jawSelected = ((System.Windows.Controls.ListBoxItem)(target));
                    this.registrationDebug_jawSelected.Selected += new System.Windows.RoutedEventHandler(this.registrationDebug_jawSelected_Click);
                    return;
                case 92:
                    this.registrationDebug_antagonistSelected = ((System.Windows.Controls.ListBoxItem)(target));
                    this.registrationDebug_antagonistSelected.Selected += new System.Windows.RoutedEventHandler(this.registrationDebug_antagonistSelected_Click);
                    return;
                case 93:
                    this.registrationDebug_run_lean = ((System.Windows.Controls.Button)(target));
                    this.registrationDebug_run_lean.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_run_lean_Click);
                    return;
                case 94:
                    this.registrationDebug_run = ((System.Windows.Controls.Button)(target));
                    this.registrationDebug_run.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_run_Click);
                    return;
                case 95:
                    this.registrationDebug_transform = ((System.Windows.Controls.Button)(target));
                    this.registrationDebug_transform.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_transform_Click);
                    return;
                case 96:
                    this.registrationDebug_solutionsSlider = ((DentalGUIHelper.ValueSlider)(target));
                    this.registrationDebug_solutionsSlider.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.registrationDebug_solutionsSliderChanged);
                    return;
                case 97:
                    this.registrationDebug_LogMsgBox = ((System.Windows.Controls.TextBox)(target));
                    return;
                case 98:
                    this.registrationDebug_analyze = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.registrationDebug_analyze.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_analyze_Click);
                    return;
                case 99:
                    this.registrationDebug_showTrafoSpace = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.registrationDebug_showTrafoSpace.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_showTrafoSpace_Click);
                    return;
                case 100:
                    this.registrationDebug_changeTrafoSpaceColor = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.registrationDebug_changeTrafoSpaceColor.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_changeTrafoSpaceColor_Click);
                    return;
                case 101:
                    this.registrationDebug_showClusterTrajectories = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    this.registrationDebug_showClusterTrajectories.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_showClusterTrajectories_Click);
                    return;
                case 102:
                    this.registrationDebug_scanTrisSlider = ((DentalGUIHelper.ValueSlider)(target));
                    this.registrationDebug_scanTrisSlider.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.registrationDebug_scanTrisSliderChanged);
                    return;
                case 103:
                    this.registrationDebug_dicomTrisSlider = ((DentalGUIHelper.ValueSlider)(target));
                    this.registrationDebug_dicomTrisSlider.ValueChanged += new DentalGUIHelper.ValueSliderChangedEventHandler(this.registrationDebug_dicomTrisSliderChanged);
                    return;
                case 104:
                    this.registrationDebug_applyCurrentTransformation = ((System.Windows.Controls.Button)(target));
                    this.registrationDebug_applyCurrentTransformation.Click += new System.Windows.RoutedEventHandler(this.registrationDebug_applyCurrentTransformation_Click);
                    return;
                case 105:
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ButtonLoadedDICOMDataHasIssues_Click);
                    return;
                default:
                    this._contentLoaded = true;
                    return;
            }
        }
    }
}
