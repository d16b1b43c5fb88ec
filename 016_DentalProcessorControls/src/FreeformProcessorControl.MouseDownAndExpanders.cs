/*
 * Handles mouse-down on scene objects during freeforming and keeps the preset and custom expanders
 * in step with processor state. p_OnMouseDownObject runs a chain of early returns over processor,
 * UI, mouse-button, implant-planning and vertex-label checks. It then picks a click type and
 * subtype from the selected tab and anatomic options. Next it either hands the click to
 * m_processor.InitMouseClick or, in paint-and-pull brush mode, only records the painted part. On
 * success it marks the event consumed. The expander handlers keep at least one expander open, and
 * back up and restore the gingiva thickness checkbox across custom-mode use; the save hook flags
 * changed parts for a later min-thickness update.
 */
using AForge.Video.DirectShow;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls;
using DentalProcessorControls.Utility;
using DentalProcessors;
using DentalServices;
using welnodor.Maintenance;
using GalaSoft.MvvmLight.CommandWpf;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WPFToothSelectionControlv2;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using Image = System.Windows.Controls.Image;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using Panel = System.Windows.Controls.Panel;
using Rectangle = System.Windows.Shapes.Rectangle;
using RenderOptions = System.Windows.Media.RenderOptions;
using Size = System.Windows.Size;
using Window = System.Windows.Window;

#pragma warning disable CS1591 // Missing XML comment for publicly visible types

namespace DentalProcessorControls
{
    /// <summary>
    /// This class controls the various freeform tasks.
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl, ICanDropFilesToMainWindow, IAllowArticulatorResimulate, ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest
    {

        #region hooks


        /// <summary>
        /// Called for mouse presses, for weight-only passes
        /// (calculateDeformWeightsOnlyWithoutDeformingMesh) and for mouse-over or UI-change calls
        /// (isMouseOverEventOrUIChange). Any failed check returns without touching the event. A
        /// successful init sets IgnoreFurtherEvents so later handlers skip the press, and a failed
        /// init makes the scene ignore events until mouse up. changedSomething is set only when
        /// real deformation is requested.
        /// </summary>
        private void p_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull, bool calculateDeformWeightsOnlyWithoutDeformingMesh, bool isMouseOverEventOrUIChange)
        {
            if (m_processor == null)
                return;
            // The space ruler can demand a lock through this callback; while it returns true no
            // freeforming starts.
            if (FreeformingLockDemandedBySpaceRuler.Invoke())
                return;
            if (!IsEnabled)
                return;
            if (tabItemAnatomic == null || expanderCustom == null || expanderPresets == null)
                return;

            // The args must carry the left button, unless only deform weights are being computed.
            if ((argsMayBeNull.Button & System.Windows.Forms.MouseButtons.Left) == 0 && !calculateDeformWeightsOnlyWithoutDeformingMesh)
                return;
            // Clicks are ignored when there is no scene or while the scene reports
            // IsMouseViewIsActivated.
            if (GetScene() == null || GetScene()!.IsMouseViewIsActivated)
                return;
            // The live global button state must be exactly Left, so pressing left and right
            // together fails this check even though the args contain Left.
            if (System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.Left && !calculateDeformWeightsOnlyWithoutDeformingMesh)
                return;
            // Another handler has already consumed this press.
            if (argsMayBeNull!.IgnoreFurtherEvents)
                return;

            // With implant planning views open, each one is told another freeforming is in
            // progress when the left button is held. This flag is set before any of the checks
            // below can return, so a rejected click still sets it.
            if (IsImplantPlanningMode && ImplantPlanningHelper.OpenedImplantPlanningViews.Count > 0)
            {
                foreach (ImplantPlanningView ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
                {
                    if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.Left)
                        ipv.OtherFreeformingOngoing = true;

                    //dont let this processor do anything if the mouse is over the cuttexture or the rotationwidgets of opened implantplanning views
                    if (ipv.ImplantPlanningViewType == ImplantPlanningViewType.scanbodyview)
                    {
                        // In scanbody views, a press on the primary cut texture or on the custom
                        // rotation widget belongs to that view, so this processor stays out.
                        if (GetScene()!.ObjectsUnderCursor.Any(opi => opi.ViewerObject == ipv.CutTextureObjectPrimary))
                            return;
                        if (GetScene()!.ObjectsUnderCursor.Any(opi => ipv.customRotationWidget.Contains(opi.ViewerObject)))
                            return;
                    }
                    // Do not allow right click to drag in implant planning mode
                    if (argsMayBeNull.MouseEventArgs.Button == System.Windows.Forms.MouseButtons.Right)
                        return;
                }
            }

            // Set before the mode filters below, so a click rejected by a later check still counts
            // as a change; it is set again after a successful init.
            if (!calculateDeformWeightsOnlyWithoutDeformingMesh)
                changedSomething = true;

            // p is null when the hit object is not a ToothPart.
            ToothPart? p = argsMayBeNull.ViewerObject as DentalData.ToothPart;
            ToothPart? previousFreeformedPart = _p_OnMouseDownObject_LastPart;
            // Remembering the last part lets mouse-over calls report a part only once, not on
            // every move over it.
            _p_OnMouseDownObject_LastPart = p;
            // Usage is reported only for left-button presses on a part. For mouse-over or
            // UI-change calls it is reported only when the part differs from the previous one, so
            // a second hover over the same part reports nothing.
            bool partIsToReportForIsPartFreeforming = p != null && (argsMayBeNull.Button & System.Windows.Forms.MouseButtons.Left) != 0 && (!isMouseOverEventOrUIChange || !ReferenceEquals(p, previousFreeformedPart));
            // Freeform-tab statistics are logged only for a real deform on a part that allows
            // freeforming, with at least one freeform button active in the viewer.
            if (!calculateDeformWeightsOnlyWithoutDeformingMesh && tabItemFreeform.IsSelected && p != null && p.FreeformingAllowed &&
                m_Viewer != null && m_Viewer.FreeformButtons != 0)
            {
                FreeformSettings freeformSettings = m_Viewer.FreeformSettings;

                if (partIsToReportForIsPartFreeforming)
                {
                    // The spec is the settings type name plus a brush suffix; a type named T with
                    // the point-of-knife toggle gives "T_BrushP". It is logged both bare and
                    // appended to the generic key.
                    string typeSpecification = freeformSettings.type.ToString() ?? "";
                    if (tbPointOfKnife.IsChecked == true)
                        typeSpecification += "_BrushP";
                    else if (tbCylinder.IsChecked == true)
                        typeSpecification += "_BrushC";

                    SolverenAppInfo.StatisticsLogUsage("Freeform.FreeformClick");
                    SolverenAppInfo.StatisticsLogUsage("Freeform.FreeformClick" + typeSpecification);

                    MouseInteractionStatisticsStart(typeSpecification, p?.PartType, p);
                }
            }

            // Past this point only the anatomic tab, or the freeform tab in adapt mode with the
            // basal expander open, can continue.
            if (!tabItemAnatomic.IsSelected && (!tabItemFreeform.IsSelected || !btnAdaptMode.IsChecked.GetValueOrDefault(false) || !basalExpander.IsExpanded))
                return;
            // With brush marking enabled, a press is a brush stroke, not a deformation.
            if (AnatomicFreeformAllowBrushMarking)
            {
                if (btnEnableBrush.IsChecked.GetValueOrDefault(false))
                    return;
            }

            if (!tabItemAnatomic.IsSelected && tabItemFreeform.IsSelected)
            {
                if (btnAdaptMode.IsChecked.GetValueOrDefault(false) && basalExpander.IsExpanded && Resource<CheckBox>("chkSelectionBrush") != null)
                {
                    // In basal adapt mode, a checked selection brush turns the press into
                    // selection, so no deformation starts.
                    if (Resource<CheckBox>("chkSelectionBrush").IsChecked.GetValueOrDefault())
                        return;
                }
            }

            if (tabItemFreeform.IsSelected)
            {
                if (btnAdaptMode.IsChecked.GetValueOrDefault(false) && basalExpander.IsExpanded)
                {
                    // Basal adaptation only works on reduced-first waxups, pontics and merged
                    // parts. A click that hit no tooth part returns here, which keeps p non-null
                    // for the pontic check below.
                    if (p == null || (!ToothPartTypeCollection.WaxupsReducedFirst.Contains(p.PartType) &&
                        (!ToothPartTypeCollection.Pontics.Contains(p.PartType)) && (!ToothPartTypeCollection.MergedParts.Contains(p.PartType))))
                        return;
                }
            }

            if (tabItemFreeform.IsSelected)
            {
                // A pontic is adapted only when a bottom-area vertex lies within the configured
                // maximum distance of the clicked vertex.
                if (btnAdaptMode.IsChecked.GetValueOrDefault(false) && basalExpander.IsExpanded && ToothPartTypeCollection.Pontics.Contains(p.PartType))
                {
                    if (m_processor != null && !m_processor.HasVertexInNeighborhoodWithSpecifiedFeatureLabel(argsMayBeNull.ObjectPartInfo.Vertex, (double)ApplicationSettings.FreeformAdaptPonticsToGingivaMaxDistanceFromClickedPointToBottom, FeatureLabel.IS_BOTTOM_AREA))
                        return;
                }
            }

            if (tabItemFreeform.IsSelected)
            {
                if (btnAdaptMode.IsChecked.GetValueOrDefault(false) && basalExpander.IsExpanded)
                {
                    // Adaptation may not start on inner-tooth, proximal contact line or center
                    // line vertices, or on inner surfaces.
                    if (argsMayBeNull.ObjectPartInfo.Vertex.FeatureLabelExists(FeatureLabel.IS_INNER_TOOTH) ||
                        argsMayBeNull.ObjectPartInfo.Vertex.FeatureLabelExists(FeatureLabel.IS_PROXIMAL_CONTACT_LINE) ||
                        argsMayBeNull.ObjectPartInfo.Vertex.FeatureLabelExists(FeatureLabel.IS_CENTER_LINE) ||
                        argsMayBeNull.ObjectPartInfo.Vertex.SurfaceType == SurfaceType.Inner)
                        return;
                }
            }

            // The filter above leaves only two cases here: clickType is 1 on the anatomic tab and
            // 2 in freeform adapt mode. Paint-and-pull may override it below.
            int clickType = tabItemAnatomic.IsSelected ? 1 : tabItemFreeform.IsSelected && btnAdaptMode.IsChecked.GetValueOrDefault(false) ? 2 : 0;
            int clickSubType = 0;
            // The subtype follows the first checked option in order: cusp tips 1, ridge 2, entire
            // tooth 3, then tooth parts as 6 or 4. When none applies it stays 0.
            if (tabItemAnatomic.IsSelected)
            {
                if (DeformCuspTips.IsChecked.Value)
                {
                    if (partIsToReportForIsPartFreeforming)
                    {
                        SolverenAppInfo.StatisticsLogUsage("Freeform.AnatomicCuspTipsClick");
                        MouseInteractionStatisticsStart("AnatomicCuspTips", p?.PartType, p);
                    }
                    clickSubType = 1; // cuspTips
                }
                else if (DeformRidge.IsChecked.Value)
                {
                    clickSubType = 2; // ridge
                    if (partIsToReportForIsPartFreeforming)
                    {
                        SolverenAppInfo.StatisticsLogUsage("Freeform.AnatomicRidgeClick");
                        MouseInteractionStatisticsStart("AnatomicRidge", p?.PartType, p);
                    }
                }
                else if (DeformEntireTooth.IsChecked.Value)
                {
                    clickSubType = 3; // entire
                    if (partIsToReportForIsPartFreeforming)
                    {
                        SolverenAppInfo.StatisticsLogUsage("Freeform.AnatomicEntireToothClick");
                        MouseInteractionStatisticsStart("AnatomicEntireTooth", p?.PartType, p);
                    }
                }
                else if (DeformToothParts.IsChecked.Value || (ApplicationSettings.FreeFormPresetsAllowToChangeDeformationRegionsSize && !DeformToothParts.IsChecked.Value && !DeformEntireTooth.IsChecked.Value))
                {
                    // Two-option brush presets, and merged processors holding surgical guide,
                    // sub-surgical-guide model or gingiva parts, use the region subtype 6.
                    // Otherwise subtype 4 is used only if tooth parts is actually checked, else it
                    // stays 0.
                    if (HasAnatomicFreeformBrushPresetOnlyTwoOptions || (m_processor is FreeformMergedProcessor &&
                        m_processor.GetAllPartsToModify(false).Any(o => o.PartType ==  ToothPartType.SubSurgicalGuideModel  || o.PartType == ToothPartType.Gingiva || o.PartType == ToothPartType.SurgicalGuide)))
                    {
                        if (partIsToReportForIsPartFreeforming)
                        {
                            SolverenAppInfo.StatisticsLogUsage("Freeform.AnatomicToothPartsRegionClick");
                            MouseInteractionStatisticsStart("AnatomicToothPartsRegion", p?.PartType, p);
                        }
                        clickSubType = 6; // toothParts
                    }
                    else
                    {
                        if (DeformToothParts.IsChecked.Value)
                        {
                            if (partIsToReportForIsPartFreeforming)
                            {
                                SolverenAppInfo.StatisticsLogUsage("Freeform.AnatomicToothPartsClick");
                                MouseInteractionStatisticsStart("AnatomicToothParts", p?.PartType, p);
                            }
                            clickSubType = 4; // toothParts
                        }
                    }
                } 
            }
            // Paint-and-pull has two states. In deform mode the press starts a pull through
            // InitMouseClick; otherwise it paints and never calls InitMouseClick.
            if (IsPaintAndPullMode)
            {
                if (buttonActivateDeformMode.IsChecked.GetValueOrDefault(false))
                {
                    // A vertex whose weight is within 1e-6 of the static weight, or that carries a
                    // static label, cannot be pulled. The user is warned and the press is dropped.
                    if (Math.Abs(ApplicationSettings.FreeformPaintAndPullDeformWeightStatic - argsMayBeNull.ObjectPartInfo.Vertex.DeformationWeight) < 1e-6 ||
                        argsMayBeNull.ObjectPartInfo.Vertex.FeatureLabelExists(_paintAndPullStaticFeatureLabels))
                    {
                        SolverenNotification.Show("FreeformProcessor.PaintAndPullCanNotMoveStaticPartsWarning",
                            "FreeformProcessor.ActivateDeformMode", MessageBoxImage.Warning, false);
                        return;
                    }
                    if (partIsToReportForIsPartFreeforming)
                    {
                        SolverenAppInfo.StatisticsLogUsage("Freeform.PaintPullActiveClick");
                        MouseInteractionStatisticsStart("PaintPullActive", p?.PartType, p);
                    }

                    // A pull always uses type 1 and subtype 5, no abutment mode and a NaN
                    // distance. The weight-only flag is passed as false here, whatever the caller
                    // asked.
                    clickType = 1;
                    clickSubType = 5;
                    if (IsBasicPaintAndPullEditingMode)
                        argsMayBeNull.ViewerObject.SetFeatureLabels(FeatureLabel.NONE, BrushFeatureLabel);
                    int returnValue = m_processor.InitMouseClick(argsMayBeNull, HoldFeatures, clickType, clickSubType, false, double.NaN, false);
                    // A non-positive result means the click could not start. The scene then
                    // ignores the rest of the drag until mouse up, and the event is not marked
                    // consumed.
                    if (returnValue <= 0)
                    {
                        GetScene()!.FreeformSetIgnoreEventsUntilNextMouseUp();
                        return;
                    }
                }
                else
                {
                    if (partIsToReportForIsPartFreeforming)
                    {
                        SolverenAppInfo.StatisticsLogUsage("Freeform.PaintPullBrushClick");
                        MouseInteractionStatisticsStart("PaintPullBrush", p?.PartType, p);
                    }
                    // After spinner scrolling, the base brush colors are rebuilt once on the next
                    // click and the flag is cleared.
                    if (_inScrollMode)
                    {
                        // if the Spinner scroll mode is activated we have to change the colors of the base InitFreeformBrushColors-brushes after every click
                        InitFreeformBrushColors();
                        _inScrollMode = false;
                    }
                    _isPaintAndPullMovingPartsBandOnOnMouseDownObjectPainted = true;
                    // A weak reference tracks the painted part without keeping it alive if it is
                    // later disposed.
                    _paintAndPullCurrentlyAffectedToothPart = new WeakReference<ToothPart>(argsMayBeNull.ViewerObject as ToothPart);
                }
            }
            else
            {
                // NaN is passed when no maximum distance applies.
                var maxDistance = double.NaN;
                bool abutmentComponentmode = false;
                // Abutment-component mode is used for two-option presets, for virtual gingiva
                // design parts, and for merged gingiva when the hold-bottom option is both checked
                // and visible.
                if (HasAnatomicFreeformBrushPresetOnlyTwoOptions || 
                    m_processor.GetAllPartsToModify(false).Any(v => ToothPartTypeCollection.VirtualGingivaFreeformableDesignParts.Contains(v.PartType)) ||
                   (m_processor is FreeformMergedProcessor && m_processor.GetAllPartsToModify(false).Any(v => v.PartType == ToothPartType.Gingiva) && FreeformGingivaHoldBottom.IsChecked.GetValueOrDefault(false) && FreeformGingivaHoldBottom.Visibility == Visibility.Visible))
                {
                    abutmentComponentmode = true;
                }
                
                // Face models always use abutment mode, with a distance based on the first part's
                // bounding-box diagonal. A diagonal of 100 gives 5 for cusp-tip subtype 1, else
                // 20.
                if (m_processor is FaceModelProcessor)
                {
                    abutmentComponentmode = true;
                    var part = m_processor.GetAllPartsToModify(true).FirstOrDefault(v => v != null);
                    maxDistance = clickSubType == 1 ? part.BoundingBoxO.DiagonalLength / 20 :
                    part.BoundingBoxO.DiagonalLength / 5;
                }
                // When the brush slider applies, its value replaces any distance set above,
                // including the face-model one.
                if (IsFreeformBrushMaxDistanceSliderApplicable)
                {
                    maxDistance = (double)freeformBrushMaxDistance.Value!;
                }
                int returnValue = m_processor.InitMouseClick(argsMayBeNull, HoldFeatures, clickType, clickSubType, abutmentComponentmode, maxDistance, calculateDeformWeightsOnlyWithoutDeformingMesh);

                if (returnValue <= 0)
                {
                    GetScene()!.FreeformSetIgnoreEventsUntilNextMouseUp();
                    return;
                }
            }

            // Marks the press consumed so other mouse handlers skip it.
            argsMayBeNull.IgnoreFurtherEvents = true;

            if (!calculateDeformWeightsOnlyWithoutDeformingMesh)
                changedSomething = true;
        }
        #endregion

        /// <summary>
        /// Opening presets closes custom mode, reruns the tab selection logic with null arguments
        /// and shows the cusp, fissure and equator aids again.
        /// </summary>
        private void expanderPresets_Expanded(object sender, RoutedEventArgs e)
        {
            if (expanderCustom != null) { expanderCustom.IsExpanded = false; }
            TabControl_SelectionChanged(null, null);
            AddCuspFissureEquator();
        }

        /// <summary>
        /// Without paint-and-pull, the presets expander's chevron is hidden.
        /// </summary>
        private void expanderPresets_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AllowPaintAndPull)
            {
                ExpanderChevron.SetIsVisible(expanderPresets, false);
            }
        }

        /// <summary>
        /// Opening custom mode closes the presets expander if shown, turns off gingiva thickness
        /// display when the setting asks, and lets the bite splint processor ignore collisions.
        /// </summary>
        private void expanderCustom_Expanded(object sender, RoutedEventArgs e)
        {
            if (expanderPresets != null && expanderPresets.Visibility != Visibility.Collapsed) { expanderPresets.IsExpanded = false; }
            if (ApplicationSettings.FreeformGingivaPaintAndPullAutoDeactivateThicknessVisualization)
            {
                // The backup is taken only when none exists. A repeated expand then cannot
                // overwrite the user's original value with the forced false.
                if (!GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff.HasValue)
                    GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff = GingivaThicknessFreeCheckBox.IsChecked;
                // Visualization is forced off only for processors that report a value, meaning
                // they support it. The checkbox is locked so it stays off during custom editing.
                if (m_processor.GingivaThicknessVisualizationEnabled.HasValue)
                {
                    GingivaThicknessFreeCheckBox.IsChecked = false;
                    m_processor.GingivaThicknessVisualizationEnabled = false;
                    GingivaThicknessFreeCheckBox.IsEnabled = false;
                }
            }
            TabControl_SelectionChanged(null, null);
            if (m_processor is FreeformBiteSplintProcessor)
                (m_processor as FreeformBiteSplintProcessor)!.IgnoreCollisionDetection = true;
            RemoveCuspFissureEquator();
        }

        /// <summary>
        /// Collapsing presets re-expands custom when it is visible. Otherwise it reopens presets
        /// itself, so the panel never ends with both closed. The selection brush is also cleared.
        /// </summary>
        private void expanderPresets_Collapsed(object sender, RoutedEventArgs e)
        {
            if (expanderCustom.IsVisible)
                expanderCustom.IsExpanded = true;
            else
                expanderPresets.IsExpanded = true;
            if (Resource<CheckBox>("chkSelectionBrush") != null)
                Resource<CheckBox>("chkSelectionBrush").IsChecked = false;
        }

        /// <summary>
        /// Undoes custom-mode state. It drops the bite splint brush undo/redo, hides antagonist
        /// distances and releases the brush undo/redo info.
        /// </summary>
        private void expanderCustom_Collapsed(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            _BiteSplintBrushSelectionUndoRedo = null;
            btnShowDistanceToAntagonists.IsChecked = false;
            if (undoRedoControlFormWithBrush != null && undoRedoControlFormWithBrush.UndoRedoControlInformation != null)
            {
                // The handler is removed before Dispose so the disposed info no longer calls back
                // into this control.
                undoRedoControlFormWithBrush.UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
                undoRedoControlFormWithBrush.UndoRedoControlInformation.Dispose();
                undoRedoControlFormWithBrush.UndoRedoControlInformation = null;
            }
            // Presets is reopened only if it is not collapsed away.
            if (expanderPresets != null && expanderPresets.Visibility != Visibility.Collapsed) { expanderPresets.IsExpanded = true; }
            if (ApplicationSettings.FreeformGingivaPaintAndPullAutoDeactivateThicknessVisualization)
            {
                if (m_processor.GingivaThicknessVisualizationEnabled.HasValue)
                {
                    GingivaThicknessFreeCheckBox.IsEnabled = true;
                    // The checkbox and processor are restored from the backup. The backup is then
                    // cleared so the next custom expand captures a fresh value.
                    if (GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff.HasValue)
                    {
                        GingivaThicknessFreeCheckBox.IsChecked = GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff;
                        m_processor.GingivaThicknessVisualizationEnabled = GingivaThicknessFreeCheckBox.IsChecked.GetValueOrDefault(false);
                    }
                }
                GingivaThicknessFreeCheckBoxIsCheckedBackupForPaintAndPullTurnOff = null;
            }
            // Collision detection is turned back on and the scene is redrawn at once so the
            // restored state shows.
            if (m_processor is FreeformBiteSplintProcessor)
                (m_processor as FreeformBiteSplintProcessor)!.IgnoreCollisionDetection = false;
            GetScene()?.EnforceDrawNow();
        }

        /// <summary>
        /// When presets is hidden, a click on an already expanded custom expander is swallowed in
        /// the preview phase. This stops it collapsing and leaving nothing open.
        /// </summary>
        private void expanderCustom_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (expanderPresets != null && expanderPresets.Visibility == Visibility.Collapsed)
                if (expanderCustom != null)
                    if (expanderCustom.IsExpanded)
                    {
                        e.Handled = true;
                        return;
                    }
        }

        /// <summary>
        /// True when any part the processor modifies is a tooth-model part with at least one bite
        /// splint tooth; false without a processor.
        /// </summary>
        private bool IsBiteSplintToothInAtLeastOnePart
        {
            get
            {
                if (m_processor == null)
                    return false;
                return m_processor.GetAllPartsToModify(true).Any(p => p.Teeth.Any(t => t.ReconstructionType == ReconstructionType.BiteSplint) && ToothPartTypeCollection.ToothModelToothPartTypes.Contains(p.PartType));
            }
        }

        /// <summary>
        /// True for a surgical guide merged processor when some live merged part of an applicable
        /// tooth has an AdaptToGingivaLaunchCount that is missing or not above 0.
        /// </summary>
        private bool IsMergedSurgicalGuideAdaptationMissing()
        {
            if (m_processor != null && IsSurgicalGuideFreeformMergedProcessor)
            {
                foreach (Tooth t in m_processor.ApplicableTeeth)
                {
                    foreach (ToothPart p in from tp in t.Parts
                                            where tp != null && !tp.IsDisposedViewerObject &&
                                            ToothPartTypeCollection.SurgicalGuideMergedParts.Contains(tp.PartType)
                                            select tp)
                    {
                        if (p.GetMeshData_Int("AdaptToGingivaLaunchCount").GetValueOrDefault(0) <= 0)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only anatomic tooth processors qualify. Any provisional tooth shows the tab, as does a
        /// SplitCrownRimGap above 0 (default 0) while overpress design mode is enabled.
        /// </summary>
        public bool IsAnatomicSplitCrownMinThicknessTabShown
        {
            get
            {
                if (!(m_processor is FreeformAnatomicToothProcessor))
                    return false;
                foreach (Tooth t in m_processor.ApplicableTeeth)
                {
                    if (t.ReconstructionType == ReconstructionType.Provisional ||
                        (!ApplicationSettings.OverpressDesignModeDisabled && t.GetConstructionParamAsInteger(ConstructionParam.SplitCrownRimGap, 0) > 0))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Only the exact FreeformProcessor type gets its own postfix; subclasses fall back to the
        /// base value. Scanbody analog parts win over reduced parts.
        /// </summary>
        public override string AutoSaveScenePostFix
        {
            get
            {
                if (m_processor == null)
                    return base.AutoSaveScenePostFix;

                if (m_processor.GetType() == typeof(FreeformProcessor))
                {
                    if (m_processor.GetAllPartsToModify(true).Any(p => p.PartType == ToothPartType.ScanbodyAnalogOrg || p.PartType == ToothPartType.ScanbodyAnalog))
                        return "freeform-abutment";
                    if (m_processor.GetAllPartsToModify(true).Any(p => ToothPartTypeCollection.ReducedParts.Contains(p.PartType)))
                        return "freeform-reduced";
                    return "freeform";
                }

                return base.AutoSaveScenePostFix;
            }
        }

        /// <summary>
        /// Returns true early when there is no processor or an autosave is running. Returns false,
        /// without a reason, for emergence profiles where any jaw part has a positive
        /// inverted-orientation marker.
        /// </summary>
        protected override bool OnSaveSceneInvocation(ref string? cancelReason)
        {
            if (m_processor == null)
                return true;

            if (AutoSaveSceneToProjectDirForProcessorIsCurrentlyRunning)
                return true;

            if (m_processor is FreeformEmergenceProfileProcessor)
            {
                if (GetJaw().AllParts.Any(tp => tp.GetMeshData_Int("FreeformEmergenceProfileInvertedOrientation").GetValueOrDefault(0) > 0))
                    return false;
            }

            // If an attachment job is still running, the user is asked whether to save. No sets a
            // cancel reason and stops the save; Yes first applies a current collider attachment.
            if ((tabAttachments!=null) && (tabAttachments.Visibility == Visibility.Visible) && tabAttachments.IsSelected && AttachmentThreadIsStillWorking)
            {
                if (SolverenMessageBox.Show(ConfigBase.Translation["FreeformAttachmentOperationOngoingQuestion"], Title, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    cancelReason = ConfigBase.Translation["Cancel"];
                    return false;
                }
                if (CurrentAttachment != null && CurrentAttachment.IsMouseCollider != MouseColliderState.None)
                    attachmentReplaceButton_Click(null, null);
            }
            // Any pending attachment action is cancelled before parts are examined, whatever the
            // branch above did.
            attachmentButtonCancel_Click(null, null);

            bool someOutputPartModelWasMarkedAsRequiringMinThicknessUpdate = false;
            // Parts needing finalization are stamped as used by this processor and marked for a
            // min-thickness update and as changed; attachments are also marked for machining.
            // Other parts only have a missing or non-positive flag normalized to 0, so an earlier
            // 1 stays 1.
            foreach (ToothPart t in m_processor.GetAllPartsToModify(true))
            {
                if (m_processor.DoesPartRequireFreeformFinalizationUpdate(t))
                {
                    if (!t.GetProcessorsUsed(m_processor.GetType()))
                        t.SetProcessorsUsed(m_processor.GetType());
                    someOutputPartModelWasMarkedAsRequiringMinThicknessUpdate = true;
                    t.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
                    t.SetMeshData_Int("PartWasChangedInFreeformAtLeastOnce", 1);
                    if (t.PartType == ToothPartType.Attachment)
                    {
                        t.SetMeshData_Int("ProstheticToothRequireMachining", 1); 
                        t.SetMeshData_Int("SubObject_ProstheticToothRequireMachining", 1);
                    }
                }
                else
                {
                    if (t.GetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate").GetValueOrDefault(0) <= 0)
                        t.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 0);
                }
            }

            // One warning covers all marked parts.
            if (someOutputPartModelWasMarkedAsRequiringMinThicknessUpdate)
                SolverenNotification.Show("SaveSceneMinThicknessWarning", "SaveSceneMinThicknessWarningTitle", MessageBoxImage.Warning, true);

            return true;
        }

        /// <summary>
        /// Null means the part is not an attachment. True requires a MergePartsProcessor merge, no
        /// crypto-only block, and either enabled production saving or pending finalization.
        /// </summary>
        public bool? IsProstheticToothThatRequiresResaveOnAccept(ToothPart p)
        {
            if (p == null || p.PartType != ToothPartType.Attachment)
                return null;

            if (p.GetProcessorsUsed(typeof(MergePartsProcessor)) && !p.SaveFileForProductionDisabledForThisPartBecauseOfCryptoOnly && (!p.SaveFileForProductionDisabledForThisPart || m_processor.DoesPartRequireFreeformFinalizationUpdate(p)))
                return true;
            return false;
        }

        /// <summary>
        /// The file name is lowercased before the suffix test; null, empty and the literal
        /// "uninitialized_string" count as undefined.
        /// </summary>
        public static bool FileNameOfPartIsDefinedAndNotOutputDisabledMarker(string FileName)
        {
            if (FileName != null &&
                FileName != "" &&
                FileName != "uninitialized_string" && !FileName.ToLowerInvariant().EndsWith(ApplicationSettings.OutputDisabledFileExtensionMarker))
            {
                return true;
            }
            return false;
        }
    }
}
