/*
 * Runs the DICOM visualization side of a WPF user control that shows a jaw's head scans. Settings
 * such as the visualization mode, preview flag and threshold limits are pushed to each head scan,
 * and the scene is asked to redraw afterwards. The control keeps a list of meshes extracted from
 * DICOM data in step with the scene, and enables or disables the surface-generation controls from
 * that list and from the load state. It also builds the patient, study and series tree with a
 * default series chosen, fills the information box for the selected node, and checks graphics
 * memory before the media mode is allowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;


using DentalConfig;

using DentalData;


using DentalGUIHelper;

using DentalBaseDotNet;
using static DentalBaseDotNet.VoxelationObject;

using DentalNesting;
using DentalProcessors;

using DentalHelperLib;

using DentalProcessors.Helpers;
using DentalProcessors.ViewModels.Interface;



using AForge.Video.DirectShow;
using DentalProcessorControls.Helpers;
using DentalProcessors.Models;


namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for DicomViewControl.xaml
    /// </summary>
    public partial class DicomViewControl : UserControl, IDisposable, INotifyPropertyChanged, IOnPartAddedOrRemoved
    {
        /// <summary>
        /// Invokes the callback once for each head scan of the jaw, then requests a single redraw
        /// after all scans are updated. When the scene or jaw is missing or the jaw has no head
        /// scans, nothing is invoked and no redraw is requested.
        /// </summary>
        private void ApplyMethodOnDicomData(Action<DicomScan> applyFunction)
        {
            if (Scene == null || Jaw == null || !Jaw.DicomHeadScans.Any())
            {
                return;
            }

            foreach (DicomScan dicomScan in Jaw.DicomHeadScans)
            {
                applyFunction.Invoke(dicomScan);
            }

            Scene.EnforceDrawSoon();
        }

        private void UpdateControlForManipulationOfExtractedDICOMParts()
        {
            // WPF controls may only be touched on the dispatcher thread. From any other thread the
            // same three updates are sent through a synchronous Invoke, so the caller blocks until
            // they are applied. Both branches must stay identical.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // The last-surface panel is usable only while at least one extracted part is
                // tracked.
                panelLastSurface.IsEnabled = _extractedDICOMParts != null && _extractedDICOMParts.Count > 0;
                tabSurfaceGeneration.IsEnabled = IsTabSurfaceGenerationEnabled;
                // Surface generation needs loaded scans and no DICOM load still pending.
                buttonGenerateSurface.IsEnabled = AllDicomScans.Count > 0 && !IsDicomDataLoadingInPending;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    panelLastSurface.IsEnabled = _extractedDICOMParts != null && _extractedDICOMParts.Count > 0;
                    tabSurfaceGeneration.IsEnabled = IsTabSurfaceGenerationEnabled;
                    buttonGenerateSurface.IsEnabled = AllDicomScans.Count > 0 && !IsDicomDataLoadingInPending;
                });
            }
        }

        /// <summary>
        /// Brings _extractedDICOMParts in line with the scene. Tooth parts whose type is in
        /// MeshesExtractedFromDicomData are added unless they serve as registration meshes. Tracked
        /// parts that have been disposed are then pruned, and the dependent controls are refreshed.
        /// Parts are only ever removed here when disposed, so a part that leaves the scene without
        /// being disposed stays listed.
        /// </summary>
        public void UpdateListOfExtractedDICOMParts()
        {
            if (Jaw == null || Scene == null)
            {
                return;
            }
            foreach (ViewerObject viewerObject in Scene.ViewerObjects)
            {
                if (viewerObject is ToothPart)
                {
                    ToothPart toothPart = (ToothPart)viewerObject;
                    // Parts are treated as extracted parts by default. Registration meshes are
                    // excluded only in implant planning mode when planning data exists.
                    bool dicomRegistrationPart = true;
                    if (DentalData.Config.ApplicationSettings.ImplantPlanningMode && Jaw.ImplantPlanningData != null)
                    {
                        // The part is excluded if it is the registration mesh of either the
                        // fixed-jaw or the moving-jaw registration. A null registration counts as
                        // no match. The moving-jaw registration is cast to
                        // DicomRegistrationInformation to reach its mesh.
                        dicomRegistrationPart = (Jaw.ImplantPlanningData.RegistrationInformation == null || Jaw.ImplantPlanningData.RegistrationInformation.DicomRegistrationMesh != toothPart)
                    && (Jaw.ImplantPlanningData.RegistrationInformationForMovingJaw == null || !(((DicomRegistrationInformation)Jaw.ImplantPlanningData.RegistrationInformationForMovingJaw).DicomRegistrationMesh == toothPart));
                    }
                    // The Contains check keeps repeated calls from listing the same part twice.
                    // That matters for the removal loop below, which removes only the first
                    // occurrence of a part.
                    if (ToothPartTypeCollection.MeshesExtractedFromDicomData.Contains(toothPart.PartType) & dicomRegistrationPart && !_extractedDICOMParts.Contains(toothPart))
                    {
                        this._extractedDICOMParts.Add(toothPart);
                    }
                }
            }
            // Removing while iterating forward shifts later items down by one, so the index is
            // stepped back to revisit the same slot. For [A disposed, B], removing A at index 0
            // moves B to index 0. The decrement to -1 followed by the loop increment checks index
            // 0 again, so B is not skipped.
            for (int tpIndex = 0; tpIndex < this._extractedDICOMParts.Count; tpIndex++)
            {
                ToothPart tp = this._extractedDICOMParts[tpIndex];
                if (tp.IsDisposedViewerObject)
                {
                    this._extractedDICOMParts.Remove(tp);
                    tpIndex--;
                }
            }
            UpdateControlForManipulationOfExtractedDICOMParts();
        }

        private void PopulateTextureComboBox()
        {
            // A missing or unset texture folder leaves the combo box disabled, showing a not-found
            // message instead of entries.
            if (string.IsNullOrEmpty(TexturePath) || !Directory.Exists(TexturePath))
            {
                if (MediaCustomTextureComboBox == null) { return; } 
                MediaCustomTextureComboBox.Text = ConfigBase.Translation["ModelFileNotFound"];
                MediaCustomTextureComboBox.IsEnabled = false;
                return;
            }
            DirectoryInfo info = new DirectoryInfo(TexturePath);
            if (info == null || MediaCustomTextureComboBox == null){ return; }
            foreach (FileInfo file in info.GetFiles("*.png"))
            {
                // Requiring at least five characters guarantees that cutting the four-character
                // ".png" suffix leaves a name: "a.png" becomes "a".
                if (file.Name.Length >= 5)
                {
                    string nameInTranslation = file.Name + ".TransferFunctionDisplayName";
                    string name = ConfigBase.Translation[nameInTranslation];
                    // A lookup result equal to the key is taken to mean no translation exists, so
                    // the bare file name is shown, for example "bone.png" as "bone".
                    if (name.Equals(nameInTranslation))
                    {
                        name = file.Name.Substring(0, file.Name.Length - 4);
                    }
                    _functionDictionary.Add(name, file);
                    MediaCustomTextureComboBox.Items.Add(name);
                }
            }
        }

        /// <summary>
        /// Takes the reference density of the requested type from the first loaded scan only and
        /// moves the inner iso threshold slider to it. The slider is left unchanged when no scans
        /// are loaded or the scan has no value for that type.
        /// </summary>
        public void SetIsoThresholdSliderToReference(density_t referenceType)
        {
            if (AllDicomScans.Count == 0)
            {
                return;
            }
            float? bone = AllDicomScans[0].GetDensityReferenceValue(referenceType);

            if (bone != null)
            {
                vsIsoInnerThreshold.Value = bone;
            }
        }

        private void UpdateIsoSurfaceOpacitySliderState()
        {
            // Returns early if the handler fires before these controls exist. While stipple alpha
            // is checked, the outer opacity and outer threshold sliders are disabled. An
            // undetermined IsChecked counts as unchecked.
            if (cbStippleAlpha == null || vsIsoOuterTransparency == null) { return; }
            vsIsoOuterTransparency.IsEnabled = !cbStippleAlpha.IsChecked.GetValueOrDefault(false);
            vsIsoOuterThreshold.IsEnabled = !cbStippleAlpha.IsChecked.GetValueOrDefault(false);
        }

        /// <summary>
        /// Returns whether the media mode may proceed. Once the user accepts the warning, or the
        /// memory check passes, the flag is set, and every later call returns true without querying
        /// the hardware. Unknown memory counts as 0, so it always triggers the warning.
        /// </summary>
        private bool MediaGraphicMemoryWarning()
        {
            if (_mediaGraphicMemoryWarningShown)
            {
                return true;
            }

            if (DetermineGraphicMemory().GetValueOrDefault(0u) < _minimumMediaGraphicMemory)
            {
                MessageBoxResult result = SolverenMessageBox.Show(
                    ConfigBase.Translation["DicomViewerMediaGraphicMemoryWarningMessage"],
                    ConfigBase.Translation["DicomViewerMediaGraphicMemoryWarningCaption"],
                    MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                // On Cancel the flag stays false, so the warning is shown again on the next
                // attempt.
                _mediaGraphicMemoryWarningShown = result == MessageBoxResult.OK;
                if (result != MessageBoxResult.OK)
                {
                    //Back to the previous mode
                    switch (CurrentMode)
                    {
                        // The UI is sent back to the button for CurrentMode. ISO_OUTER has no
                        // button of its own here and falls back to the ISO button.
                        case VisualizationMode.ISO_OUTER:
                        case VisualizationMode.ISO:
                            VisualizationToggleButton_Iso.IsChecked = true;
                            break;
                        case VisualizationMode.SOLID:
                            VisualizationToggleButton_Solid.IsChecked = true;
                            break;
                        case VisualizationMode.SOLID_FALSECOLOR:
                            VisualizationToggleButton_SolidFalseColor.IsChecked = true;
                            break;
                        case VisualizationMode.XRAY:
                            VisualizationToggleButton_XRay.IsChecked = true;
                            break;
                        default:
                            // An unhandled mode throws only under a debugger. Otherwise the
                            // buttons are left as they are.
                            if (Debugger.IsAttached)
                            {
                                throw new Exception("No action defined for this mode.");
                            }
                            break;
                    }
                }
                return result == MessageBoxResult.OK;
            }
            _mediaGraphicMemoryWarningShown = true;
            return true;
        }

        /// <summary>
        /// Asks WMI for AdapterRAM of Win32_VideoController and uses only the first adapter
        /// returned. It returns null when there is no adapter, when the value is not a uint, when
        /// the application is shutting down, or when the query throws. The result is compared as-is
        /// with _minimumMediaGraphicMemory, so both must use the same unit.
        /// </summary>
        private uint? DetermineGraphicMemory()
        {
            uint? graphicMemory = null;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select AdapterRAM From Win32_VideoController"))
                {
                    using (ManagementObjectCollection managementobjectcollection = searcher.Get())
                    {
                        if (managementobjectcollection != null)
                        {
                            foreach (ManagementBaseObject videoController in managementobjectcollection)
                            {
                                // During shutdown the query is abandoned with null, which the
                                // caller treats as 0.
                                if (DAccessSynchronizer.IsShutdown)
                                {
                                    graphicMemory = null;
                                    break;
                                }
                                // The "as uint?" conversion yields null when the property holds no
                                // boxed uint.
                                graphicMemory = videoController.Properties["AdapterRAM"].Value as uint?;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return graphicMemory;
        }

        /// <summary>
        /// Pushes the preview flag and CurrentMode to every head scan, with the hourglass shown
        /// while each scan switches. SetDicomViewerObjectSettings then runs once per scan with the
        /// same mode. Afterwards the availability of the surface tab is recomputed.
        /// </summary>
        private void ApplyCurrentSettings()
        {
            if (Scene == null)
            {
                return;
            }

            ApplyMethodOnDicomData((dicomScan) => {
                dicomScan.FastPreview = cbPreviewChanges.IsChecked ?? false;
                dicomScan.SwitchPreviewMode(true);
                using (new HourGlassHolder())
                {
                    // The gradient map is built before VisualizationType is assigned. A mode that
                    // needs the map is therefore switched on only after the map exists.
                    if (VoxelationObject.VisualizationModeRequiresGradientMap(CurrentMode))
                    {
                        dicomScan.InitGradientMap(false, null);
                    }
                    dicomScan.VisualizationType = CurrentMode;
                }

                SetDicomViewerObjectSettings(CurrentMode);
            });

            tabSurfaceGeneration.IsEnabled = IsTabSurfaceGenerationEnabled;

            // A disabled tab must not stay selected. Selection moves to the view tab if it is
            // enabled, otherwise to the data tab.
            if (!tabSurfaceGeneration.IsEnabled && tabSurfaceGeneration.IsSelected)
            {
                if (tiView.IsEnabled)
                {
                    tiView.IsSelected = true;
                }
                else
                {
                    tabData.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Changes the mode by checking the matching radio button rather than setting the mode
        /// directly, so the button's own handling runs. Modes without a button, such as ISO_OUTER,
        /// throw. An already checked button returns early and is left untouched.
        /// </summary>
        public void SetDicomVisualizationType(VoxelationObject.VisualizationMode newVisMode)
        {
            RadioButton changedButton;
            switch (newVisMode)
            {
                case VisualizationMode.ISO:
                    changedButton = VisualizationToggleButton_Iso;
                    break;
                case VisualizationMode.XRAY:
                    changedButton = VisualizationToggleButton_XRay;
                    break;
                case VisualizationMode.MEDIA:
                    changedButton = VisualizationToggleButton_Media;
                    break;
                case VisualizationMode.MEDIA_CUSTOM:
                    changedButton = VisualizationToggleButton_MediaCustom;
                    break;
                case VisualizationMode.SOLID:
                    changedButton = VisualizationToggleButton_Solid;
                    break;
                case VisualizationMode.SOLID_FALSECOLOR:
                    changedButton = VisualizationToggleButton_SolidFalseColor;
                    break;
                default:
                    throw new Exception("This visualization mode is not allowed to be set.");
            }
            if (changedButton.IsChecked.GetValueOrDefault())
            {
                return;
            }

            changedButton.IsChecked = true;
        }

        private void UpdateXRayThresholdInDicomDataSettings()
        {
            // The black level is copied only when the settings object exists and the slider holds
            // a value.
            if (DicomDataSettings != null)
            {
                if (vsXRayBlacklevel.Value.HasValue)
                {
                    DicomDataSettings.CurrentXRayThreshold = vsXRayBlacklevel.Value.Value;
                }
            }
        }

        /// <summary>
        /// Sets the absolute limits of the density sliders from FullRangeDicomWindow. It also sets
        /// relative brightness and contrast limits of 0 to 1, the X-ray limits from the first scan,
        /// and the clipping-plane limits from the head-scan bounding box. Nothing changes while the
        /// full-range window is null.
        /// </summary>
        private void UpdateDicomWindowIndependentSliderBoundaries()
        {
            if (FullRangeDicomWindow != null)
            {
                vsIsoInnerThreshold.AbsoluteMin = FullRangeDicomWindow.Min;
                vsIsoInnerThreshold.AbsoluteMax = FullRangeDicomWindow.Max;
                vsIsoOuterThreshold.AbsoluteMin = FullRangeDicomWindow.Min;
                vsIsoOuterThreshold.AbsoluteMax = FullRangeDicomWindow.Max;
                vsMediaThreshold.AbsoluteMin = FullRangeDicomWindow.Min;
                vsMediaThreshold.AbsoluteMax = FullRangeDicomWindow.Max;
                vsMediaDenseThreshold.AbsoluteMin = FullRangeDicomWindow.Min;
                vsMediaDenseThreshold.AbsoluteMax = FullRangeDicomWindow.Max;
                // Width-type sliders start at 0 and scale with the window width. For a Width of
                // 4000 the media scale ends at 4000 and the highlight width ends at 400.
                vsMediaScale.AbsoluteMin = 0;
                vsMediaScale.AbsoluteMax = FullRangeDicomWindow.Width;
                vsMediaCustomThreshold.AbsoluteMin = FullRangeDicomWindow.Min;
                vsMediaCustomThreshold.AbsoluteMax = FullRangeDicomWindow.Max;
                vsSolidHighlightValue.AbsoluteMin = FullRangeDicomWindow.Min;
                vsSolidHighlightValue.AbsoluteMax = FullRangeDicomWindow.Max;
                vsSolidHighlightWidth.AbsoluteMin = 0;
                vsSolidHighlightWidth.AbsoluteMax = FullRangeDicomWindow.Width * 0.1;
                rsCurrentWindow.AbsoluteMin = FullRangeDicomWindow.Min;
                rsCurrentWindow.AbsoluteMax = FullRangeDicomWindow.Max;
                rsCurrentWindow.MinSlider = FullRangeDicomWindow.Min;
                rsCurrentWindow.MaxSlider = FullRangeDicomWindow.Max;
                // The step is 1% of the width but never below 1. A width of 4000 steps by 40, and
                // a width of 50 steps by 1 instead of 0.5.
                rsCurrentWindow.SmallChange = Math.Max(FullRangeDicomWindow.Width / 100, 1);

                vsBrightness.Decimals = _dicomBrightnessContrastHelper.RelativeValueDecimals;
                vsBrightness.AbsoluteMin = 0;
                vsBrightness.AbsoluteMax = 1;
                vsBrightness.MinSlider = 0;
                vsBrightness.MaxSlider = 1;
                vsBrightness.SmallChange = _dicomBrightnessContrastHelper.RelativeValueSmallChange;

                vsContrast.Decimals = _dicomBrightnessContrastHelper.RelativeValueDecimals;
                vsContrast.AbsoluteMin = 0;
                vsContrast.AbsoluteMax = 1;
                vsContrast.MinSlider = 0;
                vsContrast.MaxSlider = 1;
                vsContrast.SmallChange = _dicomBrightnessContrastHelper.RelativeValueSmallChange;
                UpdateValueSliderBrightnessContrastTooltips();

                // X-ray limits and clipping bounds need a loaded scan, and the first scan stands
                // for all.
                if (AllDicomScans.Count > 0)
                {
                    MinMaxDouble range = AllDicomScans[0].XRayRange;
                    vsXRayBlacklevel.ConfigureSlider(
                        range.Min,
                        range.Max,
                        AllDicomScans[0].XRayBlacklevel,
                        true);
                    vsXRayBlacklevel.SetAbsoluteMinAndAbsoluteMax(range.Min, range.Max);

                    var headBounds = DicomDisplaySettingsModel.DicomHeadScanBoundingBoxO;
                    // Each clipping axis spans the box centre plus or minus its axis length. A
                    // centre x of 10 with an axis length of 50 gives -40 to 60.
                    rsClipPlaneX.AbsoluteMin = headBounds.Center.x - headBounds.AxisLengths.x;
                    rsClipPlaneX.AbsoluteMax = headBounds.Center.x + headBounds.AxisLengths.x;
                    rsClipPlaneY.AbsoluteMin = headBounds.Center.y - headBounds.AxisLengths.y;
                    rsClipPlaneY.AbsoluteMax = headBounds.Center.y + headBounds.AxisLengths.y;
                    rsClipPlaneZ.AbsoluteMin = headBounds.Center.z - headBounds.AxisLengths.z;
                    rsClipPlaneZ.AbsoluteMax = headBounds.Center.z + headBounds.AxisLengths.z;
                    
                    // All three clipping sliders are opened to the full new range before
                    // updateClippingSliderValues derives their current values.
                    rsClipPlaneX.MinSlider = rsClipPlaneX.AbsoluteMin;
                    rsClipPlaneX.MaxSlider = rsClipPlaneX.AbsoluteMax;
                    rsClipPlaneY.MinSlider = rsClipPlaneY.AbsoluteMin;
                    rsClipPlaneY.MaxSlider = rsClipPlaneY.AbsoluteMax;
                    rsClipPlaneZ.MinSlider = rsClipPlaneZ.AbsoluteMin;
                    rsClipPlaneZ.MaxSlider = rsClipPlaneZ.AbsoluteMax;
                    updateClippingSliderValues();
                }
            }
        }

        /// <summary>
        /// Sets initial ranges and values for the threshold sliders from the smallest interval
        /// containing all windows of the first scan. Nothing happens until at least one window
        /// exists.
        /// </summary>
        private void InitializeDicomSliderBoundaries()
        {
            if (WindowList.Count > 0)
            {
                double min = AllDicomScans[0].SmallestIntervalContainingAllWindows.Item1;
                double max = AllDicomScans[0].SmallestIntervalContainingAllWindows.Item2;
                double width = Math.Abs(max - min);
                // The start threshold is the midpoint of the selected window: a window of 200 to
                // 1200 gives 200 + 500 = 700.
                double threshold = SelectedWindow.Min + Math.Abs(SelectedWindow.Max - SelectedWindow.Min) / 2.0;
                double smallChange = Math.Max(width / 100, 1);
                vsIsoInnerThreshold.ConfigureSlider(min, max, threshold, true, smallChange);
                vsMediaThreshold.ConfigureSlider(min, max, threshold, true, smallChange);
                vsMediaDenseThreshold.ConfigureSlider(min, max, threshold, true, smallChange);
                vsMediaCustomThreshold.ConfigureSlider(min, max, threshold, true, smallChange);
                // The highlight value starts at the top of the range.
                vsSolidHighlightValue.ConfigureSlider(min, max, max, true, smallChange);
                // The highlight width limits are 10% of min and max. A range of -1000 to 3000
                // gives -100 to 300, with a step of max(3, 1) = 3.
                double solidHighlightWidthMin = min * 0.1;
                double solidHighlightWidthMax = max * 0.1;
                vsSolidHighlightWidth.ConfigureSlider(solidHighlightWidthMin, solidHighlightWidthMax, vsSolidHighlightWidth.Value, true, Math.Max(solidHighlightWidthMax / 100, 1));
                // The media scale can reach a quarter of the range width, for example 1000 for a
                // width of 4000.
                double mediaScaleMax = width * 0.25;
                vsMediaScale.ConfigureSlider(vsMediaScale.MinSlider, mediaScaleMax, vsMediaScale.Value, true, Math.Max(mediaScaleMax / 100, 1));
                // The outer iso threshold's upper limit is the inner threshold's current value,
                // which keeps outer below inner. It is configured last because it reads the inner
                // slider after that slider was set above.
                vsIsoOuterThreshold.ConfigureSlider(min, vsIsoInnerThreshold.Value.Value, threshold, true, smallChange);
            }
        }

        /// <summary>
        /// Rebuilds the patient, study and series tree from scratch. Patients come before studies,
        /// and studies before series. Each patient node carries its patient name block for
        /// incognito blurring. For every study a default series is chosen and selected, and it also
        /// gets a border while a DICOM load is pending. The info box is shown and passed to
        /// VisualTreeConfigurator once the tree is built.
        /// </summary>
        private void PopulateTreeView(List<DicomInfo> allDicomInfos, TreeView selectedDICOMTreeView, ItemsControl infoBox)
        {
            if (allDicomInfos == null || selectedDICOMTreeView == null || dicomInfoBox == null) { return; }

            selectedDICOMTreeView.Items.Clear();

            List<DicomSeries> allSeriesInTree = new List<DicomSeries>();
            // The list is replaced on each rebuild, so incognito toggling reaches only the name
            // blocks in the current tree.
            _treeTextBlocksToHideInIncognitoMode = new List<TextBlock>();
            foreach (DicomInfo di in allDicomInfos)
            {
                // An info entry without patients adds nothing to the tree.
                if (di.Patients == null)
                {
                    continue;
                }
                foreach (DicomPatient patient in di.Patients)
                {
                    TreeViewItem treePatientItem = new TreeViewItem();
                    TextBlock patientNameTextBlock = new TextBlock { Text = ParsePatientName(patient.PatientName) };
                    patientNameTextBlock.SetValue(IncognitoBlur.ActiveProperty, IsIncognitoModeActive);
                    _treeTextBlocksToHideInIncognitoMode.Add(patientNameTextBlock);
                    treePatientItem.Header = patientNameTextBlock;
                    treePatientItem.Tag = patient;
                    treePatientItem.IsExpanded = true;
                    foreach (DicomStudy study in patient.Studies)
                    {
                        TreeViewItem treeStudyItem = new TreeViewItem();
                        treeStudyItem.Header = ConfigBase.Translation["Dicom.Study"] + " " + (!string.IsNullOrEmpty(study.Description) ? study.Description : "N/A");
                        treeStudyItem.Tag = study;
                        treeStudyItem.IsExpanded = true;

                        TreeViewItem defaultOrSerializedSeries;
                        foreach (DicomSeries ds in study.Series)
                        {
                            TreeViewItem treeSeriesItem = new TreeViewItem();
                            treeSeriesItem.Header = ConfigBase.Translation["Dicom.Series"] + " " + (!string.IsNullOrEmpty(ds.Description) ? ds.Description : "N/A") + " (" + ds.ImageCount + " " + ConfigBase.Translation["DicomFolderSelectionDialog.TreeView.Images"] + ")";
                            treeSeriesItem.Tag = ds;
                            treeStudyItem.Items.Add(treeSeriesItem);
                            // Series are collected once per UID across every patient and study
                            // seen so far.
                            if (!allSeriesInTree.Any((seTmp) => { return seTmp.UID == ds.UID; }))
                            {
                                allSeriesInTree.Add(ds);
                            }
                        }
                        treePatientItem.Items.Add(treeStudyItem);
                        // The candidate list is cumulative, so the choice can fall on a series
                        // from an earlier study. The tree item is searched only among this study's
                        // series, so in that case null comes back and nothing is selected here.
                        defaultOrSerializedSeries = GetDefaultOrSerializedSeries(treeStudyItem.Items, allSeriesInTree);
                        if (defaultOrSerializedSeries != null)
                        {
                            defaultOrSerializedSeries.IsSelected = true;
                            if(IsDicomDataLoadingInPending)
                            {
                                defaultOrSerializedSeries.BorderThickness = new Thickness(2.0);
                                defaultOrSerializedSeries.BorderBrush = Application.Current.Resources["BrandBrush2"] as Brush;
                            }
                        }
                    }
                    selectedDICOMTreeView.Items.Add(treePatientItem);
                }
            }
            infoBox.Visibility = Visibility.Visible;
            VisualTreeConfigurator.Walk(infoBox);
        }

        /// <summary>
        /// Rebuilds DicomInformation for a patient and records the patient as _selectedPatient,
        /// which only this overload does. Development mode lists every field the provider can read.
        /// Otherwise it shows name, ID, birth date and sex followed by the provider's extra items,
        /// with "N/A" for missing values.
        /// </summary>
        private void UpdateDicomInfoBox(DicomPatient patient)
        {
            DicomInformation.Clear();
            _selectedPatient = patient;
            if (DentalData.Config.ApplicationSettings.DicomDevelopmentMode)
            {
                foreach (var dii in _dicomDataProvider.GetAllAvailableDicomFileInformationPatient(patient))
                {
                    DicomInformation.Add(dii);
                }
            }
            else
            {
                string name = ParsePatientName(patient.PatientName);
                // Name and birth date are marked for incognito blur, while ID and sex are not.
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Patient.Name"], name) { IncognitoBlurActive = IsIncognitoModeActive });
                string id = string.IsNullOrEmpty(patient.ID) ? "N/A" : patient.ID;
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Patient.ID"], id));
                string birthDate = patient.BirthDate.HasValue ? patient.BirthDate.Value.ToShortDateString() : "N/A";
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Patient.BirthDate"], birthDate) { IncognitoBlurActive = IsIncognitoModeActive });
                string sex = string.IsNullOrEmpty(patient.Sex) ? "N/A" : ParsePatientSex(patient.Sex);
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Patient.Gender"], sex));
                
                foreach (var dii in _dicomDataProvider.GetAdditionalDicomFileInformationPatient(patient))
                {
                    DicomInformation.Add(dii);
                }
            }
        }

        /// <summary>
        /// Rebuilds DicomInformation for a study: every provider field in development mode,
        /// otherwise description, accession number and date, followed by the provider's extra
        /// items. Missing values show as "N/A", and dates use the current culture's short date
        /// format.
        /// </summary>
        private void UpdateDicomInfoBox(DicomStudy study)
        {
            DicomInformation.Clear();
            if (DentalData.Config.ApplicationSettings.DicomDevelopmentMode)
            {
                foreach (var dii in _dicomDataProvider.GetAllAvailableDicomFileInformationStudy(study))
                {
                    DicomInformation.Add(dii);
                }
            }
            else
            {
                string description = string.IsNullOrEmpty(study.Description) ? "N/A" : study.Description;
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Study.Description"], description));
                string acessionNumber = string.IsNullOrEmpty(study.AccessionNumber) ? "N/A" : study.AccessionNumber;
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Study.AcessionNumber"], acessionNumber));
                string date = study.DateTime.HasValue ? study.DateTime.Value.ToShortDateString() : "N/A";
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Study.Date"], date));
                
                foreach (var dii in _dicomDataProvider.GetAdditionalDicomFileInformationStudy(study))
                {
                    DicomInformation.Add(dii);
                }                
            }
        }

        /// <summary>
        /// Rebuilds DicomInformation for a series in the same pattern: modality, description, image
        /// count, image type and date, followed by the provider's extra items, or every provider
        /// field in development mode.
        /// </summary>
        private void UpdateDicomInfoBox(DicomSeries series)
        {
            DicomInformation.Clear();
            if (DentalData.Config.ApplicationSettings.DicomDevelopmentMode)
            {
                foreach (var dii in _dicomDataProvider.GetAllAvailableDicomFileInformationSeries(series))
                {
                    DicomInformation.Add(dii);
                }
            }
            else
            {                
                string modality = string.IsNullOrEmpty(series.Modality) ? "N/A" : series.Modality;
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Series.Modality"], modality));
                string description = string.IsNullOrEmpty(series.Description) ? "N/A" : series.Description;
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Series.Description"], description));
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Series.Images"], series.ImageCount.ToString()));
                string imageType = string.IsNullOrEmpty(series.ImageType) ? "N/A" : series.ImageType;
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Series.ImageType"], imageType));
                string date = series.DateTime.HasValue? series.DateTime.Value.ToShortDateString() : "N/A";
                DicomInformation.Add(new DicomInformationItem(ConfigBase.Translation["DicomInformation.Series.Date"], date));

                foreach (var dii in _dicomDataProvider.GetAdditionalDicomFileInformationSeries(series))
                {
                    DicomInformation.Add(dii);
                }
            }
        }

        /// <summary>
        /// Formats a DICOM person name, whose components are separated by carets. The first caret
        /// becomes ", ", the second becomes a space, and everything from a third caret on is
        /// dropped. "A^B^C^D" gives "A, B C". A name without carets comes back unchanged, and a
        /// null or empty name gives "N/A".
        /// </summary>
        public static String ParsePatientName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "N/A";
            // first case: name is in DICOM format
            Regex regEx = new Regex(Regex.Escape("^"));
            string parsedName = regEx.Replace(name, ", ", 1);
            parsedName = regEx.Replace(parsedName, " ", 1);
            if (parsedName.IndexOf('^') > 0)
            {
                parsedName = parsedName.Remove(parsedName.IndexOf('^'));
            }
            return parsedName;
        }

        /// <summary>
        /// Keeps only the first character when it is M, F or O, so "Male" gives "M". Any other
        /// first character, including lower case, gives "N/A", and an empty string is returned as
        /// it is. The callers above check for null or empty first.
        /// </summary>
        public static String ParsePatientSex(String Sex)
        {
            if (Sex.Count() > 0)
            {
                if (Sex.ElementAt(0).ToString().Equals("M") || Sex.ElementAt(0).ToString().Equals("F") || Sex.ElementAt(0).ToString().Equals("O"))
                {
                    return Sex.ElementAt(0).ToString();
                }
                else { return "N/A"; }
            }
            else { return Sex; }
        }

        /// <summary>
        /// Chooses the series to preselect. It takes the series already selected for the head scan
        /// first, then the first restricted UID if that series is among the candidates, and
        /// otherwise the candidate with the most images. It then returns the tree item with that
        /// UID from seriesList. ComposeDicomSeriesInformationForDisplay runs on every call,
        /// whatever is found.
        /// </summary>
        private TreeViewItem GetDefaultOrSerializedSeries(ItemCollection seriesList, List<DicomSeries> dicomSeriesList)
        {
            DicomSeries selected = CurrentSelectedSeriesForPatientHeadScan;
            // Exists is tested before Single because Single throws on zero or several matches. The
            // candidates are unique by UID, so exactly one match remains.
            if (selected == null && RestrictToDICOMSeriesUIDs.Any() && RestrictToDICOMSeriesUIDs[0] != null && dicomSeriesList.Exists((s) => { return s.UID == RestrictToDICOMSeriesUIDs[0]; }))
            {
                selected = dicomSeriesList.Single((s) => { return s.UID == RestrictToDICOMSeriesUIDs[0]; });
            }
            if (selected == null)
            {
                selected = dicomSeriesList[0];
                foreach (DicomSeries dicomSeriesTmp in dicomSeriesList)
                {
                    // The strict comparison keeps the first of several equal counts. Counts of
                    // 120, 300 and 300 select the second series.
                    if (selected.ImageCount < dicomSeriesTmp.ImageCount)
                    {
                        selected = dicomSeriesTmp;
                    }
                }
            }
            TreeViewItem selectedTreeViewItem = null;
            if (seriesList != null && selected != null)
            {
                foreach (TreeViewItem treeItem in seriesList)
                {
                    // Every item is compared, so if UIDs repeated, the last match would win.
                    if ((treeItem.Tag as DicomSeries).UID == selected.UID)
                    {
                        selectedTreeViewItem = treeItem;
                    }
                }
            }

            ComposeDicomSeriesInformationForDisplay();

            return selectedTreeViewItem;
        }

        /// <summary>
        /// Collects the radio buttons that are direct children of ModeButtonsGrid into
        /// visualizationModeButtons. Buttons nested deeper are not picked up.
        /// </summary>
        private void PopulateVisualizationModeButtonList()
        {
            foreach (var child in ModeButtonsGrid.Children)
            {
                if (child is RadioButton)
                {
                    visualizationModeButtons.Add(child as RadioButton);
                }
            }
        }
    }
}
