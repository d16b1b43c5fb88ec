/*
 * Prepares and maintains the on-the-fly freeforming part of the placement control. It selects
 * which tooth parts qualify, creates and disposes the freeforming helper kept on the processor,
 * and sets up the symmetry and deformation controls from application settings and from what the
 * helper reports about the teeth. Setup runs as a chain: applicable parts are gathered, the helper
 * is rebuilt for them, and the UI is then enabled, disabled or hidden according to the helper's
 * answers. Because the helper lives on m_processor, most methods return early when the processor
 * or the helper is null. The undo/redo handlers and backup helpers keep each part's backup
 * history, metadata and abrasion sliders in step with the helper.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using JawModeling;
using DentalGUIHelper;
using DentalServices;
using GalaSoft.MvvmLight.Messaging;
using System.Runtime.CompilerServices;
using DentalBaseDotNet;
using System.Runtime.ConstrainedExecution;
using DentalConfig;
using MaterialDesignThemes.Wpf;

namespace DentalProcessorControls
{
    using HelperOnTheFlyFreeforming = global::HelperOnTheFlyFreeforming.HelperOnTheFlyFreeforming;

    /// <summary>
    /// Interaction logic for CorrectPlacementProcessorControlNew.xaml
    /// </summary>
    public partial class CorrectPlacementProcessorControlNew: IProcessorControl, IUserControlRegistrationObserver
    {
        #region Symmetry 

        /// <summary>
        /// Adjusts the symmetry panel after the helper has been initialized for the current teeth.
        /// The helper's answers decide what is usable: unsupported segmented teeth or no
        /// contralateral pairs lock the whole panel, and missing front symmetry disables the plane
        /// option. After that, the configured defaults are applied only to options that are still
        /// enabled.
        /// </summary>
        private void HelperOnTheFly_PrepareControl_UI_AccordingToInit_Symmetry()
        {
            // Every later step queries the helper, so nothing can be decided without one.
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null)
                return;
            if (!(DentalData.Config.ApplicationSettings.IATM_Symmetry_Active))
                return;

            // Segmented teeth block the whole panel only when the settings do not allow symmetry
            // for them.
            if (!(DentalData.Config.ApplicationSettings.IATM_Symmetry_ApplicableToSegmentedTeeth) && m_processor.OnTheFlyFreeformingHelper.AnySegmentedTeeth())
            {
                SolverenNotification.Show(ConfigBase.Translation["OnTheFlySymmetry.SegmentedTeethPresentAndNotSupported.Text1"],
                    ConfigBase.Translation["OnTheFlySymmetry.AdvancedSymmetryOptions"], true);
                stackPanelOnTheFlySymmetryOptions.ToolTip = ConfigBase.Translation["OnTheFlySymmetry.SegmentedTeethPresentAndNotSupported.Text2"];
                // Disabling and collapsing the panel together with clearing
                // IATMSymmetryOptionsEnabeled keeps the panel and the flag consistent; the early
                // return skips all default selection below.
                stackPanelOnTheFlySymmetryOptions.IsEnabled = false;
                this.stackPanelOnTheFlySymmetryOptions.IsExpanded = false;
                this.IATMSymmetryOptionsEnabeled = false;
                return;
            }

            // Symmetry needs at least one tooth whose opposite-side counterpart is symmetrical;
            // without one, the panel is locked the same way as for segmented teeth.
            if (!m_processor.OnTheFlyFreeformingHelper.AnyTeethWithSymmetricalContralateral())
            {
                SolverenNotification.Show(ConfigBase.Translation["OnTheFlySymmetry.NoSymmetricalContralateralTeeth.Text1"],
                    ConfigBase.Translation["OnTheFlySymmetry.AdvancedSymmetryOptions"], true);
                stackPanelOnTheFlySymmetryOptions.ToolTip = ConfigBase.Translation["OnTheFlySymmetry.NoSymmetricalContralateralTeeth.Text2"];
                stackPanelOnTheFlySymmetryOptions.IsEnabled = false;
                this.stackPanelOnTheFlySymmetryOptions.IsExpanded = false;
                this.IATMSymmetryOptionsEnabeled = false;
                return;
            }

            IATM_Symmetry_UpdateUISymmetryOptions_ForToothModelCopiedFromSegmentedTooth();
            
            if (!m_processor.OnTheFlyFreeformingHelper.AnyTeethForFrontSymmetry(SymmetryForJaw.Upper) &&
                !m_processor.OnTheFlyFreeformingHelper.AnyTeethForFrontSymmetry(SymmetryForJaw.Lower))
            {
                SolverenNotification.Show(ConfigBase.Translation["OnTheFlySymmetry.NoFrontSymmetricalTeeth.Text1"],
                    ConfigBase.Translation["OnTheFlySymmetry.AdvancedSymmetryOptions"], true);
                checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.ToolTip = ConfigBase.Translation["OnTheFlySymmetry.NoFrontSymmetricalTeeth.Text2"];
                checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsEnabled = false;
            }

            // The starting mode comes from settings. It is then forced when only one jaw has
            // front-symmetry teeth: upper only gives 2, lower only gives 3. Mode 1 checks the
            // both-jaws button, 2 the upper-jaw-only button and 3 the pro-jaw button.
            int symmPlaneModeIndex = DentalData.Config.ApplicationSettings.IATM_Symmetry_DefaultPlaneSymmetryMode;
            var anyFrontSymmetryForLowerJaw = m_processor.OnTheFlyFreeformingHelper.AnyTeethForFrontSymmetry(SymmetryForJaw.Lower);
            var anyFrontSymmetryForUpperJaw = m_processor.OnTheFlyFreeformingHelper.AnyTeethForFrontSymmetry(SymmetryForJaw.Upper);

            if (checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsEnabled)
            {
                // Example: upper true and lower false disables the both-jaws and pro-jaw buttons,
                // hides the plane options grid and selects mode 2.
                if (anyFrontSymmetryForUpperJaw && !(anyFrontSymmetryForLowerJaw))
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.IsEnabled = false;
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.IsEnabled = false;
                    OnTheFlySymmetrySymmetryPlanesOptionsShouldBeVisible = false;
                    gridOnTheFlySymmetrySymmetryPlanesOptions.Visibility = System.Windows.Visibility.Collapsed;
                    symmPlaneModeIndex = 2;
                }
                else if ((anyFrontSymmetryForLowerJaw && !anyFrontSymmetryForUpperJaw) || (!anyFrontSymmetryForLowerJaw  && anyFrontSymmetryForUpperJaw))
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.IsEnabled = false;
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.IsEnabled = false;
                    OnTheFlySymmetrySymmetryPlanesOptionsShouldBeVisible = false;
                    gridOnTheFlySymmetrySymmetryPlanesOptions.Visibility = System.Windows.Visibility.Collapsed;
                    symmPlaneModeIndex = 3;
                }

                if (symmPlaneModeIndex == 1)
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.Checked -= buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Checked; // avoid duplicate activation
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.IsChecked = true;
                    // The handler is attached again right away, so later clicks by the user still
                    // run it.
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Checked;
                }
                if (symmPlaneModeIndex == 2)
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.Checked -= buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Checked; // avoid duplicate activation
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.IsChecked = true;
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Checked;
                }
                if (symmPlaneModeIndex == 3)
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.Checked -= buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Checked; // avoid duplicate activation
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.IsChecked = true;
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Checked;
                }
            }

            // When the plane-symmetry checkbox was disabled above, this default falls back to
            // checking keep-exact-shape instead.
            if (DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactPlaneSymmetryActiveByDefault)
            {
                if (checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsEnabled == false)
                {
                    // keep exact shape should be applied even if we cannot mirror everything correctly because of ortho/non-ortho misalignments
                    checkBoxOnTheFlySymmetryKeepExactShape.IsChecked = true; 
                }
                else
                {
                    // The bound property is tested first so that an existing checked state is not
                    // set a second time.
                    if (!OnTheFlySymmetryKeepExactPlaneSymmetryChecked)
                        checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked = true;
                }
            }

            // Each default below only turns an option on and never unchecks it; a null IsChecked
            // counts as unchecked.
            if (DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactShapeActiveByDefault)
            {
                if (!checkBoxOnTheFlySymmetryKeepExactShape.IsChecked.GetValueOrDefault())
                    checkBoxOnTheFlySymmetryKeepExactShape.IsChecked = true;
            }
            if (DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactScaleActiveByDefault)
            {
                if (!checkBoxOnTheFlySymmetryKeepExactScale.IsChecked.GetValueOrDefault())
                    checkBoxOnTheFlySymmetryKeepExactScale.IsChecked = true;
            }
            if (DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepRelativeScaleActiveByDefault)
            {
                if (!(checkBoxOnTheFlySymmetryKeepRelativeScale.IsChecked.GetValueOrDefault()))
                    checkBoxOnTheFlySymmetryKeepRelativeScale.IsChecked = true;
            }
            // Enforcing front symmetry is meaningful only while plane symmetry is available, so
            // this default is skipped when that checkbox is disabled.
            if (DentalData.Config.ApplicationSettings.IATM_Symmetry_EnforceFrontSymmetryActiveByDefault)
            {
                if (checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsEnabled)
                {
                    // Only change if the user didn't explicitly change it
                    if (!(checkBoxOnTheFlySymmetryEnforceFrontSymmetry.IsChecked.GetValueOrDefault()))
                        checkBoxOnTheFlySymmetryEnforceFrontSymmetry.IsChecked = true;
                }
            }

            // This runs last so that hiding the option in the lower-only case overrides any
            // visibility set earlier.
            UpdateCheckBoxOnTheFlySymmetryEnforceFrontSymmetryVisibilityBasedOnLowerJawFrontSymmetry();
        }

        private void UpdateCheckBoxOnTheFlySymmetryEnforceFrontSymmetryVisibilityBasedOnLowerJawFrontSymmetry()
        {
            // The checkbox is tested for null as well, so the method is harmless if it runs before
            // the controls exist.
            if (this.m_processor == null || this.m_processor.OnTheFlyFreeformingHelper == null || checkBoxOnTheFlySymmetryEnforceFrontSymmetry == null)
                return;

            var anyFrontSymmetryForLowerJaw = m_processor.OnTheFlyFreeformingHelper.AnyTeethForFrontSymmetry(SymmetryForJaw.Lower);
            var anyFrontSymmetryForUpperJaw = m_processor.OnTheFlyFreeformingHelper.AnyTeethForFrontSymmetry(SymmetryForJaw.Upper);

            if (anyFrontSymmetryForLowerJaw && !(anyFrontSymmetryForUpperJaw))
                checkBoxOnTheFlySymmetryEnforceFrontSymmetry.Visibility = System.Windows.Visibility.Collapsed; // completely hide, otherwise cannot mirror everything correctly (probably depends on ortho/non-ortho mode)
        }

        /// <summary>
        /// Applies settings that do not depend on the loaded teeth: default deformation toggles for
        /// both jaws, and the visibility of each symmetry option. The tooth-dependent enabling is
        /// done later by the symmetry preparation method.
        /// </summary>
        private void HelperOnTheFly_PrepareControl_UI_ActivateAccordingToAppSetttings()
        {
            // Both toggles are set together, so the upper and lower jaws start with the same
            // deformation options.
            if (DentalData.Config.ApplicationSettings.OnTheFlyUIActivateDeformationWithAntagonistByDefault)
            {
                toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsChecked = true;
                toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsChecked = true;
            }
            if (DentalData.Config.ApplicationSettings.OnTheFlyUIActivateDeformationWithMinThicknessByDefault)
            {
                toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsChecked = true;
                toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsChecked = true;
            }

 
            // Every symmetry control below is shown or collapsed by its own setting, so any of
            // them can be hidden on its own.
            stackPanelOnTheFlySymmetryOptions.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_Active? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            gridOnTheFlySymmetry.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactPlaneSymmetryActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            onTheFlySymmetryPrototypeOptions.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_ShowPrototypeDevelopmentOptions ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactPlaneSymmetryActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            checkBoxOnTheFlySymmetryKeepExactShape.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactShapeActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            checkBoxOnTheFlySymmetryKeepExactScale.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepExactScaleActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            checkBoxOnTheFlySymmetryKeepRelativeScale.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_KeepRelativeScaleActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            checkBoxOnTheFlySymmetryMirrorDuringScalingOnly.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_MirrorDuringScalingOnlyActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
  
            checkBoxOnTheFlySymmetryEnforceFrontSymmetry.Visibility = DentalData.Config.ApplicationSettings.IATM_Symmetry_EnforceFrontSymmetryActive ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // The enforce checkbox starts disabled and the plane options grid starts collapsed;
            // nothing in this method turns them back on.
            checkBoxOnTheFlySymmetryEnforceFrontSymmetry.IsEnabled = false;
            gridOnTheFlySymmetrySymmetryPlanesOptions.Visibility = System.Windows.Visibility.Collapsed;

            // Called last so the lower-jaw-only rule can override the visibility just taken from
            // settings.
            UpdateCheckBoxOnTheFlySymmetryEnforceFrontSymmetryVisibilityBasedOnLowerJawFrontSymmetry();
        }

        #endregion Symmetry

        #region Init and Dispose

        /// <summary>
        /// Collects the parts the freeforming helper may work on. Skipped without any message:
        /// missing parts, part types not allowed for the estimated ortho mode, optional
        /// copy-and-paste restorations, and parts whose axis metadata fails validation. Parts with
        /// an invalid or too small mesh are also left out but are reported in one notification.
        /// </summary>
        private List<ToothPart> HelperOnTheFly_GetAllApplicableParts()
        {
            var result = new List<ToothPart>();
            // With no processor or no teeth, an empty list is returned, and HelperOnTheFly_Init
            // treats an empty list as a reason to stop.
            if (m_processor == null || m_processor.ApplicableTeeth == null)
                return result;

            bool anyInValid = false;
            string invalids = "";

            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                ToothPart tp = m_processor.GetPartToModify(tooth);
                if (tp == null)
                    continue;
                List<ToothPartType> allowedInput = HelperOnTheFlyFreeforming.GetAllowedInputPartTypes(tp, HelperOnTheFlyFreeforming.EstimateOrthoPlanningMode(tp));
                if (!(allowedInput.Contains(tp.PartType)))
                    continue;

                if (DentalData.Config.ApplicationSettings.IATM_IgnoreCopyAndPasteRestorations)
                {
                    if (m_processor.IsACopyAndPasteTooth(tp))
                        continue;
                }

                // This check may also update the axis metadata, which is why it runs before the
                // mesh check.
                if (JawModelingProcessor.AreToothPartAxesInMetaDataValidUpdateIfRequired(tp))
                {
                    if (!JawModelingProcessor.InputTPMeshIsValidAndHasEnoughElements(tp))
                    {
                        // The tooth numbers are joined with a trailing space; for example, two
                        // invalid teeth shown as 11 and 21 give "11 21 ", which goes into the
                        // message.
                        invalids = invalids + tp.ToothNumberStringForDisplay + " ";
                        anyInValid = true;
                    }
                    else
                        result.Add(tp);
                }
            }

            // A single notification after the loop lists all invalid parts at once, and the valid
            // ones are still returned.
            if (anyInValid)
            {
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("OnTheFly.SomeApplicablePartsInvalid", invalids), ConfigBase.Translation["OnTheFly.Initialization"], true);
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the freeforming helper for the given parts. The steps run in a fixed order:
        /// dispose the old helper, create a new one on the scene, set opacity and ortho mode, apply
        /// the initial states, then call InitHelper.
        /// </summary>
        private void HelperOnTheFly_Init(List<ToothPart> allTPs)
        {
            // If no on-the-fly feature is active in the settings, no helper is created and the
            // methods that need one return early.
            if (!HelperOnTheFlyFreeforming.AnyApplicationSettingsActiveFor())
                return;
            if (m_processor == null || allTPs == null || allTPs.Count == 0 || GetScene() == null)
                return;

            // The previous helper is disposed before the new one replaces it on the processor.
            HelperOnTheFly_Dispose();

            m_processor.OnTheFlyFreeformingHelper = new HelperOnTheFlyFreeforming(GetScene());

            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_SetOccludedControlsOpacity ( ((float)DentalData.Config.ApplicationSettings.IATM_Symmetry_OccludedControlsOpacity) ); // 0.0f to 1.0f

            // set ortho mode
            if(DentalData.Config.ApplicationSettings.SolverenOrthoMode)
            {
                // An ortho mode already set on the helper is kept; estimation runs only when it is
                // still null.
                if (!(m_processor.OnTheFlyFreeformingHelper.OrthoPlanningMode.HasValue))
                {
                    var orthoOptions = from t in allTPs
                                       select HelperOnTheFlyFreeforming.EstimateOrthoPlanningMode(t); // returns null if no decision can be made.

                    // Any part estimated as ortho wins. Otherwise any explicit non-ortho result
                    // sets false, and all-null results leave the mode undecided. For example,
                    // [null, false, true] gives true, [null, false] gives false and [null] stays
                    // null.
                    if (orthoOptions.Any(x => x.GetValueOrDefault(false)))
                        m_processor.OnTheFlyFreeformingHelper.OrthoPlanningMode = true;
                    else if (orthoOptions.Any(x => x == false))
                        m_processor.OnTheFlyFreeformingHelper.OrthoPlanningMode = false;
                    // else stay null
                }
            }
            // Initial states are applied after the ortho mode is set, and before InitHelper uses
            // them.
            m_processor.OnTheFlyFreeformingHelper.SetInitStatesAccordingToApplicationSettings();

            // A failure here is not reported right away; the flag postpones the notification until
            // the scene is fully loaded.
            if (!(m_processor.OnTheFlyFreeformingHelper.InitHelper(allTPs)))
                OnTheFly_DelayedNotification_InitIssues = true; // we need the scene and all loaded
        }

        /// <summary>
        /// Releases the helper held by the processor and clears the cached deformable parts. The
        /// helper is disposed only when m_processor is a JawModelingProcessor, while the cached
        /// parts are cleared in every case.
        /// </summary>
        private void HelperOnTheFly_Dispose()
        {
            if ((m_processor as JawModelingProcessor)?.OnTheFlyFreeformingHelper != null)
            {
                m_processor.OnTheFlyFreeformingHelper.Dispose();
                m_processor.OnTheFlyFreeformingHelper = null;
            }
 
            ToothPlacementIATMOffsetPossibleDeformableParts = null;
        }

        /// <summary>
        /// Turns the jaw's toggle buttons into an option bit mask. Only the upper jaw gets the
        /// fixed 0x1 bit. The other bits follow the toggles: 0x2 for cutting with antagonists, 0x4
        /// for deformation with antagonist, 0x8 for deformation with minimum thickness. Example:
        /// upper jaw with cutting and minimum thickness checked gives 0x1|0x2|0x8 = 0xB; lower jaw
        /// with only deformation with antagonist gives 0x4.
        /// </summary>
        private uint HelperOnTheFly_GetOptionsMaskFor(JawType forJawType)
        {
            // e.g. convert toggle buttons to options mask
            uint bitMask = 0;
            if (forJawType == JawType.Upper)
            {
                bitMask = 0x00000001; // <- This is a cutting options bit. Cutting bits are required and cannot be changed at runtime. Must be set.
                
                if (toggleButtonOnTheFlyCuttingWithAntagonistsUJ.IsChecked.GetValueOrDefault(false))
                    bitMask = bitMask | 0x00000002;
                if (toggleButtonOnTheFlyDeformationWithAntagonistUJ.IsChecked.GetValueOrDefault(false))
                    bitMask = bitMask | 0x00000004;
                if (toggleButtonOnTheFlyDeformationWithMinThicknessUJ.IsChecked.GetValueOrDefault(false))
                    bitMask = bitMask | 0x00000008;
            }
            else
            {
                if (toggleButtonOnTheFlyCuttingWithAntagonistsLJ.IsChecked.GetValueOrDefault(false))
                    bitMask = bitMask | 0x00000002;
                if (toggleButtonOnTheFlyDeformationWithAntagonistLJ.IsChecked.GetValueOrDefault(false))
                    bitMask = bitMask | 0x00000004;
                if (toggleButtonOnTheFlyDeformationWithMinThicknessLJ.IsChecked.GetValueOrDefault(false))
                    bitMask = bitMask | 0x00000008;
            }

            return bitMask;
        }

        /// <summary>
        /// Runs before an undo or redo. While the on-the-fly tab is selected it limits the
        /// operation to a single step; the after-handler clears the flag again.
        /// </summary>
        private void undoRedoControl_OnTheFly_OnUndoRedoBefore(bool isUndoOtherwiseRedo, ref bool cancel)
        {
            if (tabItemOnTheFly.IsSelected)
            {
                // undoRedoControl_OnTheFly should prevent here the execution of the undo/redo if an own operation is to be done
                undoRedoControl_OnTheFly.UndoRedoControlInformation.NeverDoMoreThanOneUndoRedoBasedOnChangedEstimation = true;   
            }
        }

        /// <summary>
        /// Runs after an undo or redo. The helper is first told that its data changed; then, on the
        /// on-the-fly tab, the sliders and symmetry mode are restored from the reverted state and
        /// the single-step limit is lifted.
        /// </summary>
        private void undoRedoControl_OnTheFly_OnUndoRedoAfter(bool isUndoOtherwiseRedo, bool result)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null)
                return;

 
            m_processor.OnTheFlyFreeformingHelper.OnTheFly_MarkUndoRedoDone();
            // The symmetry data is marked as out of sync whatever tab is selected, because the
            // meshes were reverted under the helper.
            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_UndoRedo_MarkDataAreNotInSynch();

            if (tabItemOnTheFly.IsSelected)
            {
                // Clearing this flag lets the symmetry plane configuration be applied again for
                // the restored state.
                configurationUpdateAccrodingToSymmetryPlaneSelectionDone = false;
                HelperOnTheFly_UpdateAbrasionSliderFromBackup();
                OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode();
                undoRedoControl_OnTheFly.UndoRedoControlInformation.NeverDoMoreThanOneUndoRedoBasedOnChangedEstimation = false;
            }
        }

        /// <summary>
        /// Drops each part's current backup entry and everything after it, then invalidates the
        /// current id so the next backup is not taken as a match for stale data.
        /// </summary>
        private void HelperOnTheFly_Backup_RemoveCurrentAndAllAfterCurrent(List<ToothPart> allTPs)
        {
            if (allTPs == null)
                return;
            foreach (var tp in allTPs)
            {
                // Later entries are removed before the current one, so the current entry is still
                // the reference point while trimming.
                tp.Backup_RemoveAllAfterCurrent(true);
                tp.Backup_RemoveCurrent();
                tp.Backup_InvalidateCurrentId(); // hint that current data may be invalid
            }
        }

        /// <summary>
        /// Trims each part's redo history through the processor, then invalidates its current
        /// backup id.
        /// </summary>
        private void HelperOnTheFly_Backup_RemoveAll(List<ToothPart> allTPs)
        {
            if (allTPs == null || m_processor == null)
                return;

            foreach (var tp in allTPs)
            {
                m_processor.Backup_TrimAllAfterUndoAction(tp);
                tp.Backup_InvalidateCurrentId();
            }
        }

        /// <summary>
        /// Stores on-the-fly metadata on each part before a backup is taken, so the backup includes
        /// it. It returns false only when there is no processor, helper or list; an empty list
        /// gives true.
        /// </summary>
        private bool HelperOnTheFly_OnBeforeBackup_StoreMetaData(List<ToothPart> allTPs)
        {
            // e.g. to be called hierarchical from processor (if requested)
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null || allTPs == null)
                return false;

            foreach (var tp in allTPs)
                m_processor.OnTheFlyFreeformingHelper.OnTheFly_OnBeforeBackup_StoreMetaData(tp); // update metadata directly

            return true;
        }

        /// <summary>
        /// Sets the abrasion sliders from the values stored in the backup, after an undo or redo.
        /// Only visible panels are updated; true selects the front slider and false the posterior
        /// one.
        /// </summary>
        private void HelperOnTheFly_UpdateAbrasionSliderFromBackup()
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null)
                return;

            if (this.PanelToothAbrasionRatioFront != null && this.PanelToothAbrasionRatioFront.Visibility == Visibility.Visible
                && this.SliderToothAbrasionRatioFront != null)
            {
                // Detaching ValueChanged while the value is set keeps the restore from being
                // treated as a new user change; the handler is attached again right after.
                this.SliderToothAbrasionRatioFront.ValueChanged -= this.SliderToothAbrasionRatioFront_ValueChanged;
                this.SliderToothAbrasionRatioFront.Value = m_processor.OnTheFlyFreeformingHelper.GetAbrasionSliderValueFromBackup(true);
                this.SliderToothAbrasionRatioFront.ValueChanged += this.SliderToothAbrasionRatioFront_ValueChanged;
            }

            if (this.PanelToothAbrasionRatioPosterior != null && this.PanelToothAbrasionRatioPosterior.Visibility == Visibility.Visible
                 && this.SliderToothAbrasionRatioPosterior != null)
            {
                this.SliderToothAbrasionRatioPosterior.ValueChanged -= this.SliderToothAbrasionRatioPosterior_ValueChanged;
                this.SliderToothAbrasionRatioPosterior.Value = m_processor.OnTheFlyFreeformingHelper.GetAbrasionSliderValueFromBackup(false);
                this.SliderToothAbrasionRatioPosterior.ValueChanged += this.SliderToothAbrasionRatioPosterior_ValueChanged;
            }
        }

        /// <summary>
        /// Refreshes parts and makes their on-the-fly metadata valid. When no on-the-fly setting is
        /// active, it returns true, since there is nothing to check. It returns false only when the
        /// processor, the parts or the scene are missing.
        /// </summary>
        private bool HelperOnTheFly_CheckUpdateMetadataToBeValid(List<ToothPart> allTPs)
        {
            // e.g. to be called hierarchical from processor (if requested)
            if(!HelperOnTheFlyFreeforming.AnyApplicationSettingsActiveFor())
                return true;
            if (m_processor == null || allTPs == null || allTPs.Count == 0 || GetScene() == null)
                return false;

            // Every part to modify is refreshed, not only the given ones, before the static
            // validity check runs on allTPs.
            foreach (var tp in m_processor.GetAllPartsToModify(true))
                tp.Refresh();

            HelperOnTheFlyFreeforming.OnTheFly_CheckAndUpdateMetaDataToBeValid(allTPs);
            return true;
        }

        /// <summary>
        /// Rebuilds helper data for every part after the tooth library changed. Each part's offsets
        /// are built again from its new mesh, and the abrasion ratio is reset to zero.
        /// </summary>
        void HelperOnTheFly_UpdateInternalDataAfterLibrarySwitch ()
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null)
                return;

            // The hourglass is shown for the whole loop and removed when the using block ends,
            // even if an exception is thrown.
            using (var holder = new HourGlassHolder())
            {
                foreach (var tp in m_processor.GetAllPartsToModify(true))
                {
                    // Invalidating the id first makes sure the offsets built next are stored and
                    // not matched to an older backup.
                    tp.Backup_InvalidateCurrentId();  // to make sure that the offsets will be updated and stored
                    tp.Refresh();
                    m_processor.OnTheFlyFreeformingHelper.ResetAndInit_OffsetArrays_FromMesh(tp);
                    m_processor.OnTheFlyFreeformingHelper.OnTheFly_OnBeforeBackup_StoreMetaData(tp);
                    // The abrasion ratio is reset to 0 because it was based on the previous
                    // library's mesh.
                    tp.SetMeshData_Double("OnTheFly_CurrentAbrasionRatio" /* OnTheFly_MetaData_CurrentAbrasionRatio */, (double?)0.0f); // reset, user can apply it if required
                }
                // The helper is told only once, after all parts are rebuilt, that its data
                // changed.
                m_processor.OnTheFlyFreeformingHelper.OnTheFly_MarkUndoRedoDone();
            }
        }

        /// <summary>
        /// After simulated occlusion, it initializes the helper's dynamic antagonists again when a
        /// helper exists.
        /// </summary>
        private void HelperOnTheFly_VirtualImprints_Update_InternalData()
        {
            if (m_processor.OnTheFlyFreeformingHelper != null)
            {
                // restore after sim occlusion, re-init the dynamic teeth
                m_processor.OnTheFlyFreeformingHelper.Reinit_Dynamic_Antagonists();
            }
        }
        #endregion Init and Dispose
    }
}
