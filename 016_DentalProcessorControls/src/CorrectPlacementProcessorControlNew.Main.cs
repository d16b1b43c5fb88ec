using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalJaw;
using DentalProcessors;
using HelperOnTheFlyFreeforming;
using JawModeling;

namespace DentalProcessorControls
{
    // The control's main part, which no file held: its state, the processor, the preparing, accepting and rejecting of the
    // step, and the handlers and helpers its rests call.
    public partial class CorrectPlacementProcessorControlNew
    {
        /// <summary>
        /// A watched part of a tooth follows a move of another part of that tooth (the placement step moves a tooth's
        /// parts together); a change of the watched part itself or of its mesh data needs nothing here.
        /// </summary>
        public static void _OnMeshChanged(ToothPart watchedPart, ViewerObject objThatChanged, bool meshCoordinateSystemTransformationChanged, bool vertexPositionDataChanged,
            bool triangleIndexDataChanged, int meshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            if (watchedPart == null || objThatChanged == null || watchedPart == objThatChanged || !meshCoordinateSystemTransformationChanged)
                return;
            watchedPart.MatrixToWorld = objThatChanged.MatrixToWorld;
        }

        CorrectPlacementProcessorNew m_processor;
        Scene m_Viewer;

        // The on-the-fly options handed to the chain mode.
        IHelpOnTheFlyControl onTheFlyDataControl = new IHelpOnTheFlyControl();

        // The library construction version in use (true: the first construction library).
        bool version;

        // The tooth library's construction containers, by mesial and distal side.
        ToothLibraryContainer container = new ToothLibraryContainer();

        // The coordinate system options of the tooth-axis scaling.
        internal StackPanel PanelCoordinateSys = new StackPanel();

        bool m_IsActive;
        bool changedSomething;
        bool tabChainModeSelected;
        UndoRedoControlInformation m_UndoRedoControlInformationForLastChainModeRun;

        // The meshes the contact point editor changed and not yet accepted.
        List<ToothPart> contactPointEditorMeshDirtyList = new List<ToothPart>();

        // Symmetry flags of the chain mode (cleared by the on-the-fly scaling buttons).
        bool modifyUpperJawChainModeDuplicate;
        bool modifyLowerJawChainModeDuplicate;
        bool ensureFrontToothSymmetry;
        bool keepExactSymmetryPlane;
        bool keepExactScaleAccordingOpposedTooth;
        bool keepRelativeScaleAccordingOpposedTooth;
        bool keepExactIncisalDistancesByMirroring;

        // On-the-fly notices shown once the scene is loaded.
        bool OnTheFly_DelayedNotification_InitIssues;
        bool OnTheFly_DelayedNotification_AntagonistsMissing;
        bool OnTheFly_DelayedNotification_MinThicknessMissing;
        bool OnTheFly_HasMinThicknessFeature;

        // The segmented-tooth offset (min thickness of library models on segmented teeth).
        List<ToothPart> ToothPlacementIATMOffsetPossibleDeformableParts;
        bool sliderOnTheFlyOffsetSegmentedToothOffsetIsUsed;
        bool btnApplySegmentedToothOffsetPending;

        // On-the-fly symmetry state.
        bool IATMSymmetryOptionsEnabeled = true;
        bool OnTheFlySymmetrySymmetryPlanesOptionsShouldBeVisible = true;
        bool OnTheFlySymmetry_InitPlaneSymmtryAccordingToUISelectionFailed;
        bool configurationUpdateAccrodingToSymmetryPlaneSelectionDone;
        bool onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = true;
        ToothPart onTheFlySymmetry_UndoRedo_refToothPart_UJ_1;
        ToothPart onTheFlySymmetry_UndoRedo_refToothPart_UJ_2;
        ToothPart onTheFlySymmetry_UndoRedo_refToothPart_LJ_1;
        ToothPart onTheFlySymmetry_UndoRedo_refToothPart_LJ_2;

        bool OnTheFlySymmetryKeepExactPlaneSymmetryChecked => checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry?.IsChecked == true;
        bool OnTheFlySymmetryKeepExactShapeChecked => checkBoxOnTheFlySymmetryKeepExactShape?.IsChecked == true;
        bool buttonOnTheFlySymmetryOneSymmetryPlaneForBothJawsChecked => buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws?.IsChecked == true;
        bool buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnlyChecked => buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly?.IsChecked == true;
        bool buttonOnTheFlySymmetryOneSymmetryPlaneProJawChecked => buttonOnTheFlySymmetryOneSymmetryPlaneProJaw?.IsChecked == true;

        // The design workflow is the wizard's.
        bool DesignWorkflowActive => IsInsideWizard;

        int Config_ToothAbrasionRatio_Posterior
        {
            get
            {
                return (int)SliderToothAbrasionRatioPosterior.GetValue();
            }
            set
            {
                SliderToothAbrasionRatioPosterior.SetValueComplete(value);
            }
        }

        public override string Title => ConfigBase.Translation["DentalProcessors.CorrectPlacementProcessorNew.Title"];

        public override IProcessor Processor
        {
            get => base.Processor;
            set
            {
                base.Processor = value;
                m_processor = value as CorrectPlacementProcessorNew;
            }
        }

        #region Prepare, accept, reject

        public override void PrepareControlAction()
        {
            base.PrepareControlAction();
            m_Viewer = GetScene();
            m_IsActive = true;

            undoRedoControl_OnTheFly.OnUndoRedoBefore -= undoRedoControl_OnTheFly_OnUndoRedoBefore;
            undoRedoControl_OnTheFly.OnUndoRedoBefore += undoRedoControl_OnTheFly_OnUndoRedoBefore;
            undoRedoControl_OnTheFly.OnUndoRedoAfter -= undoRedoControl_OnTheFly_OnUndoRedoAfter;
            undoRedoControl_OnTheFly.OnUndoRedoAfter += undoRedoControl_OnTheFly_OnUndoRedoAfter;
            tabControl.SelectionChanged -= tabControl_SelectionChanged;
            tabControl.SelectionChanged += tabControl_SelectionChanged;

            ToothLibrraySwitchSimpleTab_Initialize();
            simpleTabNeedsInitialization = false;

            // The on-the-fly freeforming: its parts, its helper, its symmetry and the controls showing what it offers.
            List<ToothPart> allTPs = HelperOnTheFly_GetAllApplicableParts();
            HelperOnTheFly_CheckUpdateMetadataToBeValid(allTPs);
            HelperOnTheFly_Init(allTPs);
            HelperOnTheFly_Init_Symmetry();
            OnTheFlySymmetry_UpdateReferenceToothParts();
            HelperOnTheFly_PrepareControl_UI_ActivateAccordingToAppSetttings();
            HelperOnTheFly_PrepareControl_UI_AccordingToInit(allTPs);
            HelperOnTheFly_PrepareControl_UI_AccordingToInit_Symmetry();
            tabItemOnTheFly.IsEnabled = m_processor?.OnTheFlyFreeformingHelper != null;
            checkBoxChainModeWithOnTheFly.IsEnabled = ChainModeWithOnTheFly_AnyOptionsActiveInAdvancedTabWhichCanActInChainMode();
            buttonOrthoCreateRestorativeToothModels_UpdateVisibility();
            HelperOnTheFly_ShowDelayedNotifications();
        }

        // The on-the-fly notices the init deferred until the scene and all its parts are loaded, each once.
        private void HelperOnTheFly_ShowDelayedNotifications()
        {
            if (OnTheFly_DelayedNotification_InitIssues)
                DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["OnTheFly.InitializationIssues"], ConfigBase.Translation["OnTheFly.Initialization"], true);
            if (OnTheFly_DelayedNotification_AntagonistsMissing)
                DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["OnTheFly.DeformationWithAntagonist.ToolTip.NoAntagonistPresent"], ConfigBase.Translation["OnTheFly.Initialization"], true);
            if (OnTheFly_DelayedNotification_MinThicknessMissing)
                DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["OnTheFly.DeformationWithMinThickness.ToolTip.NoMinThicknessPresent"], ConfigBase.Translation["OnTheFly.Initialization"], true);
            OnTheFly_DelayedNotification_InitIssues = false;
            OnTheFly_DelayedNotification_AntagonistsMissing = false;
            OnTheFly_DelayedNotification_MinThicknessMissing = false;
        }

        public override async Task<bool> AcceptAsync()
        {
            return await AcceptPlacementCorrectionAsync();
        }

        public override bool Reject()
        {
            if (m_processor != null)
                m_processor.UndoAction();
            m_IsActive = false;
            ShutDownProcessorControl();
            return true;
        }

        // Ends the step: the on-the-fly helper is released and the viewer's chain mode handlers are taken off.
        private void ShutDownProcessorControl()
        {
            HelperOnTheFly_Dispose();
            if (m_Viewer != null)
            {
                m_Viewer.MouseUp -= ChainMode_Viewer_MouseUpAfterFreeforming;
                m_Viewer.MouseLeave -= ChainMode_Viewer_MouseLeaveAfterFreeforming;
            }
            Terminated = true;
        }

        protected override void Dispose(bool disposing)
        {
            HelperOnTheFly_Dispose();
            base.Dispose(disposing);
        }

        // A tooth changed while the control is open.
        private void t_OnChanged(object sender, ChangedEventArgs e)
        {
            changedSomething = true;
        }

        // The tab is the one last used (the on-the-fly tab only when it can be used).
        private void setCurrentTabFromSettings()
        {
            int index = ApplicationSettings.CorrectPlacementProcessorControlNewLastTabIndex;
            if (index < 0 || index >= tabControl.Items.Count)
                index = 0;
            tabControl.SelectedIndex = index;
        }

        private async void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != tabControl)
                return;
            ApplicationSettings.CorrectPlacementProcessorControlNewLastTabIndex = tabControl.SelectedIndex;
            if (tabItemChainMode.IsSelected && !tabChainModeSelected)
                OnActivate();
            else if (!tabItemChainMode.IsSelected && tabChainModeSelected)
                await OnDeActivate();
        }

        // The chain mode tab is entered: the jaw model is prepared and the freeforming in the viewer ends in the chain's reaction.
        public void OnActivate()
        {
            tabChainModeSelected = true;
            if (m_processor == null || m_Viewer == null)
                return;
            m_processor.JawModelInitialized = m_processor.PrepareJawModel();
            m_UndoRedoControlInformationForLastChainModeRun = new UndoRedoControlInformation();
            foreach (ToothPart part in m_processor.GetAllPartsToModify(true))
                m_UndoRedoControlInformationForLastChainModeRun.AddPart(part);
            undoRedoControlChainMode.UndoRedoControlInformation = m_UndoRedoControlInformationForLastChainModeRun;
            FreeformSettings freeformSettings = m_Viewer.FreeformSettings;
            freeformSettings.DisableFreeformAutoBackup = true;
            m_Viewer.FreeformSettings = freeformSettings;
            m_Viewer.MouseUp += ChainMode_Viewer_MouseUpAfterFreeforming;
            m_Viewer.MouseLeave += ChainMode_Viewer_MouseLeaveAfterFreeforming;
            DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
        }

        #endregion

        #region Backups, parts

        // Stores one backup step of every part to modify, all at once.
        private void DoFullSynchedBackup(bool enterTransaction, bool deselectAll, bool onlyIfTransactionIsClosed)
        {
            if (m_processor == null)
                return;
            List<ToothPart> parts = m_processor.GetAllPartsToModify(true);
            if (deselectAll)
            {
                foreach (ToothPart part in parts)
                    part.IsSelected = false;
            }
            ViewerObject.Backup_StoreData_And_Synchronize(parts);
        }

        private void AllowFreeformingOnAllPartsToModify()
        {
            if (m_processor == null)
                return;
            foreach (ToothPart part in m_processor.GetAllPartsToModify(true))
                part.FreeformingAllowed = true;
        }

        // The tooth axes follow the moved tooth models.
        private void UpdateTPsAxes()
        {
            if (m_processor == null)
                return;
            foreach (ToothPart part in m_processor.GetAllPartsToModify(true))
                CorrectPlacementProcessor.UpdateAxisForTooth(part.Tooth, part);
        }

        // The landmarks of the tooth models are their axes.
        private void UpdateAutoLandmarksByAFunctionAccurateAsPossible(object currentToothModelViewModel, bool accurate)
        {
            UpdateTPsAxes();
        }

        // The ortho restorative tooth models of the applicable teeth (those before adaptation in the initial mode), created
        // without asking: the button is the user's request.
        private Dictionary<ToothPart, ToothPart> CreateOrthoRestorativeToothModels(Window window, bool isInitialMode)
        {
            if (m_processor == null)
                return new Dictionary<ToothPart, ToothPart>();
            return Ortho.OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(GetJaw(), m_processor.ApplicableTeeth, !isInitialMode, window, false);
        }

        private void buttonOrthoCreateRestorativeToothModels_UpdateVisibility()
        {
            buttonOrthoCreateRestorativeToothModels.Visibility = ApplicationSettings.SolverenOrthoMode ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Simple tab

        private void SetFreeformType(FreeformType type)
        {
            if (m_Viewer == null)
                return;
            FreeformSettings freeformSettings = m_Viewer.FreeformSettings;
            freeformSettings.type = type;
            m_Viewer.FreeformSettings = freeformSettings;
        }

        private void buttonMove_Checked(object sender, RoutedEventArgs e) => SetFreeformType(FreeformType.JustMove);

        private void buttonRotate_Checked(object sender, RoutedEventArgs e) => SetFreeformType(FreeformType.Rotate);

        // The button checked next sets the freeform type.
        private void buttonRotate_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void buttonScale_Checked(object sender, RoutedEventArgs e) => SetFreeformType(FreeformType.Scale);

        // The directions a tooth may move in are the chain mode's active features (MD mesio-distal, BL bucco-lingual,
        // OC occlusal); "any" restricts none.
        private void SetActiveFeatures(params string[] features)
        {
            var chainMode = ServiceControl.ServiceControlModel.referencedModel.ChainMode;
            chainMode.ActiveFeatures.Clear();
            chainMode.ActiveFeatures.AddRange(features);
        }

        private void buttonAny_Checked(object sender, RoutedEventArgs e) => SetActiveFeatures();

        private void buttonMD_Checked(object sender, RoutedEventArgs e) => SetActiveFeatures("MD");

        private void buttonBL_Checked(object sender, RoutedEventArgs e) => SetActiveFeatures("BL");

        private void buttonOC_Checked(object sender, RoutedEventArgs e) => SetActiveFeatures("OC");

        private void buttonMDBL_Checked(object sender, RoutedEventArgs e) => SetActiveFeatures("MD", "BL");

        private void SetMoveRotateScaleAll(bool all)
        {
            if (m_Viewer == null)
                return;
            FreeformSettings freeformSettings = m_Viewer.FreeformSettings;
            freeformSettings.MoveRotateScaleAll = all;
            m_Viewer.FreeformSettings = freeformSettings;
        }

        private void checkBoxAllSame_Checked(object sender, RoutedEventArgs e) => SetMoveRotateScaleAll(true);

        private void checkBoxAllSame_Unchecked(object sender, RoutedEventArgs e) => SetMoveRotateScaleAll(false);

        // The teeth's reactions to a moved tooth are the processor's.
        private void toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors_Checked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AvoidTeethCollisionWithNeighbors = true; }
        private void toggleButtonSimpleTabAvoidTeethCollisionWithNeighbors_Unchecked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AvoidTeethCollisionWithNeighbors = false; }
        private void toggleButtonSimpleTabKeepTeethInContactWithNeighbors_Checked(object sender, RoutedEventArgs e) => m_processor?.KeepChainTeethInContact(true);
        private void toggleButtonSimpleTabKeepTeethInContactWithNeighbors_Unchecked(object sender, RoutedEventArgs e) => m_processor?.KeepChainTeethInContact(false);
        private void toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist_Checked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AvoidTeethCollisionWithAntagonist = true; }
        private void toggleButtonSimpleTabAvoidTeethCollisionWithAntagonist_Unchecked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AvoidTeethCollisionWithAntagonist = false; }
        private void toggleButtonSimpleTabStickTeethToAntagonist_Checked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.StickTeethToAntagonist = true; }
        private void toggleButtonSimpleTabStickTeethToAntagonist_Unchecked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.StickTeethToAntagonist = false; }
        private void toggleButtonSimpleTabAdvancedReactionWithAntagonistA2_Checked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AdvancedReactionWithAntagonist = true; }
        private void toggleButtonSimpleTabAdvancedReactionWithAntagonistA2_Unchecked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AdvancedReactionWithAntagonist = false; }
        private void toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2_Checked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AdvancedReactionStickToAntagonist = true; }
        private void toggleButtonSimpleTabAdvancedReactionStickToAntagonistA2_Unchecked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.AdvancedReactionStickToAntagonist = false; }

        #endregion

        #region Tooth library switch

        void HelperToothLibSwitch()
        {
            ToothLibrraySwitchSimpleTab_Initialize();
        }

        // Selects the next (step 1) or previous (step -1) library and loads it.
        private void HelperToothLibSwitch_Step(int step)
        {
            if (librarySelectionBox.Items.Count == 0)
                return;
            int index = Math.Max(0, Math.Min(librarySelectionBox.Items.Count - 1, librarySelectionBox.SelectedIndex + step));
            if (index == librarySelectionBox.SelectedIndex)
                return;
            librarySelectionBox.SelectedIndex = index;
            SimpleTab_ReCallTMProcessor(null, null);
        }

        private void HelperToothLibSwitch_buttonClick_Plus(object sender, RoutedEventArgs e) => HelperToothLibSwitch_Step(1);

        private void HelperToothLibSwitch_buttonClick_Minus(object sender, RoutedEventArgs e) => HelperToothLibSwitch_Step(-1);

        private void HelperToothLibSwitch_buttonClick_Reload(object sender, RoutedEventArgs e) => SimpleTab_ReCallTMProcessor(sender, e);

        private void HelperToothLibSwitch_librarySelectionBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            HelperToothLibSwitch_Step(e.Delta > 0 ? -1 : 1);
            e.Handled = true;
        }

        private void ToggleButtonSimpleTabLibSwitchMode_Checked(object sender, RoutedEventArgs e) => isBridgeConstructionMechanism = 1;

        private void ToggleButtonSimpleTabLibSwitchMode_Unchecked(object sender, RoutedEventArgs e) => isBridgeConstructionMechanism = 0;

        // The library key takes the mode the session set.
        private void ToothLibraryModeSwitch()
        {
            ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.libraryMode = DentalRequest.DentalState.GetToothLibraryMode();
        }

        // The bridge construction follows the key's versioning when it differs from the control's.
        private void ToothLibraryVersionSwitch(bool keyVersioning, bool currentVersion)
        {
            if (keyVersioning != currentVersion)
                ServiceControl.ServiceControlModel.referencedModel.DentalToothLibraryKey.BridgeUseV1ConstructionLib = keyVersioning;
        }

        // The tooth models are loaded again from the library (the host's tooth model processor), and the on-the-fly data follows.
        private void SimpleTab_ReCallTMProcessor(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            m_processor.ReCallToothModelProcessor(librarySelectionBox.SelectedItem as string, version);
            HelperOnTheFly_UpdateInternalDataAfterLibrarySwitch();
            changedSomething = true;
        }

        // Copies the library's prototype values onto the tooth models: they are loaded again.
        private void buttonDebug_copyPrototypeValuesOntoToothModels10_Click(object sender, RoutedEventArgs e)
        {
            SimpleTab_ReCallTMProcessor(sender, e);
        }

        // The chain's deformation strength (0 keeps the original jaw model placement).
        private void changeHarshness(int harshness)
        {
            m_processor?.ChainDeformationStrength(harshness);
        }

        #endregion

        #region On-the-fly tab

        // The tooth zoom level of a segmented-tooth offset slider is shown at the slider ("Ø" marks the molars' slider).
        private void buttonDebugToothZoomInfoEcho(string level, string description)
        {
            ValueSlider slider = level.StartsWith("Ø") ? sliderOnTheFlyOffsetSegmentedToothOffsetMolars : sliderOnTheFlyOffsetSegmentedToothOffset;
            slider.ToolTip = level + " " + description;
        }

        private async void btnApplySegmentedToothOffset_Click(object sender, RoutedEventArgs e)
        {
            await ButtonApplySegmentedToothOffset_Click(sender, e);
        }

        // The jaw's on-the-fly options are applied to its teeth.
        private void HelperOnTheFly_UpdateWithOptionsMaskFor(JawType jawType)
        {
            if (m_processor?.OnTheFlyFreeformingHelper == null)
                return;
            m_processor.OnTheFlyFreeformingHelper.TPIs_UpdateWithOptionsMask(HelperOnTheFly_GetOptionsMaskFor(jawType));
            DoFullSynchedBackup(enterTransaction: true, deselectAll: false, onlyIfTransactionIsClosed: false);
        }

        private void buttonOnTheFlyUpdateUJ_Click(object sender, RoutedEventArgs e) => HelperOnTheFly_UpdateWithOptionsMaskFor(JawType.Upper);

        private void buttonOnTheFlyUpdateLJ_Click(object sender, RoutedEventArgs e) => HelperOnTheFly_UpdateWithOptionsMaskFor(JawType.Lower);

        // The symmetry options the user sets are the helper's.
        private void UpdateTransferBasedOnAction(Action<OnTheFlySymmetryOptions> action)
        {
            if (m_processor?.OnTheFlyFreeformingHelper == null)
                return;
            action(m_processor.OnTheFlyFreeformingHelper.SymmetryOptions);
        }

        // The reference parts of each jaw's symmetry, as the helper found them.
        private void OnTheFlySymmetry_UpdateReferenceToothParts()
        {
            if (m_processor?.OnTheFlyFreeformingHelper == null)
                return;
            ToothPart[] upper = m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_ReferenceToothParts(SymmetryForJaw.UpperJaw);
            ToothPart[] lower = m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_ReferenceToothParts(SymmetryForJaw.LowerJaw);
            onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 = upper.ElementAtOrDefault(0);
            onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 = upper.ElementAtOrDefault(1);
            onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 = lower.ElementAtOrDefault(0);
            onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 = lower.ElementAtOrDefault(1);
        }

        // Front symmetry can be enforced while plane symmetry is kept.
        private void OnTheFlySymmetry_UpdateUISymmetryOptions()
        {
            checkBoxOnTheFlySymmetryEnforceFrontSymmetry.IsEnabled = OnTheFlySymmetryKeepExactPlaneSymmetryChecked;
            UpdateCheckBoxOnTheFlySymmetryEnforceFrontSymmetryVisibilityBasedOnLowerJawFrontSymmetry();
        }

        // With the symmetry options shut (no symmetry possible for the libraries used), there is nothing to restore.
        private bool IATM_Symmetry_UpdateUISymmetryOptions_ForNonHalfLibraries()
        {
            return !IATMSymmetryOptionsEnabeled;
        }

        // Tooth models copied from a segmented tooth keep no exact shape of their contralateral tooth.
        private void IATM_Symmetry_UpdateUISymmetryOptions_ForToothModelCopiedFromSegmentedTooth()
        {
            if (m_processor == null)
                return;
            if (m_processor.GetAllPartsToModify(true).Any(tp => m_processor.IsACopyAndPasteTooth(tp)))
                checkBoxOnTheFlySymmetryKeepExactShape.IsEnabled = false;
        }

        // The plane mode of the checked plane button (both jaws when none is checked).
        private void OnTheFlySymmetry_InitPlaneSymmetryAccordingToUISelection()
        {
            OnTheFlySymmetry_InitPlaneSymmtryAccordingToUISelectionFailed = m_processor?.OnTheFlyFreeformingHelper == null;
            if (OnTheFlySymmetry_InitPlaneSymmtryAccordingToUISelectionFailed)
                return;
            AdvancedSymmetryPlaneMode mode = AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual;
            if (buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnlyChecked)
                mode = AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual;
            else if (buttonOnTheFlySymmetryOneSymmetryPlaneProJawChecked)
                mode = AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual;
            OnTheFlySymmetry_StartGlobalPlaneSymmetryMode(mode);
        }

        private void OnTheFlySymmetry_StartGlobalPlaneSymmetryMode(AdvancedSymmetryPlaneMode mode)
        {
            if (m_processor?.OnTheFlyFreeformingHelper == null)
                return;
            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_StartGlobalPlaneSymmetryWithoutToothAdaptation(mode);
            m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent -= OnTheFlySymmetry_SymmetryPlaneActionFinished;
            m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent += OnTheFlySymmetry_SymmetryPlaneActionFinished;
        }

        // A moved symmetry plane is recorded for undo/redo with the mode.
        private void OnTheFlySymmetry_SymmetryPlaneActionFinished(object sender, EventArgs e)
        {
            OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true, true);
        }

        // The symmetry mode is kept in both reference parts' metadata ("OnTheFlySymmetry_Mode", 0 for none).
        private void OnTheFlySymmetry_UndoRedo_MarkWithState(ToothPart refToothPart_1, ToothPart refToothPart_2, AdvancedSymmetryPlaneMode mode)
        {
            refToothPart_1.SetMeshData_Int("OnTheFlySymmetry_Mode", (int)mode);
            refToothPart_2.SetMeshData_Int("OnTheFlySymmetry_Mode", (int)mode);
        }

        // The jaw's symmetry plane is kept in both of its reference parts' metadata.
        private void OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw jaw)
        {
            bool upper = jaw == SymmetryForJaw.UpperJaw;
            SymmetryPlaneWithControls plane = upper ? m_processor.OnTheFlyFreeformingHelper.SymmetryPlaneWithControls_UJ : m_processor.OnTheFlyFreeformingHelper.SymmetryPlaneWithControls_LJ;
            if (plane == null)
                return;
            foreach (ToothPart part in upper ? new[] { onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 } : new[] { onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 })
            {
                part.SetMeshData_Point("OnTheFlySymmetry_PlaneOrigin", plane.Origin);
                part.SetMeshData_Direction("OnTheFlySymmetry_PlaneNormal", plane.Normal);
            }
        }

        // The plane is put back where the reference parts' metadata has it (the first part's, else the second's).
        private void OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(SymmetryPlaneWithControls plane, ToothPart refToothPart_1, ToothPart refToothPart_2)
        {
            ToothPart source = refToothPart_1.GetMeshData_Point("OnTheFlySymmetry_PlaneOrigin").HasValue ? refToothPart_1 : refToothPart_2;
            Vec3? origin = source.GetMeshData_Point("OnTheFlySymmetry_PlaneOrigin");
            Vec3? normal = source.GetMeshData_Direction("OnTheFlySymmetry_PlaneNormal");
            if (origin.HasValue && normal.HasValue)
            {
                plane.Origin = origin.Value;
                plane.Normal = normal.Value;
            }
        }

        #endregion

        #region Chain mode

        private void ChainModeWithOnTheFly_UpdateInternalData()
        {
            if (m_processor?.OnTheFlyFreeformingHelper != null)
                m_processor.ChainModeWithOnTheFly_HelperIATM(m_processor.OnTheFlyFreeformingHelper);
        }

        private void ChainModeWithOnTheFly_UpdateInternalData_ForceOnTheFlyReinit()
        {
            HelperOnTheFly_Init(HelperOnTheFly_GetAllApplicableParts());
            ChainModeWithOnTheFly_UpdateInternalData();
        }

        // The deformations follow the chain when the chain mode works with the on-the-fly options.
        private void ChainModeWithOnTheFly_UpdateInternalDataAndDeformations()
        {
            ChainModeWithOnTheFly_UpdateInternalData();
            if (checkBoxChainModeWithOnTheFly.IsEnabled && (checkBoxChainModeWithOnTheFly.IsChecked ?? false))
                m_processor?.OnTheFlyFreeformingHelper?.ForChainMode_UpdateDeformation_AllTPs_AvoidAnyBackupsInbetween(false);
        }

        // The on-the-fly offsets of every part start again from its mesh.
        private void ChainModeWithOnTheFly_ResetDeformations_AllTPs()
        {
            if (m_processor?.OnTheFlyFreeformingHelper == null)
                return;
            foreach (ToothPart part in m_processor.GetAllPartsToModify(true))
                m_processor.OnTheFlyFreeformingHelper.ResetAndInit_OffsetArrays_FromMesh(part);
        }

        // The parts go back to the state at the processor's start.
        private void ChainMode_ResetToProcessorStart_UseStartCopy()
        {
            m_processor.UndoAction();
            UpdateTPsAxes();
        }

        // A freeform drag in the chain mode ends: the on-the-fly deformations follow and the result is one backup step.
        private void ChainMode_Viewer_MouseUpAfterFreeforming(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ChainMode_AfterFreeforming();
        }

        private void ChainMode_Viewer_MouseLeaveAfterFreeforming(object sender, EventArgs e)
        {
            ChainMode_AfterFreeforming();
        }

        private void ChainMode_AfterFreeforming()
        {
            if (!tabChainModeSelected || m_processor == null)
                return;
            if (ApplicationSettings.ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed)
                ChainModeWithOnTheFly_UpdateInternalDataAndDeformations();
            DoFullSynchedBackup(enterTransaction: true, deselectAll: false, onlyIfTransactionIsClosed: true);
            changedSomething = true;
        }

        // In tube mode the tube's drag handles are drawn in front.
        private void updateTubeDragsForeground()
        {
            m_Viewer?.EnforceDrawSoon();
        }

        private void RadioButtonSingleInteractionInChainMode_Unchecked(object sender, RoutedEventArgs e)
        {
            // The interaction checked next sets the chain mode's state.
        }

        private void RadioButtonTubeInteractionInChainMode_Unchecked(object sender, RoutedEventArgs e)
        {
            ServiceControl.ServiceControlModel.referencedModel.ChainMode.tubeOne = false;
            ServiceControl.ServiceControlModel.referencedModel.RemoveOnTheFlyHandler();
        }

        // The chain's symmetry: over the whole arch and/or the front teeth, mirrored from the left or right side, in the
        // upper (top) or lower (bottom) jaw; one of the three buttons at a time.
        private bool chainSymmetryFromLeftSide;

        private void SetChainSymmetry(bool overall, bool front, bool fromLeft, bool? upperJaw, System.Windows.Controls.Primitives.ToggleButton checkedButton)
        {
            keepExactSymmetryPlane = overall;
            ensureFrontToothSymmetry = front;
            chainSymmetryFromLeftSide = fromLeft;
            modifyUpperJawChainModeDuplicate = upperJaw != false;
            modifyLowerJawChainModeDuplicate = upperJaw != true;
            foreach (var button in new System.Windows.Controls.Primitives.ToggleButton[] { buttonOverallSymmetryInChainOnly, buttonFrontSymmetryInChainOnly, buttonBothOverallAndFrontSymmetryInChain })
            {
                if (button != checkedButton && (button.IsChecked ?? false))
                    button.IsChecked = false;
            }
        }

        private void ClearChainSymmetry()
        {
            keepExactSymmetryPlane = false;
            ensureFrontToothSymmetry = false;
            modifyUpperJawChainModeDuplicate = false;
            modifyLowerJawChainModeDuplicate = false;
        }

        private void buttonOverallSymmetryInChainOnly_CheckedLeft(object sender, RoutedEventArgs e) => SetChainSymmetry(true, false, true, null, buttonOverallSymmetryInChainOnly);
        private void buttonOverallSymmetryInChainOnly_CheckedRight(object sender, RoutedEventArgs e) => SetChainSymmetry(true, false, false, null, buttonOverallSymmetryInChainOnly);
        private void buttonOverallSymmetryInChainOnly_Unchecked(object sender, RoutedEventArgs e) => ClearChainSymmetry();
        private void buttonFrontSymmetryInChainOnly_CheckedLeft(object sender, RoutedEventArgs e) => SetChainSymmetry(false, true, true, null, buttonFrontSymmetryInChainOnly);
        private void buttonFrontSymmetryInChainOnly_CheckedRight(object sender, RoutedEventArgs e) => SetChainSymmetry(false, true, false, null, buttonFrontSymmetryInChainOnly);
        private void buttonFrontSymmetryInChainOnly_Unchecked(object sender, RoutedEventArgs e) => ClearChainSymmetry();
        private void buttonBothOverallAndFrontSymmetryInChain_CheckedTopLeft(object sender, RoutedEventArgs e) => SetChainSymmetry(true, true, true, true, buttonBothOverallAndFrontSymmetryInChain);
        private void buttonBothOverallAndFrontSymmetryInChain_CheckedTopRight(object sender, RoutedEventArgs e) => SetChainSymmetry(true, true, false, true, buttonBothOverallAndFrontSymmetryInChain);
        private void buttonBothOverallAndFrontSymmetryInChain_CheckedBottomLeft(object sender, RoutedEventArgs e) => SetChainSymmetry(true, true, true, false, buttonBothOverallAndFrontSymmetryInChain);
        private void buttonBothOverallAndFrontSymmetryInChain_CheckedBottomRight(object sender, RoutedEventArgs e) => SetChainSymmetry(true, true, false, false, buttonBothOverallAndFrontSymmetryInChain);
        private void buttonBothOverallAndFrontSymmetryInChain_Unchecked(object sender, RoutedEventArgs e) => ClearChainSymmetry();

        // The quarter checked (CheckedTopLeft ...) sets the symmetry.
        private void buttonBothOverallAndFrontSymmetryInChain_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e) => ChainMode_ResetToProcessorStart(sender, e);

        private void buttonChainTeethScalable_Checked(object sender, RoutedEventArgs e) => m_processor?.ChainTeethScalable(true);
        private void buttonChainTeethScalable_Unchecked(object sender, RoutedEventArgs e) => m_processor?.ChainTeethScalable(false);
        private void buttonKeepTeethInContact_Checked(object sender, RoutedEventArgs e) => m_processor?.KeepChainTeethInContact(true);
        private void buttonKeepTeethInContact_Unchecked(object sender, RoutedEventArgs e) => m_processor?.KeepChainTeethInContact(false);
        private void checkboxShowControls_Checked(object sender, RoutedEventArgs e) => m_processor?.ChainControlsMustBeShown(true);
        private void checkboxShowControls_Unchecked(object sender, RoutedEventArgs e) => m_processor?.ChainControlsMustBeShown(false);
        private void checkboxForceMesialRotationOnly_Checked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.ForceMesialRotationOnly = true; }
        private void checkboxForceMesialRotationOnly_Unchecked(object sender, RoutedEventArgs e) { if (m_processor != null) m_processor.ForceMesialRotationOnly = false; }

        private void checkBoxChainModeWithOnTheFly_Checked(object sender, RoutedEventArgs e) => ChainModeWithOnTheFly_UpdateInternalDataAndDeformations();

        private void checkBoxChainModeWithOnTheFly_Unchecked(object sender, RoutedEventArgs e) => ChainModeWithOnTheFly_ResetDeformations_AllTPs();

        #endregion
    }
}
