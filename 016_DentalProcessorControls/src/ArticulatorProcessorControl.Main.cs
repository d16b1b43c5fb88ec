namespace DentalProcessorControls
{
    using System;
    using System.Collections.Generic;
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
    using DentalGUIHelper;
    using DentalHelperLib;
    using DentalProcessors;
    using DentalProcessors.Models.Interface;
    using static DentalData.JawMovementFileFormats.DentalMeasurement;

    /// <summary>
    /// The main part of the articulator control: its processor, state fields, constructor and the helpers its rests call.
    /// </summary>
    public partial class ArticulatorProcessorControl
    {
        /// <summary>
        /// While alive, changes of the helper planes checkbox are made by the control, not chosen by the user.
        /// </summary>
        private sealed class ArticulatorHelperPlanesCheckboxCheckedLockToken : IDisposable
        {
            public bool IsActive { get; private set; } = true;

            public void Dispose() => IsActive = false;
        }

        /// <summary>
        /// The result of the last removal of intersections between the jaw scans (its mesh deformations can be undone).
        /// </summary>
        private RemoveIntersectionsBetweenJawScanData_Result m_RemoveIntersectionsBetweenJawScanData_Result;

        private ArticulatorPlanesTool _articulatorPlanesTool;

        /// <summary>
        /// The tool windows of the jaw correction and of the tooth selection, while open.
        /// </summary>
        private DentalToolWindow m_ArticulatorJawCorrectionWindow;
        private DentalToolWindow m_ArticulatorToothSelectWindow;
        private ArticulatorToothSelection toothselection;

        /// <summary>
        /// Restarts the articulator a moment after the last slider change.
        /// </summary>
        private readonly DispatcherTimer m_Timer;

        /// <summary>
        /// Set when Accept was asked for while a run or the jaw correction was going on; accepted when it ends.
        /// </summary>
        private bool AcceptPending;

        /// <summary>
        /// Set once the step was rejected or cancelled.
        /// </summary>
        private bool cancelled;

        /// <summary>
        /// The articulator list and the last set values of each articulator.
        /// </summary>
        private ArticulatorSettingsXML aSettings = new ArticulatorSettingsXML();

        private bool _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged;
        private bool? _falseColorBarCheckedBeforeCorrectJaws;
        private ArticulatorHelperPlanesCheckboxCheckedLockToken _lockTocken;
        private bool _wasBiteRaisedOnPrepare;
        private bool? _lastRunMoveLowerJaw;

        /// <summary>
        /// The jaw motion data loaded from a measurement file: the registration, the marks the jaws were placed from, the
        /// articulator values it proposes, the ranges of motion, the sliders it may set and their names.
        /// </summary>
        private JawMovementFileFormats.MovementRegisterInfo _movementRegisterInfo;
        private List<Vec3> _MarkDataFromJawMotion;
        private List<JMArticulatorSettingsBase> _artiSettings;
        private List<Rom> _roms;
        private List<ValueSlider> _artiValuesAffectedByJawMotion;
        private Dictionary<ValueSlider, string> _jawMotionArtiParamTranslations;

        /// <summary>
        /// The slider values before the jaw motion set them; put back when the jaw motion data is reset.
        /// </summary>
        private readonly Dictionary<ValueSlider, double?> _valuesBeforeJawMotion = new Dictionary<ValueSlider, double?>();

        /// <summary>
        /// The parts hidden while the movements run.
        /// </summary>
        private readonly List<ToothPart> _partsHiddenDuringRun = new List<ToothPart>();

        private DistanceToAntagonistVisualizationLock m_DistanceToAntagonistVisualizationLock;
        private JawMovementLock m_JawMovementLock;
        private ViewerObject oldArticulationPlaneVisualizationSettings;

        /// <summary>
        /// Set once the movements ran.
        /// </summary>
        private bool ArticulatorRan;

        public ArticulatorProcessorControl()
        {
            InitializeComponent();
            m_Timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            m_Timer.Tick += M_Timer_Tick;
            foreach (ValueSlider slider in ValueSliders)
            {
                slider.ValueChanged += ValueSlider_ValueChanged;
            }
            AsyncAwaitHelper.OnIsRunningChanged += AsyncHelper_OnIsRunningChanged;
        }

        /// <summary>
        /// Raised when the brush selection changed the articulator's tooth lists.
        /// </summary>
        public event ArticulatorToothSelectionChangedEventHandler ArticulatorToothSelectionByBrushChanged = delegate { };

        public override IProcessor Processor
        {
            get => base.Processor;
            set
            {
                base.Processor = value;
                m_processor = value as ArticulatorProcessor;
            }
        }

        /// <summary>
        /// Whether the step ended with accept or with reject (IAcceptedOrRejected).
        /// </summary>
        public bool IsAccepted { get; private set; }

        public bool IsRejected { get; private set; }

        /// <summary>
        /// Set once the selected articulator was started and initialized.
        /// </summary>
        public bool isInitialized { get; private set; }

        public bool AutoDisposeProcessorOnControlDispose { get; set; } = true;

        public IArticulatorProcessor IArticulatorProcessor => m_processor;

        public AsyncAwaitHelperBase AsyncAwaitHelperBase => AsyncAwaitHelper;

        private AsyncAwaitHelper asyncHelper => AsyncAwaitHelper;

        private BusyControl asyncHelperControl => AsyncAwaitHelper.BusyControl;

        /// <summary>
        /// The library folder name of the articulator selected in the list.
        /// </summary>
        private string SelectedArtiFolderName
        {
            get => ListBoxArtiModel.SelectedItem as string;
            set => ListBoxArtiModel.SelectedItem = value;
        }

        /// <summary>
        /// The helper planes checkbox is offered when the settings allow it and there are planes.
        /// </summary>
        public bool ArticulatorShowHelperPlanesCheckbox => ApplicationSettings.ArticulatorShowHelperPlanesCheckbox && _articulatorPlanesTool != null;

        /// <summary>
        /// The user's last choice of the helper planes checkbox.
        /// </summary>
        public bool ArticulatorHelperPlanesCheckboxChecked { get; private set; }

        private bool HasUpperJawProstheticTooth => GetJaw() != null && GetJaw().UpperTeeth.Any(t => t.ReconstructionType == ReconstructionType.Prosthesis);

        /// <summary>
        /// The antagonist the articulator gives the restorations: the jaw opposite to the one they are adapted on.
        /// </summary>
        private AntagonistType AntagonistTypeOfSelectedArticulator => m_processor.isAdaptRestorationsOnUpper() ? AntagonistType.LowerJawAntagonist : AntagonistType.UpperJawAntagonist;

        private IEnumerable<ValueSlider> ValueSliders => new[]
        {
            BennettLeftSlider, BennettRightSlider, HeightIncisNeedOffsetSlider, TiltLeftSlider, TiltRightSlider, RotationAxisLeftSlider,
            RotationAxisRightSlider, RotateFrontplateYLeftSlider, RotateFrontplateYRightSlider, RotateFrontplateZSlider, TiltFrontplateSlider,
            ImmediateSideshiftLeftSlider, ImmediateSideshiftRightSlider, ProtrusionRunLengthSlider, RetrusionRunLengthSlider,
            LaterotrusionRightRunLengthSlider, LaterotrusionLeftRunLengthSlider,
        };

        /// <summary>
        /// Starts the articulator selected in the list with the values of the sliders (or, from the correct jaws button,
        /// only resets it to its default state).
        /// </summary>
        public Task UpdateArticulatorFromSelection(object sender, bool? in_OnlyResetArticulatorToDefaultStateWithoutStartingIt = null, bool restoreLastSetArtiSettings = false)
        {
            return StartArticulatorWithSelectedArticulatorAsync(in_OnlyResetArticulatorToDefaultStateWithoutStartingIt, sender, restoreLastSetArtiSettings);
        }

        /// <summary>
        /// The articulator folders the user is most likely to want, best first: the one whose results the jaw keeps, those
        /// used on the jaw before, then the last used articulator types of the settings (by their folder names). Names are
        /// lower case and trimmed; with onlyWithExistingLibraryFolder only names with a folder in the articulator library.
        /// </summary>
        public static async Task<List<string>> GetPreferredArticulatorNamesInOrder(ArticulatorSettingsXML aSettings, Jaw Jaw, AsyncAwaitHelper asyncAwaitHelper, bool onlyWithExistingLibraryFolder)
        {
            var names = new List<string>();
            if (Jaw != null)
            {
                names.Add(Jaw.ArticulatorResults_ArticulatorName);
                if (Jaw.ArticulatorSettingsUsedByArticulatorName != null)
                {
                    names.AddRange(Jaw.ArticulatorSettingsUsedByArticulatorName.Keys);
                }
            }
            if (aSettings?.solverenAS?.articulatorlist != null && aSettings.solverenAM?.Articulators != null)
            {
                foreach (ArticulatorSettingsXML.articulator lastUsed in aSettings.solverenAS.articulatorlist)
                {
                    names.AddRange(aSettings.solverenAM.Articulators.Where(entry => entry.Value == lastUsed.type).Select(entry => entry.Key));
                }
            }
            List<string> ordered = names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.ToLowerInvariant().Trim()).Distinct().ToList();
            if (!onlyWithExistingLibraryFolder)
            {
                return ordered;
            }
            Func<List<string>> existing = () => ordered.Where(n => Directory.Exists(Path.Combine(ApplicationSettings.LibDir ?? string.Empty, "articulator", n))).ToList();
            return asyncAwaitHelper == null ? existing() : await asyncAwaitHelper.callFuncAsync(existing);
        }

        /// <summary>
        /// The preference of an articulator folder: its place in the preferred names (0 is best); names not listed come last.
        /// </summary>
        public static int GetPreferredArticulatorNameCost(string articulatorName, List<string> preferredArticulatorNamesInOrder)
        {
            int index = preferredArticulatorNamesInOrder?.IndexOf(articulatorName) ?? -1;
            return index >= 0 ? index : preferredArticulatorNamesInOrder?.Count ?? 0;
        }

        /// <summary>
        /// Lists the articulator library's folders, the preferred first, selects the one the jaw's results come from (else the
        /// first) and starts it.
        /// </summary>
        private async Task PopulateLibComboBoxAndStartArticulator()
        {
            string libraryFolder = Path.Combine(ApplicationSettings.LibDir ?? string.Empty, "articulator");
            List<string> folders = Directory.Exists(libraryFolder)
                ? Directory.GetDirectories(libraryFolder).Select(d => Path.GetFileName(d)).ToList()
                : new List<string>();
            List<string> preferred = await GetPreferredArticulatorNamesInOrder(aSettings, GetJaw(), null, false);
            folders = folders.OrderBy(f => GetPreferredArticulatorNameCost(f.ToLowerInvariant().Trim(), preferred)).ThenBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();

            ListBoxArtiModel.SelectionChanged -= ListBoxArtiModel_OnSelectionChanged;
            ListBoxArtiModel.Items.Clear();
            foreach (string folder in folders)
            {
                ListBoxArtiModel.Items.Add(folder);
            }
            string jawArticulator = GetJaw()?.ArticulatorResults_ArticulatorName;
            SelectedArtiFolderName = folders.FirstOrDefault(f => string.Equals(f, jawArticulator, StringComparison.OrdinalIgnoreCase)) ?? folders.FirstOrDefault();
            ListBoxArtiModel.SelectionChanged += ListBoxArtiModel_OnSelectionChanged;

            if (SelectedArtiFolderName == null)
            {
                AcceptEnabled = false;
                StatusLabel.Content = ConfigBase.Translation["Articulator.NoArticulatorInLibrary"];
                return;
            }
            await UpdateArticulatorFromSelection(this);
        }

        /// <summary>
        /// Checks the jaws for intersections and removes them where the user (or the auto mode) agrees.
        /// </summary>
        private Task<bool?> RemoveIntersectionsFromJaws()
        {
            return RemoveRestorationErrorIfArticulatorMode();
        }

        /// <summary>
        /// Jaws known not to stand in the articulator's orientation are aligned from the library teeth, or else the jaw
        /// correction is opened (not in the auto or invisible modes). True when the correction was opened.
        /// </summary>
        private async Task<bool> AutoShowCorrectJawsIfRequired()
        {
            Jaw jaw = GetJaw();
            if (jaw == null || jaw.HasArticulatorOrientation != false)
            {
                return false;
            }
            if (TryScandataAutoAlignment())
            {
                jaw.HasArticulatorOrientation = true;
                return false;
            }
            if (m_processor.AutoArticulatorMode || m_processor.InvisibleMode)
            {
                return false;
            }
            await CorrectJaws(this);
            return true;
        }

        /// <summary>
        /// Runs the checked movements off the UI thread and returns those that ran.
        /// </summary>
        private Task<List<ArticulatorMovementType>> RunWithoutUnecesarrySwitchBackToUIThread(double? protrusionSteps, double? laterusionRightSteps, double? laterusionLeftSteps, double? retrusionSteps)
        {
            return asyncHelper.callFuncAsync(() =>
            {
                var movementTypes = new List<ArticulatorMovementType>();
                RunArticulatorMovements(protrusionSteps, laterusionRightSteps, laterusionLeftSteps, retrusionSteps, movementTypes);
                return movementTypes;
            });
        }

        /// <summary>
        /// Hides the visible scan and model builder parts that behave as restorations and not as healthy teeth, so that they
        /// do not take part in the movements; UnhideObjects shows them again.
        /// </summary>
        private void HideObjects()
        {
            _partsHiddenDuringRun.Clear();
            foreach (ToothPart part in m_processor.ApplicableTeeth[0].Jaw.AllParts)
            {
                if (m_processor.IsCurrentlyCompletlyIgnoredPartsInArticulatorSinceLastStart(part))
                {
                    continue;
                }
                bool scanOrModel = ToothPartTypeCollection.ScanData.Contains(part.PartType) || ToothPartTypeCollection.ModelBuilderResults.Contains(part.PartType);
                if (scanOrModel && part.Visible && m_processor.PartsThatCurrentlyBehaveLikeReconstructions.Contains(part) && !m_processor.PartsThatCurrentlyBehaveLikeHealthyTeeth.Contains(part))
                {
                    part.Visible = false;
                    _partsHiddenDuringRun.Add(part);
                }
            }
        }

        private void UnhideObjects()
        {
            foreach (ToothPart part in _partsHiddenDuringRun)
            {
                part.Visible = true;
            }
            _partsHiddenDuringRun.Clear();
        }

        /// <summary>
        /// Writes the slider values into the current articulator settings, so that a restart keeps them.
        /// </summary>
        private void StoreSliderValues()
        {
            ArticulatorSettings settings = ArticulatorParameters.getArticulatorSettings();
            if (settings == null || m_processor == null)
            {
                return;
            }
            foreach (ConstructionParam param in ((IProcessor)m_processor).GetModifiedConstructionParameters() ?? new ConstructionParamCollection())
            {
                ValueSlider slider = GetSliderForConstructionParam(param);
                ProjectFileXML.Parameter parameter = settings.GetParameterForConstructionParam(param);
                if (slider != null && parameter != null && slider.Value.HasValue)
                {
                    parameter.Value = slider.Value.Value;
                }
            }
            settings.UpdateValueFieldsFromParams();
        }

        /// <summary>
        /// Keeps the set values of the articulator on the jaw and as the last used values of its type.
        /// </summary>
        private void SaveSettings2exoAS(string articulatorName)
        {
            if (string.IsNullOrWhiteSpace(articulatorName) || GetJaw() == null)
            {
                return;
            }
            ArticulatorSettings settings = ArticulatorParameters.getArticulatorSettings();
            var node = new ArticulatorSettingsXML.articulator
            {
                type = aSettings.GetValueByKey(aSettings.solverenAM.Articulators, articulatorName) ?? articulatorName,
                incisalHeight = (float)(HeightIncisNeedOffsetSlider.Value ?? settings?.HeightIncisalNeedleOffset ?? 0d),
                incisalHeightExpressedInIncisalNeedleScaleUnit = settings != null && settings.IncisalNeedleRotation && !double.IsNaN(settings.IncisalNeedleRotationFactorUnitToDegree),
            };
            GetJaw().ArticulatorSettingsUsedByArticulatorName ??= new Dictionary<string, ArticulatorSettingsXML.articulator>();
            GetJaw().ArticulatorSettingsUsedByArticulatorName[articulatorName] = node;
            aSettings.solverenAS.articulatorlist.RemoveAll(a => a.type == node.type);
            aSettings.solverenAS.articulatorlist.Insert(0, node);
        }

        /// <summary>
        /// Sets the slider's range and value from the articulator's parameter entry (and its default from the construction
        /// parameter's); without an entry the slider is left as it is.
        /// </summary>
        private void ConfigureValueSliderFromArticulatorParam(ProjectFileXML.Parameter param, ValueSlider valueSlider, ConstructionParam constructionParam)
        {
            if (param == null || valueSlider == null)
            {
                return;
            }
            using (new ValueSlider.ValueChangedEventTemporaryLockToken(valueSlider))
            {
                if (!double.IsNaN(param.MinValue) && !double.IsNaN(param.MaxValue))
                {
                    valueSlider.SetAbsoluteMinAndAbsoluteMax(param.MinValue, param.MaxValue);
                }
                double defaultValue = ConstructionParamDefaults.DefaultParameters[constructionParam];
                if (!double.IsNaN(defaultValue))
                {
                    valueSlider.DefaultValue = defaultValue;
                }
                valueSlider.Value = double.IsNaN(param.Value) ? null : param.Value;
            }
        }

        /// <summary>
        /// The retrusion warning follows the shown settings after the GUI was updated from them.
        /// </summary>
        private void UpdateInfoBoxTextAfterUpdatingGuiFromParam()
        {
            ArticulatorSettings settings = ArticulatorParameters.getArticulatorSettings();
            RetrusionBennetAngleWarning.Visibility = settings != null && radioButtonRetrusion.Visibility == Visibility.Visible && radioButtonRetrusion.IsChecked == true
                && settings.ExecuteRetrusionWithZeroBennettAngle && !settings.CollapseBennettAngle ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Accept is possible at once when the jaw keeps results of the started articulator and no value changed since.
        /// </summary>
        private void CheckMovementsPerformed()
        {
            Jaw jaw = GetJaw();
            AcceptEnabled = jaw != null && jaw.ArticulatorResults.Count > 0 && !m_processor.isParameterChanged()
                && string.Equals(jaw.ArticulatorResults_ArticulatorName, m_InitializedArticulatorName, StringComparison.OrdinalIgnoreCase);
        }

        private void InitHelperPlanesTool()
        {
            if (!ApplicationSettings.AllowArticulatorPlanesTool || m_processor.InvisibleMode)
            {
                return;
            }
            _articulatorPlanesTool ??= ArticulatorPlanesTool.CreateFromMeshData(GetJaw(), GetScene());
            RaisePropertyChanged(nameof(ArticulatorShowHelperPlanesCheckbox));
        }

        /// <summary>
        /// Shows the helper planes while their checkbox is checked.
        /// </summary>
        private void checkShowHelperPlanes()
        {
            if (_articulatorPlanesTool == null || GetJaw() == null)
            {
                return;
            }
            if (ArticulatorShowHelperPlanesCheckbox && checkBoxShowHelperPlanes.IsChecked == true)
            {
                _articulatorPlanesTool.CreateAllPlanes(GetJaw().AllParts);
            }
            else
            {
                _articulatorPlanesTool.DeleteAllPlanes();
            }
        }

        /// <summary>
        /// The jaw correction made its own helper planes: they are the control's from now on.
        /// </summary>
        private void SetArticulatorPlanesTool(ArticulatorPlanesTool articulatorPlanesTool)
        {
            if (_articulatorPlanesTool != null && !ReferenceEquals(_articulatorPlanesTool, articulatorPlanesTool))
            {
                _articulatorPlanesTool.Dispose();
            }
            _articulatorPlanesTool = articulatorPlanesTool;
            RaisePropertyChanged(nameof(ArticulatorShowHelperPlanesCheckbox));
        }

        /// <summary>
        /// Once the jaw correction window shows, the user is told what to do in it.
        /// </summary>
        private void ask(object sender, EventArgs e)
        {
            if (sender is Window window)
            {
                window.ContentRendered -= ask;
            }
            SolverenNotification.Show("Articulator.CorrectJaws.Hint", "Articulator.CorrectJaws.Hint.Title", MessageBoxImage.Information, true);
        }

        /// <summary>
        /// The parts of the articulator's teeth are shown (the others keep their state), the ortho parts as the jaw says.
        /// </summary>
        private void SetPartVisibilities()
        {
            SaveVisibilityFlags(false);
            foreach (ToothPart part in m_processor.PossibleParts)
            {
                part.Visible = true;
            }
            OrthoParts_UpdateVisibility();
        }

        /// <summary>
        /// The jaw takes the settings' situ and wax-up scan flags the first time; the scans left out are hidden.
        /// </summary>
        private void InitializeArticulatorIgnoreScanFlagsAndChangeVisibilityOfScansIfNecessary()
        {
            Jaw jaw = GetJaw();
            if (!m_processor.m_ArticulatorIgnoreSituScansBefore.HasValue)
            {
                jaw.ArticulatorIgnoreSituScans = ApplicationSettings.ArticulatorIgnoreSituScans;
            }
            if (!m_processor.m_ArticulatorIgnoreWaxupScansBefore.HasValue)
            {
                jaw.ArticulatorIgnoreWaxupScans = ApplicationSettings.ArticulatorIgnoreWaxupScans;
            }
            if (m_processor.InvisibleMode)
            {
                return;
            }
            var ignored = new List<ToothPart>();
            if (jaw.ArticulatorIgnoreSituScans)
            {
                ignored.AddRange(jaw.AllPartsOfType(ToothPartType.MeshSiDentalsitu));
            }
            if (jaw.ArticulatorIgnoreWaxupScans)
            {
                ignored.AddRange(jaw.AllPartsOfType(ToothPartType.MeshSiWaxup));
            }
            foreach (ToothPart part in ignored)
            {
                SaveVisibilityFlag(part, false);
                part.Visible = false;
            }
        }

        /// <summary>
        /// Where model builder results exist, the jaw uses them as scan data as the settings say.
        /// </summary>
        private void PrepareControlForModelBuilderResults()
        {
            if (GetJaw().AllParts.Any(p => ToothPartTypeCollection.ModelBuilderResults.Contains(p.PartType)))
            {
                GetJaw().ArticulatorUseModelPartsAsScanData = ApplicationSettings.ArticulatorUseModelPartsAsScanData;
            }
        }

        /// <summary>
        /// The ortho planned teeth are shown while they are used as scan data.
        /// </summary>
        private void OrthoParts_UpdateVisibility()
        {
            foreach (ToothPart part in GetJaw().AllPartsOfType(ToothPartType.OrthoPlannedTooth))
            {
                part.Visible = GetJaw().ArticulatorUseOrthoPlannedToothAsScanData;
            }
        }

        /// <summary>
        /// Shows the brush selection of an earlier session.
        /// </summary>
        private void ShowTexturesIfNecessary()
        {
            if (m_processor.InvisibleMode || !ArticulatorToothSelectionWithBrush.IsBackupExists(m_processor.PossibleParts))
            {
                return;
            }
            ArticulatorToothSelectionWithBrush.UseModel(m_processor.PossibleParts, GetJaw().ArticulatorUseModelPartsAsScanData, ArticulatorToothSelection.ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel, false);
        }

        /// <summary>
        /// Marks the scans of the step as holding temporary articulator results (with the reason).
        /// </summary>
        private void MarkScansAsHavingArticulatorTemporaryResults(string reason)
        {
            ErrorReporting.AddSessionEvent("Articulator." + reason);
            foreach (ToothPart part in m_processor.PossibleParts.Where(p => ToothPartTypeCollection.ScanData.Contains(p.PartType)))
            {
                part.SetMeshData_String("ArticulatorTemporaryResults", reason);
            }
        }

        private void CloseInfluencingToothPopup()
        {
            InfluencingToothPopup.IsOpen = false;
        }

        /// <summary>
        /// The brush selection of the influencing teeth no longer fits the changed meshes: it is dropped and the user told.
        /// </summary>
        private void ReinitializeInfluencingTeethSelectionAndWarnUser(string reason)
        {
            ErrorReporting.AddSessionEvent(reason);
            if (!ArticulatorToothSelectionWithBrush.IsBackupExists(m_processor.PossibleParts))
            {
                return;
            }
            ArticulatorToothSelectionWithBrush.StoreOrRestoreTempValuesBackups(m_processor.PossibleParts, false, ArticulatorToothSelection.ArticulatorToothSelectionWithBrushSelectedPartsOnlyTextureChannel);
            SolverenNotification.Show("Articulator.InfluencingTeethSelectionReset", "Articulator.InfluencingTeethSelectionReset.Title", MessageBoxImage.Warning, false);
        }

        /// <summary>
        /// Places the jaws from the facebow registration of a jaw motion file (its upper position), with the bite registration
        /// where the file requires one.
        /// </summary>
        private async Task LoadFacebowData(dental_measurement dentalMeasurement)
        {
            if (dentalMeasurement.RequiresRegistration)
            {
                ToothPart registrationPart = GetJaw()?.AllPartsOfType(ToothPartType.PreparedTooth | ToothPartType.PreparationModel | ToothPartType.PreparationModelAntagonist, true).FirstOrDefault();
                if (registrationPart == null)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["Articulator.Facebow.BiteRegisterRequired"], ConfigBase.Translation["Articulator.Facebow.BiteRegisterRequired.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                _movementRegisterInfo = JawMovementHelper.ExtractMovementRegisterInfo(registrationPart);
            }
            if (dentalMeasurement.UpperPosition == null)
            {
                return;
            }
            await UpdateArticulatorFromSelection(CorrectJawsButton);
            if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
            {
                m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
                m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
                m_RemoveIntersectionsBetweenJawScanData_Result = null;
                panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
            }
            _MarkDataFromJawMotion = dentalMeasurement.UpperPosition.MarkData;
            if (m_processor.RearticulateFromJawMotion(_MarkDataFromJawMotion, _movementRegisterInfo?.Plane) == RetVal.OK)
            {
                jawMotionModelArticulationContainer.Visibility = Visibility.Visible;
                bJawMotionModelArticulationReapply.IsEnabled = false;
                bJawMotionModelArticulationUndo.IsEnabled = true;
            }
            await UpdateArticulatorFromSelection(this);
        }

        /// <summary>
        /// Takes the articulator values a jaw motion file proposes.
        /// </summary>
        private void LoadArtiSettings(dental_measurement dentalMeasurement)
        {
            _artiSettings = dentalMeasurement.ArticulatorSettings ?? new List<JMArticulatorSettingsBase>();
            _roms = dentalMeasurement.Roms;
            UpdateArticulatorSettingsFromJawMotion();
        }

        /// <summary>
        /// Sets the sliders to the values of the jaw motion (those the jaw motion may set, when that is known); the values
        /// before are kept for the undo, and the restart follows the slider change.
        /// </summary>
        private void UpdateArticulatorSettingsFromJawMotion()
        {
            if (_delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged || _artiSettings == null)
            {
                return;
            }
            var changed = new List<string>();
            foreach (JMArticulatorSettingsBase setting in _artiSettings)
            {
                ValueSlider slider = GetSliderForConstructionParam(setting.Parameter);
                if (slider == null || (_artiValuesAffectedByJawMotion != null && !_artiValuesAffectedByJawMotion.Contains(slider)) || slider.Value == setting.Value)
                {
                    continue;
                }
                if (!_valuesBeforeJawMotion.ContainsKey(slider))
                {
                    _valuesBeforeJawMotion[slider] = slider.Value;
                }
                slider.Value = setting.Value;
                changed.Add(_jawMotionArtiParamTranslations != null && _jawMotionArtiParamTranslations.TryGetValue(slider, out string name) ? name : setting.Parameter.ToString());
            }
            if (changed.Count == 0)
            {
                return;
            }
            StoreSliderValues();
            jawMotionSettingsContainer.Visibility = Visibility.Visible;
            SolverenNotification.Show(ConfigBase.Translation["Articulator.JawMotionArticulatorSettingsApplied"] + Environment.NewLine + string.Join(Environment.NewLine, changed), "Articulator.JawMotionArticulatorSettingsApplied.Title", MessageBoxImage.Information, false);
        }

        /// <summary>
        /// Drops the jaw motion data: the sliders get their values before it back and the jaws their place before it.
        /// </summary>
        private void ResetJawMotionData()
        {
            foreach (KeyValuePair<ValueSlider, double?> entry in _valuesBeforeJawMotion)
            {
                entry.Key.Value = entry.Value;
            }
            if (_valuesBeforeJawMotion.Count > 0)
            {
                StoreSliderValues();
            }
            _valuesBeforeJawMotion.Clear();
            if (_MarkDataFromJawMotion != null)
            {
                m_processor.UndoRearticulateFromJawMotion();
            }
            _artiSettings = null;
            _roms = null;
            _MarkDataFromJawMotion = null;
            _movementRegisterInfo = null;
            jawMotionModelArticulationContainer.Visibility = Visibility.Hidden;
            jawMotionSettingsContainer.Visibility = Visibility.Hidden;
        }

        private void RunButton_Click(object sender, RoutedEventArgs e)
        {
            _ = RunAndIgnoreUserBreak();
        }

        private async Task RunAndIgnoreUserBreak()
        {
            try
            {
                await Run();
            }
            catch (UserBreakException)
            {
            }
        }

        /// <summary>
        /// Opens the selection of the teeth that influence the movements (with the brush).
        /// </summary>
        private void AdvancedButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_ArticulatorToothSelectWindow != null)
            {
                return;
            }
            toothselection = new ArticulatorToothSelection(m_processor);
            m_ArticulatorToothSelectWindow = new DentalToolWindow(Window.GetWindow(this), GetScene(), toothselection, "Articulator Tooth Selection", "ArticulatorToothSelectionWindow", true);
            m_ArticulatorToothSelectWindow.Closing += (s, args) =>
            {
                toothselection = null;
                m_ArticulatorToothSelectWindow = null;
            };
            m_ArticulatorToothSelectWindow.Show();
        }

        private void checkBoxShowArticulator_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            m_processor?.setShowArticulatorMeshes(checkBoxShowArticulator.IsChecked == true);
            GetScene()?.EnforceDrawNow();
        }

        private void checkBoxShowHelperPlanes_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (_lockTocken == null || !_lockTocken.IsActive)
            {
                ArticulatorHelperPlanesCheckboxChecked = checkBoxShowHelperPlanes.IsChecked == true;
            }
            checkShowHelperPlanes();
        }

        private void checkBoxUseOrthoPlannedToothAsScanData_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (GetJaw() == null)
            {
                return;
            }
            GetJaw().ArticulatorUseOrthoPlannedToothAsScanData = checkBoxUseOrthoPlannedToothAsScanData.IsChecked == true;
            OrthoParts_UpdateVisibility();
        }

        private void groupModelOnLowerUpperJaw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_processor?.setAdaptRestorationsOnUpper(lbItemModelOnUpperJaw.IsSelected);
        }

        private void radioButtonRetrusion_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateInfoBoxTextAfterUpdatingGuiFromParam();
        }

        /// <summary>
        /// Shows the intersection markers while the false colour bar is checked.
        /// </summary>
        private void cb_anatomicDistanceFalseColorBar_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_RemoveIntersectionsBetweenJawScanData_Result == null)
            {
                return;
            }
            bool show = panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible && cb_anatomicDistanceFalseColorBar.IsChecked == true;
            foreach (ViewerObject marker in m_RemoveIntersectionsBetweenJawScanData_Result.IntersectionMarkersCreated)
            {
                marker.Visible = show;
            }
            GetScene()?.EnforceDrawNow();
        }

        private void ValueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (!isInitialized)
            {
                return;
            }
            m_Timer.Stop();
            m_Timer.Start();
        }

        private async void M_Timer_Tick(object sender, EventArgs e)
        {
            m_Timer.Stop();
            if (m_processor == null)
            {
                return;
            }
            StoreSliderValues();
            await UpdateArticulatorFromSelectionAndSetParameterChanged();
        }

        private void AsyncHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            RunButton.IsEnabled = !e.IsRunning && isInitialized;
            CorrectJawsButton.IsEnabled = !e.IsRunning;
            ListBoxArtiModel.IsEnabled = !e.IsRunning;
        }

        private void ToolWindowArticulatorProcessorControl_Deactivated(object sender, EventArgs e)
        {
            CloseInfluencingToothPopup();
        }

        private void ArticulatorProcessorControl_OnTreatmentPlanOptionsChanged(object sender, EventArgs e)
        {
            SetPartVisibilities();
        }

        /// <summary>
        /// The scene cannot be saved while the movements run.
        /// </summary>
        private void ArticulatorProcessorControl_OnCheckSaveScenePossibility(object sender, ref string ifNotAllowedReturnNonZeroTranslatedReasonMessage, bool preliminaryCheckWithoutRealAction)
        {
            if (asyncHelper.IsRunning)
            {
                ifNotAllowedReturnNonZeroTranslatedReasonMessage = ConfigBase.Translation["Articulator.SaveSceneNotPossibleWhileRunning"];
            }
        }

        /// <summary>
        /// Accepts the movements' results; while a run or the jaw correction is going on, the accept follows when it ends.
        /// </summary>
        public override bool Accept()
        {
            if (m_processor == null)
            {
                return false;
            }
            if (asyncHelper.IsRunning || m_ArticulatorJawCorrectionWindow != null)
            {
                AcceptPending = true;
                return false;
            }
            AcceptPending = false;
            m_Timer.Stop();
            if (m_processor.IsArticulatorLoaded)
            {
                SaveSettings2exoAS(m_processor.GetCurrentArticulatorName());
            }
            m_RemoveIntersectionsBetweenJawScanData_Result?.Dispose();
            m_RemoveIntersectionsBetweenJawScanData_Result = null;
            GetJaw().ArticulatorResults_ArticulatorName = m_InitializedArticulatorName;
            m_processor.EndArticulator();
            IsAccepted = true;
            return true;
        }

        /// <summary>
        /// Rejects the step: the running movements are cancelled, the intersection removal and the jaw placement undone and a
        /// raised bite reverted on preparing is applied again.
        /// </summary>
        public override bool Reject()
        {
            cancelled = true;
            AcceptPending = false;
            m_Timer.Stop();
            if (m_processor == null)
            {
                return true;
            }
            if (asyncHelper.IsRunning)
            {
                asyncHelper.cancelWait(true, true);
            }
            if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
            {
                m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
                m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
                m_RemoveIntersectionsBetweenJawScanData_Result = null;
            }
            m_processor.clearTemporaryArticulatorResults();
            m_processor.ResetToInitialTransMatrices(true);
            m_processor.EndArticulator();
            if (_wasBiteRaisedOnPrepare && !m_processor.AutoArticulatorMode && !m_processor.IsReAutoarticulatorMode)
            {
                new ArticulatorRaisedBiteService(GetJaw(), GetScene()).ApplyRaisedBite(m_processor, true);
            }
            IsRejected = true;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Timer.Stop();
                Jaw jaw = GetJaw();
                if (jaw != null)
                {
                    jaw.OnCheckSaveScenePossibility -= ArticulatorProcessorControl_OnCheckSaveScenePossibility;
                    jaw.OnTreatmentPlanOptionsChanged -= ArticulatorProcessorControl_OnTreatmentPlanOptionsChanged;
                }
                if (ProcessorControlHostWindow != null)
                {
                    ProcessorControlHostWindow.Deactivated -= ToolWindowArticulatorProcessorControl_Deactivated;
                }
                _articulatorPlanesTool?.Dispose();
                _articulatorPlanesTool = null;
                m_DistanceToAntagonistVisualizationLock?.Dispose();
                m_JawMovementLock?.Dispose();
                if (!AutoDisposeProcessorOnControlDispose)
                {
                    m_processor = null;
                    base.Processor = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The host's self test runs the control's scenario through ISelfTest.
        /// </summary>
        async Task<bool> ISelfTest.SelfTestRunScenario(SelfTestDataToken selfTestDataToken)
        {
            await SelfTestRunScenario(selfTestDataToken);
            return true;
        }

        /// <summary>
        /// The data of one run of the host's self test of this control.
        /// </summary>
        public class SelfTestDataTokenArticulatorControl : SelfTestDataToken
        {
            public enum TestPlanEnum
            {
                /// <summary>
                /// Creates the brush texture of the tooth selection and checks the backups it leaves.
                /// </summary>
                BrushTexture,
            }

            public TestPlanEnum TestPlan { get; set; } = TestPlanEnum.BrushTexture;

            /// <summary>
            /// True on the pass that creates the textures, false on the pass that checks them.
            /// </summary>
            public bool CreateTextureOnly { get; set; }

            /// <summary>
            /// Whether wax-up, situ and model builder parts are expected to have a selection backup.
            /// </summary>
            public bool RespectWaxupSituOrModelBuilderResult { get; set; } = true;

            public List<string> ScenesToTest { get; set; } = new List<string>();

            /// <summary>
            /// The file listing, per scene, the processors that apply to it.
            /// </summary>
            public string SceneApplicableProcessorsPath { get; set; }

            public string ScenePath { get; set; }

            public bool SceneExceptionExceptionInterrupt { get; set; }

            /// <summary>
            /// The log file the run writes to.
            /// </summary>
            public string LogFilePath { get; set; }

            public TextWriter Writer { get; private set; }

            /// <summary>
            /// The teeth of the loaded scene the processor is made for (set by the self test runner).
            /// </summary>
            public Func<List<Tooth>> Teeth { get; set; }

            /// <summary>
            /// Creates the control of a processor (set by the self test runner) and opens it in a tool window.
            /// </summary>
            public Func<IProcessor, EventHandler<ProcessorStatusChangedEventArgs>, bool, IProcessorControl> CreateControlForExistingProcessor { get; set; }

            public Func<ControlHostDialog, DentalToolWindow> OpenToolWindow { get; set; }

            /// <summary>
            /// Opens the log file for writing; disposing the returned object closes it.
            /// </summary>
            public IDisposable CreateStreamWriter(bool append)
            {
                StreamWriter writer = new StreamWriter(LogFilePath, append);
                Writer = writer;
                return writer;
            }
        }
    }
}
