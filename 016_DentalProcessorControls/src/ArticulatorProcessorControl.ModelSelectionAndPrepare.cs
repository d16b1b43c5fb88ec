/*
 * Handles the articulator model chosen in the list box, gets the control ready when the
 * articulator action starts, and runs the requested articulator movements before saving their
 * temporary results. All three work through the shared m_processor, the jaw and scene from
 * GetJaw() and GetScene(), and the async helper whose CancellationPending and WatchDog are used
 * while work runs. PrepareControlActionAsync sets up the planes tool, locks, backups and the
 * initial UI state, then awaits PopulateLibComboBoxAndStartArticulator. The selection handler
 * tears down the planes tool when the model folder changes and can re-articulate from jaw motion
 * before it applies the new model. RunArticulatorMovements runs each requested movement in a fixed
 * order, checks for cancellation between the steps, and then saves results for the movements that
 * actually ran.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using DentalBaseDotNet;

using DentalConfig;

using DentalData;

using DentalGUIHelper;

using DentalHelperLib;

using DentalProcessors;
using DentalProcessors.Models.Interface.Articulator;

namespace DentalProcessorControls;

public partial class ArticulatorProcessorControl : IProcessorControl, ISelfTest, IAcceptedOrRejected, IArticulatorProcessorControl, IDisposable
{
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the handler returns when there is no processor, or
    /// when auto-articulator mode is on and the sender is not an AutoArticulatorProcessorControl. A
    /// running async wait is cancelled before the new model is applied. As an async void handler,
    /// it swallows UserBreakException, and any other exception goes to the dispatcher context.
    /// </summary>
    private async void ListBoxArtiModel_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (m_processor == null || m_processor.AutoArticulatorMode && !(sender is AutoArticulatorProcessorControl))
        {
            return;
        }

        if (AsyncAwaitHelper != null && AsyncAwaitHelper.IsRunning)
        {
            AsyncAwaitHelper.cancelWait(true);
        }

        try
        {
            // The planes tool is kept when GetArtiType returns false or its folder matches the
            // selection. When the folder differs, the plane parameters of all jaw parts are
            // stored, the tool is disposed and cleared, and the helper-planes checkbox binding is
            // told to re-read its value.
            if (_articulatorPlanesTool != null)
            {
                string currentArtiFolder;
                if (_articulatorPlanesTool.GetArtiType(out currentArtiFolder))
                {
                    if (!SelectedArtiFolderName.Equals(currentArtiFolder))
                    {
                        _articulatorPlanesTool.StorePlaneParameters(GetJaw().AllParts);

                        _articulatorPlanesTool.Dispose();
                        _articulatorPlanesTool = null;

                        RaisePropertyChanged(nameof(ArticulatorShowHelperPlanesCheckbox));
                    }
                }
            }

            // This flag stays set while the selection is applied. It is cleared on the cancel path
            // and again just before UpdateArticulatorSettingsFromJawMotion is called.
            _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged = true;

            // This block runs only when the jaw motion articulation panel is visible and its undo
            // button is enabled.
            if (jawMotionModelArticulationContainer.Visibility == Visibility.Visible && bJawMotionModelArticulationUndo.IsEnabled)
            {
                // The item that was deselected is kept so a cancel can restore it. It is null when
                // RemovedItems is empty.
                object selectedItemBeforeChange = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] : null;

                // The selection is applied with CorrectJawsButton as the sender, and this is
                // awaited before the articulator settings are read for the missing transformation
                // check.
                await UpdateArticulatorFromSelection(CorrectJawsButton);

                // Ask the user whether to continue with a best guess if the selected articulator model
                // has no transformation from the jaw motion registration
                if (DentalData.Config.ArticulatorParameters.getArticulatorSettings().MovementregisterToArticulatorTransformation == null)
                {
                    // The message box returns the index of the chosen item. Index 0 is the
                    // best-guess option and lets the switch go on; any other result restores the
                    // previous model.
                    if (MultiMessageBox.Show(
                        ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.Title"],
                        ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.Description"],
                        new List<MultiMessageBoxItemData>
                        {
                            new(ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.BestGuess.Title"],
                                ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.BestGuess.Description"],
                                ConfigBase.Icon["Ok.Icon"]),
                            new(ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.CancelSwitch.Title"],
                                ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.CancelSwitch.Description"],
                                ConfigBase.Icon["Cancel.Icon"])
                        }) != 0 /* Cancel - keep the previously selected item */)
                    {
                        // The handler is detached while SelectedItem is set back, because setting
                        // it raises SelectionChanged and would otherwise re-enter this method.
                        ListBoxArtiModel.SelectionChanged -= ListBoxArtiModel_OnSelectionChanged;
                        ListBoxArtiModel.SelectedItem = selectedItemBeforeChange;
                        ListBoxArtiModel.SelectionChanged += ListBoxArtiModel_OnSelectionChanged;

                        // The restored model is applied again, and the flag is cleared before the
                        // early return.
                        await UpdateArticulatorFromSelection(CorrectJawsButton);

                        _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged = false;

                        return;
                    }
                }

                if (this.m_RemoveIntersectionsBetweenJawScanData_Result != null)
                {
                    // The mesh deformations from the earlier intersection removal are undone and
                    // the result is released. The false-colour bar is hidden, and the
                    // influencing-teeth selection is reset with a caller tag built from nameof.
                    this.m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
                    this.m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
                    this.m_RemoveIntersectionsBetweenJawScanData_Result = null;

                    if (this.panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
                    {
                        this.panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
                    }

                    ReinitializeInfluencingTeethSelectionAndWarnUser(nameof(ListBoxArtiModel_OnSelectionChanged) + "_called_" + nameof(RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes));
                }

                // The plane is passed as null when _movementRegisterInfo is null. Only a RetVal.OK
                // result swaps the reapply and undo buttons and pushes the selected articulator's
                // antagonist type to the jaw, raising its change event. Other results leave them
                // unchanged.
                if (m_processor.RearticulateFromJawMotion(
                    this._MarkDataFromJawMotion,
                    this._movementRegisterInfo?.Plane) == RetVal.OK)
                {
                    bJawMotionModelArticulationReapply.IsEnabled = false;
                    bJawMotionModelArticulationUndo.IsEnabled = true;

                    GetJaw().AntagonistType = AntagonistTypeOfSelectedArticulator;
                    GetJaw().RaiseOnAntagonistTypeChanged();
                }
            }

            // The selection is now applied with the real sender.
            await UpdateArticulatorFromSelection(sender);

            _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged = false;

            UpdateArticulatorSettingsFromJawMotion();
        }
        catch (UserBreakException)
        {
        }
    }

    public override async Task PrepareControlActionAsync()
    {
        // The async helper is set up unless the processor is in auto-articulator mode and not in
        // re-auto mode. Busy display and render copies are turned off.
        if (!m_processor.AutoArticulatorMode || m_processor.IsReAutoarticulatorMode)
        {
            this.ProcessorAsyncSettings.EnableOtherProcessorControls = m_processor.AutoArticulatorMode && !m_processor.IsReAutoarticulatorMode;
            this.ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
            this.ProcessorAsyncSettings.RenderCopiesForModifiedParts = false;
            this.InitializeAsyncHelper();
        }

        if (!m_processor.InvisibleMode && !m_processor.IsReAutoarticulatorMode)
        {
            // Create ArticulatorPlanesTool before the visibility of the scans is changed
            this._articulatorPlanesTool = ArticulatorPlanesTool.CreateFromMeshData(GetJaw(), GetScene());

            this.m_DistanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
            this.m_JawMovementLock = new JawMovementLock();
            // The stored plane visualization settings of the scene are fetched and renamed under
            // this field's name, and the field keeps a reference to them.
            this.oldArticulationPlaneVisualizationSettings = DentalProcessors.ArticulatorProcessor.GetAndRenameArticulatorPlaneVisualizationSettingsStorageObject(GetScene(), nameof(this.oldArticulationPlaneVisualizationSettings));
        }

        // The hourglass is shown only outside invisible mode. It stays up until the awaited
        // PopulateLibComboBoxAndStartArticulator call at the end of this block completes.
        using (HourGlassHolder hourGlassHolder = new HourGlassHolder(!m_processor.InvisibleMode))
        {
            // At least one applicable tooth is required. The same check is repeated after
            // PrepareAction.
            if (m_processor.ApplicableTeeth.Count < 1)
            {
                throw new Exception("ArticulatorProcessor.StartAction() called, but applicable teeth count < 1");
            }

            // Every jaw tooth that is not yet applicable is offered to the processor through
            // AddPossiblyApplicableTooth.
            foreach (var tooth in GetJaw().Teeth)
            {
                if (!m_processor.ApplicableTeeth.Contains(tooth))
                {
                    m_processor.AddPossiblyApplicableTooth(tooth);
                }
            }

            InitializeArticulatorIgnoreScanFlagsAndChangeVisibilityOfScansIfNecessary();

            m_processor.PrepareAction();

            if (m_processor.ApplicableTeeth.Count < 1)
            {
                throw new Exception("ArticulatorProcessor.StartAction() called, but applicable teeth count < 1");
            }

            // The undo backup is taken after PrepareAction and before the jaw-matrix
            // transformations and visibility changes below.
            m_processor.UndoActionStoreBackup(false);

            PrepareControlForModelBuilderResults();

            // When any tooth has an ortho planned tooth part, the jaw's original flag is recorded
            // only if none was recorded yet. This way a repeated prepare keeps the first value.
            // The checkbox then mirrors the jaw flag and is shown.
            if (GetJaw().Teeth.Any(t => t[ToothPartType.OrthoPlannedTooth] != null))
            {
                if (!m_processor.m_ArticulatorUseOrthoPlannedToothAsScanDataBefore.HasValue)
                {
                    m_processor.m_ArticulatorUseOrthoPlannedToothAsScanDataBefore = GetJaw().ArticulatorUseOrthoPlannedToothAsScanData;
                }
                checkBoxUseOrthoPlannedToothAsScanData.IsChecked = GetJaw().ArticulatorUseOrthoPlannedToothAsScanData;
                checkBoxUseOrthoPlannedToothAsScanData.Visibility = Visibility.Visible;

                OrthoParts_UpdateVisibility();
            }

            // The same record-once rule applies to the situ and waxup ignore flags, and only when
            // parts of that type exist.
            if (GetJaw().AllPartsOfTypes(
                ToothPartType.MeshSiDentalsitu).Count > 0)
            {
                if (!m_processor.m_ArticulatorIgnoreSituScansBefore.HasValue)
                {
                    m_processor.m_ArticulatorIgnoreSituScansBefore = GetJaw().ArticulatorIgnoreSituScans;
                }
            }
            if (GetJaw().AllPartsOfTypes(
                ToothPartType.MeshSiWaxup).Count > 0)
            {
                if (!m_processor.m_ArticulatorIgnoreWaxupScansBefore.HasValue)
                {
                    m_processor.m_ArticulatorIgnoreWaxupScansBefore = GetJaw().ArticulatorIgnoreWaxupScans;
                }
            }

            if (!m_processor.InvisibleMode)
            {
                // Index 0 is present because of the count check above. Each part of that tooth's
                // jaw gets the jaw matrix applied to its mesh.
                foreach (ToothPart toothPart in m_processor.ApplicableTeeth[0].Jaw.AllParts)
                {
                    toothPart.ApplyTransformationToMeshUsingJawMatrix();
                }
            }

            if (!m_processor.InvisibleMode && !m_processor.IsReAutoarticulatorMode)
            {
                SetPartVisibilities();

                // Removing the handler before adding it keeps a single subscription when the
                // control is prepared more than once.
                GetJaw().OnCheckSaveScenePossibility -= ArticulatorProcessorControl_OnCheckSaveScenePossibility;
                GetJaw().OnCheckSaveScenePossibility += ArticulatorProcessorControl_OnCheckSaveScenePossibility;
            }

            // The initial matrices are collected after the jaw-matrix transformations have been
            // applied.
            m_processor.CollectInitialTransMatrices();

            bool? isDynamicImprintRangeImageOfUpperJaw;

            // This runs when both jaws carry restorations. For the first non-null stored result
            // whose imprint jaw is known, and only when no upper-jaw assumption is configured, the
            // restorations are adapted on the opposite jaw and the loop stops. For example, an
            // upper-jaw imprint (true) leads to setAdaptRestorationsOnUpper(false). When an
            // assumption is set, the loop changes nothing.
            if (m_processor.isThereAreRestorationsOnBothJaws())
            {
                groupModelOnLowerUpperJaw.Visibility = Visibility.Visible;

                if (GetJaw().ArticulatorResults != null && GetJaw().ArticulatorResults.Count > 0)
                {
                    foreach (var type in GetJaw().ArticulatorResults.Keys)
                    {
                        ArticulatorResult result = GetJaw().ArticulatorResults[type];

                        if (result != null)
                        {
                            isDynamicImprintRangeImageOfUpperJaw = result.IsDynamicImprintRangeImageOfUpperJaw;

                            if (isDynamicImprintRangeImageOfUpperJaw.HasValue)
                            {
                                isDynamicImprintRangeImageOfUpperJaw = m_processor.AssumeRestorationsOnUpperJawOnInitialization;

                                if (!isDynamicImprintRangeImageOfUpperJaw.HasValue)
                                {
                                    // No preference given: adapt the restorations on the jaw opposite to the one of the stored imprint
                                    m_processor.setAdaptRestorationsOnUpper(!result.IsDynamicImprintRangeImageOfUpperJaw.Value);

                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                groupModelOnLowerUpperJaw.Visibility = Visibility.Collapsed;
            }

            // A configured assumption picks the jaw directly: true selects the upper jaw item and
            // false the lower. Without one, the upper jaw is chosen when the processor adapts on
            // the upper jaw, or when the total-prosthesis preference is on and an upper-jaw
            // prosthetic tooth exists. Otherwise the lower jaw is chosen.
            isDynamicImprintRangeImageOfUpperJaw = m_processor.AssumeRestorationsOnUpperJawOnInitialization;

            if (isDynamicImprintRangeImageOfUpperJaw.HasValue)
            {
                isDynamicImprintRangeImageOfUpperJaw = m_processor.AssumeRestorationsOnUpperJawOnInitialization;

                if (isDynamicImprintRangeImageOfUpperJaw.Value)
                {
                    this.lbItemModelOnUpperJaw.IsSelected = true;
                }
                else
                {
                    this.lbItemModelOnLowerJaw.IsSelected = true;
                }
            }
            else
            {
                if (m_processor.isAdaptRestorationsOnUpper() || (DentalData.Config.ApplicationSettings.TotalProsthesisPreferToAdaptUpperJawInArticulator && this.HasUpperJawProstheticTooth))
                {
                    this.lbItemModelOnUpperJaw.IsSelected = true;
                }
                else
                {
                    this.lbItemModelOnLowerJaw.IsSelected = true;
                }
            }

            // Retrusion is pre-checked only when its radio button is visible and enabled. If any
            // tooth is a bite splint, the bite-splint default decides; otherwise the general
            // default does.
            if (this.radioButtonRetrusion.Visibility == Visibility.Visible &&
               this.radioButtonRetrusion.IsEnabled == true)
            {
                bool forBithSplint = false;

                foreach (var tooth in this.GetJaw().Teeth)
                {
                    if (tooth.ReconstructionType == ReconstructionType.BiteSplint)
                    {
                        forBithSplint = true;
                        break;
                    }
                }

                if ((DentalData.Config.ApplicationSettings.ArticulatorRetrusionEnabledByDefaultForBiteSplints == true &&
                     forBithSplint == true) ||
                    (DentalData.Config.ApplicationSettings.ArticulatorRetrusionEnabledByDefault == true &&
                     forBithSplint == false))
                {
                    this.radioButtonRetrusion.IsChecked = true;
                }
            }

            RunButton.IsEnabled = false;

            ArticulatorRaisedBiteService articulatorRaisedBiteService = new(GetJaw(), GetScene());

            // Whether a raised bite was applied is recorded before it may be reverted below.
            _wasBiteRaisedOnPrepare = articulatorRaisedBiteService.IsRaisedBiteApplied();

            // The raised bite is reverted, with a session event logged, only in manual mode,
            // meaning neither auto nor re-auto mode.
            if (!m_processor.AutoArticulatorMode && !m_processor.IsReAutoarticulatorMode)
            {
                articulatorRaisedBiteService.AddSessionEventAndStatistic("RevertRaisedBiteCallInDentalProcessorControlsArticulatorProcessorControlPrepareControlActionAsync");

                articulatorRaisedBiteService.RevertRaisedBite(false, false);
            }

            await PopulateLibComboBoxAndStartArticulator();
        }

        ShowTexturesIfNecessary();

        RaisePropertyChanged(nameof(ArticulatorShowHelperPlanesCheckbox));

        // The steps from here run after the hourglass is released.
        if (DentalData.Config.ApplicationSettings.JawMovementIgnoreGenericVisualisationOnTiltProject)
        {
            GetJaw().IgnoreGenericVisualisationOnTiltProject = true;
        }

        // The load button appears only when jaw movement paths are supported and loading the data
        // is enabled.
        if (DentalProcessors.DentalProcessorDLL.JawMovementPathSupported)
        {
            if (DentalData.Config.ApplicationSettings.JawMovementDataLoadPossible)
            {
                bLoadFacebowDataAndArtiSettings.Visibility = Visibility.Visible;
            }
        }

        // A null group-selector setting counts as enabled through GetValueOrDefault(true). The
        // handler is removed before it is added so only one subscription remains.
        if (DentalData.Config.ApplicationSettings.ArticulatorSupportTreatmentOptionFocusMode &&
            DentalData.Config.ApplicationSettings.GroupSelectorSupportTreatmentOptionFocusMode.GetValueOrDefault(true))
        {
            GetJaw().OnTreatmentPlanOptionsChanged -= ArticulatorProcessorControl_OnTreatmentPlanOptionsChanged;
            GetJaw().OnTreatmentPlanOptionsChanged += ArticulatorProcessorControl_OnTreatmentPlanOptionsChanged;
        }

        if (this.ProcessorControlHostWindow != null)
        {
            // The Deactivated handler is re-subscribed the same way, and only when a host window
            // exists.
            this.ProcessorControlHostWindow.Deactivated -= ToolWindowArticulatorProcessorControl_Deactivated;
            this.ProcessorControlHostWindow.Deactivated += ToolWindowArticulatorProcessorControl_Deactivated;
        }
    }

    private void LoadArticulatorParameters(string artiLibPath)
    {
        // Loads articulatorparameters.xml from the given library folder into the global
        // articulator parameters for the current jaw.
        DentalData.Config.ArticulatorParameters.Load(Path.Combine(artiLibPath, "articulatorparameters.xml"), GetJaw());
    }

    /// <summary>
    /// A null step count skips that movement. Each movement runs only when Initialize returns true,
    /// and its type is then appended to movementTypes. A pending cancellation throws
    /// UserBreakException between the steps and after the final save.
    /// </summary>
    private void RunArticulatorMovements(double? protrusionSteps, double? laterusionRightSteps, double? laterusionLeftSteps, double? retrusionSteps, List<ArticulatorMovementType> movementTypes)
    {
        void throwIfCancellationPending()
        {
            if (asyncHelper.CancellationPending)
            {
                throw new UserBreakException();
            }
        }

        if (protrusionSteps.HasValue && m_processor.Initialize())
        {
            // The watchdog label is replaced only for the duration of the using block.
            using (new AsyncOperationWatchDog.TemporarySetLabel(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.StatuslabelProtrusionExe"]))
            {
                m_processor.Run(ArticulatorMovementType.Protrusion, (float)protrusionSteps.Value);
                movementTypes.Add(ArticulatorMovementType.Protrusion);
            }
        }

        throwIfCancellationPending();

        if (laterusionRightSteps.HasValue && m_processor.Initialize())
        {
            using (new AsyncOperationWatchDog.TemporarySetLabel(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.StatuslabelLaterotrusionRightExe"]))
            {
                m_processor.Run(ArticulatorMovementType.LaterotrusionRight, (float)laterusionRightSteps.Value);
                movementTypes.Add(ArticulatorMovementType.LaterotrusionRight);
            }
        }

        throwIfCancellationPending();

        if (laterusionLeftSteps.HasValue && m_processor.Initialize())
        {
            using (new AsyncOperationWatchDog.TemporarySetLabel(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.StatuslabelLaterotrusionLeftExe"]))
            {
                m_processor.Run(ArticulatorMovementType.LaterotrusionLeft, (float)laterusionLeftSteps.Value);
                movementTypes.Add(ArticulatorMovementType.LaterotrusionLeft);
            }
        }

        throwIfCancellationPending();

        if (retrusionSteps.HasValue)
        {
            double? bennetLeftSliderBackup = null;
            double? bennetRightSliderBackup = null;

            bool executeRetrusionWithZeroBennettAngle = DentalData.Config.ArticulatorParameters.getArticulatorSettings().ExecuteRetrusionWithZeroBennettAngle;
            bool collapseBennettAngle = DentalData.Config.ArticulatorParameters.getArticulatorSettings().CollapseBennettAngle;

            // When retrusion must run with a zero Bennett angle and the angle is not collapsed,
            // and either side is above 0, both angles are backed up and set to 0. For example,
            // left 7 and right 0 are stored as 7 and 0, both become 0, and both are restored
            // afterwards. The sliders are updated through the dispatcher only outside invisible
            // mode.
            if (executeRetrusionWithZeroBennettAngle && !collapseBennettAngle)
            {
                if (m_processor.getBennettAngleLeft() > 0d || m_processor.getBennettAngleRight() > 0d)
                {
                    bennetLeftSliderBackup = m_processor.getBennettAngleLeft();
                    bennetRightSliderBackup = m_processor.getBennettAngleRight();

                    if (!m_processor.InvisibleMode)
                    {
                        Dispatcher.Invoke(new Action(() =>
                        {
                            BennettLeftSlider.Value = 0d;
                            BennettRightSlider.Value = 0d;
                        }));
                    }

                    m_processor.setBennettAngleLeft(0d);
                    m_processor.setBennettAngleRight(0d);
                }
            }

            try
            {
                if (m_processor.Initialize())
                {
                    using (new AsyncOperationWatchDog.TemporarySetLabel(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.StatuslabelRetrusionExe"]))
                    {
                        m_processor.Run(ArticulatorMovementType.Retrusion, (float)retrusionSteps.Value);
                        movementTypes.Add(ArticulatorMovementType.Retrusion);
                    }
                }
            }
            finally
            {
                // The restore sits in finally, so the angles come back even when the run throws.
                // The changed-parameter flag is read before the restore and written back
                // afterwards, so restoring the angles does not alter that flag.
                if (executeRetrusionWithZeroBennettAngle && !collapseBennettAngle)
                {
                    if (bennetLeftSliderBackup.HasValue || bennetRightSliderBackup.HasValue)
                    {
                        bool parameterChanged = m_processor.isParameterChanged();

                        Dispatcher.Invoke(new Action(() =>
                        {
                            BennettLeftSlider.Value = bennetLeftSliderBackup.Value;
                            BennettRightSlider.Value = bennetRightSliderBackup.Value;
                        }));

                        m_processor.setBennettAngleLeft(bennetLeftSliderBackup.Value);
                        m_processor.setBennettAngleRight(bennetRightSliderBackup.Value);
                        m_processor.setParameterChanged(parameterChanged);
                    }
                }
            }
        }

        throwIfCancellationPending();

        if (m_processor.Initialize())
        {
            string imprintGenerationHint = "";

            // A hint is appended only when GPU imprint generation and GPU range images are both
            // enabled, the GPU renderer is supported, and the translated hint is not blank. With a
            // hint X, the label becomes the saving text followed by " (X)".
            if (DentalData.Config.ApplicationSettings.Articulator_ImprintGenerationOnGPU && DentalData.Config.ApplicationSettings.RangeImageGPU && DentalBaseDotNet.Viewer.RangeImageGPURendererSupportedGlobally)
            {
                string shortHint = ConfigBase.Translation["Articulator_ImprintGenerationOnGPUShortHint"];

                if (!string.IsNullOrWhiteSpace(shortHint))
                {
                    imprintGenerationHint = imprintGenerationHint + " (" + shortHint + ")";
                }
            }

            using (new AsyncOperationWatchDog.TemporarySetLabel(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.StatuslabelSaving"] + imprintGenerationHint))
            {
                // The token covers both saving the results and marking the scans, and it is
                // disposed right after them.
                BenchmarkToken benchmarkToken = new BenchmarkToken("RunSaveTemporaryResultsThreadOnMovementTypes");

                m_processor.RunSaveTemporaryResultsThreadOnMovementTypes(movementTypes);
                // Only the movement types collected above are saved, and the scans are then marked
                // as holding temporary articulator results.
                MarkScansAsHavingArticulatorTemporaryResults("RunTemporaryResultsSaved");

                benchmarkToken.Dispose();
            }
        }

        throwIfCancellationPending();
    }
}
