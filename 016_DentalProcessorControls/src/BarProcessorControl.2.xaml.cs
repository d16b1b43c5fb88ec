/*
 * Lets the user reposition dental bar designs through each bar edit interface that the processor
 * owns, turn them into result parts, and end the session. The button handlers set insertion axes
 * and occlusal planes from tooth axes, the auxiliary plane, the bar top surface or the insertion
 * axis. Most handlers then redraw the scene and call ClearResults, because any existing result no
 * longer matches the edited bar. Apply builds a result part per bar, and the preview checkbox
 * switches between the edit view and those results. Backup_BarEditInterfaces is called before and
 * after some edits. Reject, AcceptAsync and Dispose tear down handlers, windows, helper parts and
 * the processor link.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.Dongle;
using DentalData.Enums;
using DentalData.Models.Ingest;
using DentalData.Models.Output;
using DentalData.Models.Save;
using DentalData.Utils;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Serialization;
using BarEditInterface = DentalProcessors.BarEditInterface;
using DentalConfig.Utils;
using DentalData.Views;
using DentalProcessorControls.v3.Controls.Pages;

namespace DentalProcessorControls
{
    public partial class BarProcessorControl : IProcessorControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Sets each bar's insertion axis from the combined occlusal axes of its teeth, checking
        /// the angulation limits first. If one bar's limit dialog is cancelled, only that bar is
        /// skipped and the rest are still processed.
        /// </summary>
        private void buttonSetAxisByToothOcclusion_Click(object sender, RoutedEventArgs e)
        {
            // Without a processor or applicable teeth there is nothing to change, so the handler
            // returns before showing the hourglass.
            if (Processor == null || Processor.ApplicableTeeth.Count == 0)
                return;
            Scene scene = GetScene();
            if (scene == null)
                return;

            var viewerDirection = scene.ViewDirection;
            // A direction that is not finite means the viewer is not ready, so the whole action
            // stops before any bar is touched.
            if (viewerDirection.isNaN_Or_Infinity)
            {
                return;
            }

            using HourGlassHolder quv = new HourGlassHolder();
            foreach (BarEditInterface item in BarEditInterfaces)
            {
                // Tooth.AxisForBridge merges the AxisOcclusal of all teeth in the bar. A NaN,
                // infinite or zero result means no usable tooth axis exists yet.
                var axis = Tooth.AxisForBridge(item.Teeth, (t) => t.AxisOcclusal);
                if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                    axis = item.AxisInsertionOfUnderlyingBottoms; // Fallback for the first time if nothing is defined.

                // The fallback can also be unusable. In that case the user is told per bar by name
                // instead of the bar getting an invalid axis.
                if (!axis.isNaN_Or_Infinity && !axis.isZeroVector)
                {
                    // Check if limits are hit.
                    var dialogResult = AreAngleLimitsValid(axis, [item]);
                    // Only an explicit false (the user pressed Cancel in the limit warning) skips
                    // the bar. Null, returned when the extra limit setting is off, and true both
                    // proceed.
                    if (dialogResult == false)
                        continue;

                    if (!item.ApplyAxisInsertion(axis))
                    {
                        SolverenNotification.Show(ConfigBase.Translation["BarSetAxisFailedForPart"] + " " + item.Name, Title, System.Windows.MessageBoxImage.Warning, true);
                    }
                }
                else
                {
                    SolverenNotification.Show(ConfigBase.Translation["BarNoToothAxisInsertion"] + " " + item.Name, Title, System.Windows.MessageBoxImage.Warning, true);
                }                
            }
            // The redraw and the result clearing run once after all bars, not per bar.
            m_processor.GetScene().EnforceDrawNow();
            ClearResults();
        }

        /// <summary>
        /// Uses the normal of each bar's current occlusal (auxiliary) plane as its new insertion
        /// axis, passing false as the second argument of ApplyAxisInsertion.
        /// </summary>
        private void buttonSetAxisByCurrentAuxPlane_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || Processor.ApplicableTeeth.Count == 0)
                return;

            using (HourGlassHolder quv = new HourGlassHolder())
            {
                foreach (BarEditInterface bei in BarEditInterfaces)
                {
                    var axis = bei.GetOcclusalPlaneNormal();

                    // Check if limits are hit.
                    var dialogResult = AreAngleLimitsValid(axis, [bei]);
                    // Unlike the tooth-occlusion handler, a Cancel here returns from the whole
                    // method. Later bars keep their axis, and the scene is neither redrawn nor are
                    // results cleared.
                    if (dialogResult == false)
                        return;

                    if (bei != null && !bei.ApplyAxisInsertion(axis, false))
                    {
                        SolverenNotification.Show(ConfigBase.Translation["BarSetAxisFailedForPart"] + " " + bei.Name, Title, System.Windows.MessageBoxImage.Warning, true);
                    }
                }
                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
            }
        }

        /// <summary>
        /// Returns a fresh empty list when no processor is attached, so every foreach over it
        /// simply runs zero times. Otherwise it hands out the processor's own list, so changes to
        /// that list are seen here.
        /// </summary>
        public List<BarEditInterface> BarEditInterfaces
        {
            get
            {
                if (m_processor == null)
                    return [];
                return m_processor.BarEditInterfaces;
            }
        }

        /// <summary>
        /// Fits each bar's occlusal plane to the flat top of the bar. Holding both Shift and
        /// Control switches the first argument of SetOcclusalPlaneToTopFlatPlane to false, to use
        /// the best-fit variant.
        /// </summary>
        private void buttonSetPlaneToCurrentBarTopSurface_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || Processor.ApplicableTeeth.Count == 0)
                return;

            using (HourGlassHolder quv = new HourGlassHolder())
            {
                // special hotkeys to determine the best plane heuristically.
                var isCtrlKeyPressed = (System.Windows.Forms.Control.ModifierKeys & Keys.Shift) != 0;
                var isAltKeyPressed = (System.Windows.Forms.Control.ModifierKeys & Keys.Control) != 0;
                var useBestFitAlgorithm = isCtrlKeyPressed && isAltKeyPressed;

                // The visualize-plane checkbox state is saved here so it can be restored after the
                // per-bar visualization has been reset.
                var oldVisualizePlane = checkVisualizePlane.IsChecked.GetValueOrDefault(false);

                foreach (BarEditInterface bei in BarEditInterfaces)
                {
                    // Clears the per-bar plane visualization before the plane is recomputed. The
                    // checkbox toggle below then re-raises its handlers with the user's original
                    // choice.
                    bei.VisualizeOcclusalPlane = 0;
                    // The second argument is the inverse of ForceInsertionAxisToOcclusalPlane. A
                    // bar that forces its insertion axis onto the plane therefore passes false
                    // here.
                    bei.SetOcclusalPlaneToTopFlatPlane(!useBestFitAlgorithm, !bei.ForceInsertionAxisToOcclusalPlane);
                }

                // Setting false and then the old value makes a previously checked box fire its
                // Checked logic again for the new planes. If it was unchecked, both assignments
                // leave it unchanged.
                checkVisualizePlane.IsChecked = false;
                checkVisualizePlane.IsChecked = oldVisualizePlane;

                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
            }
        }
        /// <summary>
        /// Flattens the top shape of every bar onto its plane. Taking a backup both before and
        /// after the change brackets it with the states on either side.
        /// </summary>
        private void buttonSnapAllPointsToPlane_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || Processor.ApplicableTeeth.Count == 0)
                return;

            using (HourGlassHolder quv = new HourGlassHolder())
            {
                Backup_BarEditInterfaces(null);
                foreach (BarEditInterface bei in BarEditInterfaces)
                {
                    bei.MakeBarTopShapeFlat(true, true, true);
                }
                m_processor.GetScene().EnforceDrawNow();
                Backup_BarEditInterfaces(null);
                ClearResults();
            }
        }

        /// <summary>
        /// Resets each bar's occlusal plane normal to the sum of its teeth's occlusal axes. The
        /// center is passed as Vec3.NaN. A bar with no finite tooth axis is left unchanged, and one
        /// failure still lets the other bars proceed.
        /// </summary>
        private void buttonSetAxisDefault_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || Processor.ApplicableTeeth.Count == 0)
                return;
            using (HourGlassHolder quv = new HourGlassHolder())
            {

                bool result = true;
                foreach (BarEditInterface bei in BarEditInterfaces)
                {
                    Vec3 normal = Vec3.Zero;
                    foreach (Tooth t in bei.Teeth)
                    {
                        if (!t.AxisOcclusal.isNaN_Or_Infinity)
                        {
                            // Articulated teeth contribute only a unit Z direction with the sign
                            // of their axis z. Example: articulated axis (0.2,0,-0.9) adds
                            // (0,0,-1), while a non-articulated (0.1,0,0.9) adds itself, giving
                            // (0.1,0,-0.1) before normalizing.
                            if (t.IsArticulated.GetValueOrDefault())
                                normal += (t.AxisOcclusal.z < 0 ? -Vec3.AxisZ : Vec3.AxisZ);
                            else
                                normal += t.AxisOcclusal;

                        }
                    }
                    normal.Normalize();
                    // A zero sum, from no finite axes or from opposite axes cancelling out, is
                    // skipped so no plane gets a zero normal.
                    if (!normal.isZeroVector)
                        result &= bei.SetOcclusalPlane(normal, Vec3.NaN);
                }                
                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
                // Failures are reported once in a single message after all bars and the redraw,
                // rather than per bar.
                if (!result)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["BarAxisCouldNotBeChangedForAllBars"]);
                }
            }
        }

        /// <summary>
        /// Makes each bar's occlusal plane perpendicular to its current insertion axis by using
        /// that axis as the plane normal. The center is passed as Vec3.NaN, and the results of all
        /// bars are ANDed into one flag.
        /// </summary>
        private void buttonSetOcclusalPlaneToInsertion_Click(object sender, RoutedEventArgs e)
        {
            if (Processor == null || Processor.ApplicableTeeth.Count == 0)
                return;
            using (HourGlassHolder quv = new HourGlassHolder())
            {

                bool result = true;
                foreach (BarEditInterface bei in BarEditInterfaces)
                {
                    var normal = bei.AxisInsertion;
                    result &= bei.SetOcclusalPlane(normal, Vec3.NaN);
                }
                m_processor.GetScene().EnforceDrawNow();
                ClearResults();
                if (!result)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["BarAxisCouldNotBeChangedForAllBars"]);
                }
            }
        }

        // complicated thing, because we need to ensure that all bars are using the same plane normal for consistent occlusal plane.
        private bool SetOcclusalPlane(Vec3 normalVector, Vec3 centerPoint)
        {
            if (normalVector.isNaN_Or_Infinity || normalVector.isZeroVector)
                return false;

            bool result = true;
            foreach (BarEditInterface item in BarEditInterfaces)
            {
                Vec3 normal = Vec3.Zero;
                foreach (Tooth t in item.Teeth)
                {
                    if (!t.AxisOcclusal.isNaN_Or_Infinity)
                    {
                        if (t.IsArticulated.GetValueOrDefault())
                            normal += (t.AxisOcclusal.z < 0 ? -Vec3.AxisZ : Vec3.AxisZ);
                        else
                            normal += t.AxisOcclusal;

                    }
                }
                double sign = 1.0;
                if (!normal.isNaN_Or_Infinity && !normal.isZeroVector)
                {
                    // Example: normalVector (0,0,1) and teeth summing to (0,0,-2) give a dot
                    // product of -2, so the bar receives (0,0,-1). When the sum is zero or not
                    // finite, the sign stays +1 and the given normal is used as is.
                    if (normal.Dot(normalVector) < 0.0)
                        sign = -1.0;
                }

                result &= item.SetOcclusalPlane(normalVector * sign, centerPoint);
            }
            if (!result)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["BarAxisCouldNotBeChangedForAllBars"]);
            }

            m_processor.GetScene().EnforceDrawNow();
            ClearResults();
            return result;
        }

        /// <summary>
        /// Tears down the session in dependency order: event subscriptions and brush, tooltip and
        /// windows, preview scene, the profile control's handler, and then per bar its handlers,
        /// tooth links and helper parts. Then it disposes undo controls and the base, and finally
        /// Processor is nulled. Without a processor or scene it returns before any of this,
        /// including base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            var scene = GetScene();
            if (Processor == null || scene == null)
                return;

            dict_remember_mark_as_dirty = null;

            // Detaching the undo success handler first keeps undo events from reaching this
            // control while its parts are being disposed.
            if (m_processor.m_UndoRedoControlInformation != null)
            {
                m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= OnUndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            }

            scene.MouseDoubleClick -= Scene_MouseDoubleClick;

            BarSplitDentureDesignDisposeAll();

            scene.ShowBrushOnMeshes = false;

            if (_lastUsedAttachmentLibraryEntry != null)
            {
                _lastUsedAttachmentLibraryEntry.ForceCloseToolTip();
                _lastUsedAttachmentLibraryEntry = null;
            }
            if (m_SetPlaneWindow != null)
            {
                try
                {
                    // A failure while closing the plane window is swallowed so the rest of the
                    // teardown still runs.
                    m_SetPlaneWindow.Close();
                }
                catch (Exception)
                {

                }
                m_SetPlaneWindow = null;
            }
            if (_CurrentLibraryAttachment != null)
            {
                _CurrentLibraryAttachment.Dispose();
                _CurrentLibraryAttachment = null;
            }
            if (m_SuppressDrawLock != null)
            {
                m_SuppressDrawLock.Dispose();
                m_SuppressDrawLock = null;
            }


            if (previewScene != null)
            {
                previewScene.OnMouseDownObject -= previewScene_OnMouseDownObject;
                previewScene.OnMouseMoveOverObject -= previewScene_OnMouseMoveOverObject;
                // The dock marker and preview lock are disposed before the preview scene that they
                // are used with.
                if (m_previewSceneDockMarker != null)
                {
                    m_previewSceneDockMarker.Dispose();
                    m_previewSceneDockMarker = null;
                }
                if (m_lockPrevieww != null)
                {
                    m_lockPrevieww.Dispose();
                    m_lockPrevieww = null;
                }
                previewScene.Dispose();
                previewScene = null;
            }

            if (viewerHost != null)
            {
                viewerHost.Dispose();
            }

            if (_BarProfileControl != null)
            {
                _ignoreNextProfileUpdateEvent = null;
                _BarProfileControl.OnBarProfileParameterChanged -= barProfileConfigControl_OnBarProfileParameterChanged;
            }


            try
            {
                foreach (var bpi in BarEditInterfaces)
                {
                    bpi.OnEditInterfaceControlChanged -= bpi_OnEditInterfaceControlChanged;
                    bpi.OnBarEditInterfaceAttachmentChanged -= bpi_OnBarEditInterfaceAttachmentChanged;
                    // Resetting the modificator flags to 0 before disposal leaves the bar without
                    // active insertion-axis modifiers.
                    bpi.InsertionAxisModificatorFlags = 0;

                    foreach (var tooth in bpi.Teeth)
                    {
                        // Each tooth drops the bar edit interface and its fillet and zig parts.
                        // The fillet and zig are both removed from the tooth and disposed, so no
                        // tooth keeps a reference to a disposed part.
                        tooth.RemovePart(bpi);
                        var fillet = tooth[ToothPartType.BarFillet];
                        if (fillet != null)
                        {
                            tooth.RemovePart(fillet);
                            fillet.Dispose();
                        }
                        var zig = tooth[ToothPartType.BarFilletZig];
                        if (zig != null)
                        {
                            tooth.RemovePart(zig);
                            zig.Dispose();
                        }
                    }
                    bpi.Dispose();
                }
                if (_BarProfileControl != null)
                {
                    _BarProfileControl.Dispose();
                    _BarProfileControl = null;
                }
                if (_BarProcessorProfileWindow != null)
                {
                    // The close button block is lifted first, and any close error is swallowed so
                    // disposal continues.
                    _BarProcessorProfileWindow.DisableCloseButton = false;
                    
                    try
                    {
                        _BarProcessorProfileWindow.Close();
                    }
                    catch (Exception)
                    {

                    }
                }
                if (_BarProcessorProfileWindowControl != null)
                {
                    _BarProcessorProfileWindowControl.Dispose();
                    _BarProcessorProfileWindowControl = null;
                }
                RestoreTransparencyAndMouseColliderFlag();


                undoRedoControlBarDesignPillars?.Dispose();
                undoRedoControlBarAttachments?.Dispose();
                undoRedoControlBarDesignMain?.Dispose();
                undoRedoControlSplitBarCenterCurve?.Dispose();
                base.Dispose(disposing);
            }
            finally
            {
                // Runs even if a dispose above throws, so the control never keeps a processor
                // after disposal.
                Processor = null;
            }
        }

        /// <summary>
        /// Returns false only when the user declines the reject question. Otherwise it rolls back
        /// through the processor's UndoAction and disposes the control. Without a processor there
        /// is nothing to undo, so it returns true at once.
        /// </summary>
        public override bool Reject()
        {
            if (m_processor == null)
                return true;

            if (!ShowAskForRejectQuestionNow())
            {
                return false;
            }
            using HourGlassHolder quv = new HourGlassHolder();
            if (m_processor.m_UndoRedoControlInformation != null)
            {
                m_processor.m_UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= OnUndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            }

            // Handlers are detached before UndoAction, so change events raised during the rollback
            // no longer reach this control.
            foreach (var bpi in BarEditInterfaces)
            {
                bpi.OnEditInterfaceControlChanged -= bpi_OnEditInterfaceControlChanged;
                bpi.OnBarEditInterfaceAttachmentChanged -= bpi_OnBarEditInterfaceAttachmentChanged;
            }
            m_processor.UndoAction();

            Dispose();
            return true;
        }

        /// <summary>
        /// Checks whether each bar's insertion direction stays within each abutment's maximum
        /// angulation and lists violations in one OK/Cancel warning. It returns null when the
        /// additional limit setting is off, false on Cancel, and true otherwise. A missing list
        /// means all bars.
        /// </summary>
        private bool? AreAngleLimitsValid(Vec3? forThisNewAxis = null, List<BarEditInterface> barEditInterfaces = null)
        {
            if (barEditInterfaces == null) barEditInterfaces = BarEditInterfaces;
            if (ApplicationSettings.BarUseMaxAngulationAbutmentAdditionalLimit)
            {
                // generate list of teeth that fail
                string failMessage = "";
                foreach (var bpi in barEditInterfaces)
                {
                    var viewDir = bpi.AxisInsertion;
                    // A finite, non-zero candidate axis replaces each bar's current insertion axis
                    // for the check. Otherwise the bar is checked with its existing AxisInsertion.
                    if (forThisNewAxis != null && !forThisNewAxis.Value.isNaN_Or_Infinity && !forThisNewAxis.Value.isZeroVector)
                    {
                        viewDir = forThisNewAxis.Value;
                    }

                    if (!viewDir.isNaN_Or_Infinity && !viewDir.isZeroVector)
                    {
                        foreach (var t in bpi.Teeth)
                        {
                            var asp = t[ToothPartType.AbutmentSearchPoints];
                            // Teeth without abutment search points, or whose axis is not finite or
                            // is zero, are not checked.
                            if (asp != null && !asp.AxisOcclusal.isNaN_Or_Infinity && !asp.AxisOcclusal.isZeroVector)
                            {
                                var maxAng = AbutmentBottomProcessor.GetMaxAngulationAbutment(t, true);
                                var arrow = asp.AxisOcclusal;
                                // A NaN maximum angle means no limit for this tooth.
                                if (!double.IsNaN(maxAng))
                                {
                                    var before = viewDir.CalculateInnerAngle(arrow) * 180 / Math.PI;
                                    // The limit is shrunk by 0.001° (floored at 0) and converted
                                    // to radians. viewDir is passed by ref, so if it is clamped,
                                    // later teeth of the same bar are checked against the clamped
                                    // direction. Only this check sees the clamped vector, not the
                                    // caller.
                                    var newAbutVectors = Vec3.ClampAxisToAngleLimit(ref viewDir, arrow, Math.Max(0, (maxAng - 0.001)) / 180 * Math.PI);
                                    if (newAbutVectors == true)
                                    {
                                        //calculate new before-diff
                                        var after = viewDir.CalculateInnerAngle(arrow) * 180 / Math.PI;
                                        var diffdiff = Math.Abs(before - after);
                                        // Only a change of more than 0.09° counts as a violation.
                                        // Example: 25.0° before and a 20° limit clamp to about
                                        // 20.0°, a 5° difference, which is reported as 25 and 20
                                        // with the tooth number, rounded to one decimal.
                                        if (diffdiff > 0.09)
                                        {
                                            if (!string.IsNullOrEmpty(failMessage))
                                                failMessage += Environment.NewLine;
                                            failMessage += ConfigBase.Translation.StringFormat("ErrorInsertionAngleLimitReached", [Math.Round(before, 1), Math.Round(maxAng, 1), t.ToothNumberForDisplay]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(failMessage))
                {
                    if (SolverenMessageBox.Show(failMessage, Title, MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                        return false;

                }
                return true;
            }
            return null;
        }

        /// <summary>
        /// Builds the results and backs up the bars if that worked. It then saves the case, marks
        /// the task complete, and disposes the control even when Apply failed. The returned value
        /// is Apply's result, not the save outcome.
        /// </summary>
        public override async Task<bool> AcceptAsync()
        {
            var ret = Apply();
            if (ret)
                Backup_BarEditInterfaces(null);

            if (PrimaryControlHost.CurrentCase != null)
            {
                
                await PrimaryControlHost.CurrentCase.SaveAndMarkCurrentTaskAsComplete(this.GetProcessorId());
                if (PrimaryControlHost.State?.CurrentTaskForUser != null)
                {
                    // Loads the linked workflow case. It is saved only when caseChanged reports a
                    // modification, and is disposed in both branches.
                    var c = CaseManager.GetWorkflowBarsAbutmentsCrowns(PrimaryControlHost.WorkflowCaseId, out bool caseChanged);                    
                    if (caseChanged)
                        await c.SaveAndDispose();
                    else
                        c.Dispose();
                }

            }

            Dispose();
            return ret;
        }

        private void ClearResults()
        {
            ClearResults(false);
        }
        /// <summary>
        /// Removes every result part and restores the edit view. When called from Apply, the
        /// preview checkbox is left alone, because Apply is the one producing the preview.
        /// </summary>
        private void ClearResults(bool calledFromApply)
        {
            if (BarProcessor == null)
                return;
            foreach (Tooth t in BarProcessor.ApplicableTeeth)
            {
                if (t[ToothPartType.ResultPart] != null)
                {
                    ClearResult(t);
                }
            }
            if (!calledFromApply && checkBoxPreview != null)
            {
                // Unchecking the preview while results are being cleared also selects the main
                // edit mode for both parts, so the UI no longer claims a preview is shown.
                if (checkBoxPreview.IsChecked.GetValueOrDefault(false))
                {
                    checkBoxPreview.IsChecked = false;
                    checkBoxMainEditBoth.IsChecked = true;
                }
            }

            // The processor's own scene is redrawn, checked for null first because the control may
            // have no scene attached.
            if (m_processor.GetScene() != null)
            {
                m_processor.GetScene().EnforceDrawNow();
            }
        }

        /// <summary>
        /// Undoes the preview state for one tooth: it removes its result part and makes the bar,
        /// its zig and fillet parts, merged attachments and applied indents visible again. It
        /// returns false when the tooth is null or has no result part.
        /// </summary>
        private bool ClearResult(Tooth t)
        {
            if (t == null)
                return false;
            if (t[ToothPartType.ResultPart] == null)
                return false;

            t.RemovePartByType(ToothPartType.ResultPart);

            var bpi = t[ToothPartType.BarEditInterface] as BarEditInterface;
            if (bpi != null)
            {
                bpi.Visible = true;
                foreach (var dc in bpi.Teeth)
                {
                    var z = dc[ToothPartType.BarFilletZig];
                    if (z != null)
                    {
                        z.Visible = true;
                    }
                    var f = dc[ToothPartType.BarFillet];
                    if (f != null)
                    {
                        // The fillet is shown only when the bar uses crown border safety, matching
                        // the visibility rule the bar normally follows.
                        f.Visible = bpi.UseCrownBorderSafety;
                    }

                    // abutment flag!
                    foreach (var item in dc.GetAllPartsByType(DentalData.ToothPartTypeCollection.BarAttachedParts))
                    {
                        if (item.GetMeshData_Int("BarInterface_Merged_Attachment").GetValueOrDefault() == 1 || item.PartType == ToothPartType.BarProcessingAppliedIndent)
                        {
                            item.Visible = true;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Creates result parts for all bars, or only for the given bars. An empty list is a
        /// successful no-op and returns true. On any failure all results are cleared and false is
        /// returned, and the splash screen is closed in every case.
        /// </summary>
        private bool Apply(List<BarEditInterface> onlyThoseBarEditInterfaces = null)
        {
            if (BarProcessor == null)
                return false;
            if (onlyThoseBarEditInterfaces != null && onlyThoseBarEditInterfaces.Count == 0)
                return true;
            try
            {
                if (_splashScreen == null)
                {
                    try
                    {
                        _splashScreen = new SolverenSplashScreen("barstart.png", false);
                        _splashScreen.PlaceAboveThisWindowThatIsAlreadyLoadedAndDisplayed = this.DentalCADWindow;
                        _splashScreen.Show(false);
                    }
                    catch (Exception)
                    {
                    }
                }
                
                using (var hourglass = new HourGlassHolder())
                {
                    // Only a real subset clears results per bar. Example: with 3 bars, a list of 1
                    // clears one tooth's result, while a list of all 3 falls through to clearing
                    // everything.
                    if (onlyThoseBarEditInterfaces != null && onlyThoseBarEditInterfaces.Count > 0 && onlyThoseBarEditInterfaces.Count < BarEditInterfaces.Count)
                    {
                        foreach (var t in onlyThoseBarEditInterfaces)
                        {
                            ClearResult(t.Tooth);
                        }
                    }
                    else
                    {
                        ClearResults(true);
                    }
                    // With no bars, false is returned here. The finally block below still closes
                    // the splash screen.
                    if (BarEditInterfaces.Count == 0)
                        return false;


                    foreach (BarEditInterface bpi in BarEditInterfaces)
                    {
                        if (onlyThoseBarEditInterfaces != null && !onlyThoseBarEditInterfaces.Contains(bpi))
                            continue;

                        var slm = ApplicationSettings.BarSelectiveLaserMeltingMode;
                        // With no laser-melting setting, the mode becomes true for this bar if any
                        // of its teeth has a pillar part whose crown cement type is 0. Otherwise
                        // it stays null and CreateBar receives false.
                        if (slm == null)
                        {
                            foreach (var t in bpi.Teeth)
                            {
                                var abutmentAttachedPart = m_processor.GetPillarPart(t);
                                if (abutmentAttachedPart != null)
                                {
                                    var abutmentCrownCement = t.GetConstructionParam(ConstructionParam.Abutment_CrownCement_Type, false) ;
                                    //Crowns
                                    if(abutmentCrownCement == 0)
                                    {
                                        slm = true;
                                    }
                                }
                            }



                        }
                        var resultPart = bpi.CreateBar(true, slm.GetValueOrDefault());


                        if (resultPart == null)
                        {
                            // A null result aborts the whole apply through the catch below, which
                            // clears all results, including those of bars built earlier in this
                            // loop.
                            throw new Exception("CreateBarFailed for Tooth:" + bpi.Tooth);
                        }
                        if (m_processor.m_DefinePlaneInSpaceInformationOcclusal != null)
                        {
                            resultPart.SetMeshData_String("BarDefinePlaneInSpaceInformationOcclusal", m_processor.m_DefinePlaneInSpaceInformationOcclusal.ToNativeString());
                        }

                        // we need to match the setting with all teeth, as the abutment expects that.
                        var useBarSafetyBorder = bpi.UseCrownBorderSafety;
                        foreach (var t in resultPart.Teeth)
                        {
                            // Ensure, that the abutment attached parts are not visible now.
                            foreach (var item in t.GetAllPartsByType(DentalData.ToothPartTypeCollection.BarAttachedParts))
                            {
                                if (item.GetMeshData_Int("BarInterface_Merged_Attachment").GetValueOrDefault() == 1 || item.PartType == ToothPartType.BarProcessingAppliedIndent)
                                {
                                    item.Visible = false;
                                }
                            }

                            // Remove blockout if it was there because the input was this part.                            
                            var blockMesh = t[ToothPartType.BlockoutMesh];
                            if (blockMesh != null)
                            {
                                if (blockMesh.GetMeshData_Int("BlockoutMeshContainsBarAsInput").GetValueOrDefault() > 0)
                                    blockMesh.RemovePart();
                            }

                            var borderStyle = t.GetConstructionParamAsEnum<BarUseSafetyBorderMode>(ConstructionParam.BarUseSafetyBorder, BarUseSafetyBorderMode.None);
                            // Syncs each tooth's safety border parameter with the bar. With crown
                            // border safety on, a mode at or below zero becomes
                            // UseLegacySafetyBorder. With it off, a mode at or above zero becomes
                            // NoSafetyBorder. Other values are kept.
                            if (useBarSafetyBorder)
                            {
                                if (borderStyle <= 0)
                                    t.SetConstructionParamAsEnum(ConstructionParam.BarUseSafetyBorder, BarUseSafetyBorderMode.UseLegacySafetyBorder);
                            }
                            else
                            {
                                if (borderStyle >= 0)
                                    t.SetConstructionParamAsEnum(ConstructionParam.BarUseSafetyBorder, BarUseSafetyBorderMode.NoSafetyBorder);
                            }
                        }

                        // Marks this bar as applied, so it is no longer flagged as changed since
                        // its last build.
                        this.dict_remember_mark_as_dirty[bpi] = false;
                    }
                    AcceptEnabled = true;
                    return true;
                }
            }
            catch (Exception)
            {
                ClearResults(false);
                return false;
            }
            finally
            {
                if (_splashScreen != null)
                {
                    try
                    {
                        // The splash is closed with a 100 ms timespan. If that throws, the close
                        // is retried with zero time when the main window is next activated.
                        _splashScreen.Close(new TimeSpan(0, 0, 0, 0, 100));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            System.Windows.Application.Current.MainWindow.Activated += (s, a) =>
                            {
                                if (_splashScreen != null)
                                {
                                    try
                                    {
                                        _splashScreen.Close(TimeSpan.Zero);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            };
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The field is cleared even when closing was deferred, so the next Apply
                    // creates a new splash screen.
                    _splashScreen = null;
                }
            }
        }

        /// <summary>
        /// Turns on the preview by building results and hiding the edit parts. If any tooth already
        /// has a result, checking instead clears the results, and ClearResults also unchecks the
        /// box again.
        /// </summary>
        private void checkBoxPreview_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            try
            {
                // The timestamp holds MaxValue while the preview is being built and the finish
                // time afterwards, set in finally even on early return.
                checkBoxPreview_CheckedLast = System.DateTime.MaxValue;
                foreach (var t in m_processor.ApplicableTeeth)
                {
                    if (t[ToothPartType.ResultPart] != null)
                    {
                        ClearResults();
                        return;
                    }
                }
                // On failure the checkbox is reset and the mode handler is re-run with null
                // arguments, so the view matches the unchecked state.
                if (!Apply())
                {
                    // revert back, because something went wrong
                    checkBoxPreview.IsChecked = false;
                    // refresh modeChanged Handler...
                    onbarModeChanged(null, null);
                    return;
                }
                else
                {

                    // After a successful apply, every bar and its BarFilletZig and BarFillet parts
                    // are hidden so that only the result parts remain visible.
                    foreach (var bpi in BarEditInterfaces)
                    {
                        bpi.Visible = false;
                        foreach (var d in bpi.Teeth)
                        {
                            
                            var fillet = d[ToothPartType.BarFilletZig];
                            if (fillet != null)
                            {
                                fillet.Visible = false;
                            }
                            var zig = d[ToothPartType.BarFillet];
                            if (zig != null)
                            {
                                zig.Visible = false;
                            }
                        }
                    }
                }


            }
            finally
            {
                checkBoxPreview_CheckedLast = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Dropping the preview clears all results and re-runs the mode handler to restore the edit
        /// view.
        /// </summary>
        private void checkBoxPreview_Unchecked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            ClearResults();
            onbarModeChanged(null, null);
        }

        /// <summary>
        /// Pushes the slider distance into each bar's SetDistanceToGingiva and stores it as the
        /// BarDesign_DistanceToGingivaZ parameter on every tooth. It is ignored before
        /// initialization, while UI events are suppressed, or when the slider has no value.
        /// </summary>
        private void distToGingivaSliderChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (m_processor == null)
                return;
            if (IgnoreUIEvents)
                return;
            if (!m_Initialized)
                return;

            if (!distanceToGingivaSlider.Value.HasValue)
                return;
            var hourGlass = new HourGlassHolder();
            try
            {
                // A null sender marks a programmatic call. Only user changes are bracketed with
                // backups before and after.
                if (sender != null)
                {
                    Backup_BarEditInterfaces(null);
                }
                foreach (BarEditInterface bpi in BarEditInterfaces)
                {
                    bpi.SetDistanceToGingiva(distanceToGingivaSlider.Value.GetValueOrDefault(), -1);
                    foreach (Tooth t in bpi.Teeth)
                    {
                        t.SetConstructionParam(ConstructionParam.BarDesign_DistanceToGingivaZ, distanceToGingivaSlider.Value);
                    }
                }

                if (sender != null)
                {
                    Backup_BarEditInterfaces(null);
                }
            }
            finally
            {
                // The hourglass is disposed in finally, so the cursor is restored even if updating
                // a bar throws.
                if (hourGlass != null)
                {
                    hourGlass.Dispose();
                }
            }
        }
    }
}
