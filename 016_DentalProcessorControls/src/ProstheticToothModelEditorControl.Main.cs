using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls
{
    /// <summary>
    /// The tooth model editor's members that no other file holds: the set's values the view edits, the
    /// editor modes of its processor, undo/redo of the edited tooth models and the validation of the
    /// scaling and pocket offset values.
    /// </summary>
    public partial class ProstheticToothModelEditorControl
    {
        #region editor modes

        /// <summary>
        /// True when the processor edits the library models of a tooth bow instead of a prosthetic tooth set.
        /// </summary>
        bool IsNonProstheticLibraryToothEditorMode => m_processor != null && m_processor.IsNonProstheticLibraryToothEditorMode;

        bool IsProstheticLibraryToothEditorMode => !IsNonProstheticLibraryToothEditorMode;

        /// <summary>
        /// The part type of the library tooth models the editor changes.
        /// </summary>
        ToothPartType LibraryToothPartType => m_processor.LibraryToothPartType;

        ReconstructionType LibraryToothReconstructionType => m_processor.LibraryToothReconstructionType;

        static bool UseNestingIntegration => ProstheticToothModelEditor.UseNestingIntegration;

        #endregion

        #region values of the set the view edits

        string _SetName, _Supplier, _Series, _HeadShape, _UniqueIdentifier, _Version;
        CPlane _OcclusalPlane = CPlane.NaN, _FinalSetupPlaneLeft = CPlane.NaN, _FinalSetupPlaneRight = CPlane.NaN;
        List<string> _CompatibleWith = new List<string>();
        bool? _TeethRequireMachining;
        double _Distance3436 = double.NaN, _Distance4446 = double.NaN, _Distance1323 = double.NaN;
        double? _MinScalingFactor, _MaxScalingFactor, _ToothPocketOffsetMinimum;

        public string SetName { get => _SetName; set { _SetName = value; RaisePropertyChanged(); } }
        public string Supplier { get => _Supplier; set { _Supplier = value; RaisePropertyChanged(); } }
        public string Series { get => _Series; set { _Series = value; RaisePropertyChanged(); } }
        public string HeadShape { get => _HeadShape; set { _HeadShape = value; RaisePropertyChanged(); } }
        public string UniqueIdentifier { get => _UniqueIdentifier; set { _UniqueIdentifier = value; RaisePropertyChanged(); } }
        public string Version { get => _Version; set { _Version = value; RaisePropertyChanged(); } }
        public CPlane OcclusalPlane { get => _OcclusalPlane; set { _OcclusalPlane = value; RaisePropertyChanged(); } }
        public CPlane FinalSetupPlaneLeft { get => _FinalSetupPlaneLeft; set { _FinalSetupPlaneLeft = value; RaisePropertyChanged(); } }
        public CPlane FinalSetupPlaneRight { get => _FinalSetupPlaneRight; set { _FinalSetupPlaneRight = value; RaisePropertyChanged(); } }
        public List<string> CompatibleWith { get => _CompatibleWith; set { _CompatibleWith = value ?? new List<string>(); RaisePropertyChanged(); } }
        public bool? TeethRequireMachining { get => _TeethRequireMachining; set { _TeethRequireMachining = value; RaisePropertyChanged(); } }
        public double Distance3436 { get => _Distance3436; set { _Distance3436 = value; RaisePropertyChanged(); } }
        public double Distance4446 { get => _Distance4446; set { _Distance4446 = value; RaisePropertyChanged(); } }
        public double Distance1323 { get => _Distance1323; set { _Distance1323 = value; RaisePropertyChanged(); } }
        public double? MinScalingFactor { get => _MinScalingFactor; set { _MinScalingFactor = value; RaisePropertyChanged(); } }
        public double? MaxScalingFactor { get => _MaxScalingFactor; set { _MaxScalingFactor = value; RaisePropertyChanged(); } }
        public double? ToothPocketOffsetMinimum { get => _ToothPocketOffsetMinimum; set { _ToothPocketOffsetMinimum = value; RaisePropertyChanged(); } }

        /// <summary>
        /// The teeth of the loaded set (or tooth bow); the set shares the list, so its changes are the set's.
        /// </summary>
        public List<ProstheticToothSet.Tooth> Teeth
        {
            get => m_Teeth;
            set
            {
                m_Teeth = value;
                UpdateSelectToothToEditItems();
                RaisePropertyChanged();
            }
        }

        #endregion

        #region loading and saving

        /// <summary>
        /// Loads a prosthetic tooth set, or in the non-prosthetic mode the tooth bow, from the file and shows it.
        /// </summary>
        private void LoadSet(string fileName)
        {
            if (IsNonProstheticLibraryToothEditorMode)
            {
                m_CurrentSet = null;
                m_CurrentNonProstheticLibraryToothBow = ToothBow.LoadFromFile(fileName);
                m_CurrentNonProstheticLibraryToothBowFilename = m_CurrentNonProstheticLibraryToothBow != null ? fileName : null;
            }
            else
            {
                m_CurrentNonProstheticLibraryToothBow = null;
                m_CurrentNonProstheticLibraryToothBowFilename = null;
                m_CurrentSet = ProstheticToothSet.LoadFromFile(fileName);
            }

            if (m_CurrentSet == null && m_CurrentNonProstheticLibraryToothBow == null)
            {
                SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticToothModelEditor.LoadSetFailed", fileName), Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            m_ExcludedTeeth.Clear();
            UpdateViewFromSet(m_CurrentSet);
            UpdateToothSelectionControl();
        }

        /// <summary>
        /// Saving runs the checks first; the set is only written when they pass or the user goes on.
        /// </summary>
        private Task HandlebuttonSaveSet_Click()
        {
            return ButtonCheck_Click(buttonSaveSet, null);
        }

        private async void buttonSaveSet_Click(object sender, RoutedEventArgs e)
        {
            await HandlebuttonSaveSet_Click();
        }

        #endregion

        #region tooth selection

        /// <summary>
        /// Fills both tooth combo boxes with "All" and the numbers of the set's teeth.
        /// </summary>
        private void UpdateSelectToothToEditItems()
        {
            var items = new List<string> { ConfigBase.Translation["All"] };
            if (m_Teeth != null)
                items.AddRange(m_Teeth.Select(t => t.Number.ToString()));
            comboBoxSelectToothToEdit.ItemsSource = items;
            comboBoxSelectToothToEdit2.ItemsSource = items;
            comboBoxSelectToothToEdit.SelectedIndex = 0;
            comboBoxSelectToothToEdit2.SelectedIndex = 0;
        }

        private void comboBoxSelectToothToEdit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (expanderPlacement.IsExpanded)
                EnableToothFreeforming();
        }

        private void expanderPlacement_Expanded(object sender, RoutedEventArgs e)
        {
            EnableToothFreeforming();
        }

        private void expanderPlacement_Collapsed(object sender, RoutedEventArgs e)
        {
            DisableToothFreeforming();
        }

        /// <summary>
        /// Shows on the tooth selection control whether the tooth is in the set and has its model.
        /// </summary>
        private void UpdateToothColorIndicators(Tooth tooth, ProstheticToothSet.Tooth setTooth, ToothPart part)
        {
            var toothControl = toothSelectionControl[tooth.ToothNumber.ToString()];
            if (toothControl != null)
                toothControl.ColorKey = GetColorKeyForTooth(setTooth.Number);
        }

        #endregion

        #region checks and repairs

        /// <summary>
        /// The model teeth of the selected library parts, with their numbers, positions and axes.
        /// </summary>
        private List<ModelTooth> GetModelsToCheck()
        {
            var models = new List<ModelTooth>();
            foreach (ToothPart part in GetSelectedToothPartsToEdit() ?? new List<ToothPart>())
            {
                models.Add(new ModelTooth { Number = part.Tooth.ToothNumber, Position = part.Location, AxisMesial = part.AxisMesial, AxisOcclusal = part.AxisOcclusal });
            }
            return models;
        }

        private List<ToothPart> GetPartsOfModels(List<ModelTooth> models)
        {
            return models.Select(m => GetJaw()[m.Number]?[LibraryToothPartType]).Where(p => p != null).ToList();
        }

        /// <summary>
        /// Checks the feature labels each model needs and puts a marker on every part that misses one.
        /// </summary>
        private ProstheticToothModelEditor.ValidationResult CheckAndMarkFeatureLabelRequirements(List<ModelTooth> models)
        {
            RemoveLabelErrorDebugMarkers();
            var result = new ProstheticToothModelEditor.ValidationResult();
            foreach (ToothPart part in GetPartsOfModels(models))
            {
                var partResult = ProstheticToothModelEditor.CheckFeatureLabelRequirements(part, ToothModelFeatureLabels);
                if (partResult)
                {
                    result.Errors.AddRange(partResult.Errors);
                    var marker = new SphereObject(GetScene(), part.Location, 0.5) { Name = _labelErrorMarkerName };
                    GetScene().AddObject(marker);
                    m_LabelErrorDebugMarkers.Add(marker);
                }
            }
            return result;
        }

        readonly List<SphereObject> m_LabelErrorDebugMarkers = new List<SphereObject>();

        private void RemoveLabelErrorDebugMarkers()
        {
            foreach (SphereObject marker in m_LabelErrorDebugMarkers)
            {
                GetScene()?.RemoveObject(marker);
                marker.Dispose();
            }
            m_LabelErrorDebugMarkers.Clear();
        }

        private Task<string> VisualizeProblems(List<ModelTooth> models, bool visualize, bool selfIntersections, bool meshProblems, bool showMessage)
        {
            return VisualizeProblems(GetPartsOfModels(models), visualize, selfIntersections, meshProblems, showMessage);
        }

        /// <summary>
        /// Looks for self-intersections and mesh problems on the parts; returns the problems found as text ("" for none)
        /// and shows them when asked to.
        /// </summary>
        private async Task<string> VisualizeProblems(List<ToothPart> parts, bool visualize, bool selfIntersections, bool meshProblems, bool showMessage)
        {
            if (parts == null || parts.Count == 0 || (!selfIntersections && !meshProblems))
                return "";

            ProstheticToothModelEditor.ValidationResult result = await AsyncAwaitHelper.callFuncAsync(() => ProstheticToothModelEditor.FindProblemRegions(parts, selfIntersections, meshProblems, visualize, AsyncAwaitHelper.WatchDog));
            string message = string.Join(Environment.NewLine, result.Errors.Select(issue => issue.TranslationId == null ? issue.Message : ConfigBase.Translation[issue.TranslationId]));
            if (showMessage && !string.IsNullOrWhiteSpace(message))
            {
                SolverenNotification.Show(message, Title, MessageBoxImage.Warning);
            }
            return message;
        }

        private RetVal Though_problem_region_VisualisationEnforced(List<ToothPart> parts, bool repairSelfIntersections, bool repairMeshProblems)
        {
            if (AsyncAwaitHelper.WatchDog.CancellationPending)
                return RetVal.CANCEL;
            return ProstheticToothModelEditor.RepairToothModels(parts, repairSelfIntersections, repairMeshProblems, AsyncAwaitHelper.WatchDog);
        }

        /// <summary>
        /// Rebuilds the part mirrored from this one, so it follows its changed source.
        /// </summary>
        private void PartsMirroredFromThisNeedUpdate(ToothPart source)
        {
            ToothPart mirrored = GetMirroredOrMirrorSourceToothPart(source);
            if (mirrored != null && ProstheticToothModelEditor.IsMirroredTooth(mirrored))
                ProstheticToothModelEditor.UpdateToothModelFromMirroredTooth(mirrored);
        }

        /// <summary>
        /// Stores the state of the edited parts as an undo step.
        /// </summary>
        private void StoreBackupForChangedParts()
        {
            m_FeatureLabelEditorUndoRedoControlInformation ??= new UndoRedoControlInformation();
            foreach (ToothPart part in GetSelectedToothPartsToEdit(true) ?? new List<ToothPart>())
                m_FeatureLabelEditorUndoRedoControlInformation.AddPart(part, true);
        }

        private void buttonOptimizeTriangulation_Click(object sender, RoutedEventArgs e)
        {
            var parts = GetSelectedToothPartsToEdit(true);
            if (parts != null)
                OptimizeToothModels(parts);
        }

        private async void buttonVisualizeProblems_Click(object sender, RoutedEventArgs e)
        {
            bool onlySelfIntersections = sender == buttonVisualizeSelfIntersections;
            await VisualizeProblems(GetSelectedToothPartsToEdit(), true, true, !onlySelfIntersections, true);
        }

        #endregion

        #region viewer events

        private void viewer_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            m_IsMouseDownOn = true;
            // A click on a library model of the set selects its tooth for editing.
            if (args.ViewerObject is ToothPart part && part.PartType == LibraryToothPartType && part.Tooth != null && m_Teeth != null && m_Teeth.Any(t => t.Number == part.Tooth.ToothNumber))
            {
                comboBoxSelectToothToEdit.SelectedItem = part.Tooth.ToothNumber.ToString();
            }
        }

        private void viewer_OnMouseMoveOverObject(ViewerMouseEventArgs args)
        {
            m_CurrentlySelectedViewerObjectID = args.ViewerObject is ToothPart part && part.Tooth != null ? part.Tooth.ToothNumber : -1;
        }

        private void viewer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The button went up outside the viewer.
            if (m_IsMouseDownOn && e.Button == System.Windows.Forms.MouseButtons.None)
                EndMouseAction();
        }

        private void viewer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            EndMouseAction();
        }

        private void viewer_MouseLeave(object sender, EventArgs e)
        {
            EndMouseAction();
        }

        /// <summary>
        /// Ends a mouse action; a moved tooth is stored as an undo step.
        /// </summary>
        private void EndMouseAction()
        {
            m_IsMouseDownOn = false;
            if (m_TriggerBackupOnNextMouseUp)
            {
                m_TriggerBackupOnNextMouseUp = false;
                StoreBackupForChangedParts();
            }
        }

        private void viewer_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            GetScene()?.ZoomToFullScene();
        }

        private void OnViewer_OnViewerKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == System.Windows.Forms.Keys.Z)
                e.Handled = Undo();
            else if (e.Control && e.KeyCode == System.Windows.Forms.Keys.Y)
                e.Handled = Redo();
        }

        private void OnViewer_OnViewerKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Escape gives up the tooth selection.
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
                comboBoxSelectToothToEdit.SelectedIndex = 0;
        }

        /// <summary>
        /// A moved tooth model takes its new place and axes into the set.
        /// </summary>
        private void OnViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMoved)
        {
            if (vobj is ToothPart part && part.Tooth != null)
            {
                UpdateAxisForTooth(part.Tooth, part);
                m_TriggerBackupOnNextMouseUp = true;
            }
        }

        #endregion

        /// <summary>
        /// Undoes the last stored change of the edited tooth models.
        /// </summary>
        public bool Undo()
        {
            return m_FeatureLabelEditorUndoRedoControlInformation != null && m_FeatureLabelEditorUndoRedoControlInformation.Undo();
        }

        /// <summary>
        /// Redoes the last undone change of the edited tooth models.
        /// </summary>
        public bool Redo()
        {
            return m_FeatureLabelEditorUndoRedoControlInformation != null && m_FeatureLabelEditorUndoRedoControlInformation.Redo();
        }

        /// <summary>
        /// No error of the control as a whole; the single values are checked by the indexer.
        /// </summary>
        public string Error => null;

        /// <summary>
        /// The validation message of the scaling factor bounds and the pocket offset, null when the value is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(MinScalingFactor):
                    case nameof(MaxScalingFactor):
                        if ((MinScalingFactor.HasValue && MinScalingFactor.Value <= 0) || (MaxScalingFactor.HasValue && MaxScalingFactor.Value <= 0))
                            return ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.NotPositive"];
                        if (MinScalingFactor.HasValue && MaxScalingFactor.HasValue && MinScalingFactor.Value > MaxScalingFactor.Value)
                            return ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.MinGreaterThanMax"];
                        break;
                    case nameof(ToothPocketOffsetMinimum):
                        if (ToothPocketOffsetMinimum.HasValue && ToothPocketOffsetMinimum.Value < 0)
                            return ConfigBase.Translation["ProstheticToothModelEditor.ValidationError.Negative"];
                        break;
                }
                return null;
            }
        }
    }
}
