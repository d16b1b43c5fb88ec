/*
 * Records the on-the-fly symmetry mode as mesh metadata on a pair of reference tooth parts for
 * each jaw, and reads it back after an undo or redo to put the checkboxes, plane buttons and
 * freeforming helper back into that mode. The WPF Checked and Unchecked handlers for the
 * exact-plane-symmetry checkbox, the exact-shape checkbox and the three plane buttons switch the
 * helper's mode. When a change is user-initiated, they also save new metadata. A shared flag,
 * onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation, separates programmatic
 * changes from user clicks. Restoring clears it before setting IsChecked so the triggered handlers
 * neither reinitialize the plane from the UI nor save, and sets it back to true at the end. The
 * two checkboxes exclude each other: checking one unchecks the other while the flag is cleared.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using JawModeling;
using Color = System.Windows.Media.Color;
using System.Text.Json;

namespace DentalProcessorControls
{
    public partial class CorrectPlacementProcessorControlNew
    {
        /// <summary>
        /// Writes the mode currently selected in the UI onto both reference parts of each jaw
        /// through OnTheFlySymmetry_UndoRedo_MarkWithState, so
        /// OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode can read it later. The mode is chosen in
        /// order: none when neither checkbox is checked, keepExactShapeManual when exact shape is
        /// checked, otherwise the plane mode of the checked plane button. A jaw is skipped unless
        /// both of its reference parts are set. With synchIn the helper stores its data and
        /// synchronizes backups after marking.
        /// </summary>
        private void OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(bool synchIn = false, bool symmetryPlaneToo = false)
        {
            // Without a processor or helper there is nothing to mark or synchronize, so no
            // metadata is touched.
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            /// Note: Though the symmetry mode is not being changed, the symmetry plane may be.
            ///       Hence, to have information about the symmetry plane, we store all information on each tooh-part's meta data.
            
            if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == false && OnTheFlySymmetryKeepExactShapeChecked == false)
            {
                // The upper and lower pairs are tested separately, so one jaw can be marked while
                // the other, lacking a reference part, is left as it was.
                if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
                    OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2,  HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.none);

                if (onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                    OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.none);
            }
            else if (OnTheFlySymmetryKeepExactShapeChecked == true)
            {
                // Exact shape is tested before plane symmetry, so if both checkboxes were checked
                // at once the parts would be marked keepExactShapeManual.
                if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
                    OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepExactShapeManual);

                if (onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                    OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepExactShapeManual);
            }
            else
            {
                // Reached only when neither earlier test matched; the checked plane button now
                // picks the mode, and if none of the three is checked no part is marked at all.
                if (buttonOnTheFlySymmetryOneSymmetryPlaneForBothJawsChecked == true)
                {
                    if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
                    {
                        // With symmetryPlaneToo the plane metadata for this jaw is saved before
                        // the parts are marked. The plane-button handlers and the plane-symmetry
                        // Checked handler pass true. The Unchecked handler and the exact-shape
                        // handler pass false.
                        if (symmetryPlaneToo == true)
                            OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw.UpperJaw);
                        OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual);
                    }

                    if (onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                    {
                        if (symmetryPlaneToo == true)
                            OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw.LowerJaw);
                        OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual);
                    }
                }
                else if (buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnlyChecked == true)
                {
                    // Upper-jaw-only mode still marks the lower pair, and saves its plane data
                    // when asked, in the same way as the other two plane modes.
                    if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
                    {
                        if (symmetryPlaneToo == true)
                            OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw.UpperJaw);
                        OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual);
                    }
                    if (onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                    {
                        if (symmetryPlaneToo == true)
                            OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw.LowerJaw);
                        OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual);
                    }
                }
                else if (buttonOnTheFlySymmetryOneSymmetryPlaneProJawChecked == true)
                {
                    if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
                    {
                        if (symmetryPlaneToo == true)
                            OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw.UpperJaw);
                        OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual);
                    }
                    if (onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                    {
                        if (symmetryPlaneToo == true)
                            OnTheFlySymmetry_UndoRedo_SaveReferenceSymmetryPlaneMetaData(SymmetryForJaw.LowerJaw);
                        OnTheFlySymmetry_UndoRedo_MarkWithState(onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2, HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual);
                    }
                }
            }

            // Synchronization runs only after every pair has been marked.
            if (synchIn == true)
                m_processor.OnTheFlyFreeformingHelper.OnTheFly_StoreData_And_Synchronize_Backups();
        }

        /// <summary>
        /// To be called, for instance, after an undo or redo.
        /// </summary>
        private void OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode()
        {
            // Without a helper there is no mode to restore into.
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            /// We cannot be sure that neither side is active, because user may not act on both sides, hence
            /// nothing activated but undo may be active.
            /// Strategy: the most important side is the upper one.

            if (IATM_Symmetry_UpdateUISymmetryOptions_ForNonHalfLibraries() == true) return;

            // The upper pair wins whenever it is complete, even if the lower pair is complete too,
            // which is why the first two branches make the same call; the lower pair is used only
            // when an upper reference part is missing.
            if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null
                    && onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2);
            else if (onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
                OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode(onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2);
            else if (onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null)
                OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode(onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2);
        }

        /// <summary>
        /// Reads the stored mode from one reference pair and brings the checkboxes, the plane
        /// buttons and the helper into that mode. Each programmatic IsChecked change either clears
        /// the user-actuation flag first or detaches the button's Checked handler. That way the
        /// handlers it triggers neither reinitialize the plane from the UI nor write metadata. The
        /// flag is set back to true at the end.
        /// </summary>
        private void OnTheFlySymmetry_UndoRedo_RestoreSymmetryMode(DentalData.ToothPart refToothPart_1, DentalData.ToothPart refToothPart_2)
        {
            // Both parts are needed because the mode is only trusted when they agree.
            if (refToothPart_1 == null || refToothPart_2 == null)
                return;

            // A part without the "OnTheFlySymmetry_Mode" entry reads as 0, which the code below
            // treats as no symmetry mode.
            int symmetryModeValue_refToothPart_1 = refToothPart_1.GetMeshData_Int("OnTheFlySymmetry_Mode").GetValueOrDefault(0);
            int symmetryModeValue_refToothPart_2 = refToothPart_2.GetMeshData_Int("OnTheFlySymmetry_Mode").GetValueOrDefault(0);
            // For example, keepPlaneSymmetricManual on one part and keepExactShapeManual on the
            // other both become 0, and the checkboxes are cleared. After this block the two values
            // are always equal, so each test below in effect checks one value.
            if (symmetryModeValue_refToothPart_2 != symmetryModeValue_refToothPart_1)
            {
                // when the two reference parts hold different modes; restore as normal mode.
                symmetryModeValue_refToothPart_2 = 0;
                symmetryModeValue_refToothPart_1 = 0;
            }

            // Mode 0 unchecks whichever checkbox is checked. The plane-symmetry Unchecked handler
            // then leaves plane symmetry and, seeing the cleared flag, saves nothing.
            if (symmetryModeValue_refToothPart_1 == 0 || symmetryModeValue_refToothPart_2 == 0)
            {
                if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == true && checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry != null)
                {
                    onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                    // Setting IsChecked raises the Unchecked event synchronously, so the flag has
                    // to be cleared before this line, not after.
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked = false;
                }

                if (OnTheFlySymmetryKeepExactShapeChecked == true && checkBoxOnTheFlySymmetryKeepExactShape != null)
                {
                    onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                    checkBoxOnTheFlySymmetryKeepExactShape.IsChecked = false;
                }
            }
            else if (symmetryModeValue_refToothPart_1 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual ||
                     symmetryModeValue_refToothPart_2 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual)
            {
                // Checking the plane-symmetry box with the flag cleared makes its Checked handler
                // skip OnTheFlySymmetry_InitPlaneSymmetryAccordingToUISelection and skip saving,
                // because the plane is taken from metadata below.
                if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == false)
                {
                    onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked = true;
                }

                if (buttonOnTheFlySymmetryOneSymmetryPlaneProJawChecked == false && buttonOnTheFlySymmetryOneSymmetryPlaneProJaw != null)
                {
                    // The Checked handler is detached while IsChecked is set. Otherwise it would
                    // leave plane symmetry, restart the mode and save metadata. It is reattached
                    // straight after.
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.Checked -= buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Checked;
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.IsChecked = true;
                    buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Checked;
                }

                // The helper is restarted only if its current mode differs. The restart uses the
                // variant without tooth adaptation, whereas the button handlers call
                // OnTheFlySymmetry_StartGlobalPlaneSymmetryMode.
                if (m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_SymmetryPlaneMode != HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual)
                    m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_StartGlobalPlaneSymmetryWithoutToothAdaptation(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual);

                // Placement is restored only once the mode is active and the controls are checked,
                // the order the summary of the called method requires.
                OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual);

                // Removing before adding leaves exactly one subscription even when restores
                // repeat; the plane-symmetry Unchecked handler removes it again.
                m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent -= OnTheFlySymmetry_SymmetryPlaneActionFinished;
                m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent += OnTheFlySymmetry_SymmetryPlaneActionFinished;
            }
            else if (symmetryModeValue_refToothPart_1 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual ||
                     symmetryModeValue_refToothPart_2 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual)
            {
                // Same sequence as the per-jaw branch, with upper-jaw-only mode and its button.
                if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == false)
                {
                    onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked = true;
                }

                if (buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnlyChecked == false && buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly != null)
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.Checked -= buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Checked;
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.IsChecked = true;
                    buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Checked;
                }

                if (m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_SymmetryPlaneMode != HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual)
                    m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_StartGlobalPlaneSymmetryWithoutToothAdaptation(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual);

                OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual);

                m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent -= OnTheFlySymmetry_SymmetryPlaneActionFinished;
                m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent += OnTheFlySymmetry_SymmetryPlaneActionFinished;
            }
            else if (symmetryModeValue_refToothPart_1 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual ||
                     symmetryModeValue_refToothPart_2 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual)
            {
                // Same sequence again, for one plane shared by both jaws.
                if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == false)
                {
                    onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked = true;
                }

                if (buttonOnTheFlySymmetryOneSymmetryPlaneForBothJawsChecked == false && buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws != null)
                {
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.Checked -= buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Checked;
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.IsChecked = true;
                    buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.Checked += buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Checked;
                }

                if (m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_SymmetryPlaneMode != HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual)
                    m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_StartGlobalPlaneSymmetryWithoutToothAdaptation(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual);

                OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual);

                m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent -= OnTheFlySymmetry_SymmetryPlaneActionFinished;
                m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent += OnTheFlySymmetry_SymmetryPlaneActionFinished;
            }
            else if (symmetryModeValue_refToothPart_1 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepExactShapeManual ||
                     symmetryModeValue_refToothPart_2 == (int)HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepExactShapeManual)
            {
                // Exact shape needs only its checkbox. Its Checked handler unchecks plane symmetry
                // with the flag cleared and marks the helper as actuated. A mode value matching
                // none of the branches changes nothing before the reset below.
                if (checkBoxOnTheFlySymmetryKeepExactShape != null && OnTheFlySymmetryKeepExactShapeChecked == false)
                {
                    onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                    checkBoxOnTheFlySymmetryKeepExactShape.IsChecked = true;
                }
            }

            // Reset to true unconditionally, so later clicks count as user actions again even when
            // no branch cleared the flag.
            onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = true;
            // Run last so the icon reflects the checkbox and button states just restored.
            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();
        }

        /// <summary>
        /// Must be called after checked-state of all checkboxes has been restored.
        /// This means symmetry mode should be kept and symmetry plane should be updated based on last saved meta-data.
        /// </summary>
        private void OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode symmetryMode)
        {
            // Must run after the checked states are restored, because the plane objects it reads
            // belong to the mode started there.
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            // Each jaw is handled on its own and only when the helper has a plane with controls
            // for that jaw and both reference parts exist.
            if (m_processor.OnTheFlyFreeformingHelper.SymmetryPlaneWithControls_UJ != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_UJ_2 != null)
            {
                OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(m_processor.OnTheFlyFreeformingHelper.SymmetryPlaneWithControls_UJ, onTheFlySymmetry_UndoRedo_refToothPart_UJ_1, onTheFlySymmetry_UndoRedo_refToothPart_UJ_2);
            }

            if (m_processor.OnTheFlyFreeformingHelper.SymmetryPlaneWithControls_LJ != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_1 != null && onTheFlySymmetry_UndoRedo_refToothPart_LJ_2 != null) 
            {
                OnTheFlySymmetry_UndoRedo_UpdateSymmetryPlanePlacementFromMetaData(m_processor.OnTheFlyFreeformingHelper.SymmetryPlaneWithControls_LJ, onTheFlySymmetry_UndoRedo_refToothPart_LJ_1, onTheFlySymmetry_UndoRedo_refToothPart_LJ_2);
            }
        }

        /// <summary>
        /// Chooses the plane-symmetry checkbox icon. The generic icon is used when the box is not
        /// checked or its options grid is hidden. Otherwise the icon of the checked plane button is
        /// used, testing upper-jaw-only, then both jaws, then per jaw. With no plane button
        /// checked, the icon is left unchanged.
        /// </summary>
        private void UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon()
        {
            if (checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked != true || checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked == null ||
                gridOnTheFlySymmetrySymmetryPlanesOptions.Visibility == Visibility.Hidden)
            {
                checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.KeywordIcon = "OnTheFlySymmetryKeepExactPlaneSymmetry";
            }
            else
            {
                if (buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly.IsChecked == true)
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.KeywordIcon = "OnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly";
                else if (buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws.IsChecked == true)
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.KeywordIcon = "OnTheFlySymmetryOneSymmetryPlaneForBothJaws";
                else if (buttonOnTheFlySymmetryOneSymmetryPlaneProJaw.IsChecked == true)
                    checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.KeywordIcon = "OnTheFlySymmetryOneSymmetryPlaneProJaw";
            }
        }

        /// <summary>
        /// Handles checking the plane-symmetry box. The flag is captured first, because unchecking
        /// exact shape clears it for a moment. The captured value then decides whether the plane is
        /// initialized from the UI and metadata saved. A user click with the flag true does both. A
        /// restore with the flag false does neither.
        /// </summary>
        private void checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            bool symmetryButtonsOriginatedFromUserActuation = onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation;

            if (checkBoxOnTheFlySymmetryKeepExactShape.IsChecked == true)
            {
                onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                // Unchecking exact shape raises its Unchecked event; the flag is cleared only for
                // that nested event and then put back to the captured value.
                checkBoxOnTheFlySymmetryKeepExactShape.IsChecked = false;
                onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = symmetryButtonsOriginatedFromUserActuation;
            }
            // Actuated stays false until initialization has gone through; when the failure flag is
            // set below, the method returns with the helper left not actuated and no metadata
            // saved.
            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_GlobalPlaneSymmetry_Actuated = false;

            // The plane options appear only while the box is checked and the options are meant to
            // be visible.
            if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == true && OnTheFlySymmetrySymmetryPlanesOptionsShouldBeVisible)
                gridOnTheFlySymmetrySymmetryPlanesOptions.Visibility = Visibility.Visible;

            /// In case the value of OnTheFlySymmetry_GlobalPlaneSymmetry_Actuated has been actuated 
            /// via an undo/redo, we already have a symmetry plane set for the checkboxes to have effect, 
            /// no need to manually initialize the plane symmetry.
            if (symmetryButtonsOriginatedFromUserActuation == true)
                OnTheFlySymmetry_InitPlaneSymmetryAccordingToUISelection();

            if (OnTheFlySymmetry_InitPlaneSymmtryAccordingToUISelectionFailed == true)
                return;

            // Set only after the failure check, so a failed initialization never leaves plane
            // symmetry marked as actuated.
            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_GlobalPlaneSymmetry_Actuated = true;

            OnTheFlySymmetry_UpdateUISymmetryOptions();

            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();

            // Only user-initiated checks save, with synchronization and plane data, so a restore
            // never overwrites the metadata it has just read.
            if (symmetryButtonsOriginatedFromUserActuation == true)
                OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true, true);
        }

        /// <summary>
        /// Handles unchecking the plane-symmetry box. It leaves plane symmetry in the helper, hides
        /// the plane options and refreshes the UI. It saves metadata without plane data when
        /// user-initiated, and drops the plane-finished subscription made during restore. It also
        /// runs when a restore or the exact-shape handler unchecks the box; the flag is false then,
        /// so nothing is saved.
        /// </summary>
        private void checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            // Leaving plane symmetry comes before clearing the actuated flag and before the UI
            // refresh that reads it.
            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_LeaveGlobalPlaneSymmetry();

            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_GlobalPlaneSymmetry_Actuated = false;

            if (OnTheFlySymmetryKeepExactPlaneSymmetryChecked == false)
                gridOnTheFlySymmetrySymmetryPlanesOptions.Visibility = Visibility.Hidden;

            OnTheFlySymmetry_UpdateUISymmetryOptions();

            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();

            // Saved without plane data, because with no plane mode selected SaveReferenceMetaData
            // marks the parts as none or exact shape and saves no plane metadata.
            if (onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation == true)
                OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true);

            // Removal when no handler is attached has no effect, so this is harmless when restore
            // never subscribed.
            m_processor.OnTheFlyFreeformingHelper.OnSymmetryPlaneActionFinishedEvent -= OnTheFlySymmetry_SymmetryPlaneActionFinished;
        }

        /// <summary>
        /// Switches to one plane shared by both jaws. Any running plane symmetry is left first,
        /// then keepPlaneSymmetricManual is started. A null sender skips saving, so a direct call
        /// with null changes the mode without writing metadata.
        /// </summary>
        private void buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_LeaveGlobalPlaneSymmetry();

            OnTheFlySymmetry_StartGlobalPlaneSymmetryMode(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricManual);

            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();

            if (sender != null)
                OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true, true);
        }

        /// <summary>
        /// Unchecking does nothing here; the Checked handler of the newly selected button leaves
        /// the previous plane symmetry before starting its own mode.
        /// </summary>
        private void buttonOnTheFlySymmetryOneSymmetryPlaneForBothJaws_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same steps as the both-jaws handler, starting upper-jaw-only plane symmetry instead.
        /// </summary>
        private void buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_LeaveGlobalPlaneSymmetry();

            OnTheFlySymmetry_StartGlobalPlaneSymmetryMode(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricUperJawOnlyManual);

            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();

            if (sender != null)
                OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true, true);
        }

        /// <summary>
        /// No work on uncheck, for the same reason as the both-jaws button.
        /// </summary>
        private void buttonOnTheFlySymmetryOneSymmetryPlaneForUpperJawOnly_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same steps as the both-jaws handler, starting one plane per jaw instead.
        /// </summary>
        private void buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_LeaveGlobalPlaneSymmetry();

            OnTheFlySymmetry_StartGlobalPlaneSymmetryMode(HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode.keepPlaneSymmetricPerJawManual);

            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();

            if (sender != null)
                OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true, true);
        }

        /// <summary>
        /// No work on uncheck, for the same reason as the both-jaws button.
        /// </summary>
        private void buttonOnTheFlySymmetryOneSymmetryPlaneProJaw_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Handles checking exact shape. The flag is captured before unchecking plane symmetry,
        /// whose Unchecked handler then leaves plane symmetry without saving, and is put back
        /// afterwards. The helper is marked actuated, the UI and icon are refreshed, and metadata
        /// is saved only for user-initiated changes.
        /// </summary>
        private void checkBoxOnTheFlySymmetryKeepExactShape_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || m_processor.OnTheFlyFreeformingHelper == null) return;

            bool symmetryButtonsOriginatedFromUserActuation = onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation;

            if (checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked == true)
            {
                onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = false;
                checkBoxOnTheFlySymmetryKeepExactPlaneSymmetry.IsChecked = false;
                onTheFlySymmetry_UndoRedo_SymmetryButtonEventComesFromUserActuation = symmetryButtonsOriginatedFromUserActuation;
            }

            // Set without any failure check, unlike the plane-symmetry handler, which can stop
            // before marking actuation.
            m_processor.OnTheFlyFreeformingHelper.OnTheFlySymmetry_KeepExactShape_Actuated = true;

            OnTheFlySymmetry_UpdateUISymmetryOptions();

            UpdateCheckBoxOnTheFlySymmetryKeepExactPlaneSymmetryIcon();

            // No plane data is requested because the exact-shape branch of SaveReferenceMetaData
            // saves no plane metadata.
            if (symmetryButtonsOriginatedFromUserActuation == true)
                OnTheFlySymmetry_UndoRedo_SaveReferenceMetaData(true);
        }
    }
}
