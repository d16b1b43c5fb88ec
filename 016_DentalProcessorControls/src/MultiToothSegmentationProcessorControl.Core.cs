using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using WPFToothSelectionControlv2;

namespace DentalProcessorControls
{
    /// <summary>
    /// The rest of the multi-tooth segmentation control that none of its rests holds: the tooth selection (next, previous,
    /// skip as missing), the marks and colours of the teeth, the correction tab, the occlusal and frontal axis editors,
    /// the background tasks and the clean-up.
    /// </summary>
    public partial class MultiToothSegmentationProcessorControl
    {
        /// <summary>
        /// The corrections of the correction tab (its list: the tooth area, the occlusal axis).
        /// </summary>
        private enum CorrectionMode
        {
            CorrectToothArea,
            AdjustOcclusalAxis
        }

        private sealed record VisualizationEntry(string Name);

        /// <summary>
        /// The helper objects the control shows, by name.
        /// </summary>
        private static class Visualization
        {
            public static readonly VisualizationEntry FrontalAxis = new VisualizationEntry("FrontalAxis");
        }

        private bool _contentLoaded;
        private bool _performFrontalAxisVisualizationPreview;
        private double _selectedMarginPointGridSize;
        private bool _toggleAdvancedEditingEnabled;
        private CancellationTokenSource _processorAbortedByUserTimeoutCts;
        private List<Tooth> _teethRejected = new List<Tooth>();
        private List<Tooth> undefinedTeeth = new List<Tooth>();
        private List<ViewerObject> _visObjectsHidables = new List<ViewerObject>();
        private readonly Dictionary<string, SceneCreatableVisObjectHolder> _visObjects = new Dictionary<string, SceneCreatableVisObjectHolder>();
        private readonly Dictionary<Tooth, Vec3?> _toothNumberPositions = new Dictionary<Tooth, Vec3?>();

        /// <summary>
        /// Set once the user changed which teeth exist (a tooth skipped as missing), so the numbering is refreshed on accept.
        /// </summary>
        private bool CurrentTeethNumberingParametersMayBeModified { get; set; }

        /// <summary>
        /// With this set, the tooth models are saved on accept only after the user applied corrections (with a timeout).
        /// </summary>
        public virtual bool AcceptAutoSaveToothModelsOnlyWhenCorrectionsWereApplied => false;

        /// <summary>
        /// How the input part's texture is drawn while the teeth are segmented; a step chooses its own.
        /// </summary>
        protected virtual TextureMaterialMode SegmentationTextureMaterialMode => default;

        /// <summary>
        /// Detection or segmentation runs in the background.
        /// </summary>
        private bool BackgroundTasksAreRunning => PerformAutoDetectionIsRunning == true || AutoSegmentationThread?.IsAlive == true;

        /// <summary>
        /// The program's main window, read on the UI thread (the detection asks for it from the background).
        /// </summary>
        private Window mainWindow => Dispatcher.CheckAccess() ? Window.GetWindow(this) : Dispatcher.Invoke(() => Window.GetWindow(this));

        /// <summary>
        /// The correction tab and its tools are usable; a change updates them.
        /// </summary>
        public bool ToggleAdvancedEditingEnabled
        {
            get { return _toggleAdvancedEditingEnabled; }
            set
            {
                if (_toggleAdvancedEditingEnabled == value)
                    return;
                _toggleAdvancedEditingEnabled = value;
                UpdateCorrectionTabEnabled();
                RaisePropertyChanged();
            }
        }

        private Task CancelBackgroundTasks(bool callingWithoutAsyncAwaitFromMainUIState = false)
        {
            return asyncCancelAutoDetectionTask(callingWithoutAsyncAwaitFromMainUIState);
        }

        private void cancelProcessor()
        {
            Processor?.WatchDogOfAsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun?.CancelAsync();
            AsyncAwaitHelper?.WatchDog?.CancelAsync();
        }

        private Task AutoSaveProcessorControlHostScene()
        {
            return AutoSaveSceneToProjectDirForProcessorAsync();
        }

        #region teeth

        /// <summary>
        /// Selects the tooth after the start tooth (before it with backwards) in the jaw's order. onlyTeethToMark skips the
        /// teeth already segmented or missing, wrapAround goes on from the other end; autoSelect without a start tooth
        /// takes the first tooth still to mark. Returns whether a tooth was selected.
        /// </summary>
        private bool SelectNextTooth(bool autoSelect, Tooth startTooth, bool backwards = false, bool onlyTeethToMark = false, bool wrapAround = false)
        {
            if (_processor == null)
                return false;
            List<Tooth> order = _processor.GetTeethSorted().Where(t => _processor.ApplicableTeethConsideringWorksOnUpperJaw.Contains(t)).ToList();
            if (backwards)
                order.Reverse();
            Func<Tooth, bool> candidate = t => !(onlyTeethToMark || autoSelect) || _teeth2Mark.Contains(t);
            Tooth next = null;
            int start = startTooth == null ? -1 : order.IndexOf(startTooth);
            for (int i = start + 1; i < order.Count && next == null; i++)
                if (candidate(order[i]))
                    next = order[i];
            if (next == null && (wrapAround || startTooth == null))
                for (int i = 0; i < order.Count && i <= start && next == null; i++)
                    if (candidate(order[i]) && order[i] != startTooth)
                        next = order[i];
            if (next == null)
                return false;
            CurrentTooth = next;
            UpdateCorrectionTabEnabled();
            return true;
        }

        /// <summary>
        /// Makes the tooth the current one (its labels and colours follow); with forceUpdate also when it already is.
        /// </summary>
        private void ChangeToothAndSwitchCurrentLabelsIfRequired(Tooth tooth, bool forceUpdate, bool selectCorrectionTab = false)
        {
            if (tooth != CurrentTooth || forceUpdate)
                CurrentTooth = tooth;
            if (selectCorrectionTab)
                tabControl.SelectedItem = tiAdvancedOptions;
            UpdateCorrectionTabEnabled();
        }

        /// <summary>
        /// Marks the tooth as segmented, with the colour of the key (the segmented colour by default); with save the
        /// processor keeps its correction.
        /// </summary>
        private void UI_MarkTooth(Tooth tooth, string colorKey = null, bool save = true)
        {
            if (!_teethMarked.Contains(tooth))
                _teethMarked.Add(tooth);
            _teeth2Mark.Remove(tooth);
            tsc[tooth.ToothNumber.ToString()].ColorKey = colorKey ?? ToothMarkedDescription;
            if (save)
                _processor.StoreCorrection(tooth);
        }

        /// <summary>
        /// Removes the tooth's segmented part; the tooth is to be segmented again.
        /// </summary>
        private void RemoveSegmentedTooth(Tooth tooth)
        {
            if (_processor == null || tooth == null)
                return;
            ToothPart segmented = _processor.GetSegmentedToothPart(tooth);
            if (segmented != null)
                tooth.RemovePart(segmented);
            _teethMarked.Remove(tooth);
            _teethUnplausible.Remove(tooth);
            if (_processor.ApplicableTeethConsideringWorksOnUpperJaw.Contains(tooth) && !_teeth2Mark.Contains(tooth))
                _teeth2Mark.Add(tooth);
            tsc[tooth.ToothNumber.ToString()].ColorKey = tooth == CurrentTooth ? CurrentToothDescription : ToothToMarkDescription;
            UpdateAcceptEnabled();
        }

        /// <summary>
        /// Sorts the applicable teeth into segmented (marked) and still to segment, colours them and selects the first
        /// tooth still to segment.
        /// </summary>
        private Task LoadSegmentedSegmentsAndApplyToNumberedTeeth()
        {
            _teeth2Mark = new List<Tooth>();
            _teethMarked = new List<Tooth>();
            foreach (Tooth tooth in _processor.ApplicableTeethConsideringWorksOnUpperJaw)
            {
                if (_processor.HasSegmentedToothPart(tooth))
                {
                    UI_MarkTooth(tooth, save: false);
                }
                else
                {
                    _teeth2Mark.Add(tooth);
                    tsc[tooth.ToothNumber.ToString()].ColorKey = ToothToMarkDescription;
                }
            }
            SelectNextTooth(true, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// After detection: every applicable tooth gets the colour of its state, and a tooth still to segment is selected.
        /// </summary>
        private void BestFitColorOrPosition()
        {
            foreach (Tooth tooth in _processor.ApplicableTeethConsideringWorksOnUpperJaw)
            {
                string key = _teethUnplausible.Contains(tooth) ? UnplausibleSegmentationDescription
                    : _teethMarked.Contains(tooth) ? ToothMarkedDescription
                    : _teethDefinedAsMissing.Contains(tooth) ? NotExistingToothDescription
                    : ToothToMarkDescription;
                tsc[tooth.ToothNumber.ToString()].ColorKey = key;
            }
            if (CurrentTooth == null || !_teeth2Mark.Contains(CurrentTooth))
                SelectNextTooth(true, null);
        }

        /// <summary>
        /// Segmented teeth are present in the scan: they no longer count as missing.
        /// </summary>
        private void MarkCurrentApplicableExistingSegmentedTeethAsExistingInScan()
        {
            foreach (Tooth tooth in _processor.ApplicableTeeth.Where(_processor.HasSegmentedToothPart))
            {
                _teethDefinedAsMissing.Remove(tooth);
                FixReconstructionTypeIfRequiredForToothToSegment(tooth, false);
            }
        }

        /// <summary>
        /// A tooth skipped as missing gets the missing reconstruction type; a segmented tooth loses it.
        /// </summary>
        private static void FixReconstructionTypeIfRequiredForToothToSegment(Tooth tooth, bool missing)
        {
            if (missing && tooth.ReconstructionType == ReconstructionType.None)
                tooth.ReconstructionType = ReconstructionType.Missing;
            else if (!missing && tooth.ReconstructionType == ReconstructionType.Missing)
                tooth.ReconstructionType = ReconstructionType.None;
        }

        /// <summary>
        /// Shows the number of the tooth at its detected position.
        /// </summary>
        private void ShowToothNumber(Tooth tooth, Vec3? position = null)
        {
            _toothNumberPositions[tooth] = position;
            tsc[tooth.ToothNumber.ToString()].TooltipText = tooth.ToothNumberForDisplay;
        }

        /// <summary>
        /// The detection reports a tooth position while it runs: its number is shown there.
        /// </summary>
        private void ActivelyCheckToothPosition(Tooth tooth, Vec3 position, System.Drawing.Color color)
        {
            Dispatcher.BeginInvoke(new Action(() => ShowToothNumber(tooth, position)));
        }

        /// <summary>
        /// Shows only the parts of the jaw side the step works on.
        /// </summary>
        private void ShowJaw(bool upperJaw)
        {
            foreach (ToothPart part in GetJaw().AllParts)
            {
                SaveVisibilityFlag(part, false);
                part.Visible = part.IsUpper == upperJaw;
            }
        }

        /// <summary>
        /// The tooth chart shows the teeth of the jaw side; the applicable ones can be chosen.
        /// </summary>
        private void ConfigureToothSelectionControl(bool upperJaw)
        {
            foreach (Tooth tooth in GetJaw().Teeth.Where(t => t.IsUpper == upperJaw))
            {
                bool applicable = _processor.ApplicableTeeth.Contains(tooth);
                ToothControl entry = tsc[tooth.ToothNumber.ToString()];
                entry.IsEnabled = applicable;
                entry.ColorKey = !applicable ? NotApplicableToothDescription
                    : _processor.HasSegmentedToothPart(tooth) ? ToothMarkedDescription
                    : ToothToMarkDescription;
                if (applicable && !_processor.HasSegmentedToothPart(tooth) && !_teeth2Mark.Contains(tooth))
                    _teeth2Mark.Add(tooth);
            }
        }

        private void OnToothClickedByUser(ToothEventArgs e)
        {
            Tooth tooth = _processor?.ApplicableTeeth.FirstOrDefault(t => t.ToothNumber == e.ToothNumber);
            if (tooth != null)
                ChangeToothAndSwitchCurrentLabelsIfRequired(tooth, false);
        }

        private void ToothSelectionControl_ToothDoubleClicked(object sender, MouseButtonEventArgs e)
        {
            if (CurrentTooth != null && _processor.HasSegmentedToothPart(CurrentTooth))
                tabControl.SelectedItem = tiAdvancedOptions;
        }

        private void buttonPreviousTooth_Click(object sender, RoutedEventArgs e)
        {
            if (!SelectNextTooth(false, CurrentTooth, true, false, true))
                SelectNextTooth(true, null);
            UpdateAcceptEnabled(false);
        }

        /// <summary>
        /// The current tooth is not in the scan: it is skipped as missing and the next tooth is selected.
        /// </summary>
        private void buttonSkipAsMissingTooth_Click(object sender, RoutedEventArgs e)
        {
            Tooth tooth = CurrentTooth;
            if (tooth == null)
                return;
            StatisticsLogUsage("SkipAsMissingTooth");
            RemoveSegmentedTooth(tooth);
            _teeth2Mark.Remove(tooth);
            if (!_teethDefinedAsMissing.Contains(tooth))
                _teethDefinedAsMissing.Add(tooth);
            FixReconstructionTypeIfRequiredForToothToSegment(tooth, true);
            CurrentTeethNumberingParametersMayBeModified = true;
            if (!SelectNextTooth(false, tooth, false, true, true))
                CurrentTooth = null;
            tsc[tooth.ToothNumber.ToString()].ColorKey = NotExistingToothDescription;
            UpdateAcceptEnabled();
        }

        #endregion

        #region segmentation

        private Task<ToothPart> BeginExtractSegmentedTooth(Tooth tooth, bool restoreFeatureLabel, bool? wasUserMouseClickOnMeshEvent, bool? meshSegmentationTriggeredFromCorrectionTab)
        {
            return MeshSegmentation(tooth, restoreFeatureLabel, wasUserMouseClickOnMeshEvent, meshSegmentationTriggeredFromCorrectionTab);
        }

        /// <summary>
        /// Segments the tooth at the location (in the background); the part is extracted afterwards.
        /// </summary>
        private bool AutoSegmentation(Tooth tooth, Vec3 location)
        {
            return _processor != null && tooth != null && _processor.PerformAutoSegmentation(location, false, _teethMarked, null, null);
        }

        /// <summary>
        /// Detects and segments the teeth still to mark; with an interval again after it while teeth remain and the last
        /// run found some.
        /// </summary>
        private async Task AutoSegmentationTask_RepeatIntervallV2(int repeatIntervalMilliseconds = 0)
        {
            while (!ClosingOrIsClosed)
            {
                await PerformAutoDetection();
                if (repeatIntervalMilliseconds <= 0 || _teeth2Mark.Count == 0 || PerformAutoDetectionDidRunWithSomeResults != true)
                    break;
                await Task.Delay(repeatIntervalMilliseconds);
            }
            UpdateAcceptEnabled();
        }

        /// <summary>
        /// A new tooth part: it is shown and coloured as segmented; the correction tab follows when asked.
        /// </summary>
        private void OnMeshSegmentationFinished(ToothPart generatedToothPart, bool? andShowInputView, bool? andSelectAdvancedParametersSettingsView)
        {
            if (generatedToothPart != null)
            {
                generatedToothPart.Visible = true;
                Tooth tooth = generatedToothPart.Tooth;
                if (tooth != null)
                {
                    CorrectedTeethApplied.Add(tooth);
                    UI_MarkTooth(tooth, tooth == CurrentTooth ? CurrentToothDescription : null, save: false);
                }
            }
            if (andShowInputView == true)
                MakeCurrentInputPartTransparent(false);
            if (andSelectAdvancedParametersSettingsView == true)
                tabControl.SelectedItem = tiAdvancedOptions;
            UpdateCorrectionTabEnabled();
            UpdateAcceptEnabled();
        }

        private void ShowErrorAndSwitchToAdvancedTabWithCorrection(string messageKey, string titleKey)
        {
            SolverenNotification.Show(ConfigBase.Translation[messageKey], ConfigBase.Translation[titleKey], MessageBoxImage.Warning);
            UpdateCorrectionTabEnabled();
            if (tiAdvancedOptions.IsEnabled)
                tabControl.SelectedItem = tiAdvancedOptions;
        }

        private void SwitchToTexture()
        {
            CurrentInputPart?.SetTexture(0, true);
            CurrentInputPart?.SetTextureMaterialMode(0, SegmentationTextureMaterialMode);
        }

        private void SwitchFromTexture()
        {
            CurrentInputPart?.SetTexture(0, false);
        }

        private void DeactivateFreeforming()
        {
            foreach (ToothPart part in _processor.GetAllPartsForInput(true))
                part.FreeformingAllowed = false;
        }

        #endregion

        #region correction tab

        private void UpdateCorrectionTabEnabled()
        {
            tiAdvancedOptions.IsEnabled = ToggleAdvancedEditingEnabled && CurrentTooth != null && _processor != null && _processor.HasSegmentedToothPart(CurrentTooth);
        }

        private void FillTabCorrectionSelectionList()
        {
            rbAdjustOcclusalAxis.Visibility = ApplicationSettings.AreOcclusalAxisEditingPointsShowUp ? Visibility.Visible : Visibility.Collapsed;
            correctionTabCorrectionSelectionList.SelectedItem = rbCorrectToothArea;
        }

        /// <summary>
        /// In the correction tab the input part of the tooth is seen through (its opacity is kept to restore).
        /// </summary>
        private void MakeCurrentInputPartTransparent(bool transparent)
        {
            ToothPart part = CurrentInputPart;
            if (part == null)
                return;
            if (transparent)
            {
                if (!CorrectionTabOpacityBackup.ContainsKey(part))
                    CorrectionTabOpacityBackup[part] = part.Opacity;
                part.Opacity = 0.5;
            }
            else if (CorrectionTabOpacityBackup.TryGetValue(part, out double opacity))
            {
                part.Opacity = opacity;
                CorrectionTabOpacityBackup.Remove(part);
            }
        }

        private void CorrectionTabOpacityUndoBackup()
        {
            foreach (KeyValuePair<ToothPart, double> entry in CorrectionTabOpacityBackup)
                entry.Key.Opacity = entry.Value;
            CorrectionTabOpacityBackup.Clear();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ignoreSelectionChangedEvent || e.OriginalSource != tabControl || tabControl.SelectedItem == _lastSelectedTab)
                return;
            _lastSelectedTab = tabControl.SelectedItem;
            if (tabControl.SelectedItem == tiAdvancedOptions)
                MakeCurrentInputPartTransparent(true);
            else
                CorrectionTabOpacityUndoBackup();
            UpdateAcceptEnabled();
        }

        private void correctionTabCorrectionSelectionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _CurrentCorrectionModeInCorrectTab = rbAdjustOcclusalAxis.IsSelected ? CorrectionMode.AdjustOcclusalAxis : CorrectionMode.CorrectToothArea;
            _isOcclusalAxisEditing = _CurrentCorrectionModeInCorrectTab == CorrectionMode.AdjustOcclusalAxis;
            foreach (KeyValuePair<Tooth, DirectionEditInterface> entry in _occlusalAxisEditInterfaces)
                entry.Value.Visible = _isOcclusalAxisEditing && entry.Key == CurrentTooth;
            markBrushSize.Visibility = _isOcclusalAxisEditing ? Visibility.Collapsed : Visibility.Visible;
        }

        private void markBrushSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            _selectedMarginPointGridSize = MarkBrushSizeToMarginPointGridSize();
        }

        /// <summary>
        /// The grid of the margin points follows the brush size.
        /// </summary>
        private double MarkBrushSizeToMarginPointGridSize()
        {
            return markBrushSize.Value.GetValueOrDefault();
        }

        /// <summary>
        /// Applies the corrected area: the current tooth's part is made again from it.
        /// </summary>
        private async void bApply_Click(object sender, RoutedEventArgs e)
        {
            Tooth tooth = CurrentTooth;
            if (tooth == null)
                return;
            StatisticsLogUsage("ApplyCorrection");
            await BeginExtractSegmentedTooth(tooth, false, false, true);
        }

        private void bRemovePart_Click(object sender, RoutedEventArgs e)
        {
            RemoveSegmentedTooth(CurrentTooth);
            UpdateCorrectionTabEnabled();
        }

        /// <summary>
        /// Writes the bottom generation parameters of the sliders to the teeth and makes the segmented teeth again.
        /// </summary>
        private async void buttonApplyAdvancedGenerationParameters_Click(object sender, RoutedEventArgs e)
        {
            if (_processor == null || _ModifiedConstructionParametersForBottomGeneration == null)
                return;
            foreach (KeyValuePair<ValueSlider, ConstructionParam> entry in _ModifiedConstructionParametersForBottomGeneration)
                _processor.SetCommonParameterForApplicableTeeth(entry.Value, entry.Key.Value);
            foreach (Tooth tooth in _teethMarked.ToList())
                await BeginExtractSegmentedTooth(tooth, true, false, false);
        }

        /// <summary>
        /// The bottom generation sliders show the teeth's parameters again.
        /// </summary>
        private void ResetValuesOfImplant()
        {
            if (_ModifiedConstructionParametersForBottomGeneration == null)
                return;
            foreach (KeyValuePair<ValueSlider, ConstructionParam> entry in _ModifiedConstructionParametersForBottomGeneration)
                ConfigureValueSliderFromParam(_processor.ApplicableTeeth, entry.Value, entry.Key, true);
        }

        private void EnforceGuiToSettings()
        {
            btnAutosegmentAll.Visibility = ApplicationSettings.MultiToothSegmentationPerformAutoDetectionAllowed ? Visibility.Visible : Visibility.Collapsed;
            expAdvancedGenerationParameters.Visibility = ApplicationSettings.MultiToothSegmentationShowAdvancedBottomGenerationParameters ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Without treatment presets there is no preset of the treatment object to set for the step.
        /// </summary>
        private Task SetTreatmentObjectSpecificDefaultPresetTemporary()
        {
            return Task.CompletedTask;
        }

        #endregion

        #region axes

        /// <summary>
        /// The editor of the tooth's occlusal axis, made once and shown with the correction.
        /// </summary>
        private void CreateOcclusalAxisCorrection(Tooth tooth, bool visible)
        {
            if (!_occlusalAxisEditInterfaces.TryGetValue(tooth, out DirectionEditInterface dei))
            {
                dei = new DirectionEditInterface(Scene, MaterialColor.Yellow, _processor.GetDefinedOcclusalAxisOrNaNOrZero(tooth)) { Tag = tooth };
                dei.EditActionFinishedEvent += OcclusalAxisEditInterface_EditActionFinishedEvent;
                _occlusalAxisEditInterfaces.Add(tooth, dei);
            }
            dei.Visible = visible;
        }

        private string GetOcclusalAxisDoc(Tooth tooth)
        {
            return "OcclusalAxis." + tooth.ToothNumber;
        }

        private void OcclusalAxisEditInterface_EditActionFinishedEvent(BasicEditInterface sender)
        {
            OcclusalAxisChangedByUserAsync(sender);
        }

        private void OnOcclusalAxisChangedByUser(BasicEditInterface sender)
        {
            OcclusalAxisChangedByUserAsync(sender);
        }

        /// <summary>
        /// The frontal direction of the jaw: from the centre of the applicable teeth to the centre of the front teeth
        /// (numbers ending in 1 or 2), in the occlusal plane; the y axis when it cannot be told.
        /// </summary>
        private Vec3 GuessFrontalAxis()
        {
            List<Vec3> all = new List<Vec3>();
            List<Vec3> front = new List<Vec3>();
            foreach (Tooth tooth in _processor.ApplicableTeeth)
            {
                ToothPart part = _processor.GetPartForInput(tooth) ?? _processor.GetSegmentedToothPart(tooth);
                if (part == null || part.BoundingBox.IsEmpty)
                    continue;
                Vec3 center = part.GetCenter();
                all.Add(center);
                if (tooth.ToothNumber % 10 == 1 || tooth.ToothNumber % 10 == 2)
                    front.Add(center);
            }
            if (all.Count == 0 || front.Count == 0)
                return Vec3.AxisY;
            Vec3 direction = CPlane.ZPlane.projectVector(Mean(front) - Mean(all));
            return direction.isZeroVector || direction.isNaN_Or_Infinity ? Vec3.AxisY : direction.GetNormalized();
        }

        private static Vec3 Mean(List<Vec3> points)
        {
            Vec3 sum = Vec3.Zero;
            foreach (Vec3 p in points)
                sum = sum + p;
            return sum * (1.0 / points.Count);
        }

        private SceneCreatableVisObjectHolder CreateVisProjectReferencePlaneEdgePoints()
        {
            return _frontalAxisEditInterface == null ? null : new SceneCreatableVisObjectHolder(_frontalAxisEditInterface);
        }

        #endregion

        /// <summary>
        /// Ends the step's display: handlers off, the editors removed, visibilities and opacities back as they were.
        /// </summary>
        private void CleanUp()
        {
            if (_isCleanupRunning)
                return;
            _isCleanupRunning = true;
            try
            {
                if (_scene != null)
                    _scene.OnMouseDownObject -= _scene_OnMouseDownObject;
                tsc.ToothClicked -= OnToothClickedByUser;
                tsc.MouseDoubleClick -= ToothSelectionControl_ToothDoubleClicked;
                tabControl.SelectionChanged -= TabControl_SelectionChanged;
                foreach (DirectionEditInterface dei in _occlusalAxisEditInterfaces.Values)
                {
                    dei.EditActionFinishedEvent -= OcclusalAxisEditInterface_EditActionFinishedEvent;
                    dei.Dispose();
                }
                _occlusalAxisEditInterfaces.Clear();
                if (_frontalAxisEditInterface != null)
                {
                    _frontalAxisEditInterface.EditActionFinishedEvent -= _frontalAxisEditInterface_EditActionFinishedEvent;
                    _frontalAxisEditInterface.Dispose();
                    _frontalAxisEditInterface = null;
                }
                _visObjects.Clear();
                foreach (ViewerObject hidden in _visObjectsHidables)
                    hidden.Visible = true;
                _visObjectsHidables.Clear();
                CorrectionTabOpacityUndoBackup();
                RestoreTransparencyAndMouseColliderFlag();
                RestoreVisibilityFlags();
                _SollaDorTemporaryDisabledLock?.Dispose();
                _SollaDorTemporaryDisabledLock = null;
                _processorAbortedByUserTimeoutCts?.Dispose();
                _processorAbortedByUserTimeoutCts = null;
            }
            finally
            {
                _isCleanupRunning = false;
            }
        }
    }
}
