/*
 * Handles mouse, keyboard and processor events for implant positioning: freeform dragging of
 * implants and anchor pins, hover previews for placing new implants, mouse-wheel switching of
 * implant and anchor pin types, and adding, removing and resetting widgets. A left mouse down or
 * enter over an implant sets _freeformingInProgress and fixes _rotationPointDirectionFactor, and
 * Viewer_MouseUp clears the flag before rebuilding meshes and widgets. The hover handlers set
 * _isMouseOnViewerObject, and Viewer_MouseMove reads it to show or hide the active previews and
 * then resets it on every move. Hits in a secondary ImplantPlanningView are mapped back into
 * primary-scene coordinates with GetPrimaryCoordinate before a preview is moved or an implant is
 * placed. _lastMouseWheelImplantSwitch limits how often the wheel can switch types.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Welnodor5;
using DentalData.ImplantPlanning;
using DentalData.Implants;
using DentalData.Implants.ProCurve;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.EventArgs;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessorControls.Processors.ImplantPlanning.ImplantPlanningView;
using DentalProcessors;
using DentalProcessors.ImplantPlanning;
using DentalProcessors.ImplantPlanning.Datablock;
using DentalProcessors.ImplantPlanning.Interface;
using DentalProcessors.Scans;
using DentalProcessors.Views;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Vec3 = DentalBaseDotNet.Vec3;
using WPFToothSelectionControl;
using DentalProcessors.ImplantPlanning.SleevePlanning;
using DentalProcessors.ViewModels.SleevePlanning;
using DentalProcessorControls.Processors.ImplantPlanning.SleevePlanning;
using DentalServices;
using EnumerableExtensions;
using System.Windows.Interop;
using Microsoft.VisualBasic;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ImplantPositioningProcessorControl.xaml
    /// </summary>
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {
        #region Freeforming

        /// <summary>
        /// Dispatches a freeform drag by the runtime type of the moved object: implants and anchor
        /// pins go to their own handlers. Any other object is ignored, as are calls made before the
        /// processor or scene exist.
        /// </summary>
        private void PositionImplant_OnViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            if (m_processor is null || Scene is null || vobj is null) { return; }

            if (vobj is PlanningImplant implant)
            {
                FreeformMovementImplant(implant, relativeMatrix, vobjThatWasOriginallyMovedByMouseIfDifferent);
            }
            else if (vobj is AnchorPin anchorPin)
            {
                FreeformMovementAnchorPin(anchorPin, relativeMatrix, vobjThatWasOriginallyMovedByMouseIfDifferent);
            }
        }

        /// <summary>
        /// Sets _rotationPointDirectionFactor to -1 when the clicked point lies on the AxisUp side
        /// of the implant center (positive dot product) and to 1 otherwise, including a point
        /// exactly at right angles. Example: center (0,0,0), AxisUp (0,0,1), click at (0,0,5) gives
        /// dot 5 and factor -1, while a click at (0,0,-3) gives dot -3 and factor 1.
        /// </summary>
        private void calculateRotationPointDirectionFactor(PlanningImplant implant, Vec3 locationGlobal)
        {
            Vec3 directionClicked = locationGlobal - implant.GetCenter();
            Vec3 upDirection = implant.AxisUp;
            _rotationPointDirectionFactor = directionClicked.Dot(upDirection) > 0 ? -1 : 1;
        }

        /// <summary>
        /// On a left mouse down over a freeformable implant in PositionImplant state, prepares a
        /// drag. It fixes the rotation direction factor from the click point, hides the cursor
        /// indicator of the implant's secondary view if there is one, marks freeforming as running,
        /// clears sleeve widgets and refreshes the viewer's freeform settings.
        /// </summary>
        private void ImplantToothpartUpdateFreeformSettings_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // Each guard returns silently, so right or middle clicks and objects that do not allow
            // freeforming never start an implant drag.
            if (m_processor == null || Scene == null || argsMayBeNull == null || !argsMayBeNull.ViewerObject.FreeformingAllowed || argsMayBeNull.Button != MouseButtons.Left) return;
            if (CurrentProcessorState != ImplantPositioningProcessorState.PositionImplant || !ImplantPlanningHelper.IsImplant(argsMayBeNull.ViewerObject)) return;

            var implant = argsMayBeNull.ViewerObject as PlanningImplant;
            calculateRotationPointDirectionFactor(implant, argsMayBeNull.ObjectPartInfo.LocationGlobal);

            ImplantPlanningView IpView = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);
            if (IpView != null)
            {
                IpView.HideCursorIndicator = true; // same as CutTexture, hide tooltip while moving implant
            }
            _freeformingInProgress = true;

            // Remove sleeveWidgets whenever an implant gets relocalized (mouse click or making an implant visible occlusal again)
            RemoveSleeveWidgets();

            UpdateFreeformSettingsOfViewer(IpView, false);
        }

        /// <summary>
        /// Does the same preparation as mouse down, but when the mouse enters an implant with the
        /// left button held. It does nothing while a rotation widget is turning or while any open
        /// planning view is already freeforming.
        /// </summary>
        private void ImplantToothPartUpdateFreeformSettings_OnMouseEnterObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (m_processor == null || Scene == null || argsMayBeNull == null) { return; }
            if (!argsMayBeNull.ViewerObject.FreeformingAllowed || argsMayBeNull.Button != MouseButtons.Left) { return; }
            if (CurrentProcessorState != ImplantPositioningProcessorState.PositionImplant || !ImplantPlanningHelper.IsImplant(argsMayBeNull.ViewerObject)) { return; }
            // A null or empty list of opened views does not block the preparation.
            if (RotationWidgetHelper.RotationOngoing || (ImplantPlanningHelper.OpenedImplantPlanningViews != null && ImplantPlanningHelper.OpenedImplantPlanningViews.Count > 0 && ImplantPlanningHelper.OpenedImplantPlanningViews.Any(ipv => ipv.FreeformingOngoing))) { return; }

            var ipView = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);
            // Computes the same factor as calculateRotationPointDirectionFactor, but only when no
            // drag has started yet. Once mouse down or a first enter sets the factor, it stays
            // fixed until Viewer_MouseUp clears _freeformingInProgress.
            if (!_freeformingInProgress)
            {
                PlanningImplant implant = argsMayBeNull.ViewerObject as PlanningImplant;
                Vec3 directionClicked = argsMayBeNull.ObjectPartInfo.LocationGlobal - implant.GetCenter();
                Vec3 upDirection = implant.AxisUp;
                _rotationPointDirectionFactor = directionClicked.Dot(upDirection) > 0 ? -1 : 1;
            }

            if (ipView != null)
            {
                ipView.HideCursorIndicator = true;
            }
            _freeformingInProgress = true;

            UpdateFreeformSettingsOfViewer(ipView, false);
        }
        #endregion

        #region Mousehandling

        /// <summary>
        /// Needs secondary object handling! We don't want to place new implants inside OcclusalView (for now). This might change with intracoronary implants!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Viewer_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs for every mouse move on a scene. For radiographic planning views it projects
            // the mouse ray onto the cut texture to move the preview, then shows or hides the
            // active implant previews based on _isMouseOnViewerObject.
            if (GetScene() == null) { return; }


            // If mouse is updated in ImplantPlanningViewer, it does not raise OnMouseMoveObject on OTR, raise update now. (Priority: Normal fires after rendering finished via MouseMove handled on secondary Viewer)
            if (sender is Scene scene)
            {
                ImplantPlanningView ipView = ImplantPlanningHelper.GetImplantPlanningView(scene);

                if (ipView != null && ipView.ImplantPlanningViewType == ImplantPlanningViewType.RadiographicView)
                {
                    // Only radiographic views are handled here. The ray hit on the cut texture is
                    // converted to primary-scene coordinates with the Preview projection before it
                    // moves the preview implant.
                    ObjectPartInfo opi = ipView.CutTextureObject.findRayIntersection(ipView.SceneSecondary.MouseRay);
                    if (opi != null)
                    {
                        Vec3 pos = ipView.GetPrimaryCoordinate(opi.LocationGlobal, ImplantPlanningView.ProjectionOption.Preview);
                        UpdatePreviewLocation(pos, ipView);
                        _isMouseOnViewerObject = true;
                    }
                }
            }

            // Visibility preview implant
            if (!((e.Button & MouseButtons.Right) == MouseButtons.Right)) // performance improvement
            {
                // Wanted behaviour: Be visible when not dragging
                // inactive implants that have a cursor over them should not open a preview implant
                bool visible = (_isMouseOnViewerObject && (_templatePreviews == null || !(_templatePreviews.Count > 0)));
                // Previews are shown only when the mouse was over a viewer object during this move
                // and no template previews are pending. This update is skipped entirely while the
                // right button is held.
                _activeImplantPreviews.ForEach(vo => vo.Value.Visible = visible);
            }
            // Resetting the flag after it is read means a preview stays visible only while some
            // hover handler keeps setting the flag again on each move.
            _isMouseOnViewerObject = false;
        }

        /// <summary>
        /// Handles hovering over an object. It marks the event so no further handlers receive it,
        /// decides whether the hit point is a valid implant location, and then either moves the
        /// preview there or hides all previews.
        /// </summary>
        private void Viewer_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (GetScene() == null || argsMayBeNull is null) return;
            argsMayBeNull.IgnoreFurtherEvents = true;

            Vec3 chosenLocation = argsMayBeNull.ObjectPartInfo.LocationGlobal;
            ImplantPlanningView ipView = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);

            // Hits in the primary scene count only on objects accepted by
            // isViewerObjectClickableForImplantPlacement; other hits become NaN, so the branch
            // below hides every preview. Hits in a secondary view skip this check.
            if (ipView is null && !isViewerObjectClickableForImplantPlacement(argsMayBeNull.ViewerObject, argsMayBeNull.ObjectPartInfo))
                chosenLocation = Vec3.NaN;

            // A NaN or infinite location hides all previews and clears the flag, so the next
            // Viewer_MouseMove keeps them hidden.
            if (chosenLocation.isNaN_Or_Infinity)
            {
                _activeImplantPreviews.ForEach(tp => tp.Value.Visible = false);
                _isMouseOnViewerObject = false;
                return;
            }

            // A hit in a secondary view is mapped back with ClampIntoImplantRange. That is the
            // same projection used when a click places an implant, so the preview sits where the
            // implant would be added.
            _isMouseOnViewerObject = true;

            // Retrieve coordinates regarding current implant planning view and update preview based on it
            Vec3 previewPosition = (ipView != null) ? ipView.GetPrimaryCoordinate(chosenLocation, ImplantPlanningView.ProjectionOption.ClampIntoImplantRange) : chosenLocation;

            // Update implant position preview, regardless of passive editing view or scene
            UpdatePreviewLocation(previewPosition, ipView);
        }
        /// <summary>
        /// On left mouse up, ends any freeform drag and cleans up along one of two paths. With no
        /// current tooth (anchor pin planning), it stores the pin's data if a prosthetic widget
        /// move was running and re-enables freeforming for that pin. Otherwise it rebuilds
        /// panorama-mapped meshes when needed and resets the implant's mouse collider, the sleeve
        /// widgets and the prosthetic widgets.
        /// </summary>
        private void Viewer_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            if (m_processor == null | Scene == null) return;
            _freeformingInProgress = false;

            if (CurrentTooth is null)
            {
                var currentAnchorPin = CurrentlySelectedAnchorPinEntry?.CurrentAnchorPin;

                if (OcclusalTranslationWidgetHelper != null)
                {
                    if (currentAnchorPin != null && OcclusalTranslationWidgetHelper.prostheticWidgetMovementOngoing)
                    {
                        // The pin backup is stored only at the end of an actual widget move, not
                        // on every click.
                        currentAnchorPin.Backup_StoreData();
                    }
                    OcclusalTranslationWidgetHelper.prostheticWidgetMovementOngoing = false;
                }

                ActivateFreeformingForAnchorPin(currentAnchorPin);
                return;
            }

            // When moving an implant around, AddNewHelping3DObjects() is called by PopulateAdjustListForFocusedTooth();
            // That method will remove the helping 3D objects again. While moving around it is undesirable to adjust the panorama-mapped geometry,
            // thus it is so efficinet b) to remove the objects again before the geometry will eventually be adjusted
            m_processor.RemoveHelping3DObjects();

            //after rotating the widget around, we had the transformations readjusted here
            if (_dirtyMeshes || (RotationWidgetHelper != null && RotationWidgetHelper.prosthesisRotationInImplantPlanning))
            {
                // Runs when meshes were marked dirty or a prosthesis rotation took place. Each
                // applicable tooth that has an implant gets its panorama-mapped implant and
                // superstructure meshes rebuilt once, and then the dirty flag is cleared.
                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    if (ImplantPlanningHelper.HasImplant(tooth))
                    {
                        m_processor.UpdatePanoramaMappedImplantAndSuperstructureMeshes(GetImplantOfTooth(tooth), false, false);
                    }
                }
                _dirtyMeshes = false;
            }

            GetImplantOfTooth(CurrentTooth).IsMouseCollider = MouseColliderState.Nothing;

            // reset sleeve widgets visibility
            if (m_processor?.FocusedEditInterface?.IsDraggingRunning != true) // only reset widgets if there are no implant manipulation currently
            {
                // Sleeve widgets are reset in the scene that raised the mouse up, but only when no
                // implant drag is running on the focused edit interface.
                ResetSleeveWidgets(sender as Scene);
            }

            // With superstructure widgets on and no prosthetic move running, a prosthetic widget
            // is added for the key of the returned superstructure pair, but only if no such widget
            // exists yet.
            if (_superstructureWidget is true && ProstheticTranslationWidgetHelper != null && !ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing)
            {
                if (ProstheticTranslationWidgetHelper.m_prostheticTranslationWidgets == null)
                {
                    var implantSuperstructurePair = GetTopSuperstructureAndConfigBelowSupport();
                    ProstheticTranslationWidgetHelper.AddProstheticWidget(implantSuperstructurePair.Key);
                }
            }
            // After a prosthetic widget move ends, its flag is cleared and the implant widgets are
            // added back.
            if (ProstheticTranslationWidgetHelper != null && ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing)
            {
                ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing = false;
                AddImplantWidgets();
            }
        }
        #endregion

        #region Implant Switching
        /// <summary>
        /// Switches the implant type with Alt and the subtype with Ctrl while the wheel turns over
        /// the preview implant (SetNewImplant state) or over the current tooth's implant. The
        /// selected anchor pin gets the same treatment in PositionAnchorPin state. A positive Delta
        /// passes true to the switch methods. A successful switch shows a notification with the new
        /// value and restarts the throttle, and a refused switch plays ForbiddenTypeSwitchAnimation
        /// at the hovered object.
        /// </summary>
        private void Viewer_MouseWheel(object sender, MouseEventArgs e)
        {
            bool PreviewImplantEnabled = (CurrentProcessorState == ImplantPositioningProcessorState.SetNewImplant);

            // A running rotation or prosthetic widget move blocks switching. When
            // RotationWidgetHelper is null, the widget check passes without reading
            // ProstheticTranslationWidgetHelper.
            if ((RotationWidgetHelper == null || (RotationWidgetHelper.RotationOngoing == false && ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing == false)) && ((PreviewImplantEnabled == true && PreviewImplant?.Visible == true) || (CurrentTooth != null && MouseOverImplant != null && MouseOverImplant.Tooth.ToothNumber == CurrentTooth.ToothNumber)))
            {
                // Ticks count 100-nanosecond units, so wheel events within
                // _mouseWheelImplantSwitchInterval ticks of the last successful switch are
                // dropped. For example, an interval of 5,000,000 ticks would mean half a second.
                if (DateTime.Now.Ticks - _lastMouseWheelImplantSwitch <= _mouseWheelImplantSwitchInterval)
                    return;

                // ModifierKeys must equal Alt or Control exactly, so combinations such as
                // Alt+Shift match neither branch and do nothing.
                if (System.Windows.Forms.Control.ModifierKeys == Keys.Alt)
                {
                    if (this.SwitchToNextImplantType(e.Delta > 0))
                    {
                        SolverenNotification.Show(DentalConfig.ConfigBase.Translation["ImplantPositioningProcessor.ImplantTypeChangedNotification.Message"] + CurrentlySelectedImplantConfiguration.SelectedType, "ImplantPositioningProcessor.ImplantTypeChangedNotification.Title", MessageBoxImage.Information);
                        _lastMouseWheelImplantSwitch = DateTime.Now.Ticks;
                    }
                    else
                    {
                        // When the preview implant is enabled, the animation plays at the
                        // preview's location; otherwise it plays at the hovered implant's
                        // location.
                        var location = PreviewImplantEnabled ? PreviewImplant.Location : MouseOverImplant.Location;
                        ForbiddenTypeSwitchAnimation(location, sender as Scene);
                    }
                }
                else if (System.Windows.Forms.Control.ModifierKeys == Keys.Control)
                {
                    if (this.SwitchToNextImplantSubtype(e.Delta > 0))
                    {
                        SolverenNotification.Show(DentalConfig.ConfigBase.Translation["ImplantPositioningProcessor.ImplantSubtypeChangedNotification.Message"] + CurrentlySelectedImplantConfiguration.SelectedSubtype, "ImplantPositioningProcessor.ImplantSubtypeChangedNotification.Title", MessageBoxImage.Information);
                        _lastMouseWheelImplantSwitch = DateTime.Now.Ticks;
                    }
                    else
                    {
                        var location = PreviewImplantEnabled ? PreviewImplant.Location : MouseOverImplant.Location;
                        ForbiddenTypeSwitchAnimation(location, sender as Scene);
                    }
                }
            }
            else if (CurrentlySelectedAnchorPinEntry != null &&
                MouseOverAnchorPin != null &&
                CurrentlySelectedAnchorPinEntry.CurrentAnchorPin != null &&
                MouseOverAnchorPin.PinIndex == CurrentlySelectedAnchorPinEntry.CurrentAnchorPin.PinIndex && //if the anchor pin that we scroll over is selected (i.e. used in planning)
                !RotationWidgetHelper.RotationOngoing && !ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing &&
                CurrentProcessorState == ImplantPositioningProcessorState.PositionAnchorPin) //only if we are in anchor pin planning tab
            {
                // Applies the same throttle as the implant branch, written as a positive
                // condition.
                if (DateTime.Now.Ticks - _lastMouseWheelImplantSwitch > _mouseWheelImplantSwitchInterval)
                {
                    if (System.Windows.Forms.Control.ModifierKeys == Keys.Alt)
                    {
                        if (this.SwitchToNextAnchorPinType(e.Delta > 0))
                        {
                            SolverenNotification.Show(DentalConfig.ConfigBase.Translation["ImplantPositioningProcessor.AnchorPinTypeChangedNotification.Message"] + " " + CurrentlySelectedAnchorPinEntry.AnchorPinConfig.SelectedType, "ImplantPositioningProcessor.AnchorPinTypeChangedNotification.Title", MessageBoxImage.Information);
                            _lastMouseWheelImplantSwitch = DateTime.Now.Ticks;
                        }
                        else
                        {
                            var location = MouseOverAnchorPin.Location;
                            ForbiddenTypeSwitchAnimation(location, sender as Scene);
                        }
                    }
                    else if (System.Windows.Forms.Control.ModifierKeys == Keys.Control)
                    {
                        if (this.SwitchToNextAnchorPinSubtype(e.Delta > 0))
                        {
                            SolverenNotification.Show(DentalConfig.ConfigBase.Translation["ImplantPositioningProcessor.AnchorPinSubtypeChangedNotification.Message"] + " " + CurrentlySelectedAnchorPinEntry.AnchorPinConfig.SelectedSubtype, "ImplantPositioningProcessor.AnchorPinSubtypeChangedNotification.Title", MessageBoxImage.Information);
                            _lastMouseWheelImplantSwitch = DateTime.Now.Ticks;
                        }
                        else
                        {
                            var location = MouseOverAnchorPin.Location;
                            ForbiddenTypeSwitchAnimation(location, sender as Scene);
                        }
                    }
                }
            }

            // Any hourglass left over from a type change is disposed after every wheel event,
            // whichever branch ran.
            if (_changeTypeHourglass != null)
            {
                _changeTypeHourglass.Dispose();
                _changeTypeHourglass = null;
            }
        }
        #endregion

        #region Density settings
        /// <summary>
        /// Rebuilds the implant mesh visualization combo box, but only when the abutment density
        /// reference changed.
        /// </summary>
        private void DicomDataSettings_DensityReferenceChanged(object sender, DentalData.DensityReferenceChangedEventArgs args)
        {
            if (m_processor == null) return;
            if (args.ChangedReference != DentalData.DensityReferenceType.Abutments) return;
            PopulateImplantMeshVisualizationComboBox();
        }
        #endregion

        #region Addition of a new implant

        /// <summary>
        /// Places new implants on a left-only click in SetNewImplant state. If template previews
        /// are pending, each becomes a real implant at its own location on its tooth, and the
        /// previews are disposed in all views. Otherwise the click point becomes the implant
        /// location, mapped back first when the click was on a secondary view's cut texture.
        /// Exceptions are swallowed after the secondary views are unlocked.
        /// </summary>
        private void AddNewImplant_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull?.ViewerObject == null) return;
            if (m_processor == null ||
                !MouseHelper.IsMouseButtonPressedExclusively(MouseButtons.Left) || CurrentlySelectedImplantConfiguration == null ||
                CurrentProcessorState != ImplantPositioningProcessorState.SetNewImplant)
                return;

            try
            {
                // Function can be triggered by templates, as well as mouse-click
                if (_templatePreviews != null && _templatePreviews.Count > 0)
                {
                    // Secondary views stay locked while template implants are added one tooth at a
                    // time. They are unlocked after the loop or in the catch blocks.
                    _lockSecondaryViews = true;

                    Tooth tooth = CurrentTooth;
                    foreach (var tp in _templatePreviews.Keys)
                    {
                        // Each template preview maps to a tooth number. First throws when no tooth
                        // matches, and the catch blocks below take that exception.
                        Tooth cltTooth = this.Jaw.Teeth.First(t => t.ToothNumber == _templatePreviews[tp]);
                        SetCurrentActiveComponent(cltTooth);
                        AddNewImplantToScene(tp.Location);
                        ResetSleeveWidgets(null);

                    }
                    // Remove preview implants (especially in secondary views)
                    foreach (var tp in _templatePreviews.Keys)
                    {
                        foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
                        {
                            // The secondary copies of each preview in every opened view are
                            // disposed before the preview itself.
                            ViewerObject secondary = ipv.GetSecondary(tp);
                            if (secondary != null)
                                secondary.Dispose();
                        }
                        tp.Dispose();
                    }
                    _templatePreviews?.Clear(); // only supposed to be triggered once
                    _lockSecondaryViews = false;
                    ResetWidgets();
                    ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => ipv.UpdateOutliningRenderEffect()); // Secondary Previews of Center need "currentlyActiveImplants", as they do not have primary components anymore
                    ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = ImplantPlanningVisualizationPreset.ImplantPositioningProcessorDefaultPositioningPreset;
                    // The tooth that was current before the template loop is restored if the loop
                    // changed it.
                    if (CurrentTooth != tooth)
                    {
                        SetCurrentActiveComponent(tooth);
                    }
                    return;
                }

                // Kept for the debug placement check below. For secondary-view clicks it is
                // overwritten with the projected primary coordinate.
                _clickedNewImplantLocation = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                ImplantPlanningView ipView = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);
                // A click in the primary scene must hit a clickable object, while a click in a
                // secondary view counts only when it hits that view's own cut texture.
                if (ipView is null)
                {
                    if (isViewerObjectClickableForImplantPlacement(argsMayBeNull.ViewerObject, argsMayBeNull.ObjectPartInfo))
                    {
                        AddNewImplantToScene(argsMayBeNull.ObjectPartInfo.LocationGlobal);
                        Scene.Focus();
                    }
                }
                else if (ipView != null && ipView.CutTextureObject == argsMayBeNull.ObjectPartInfo.ViewerObject)
                {
                    // transform the location back to primary view if the click is on secondary view
                    Vec3 implantLocation = ipView.GetPrimaryCoordinate(argsMayBeNull.ObjectPartInfo.LocationGlobal, ImplantPlanningView.ProjectionOption.ClampIntoImplantRange);
                    _clickedNewImplantLocation = implantLocation;
                    AddNewImplantToScene(implantLocation);
                    if (ipView.SceneSecondary != null)
                        ipView.SceneSecondary.Focus();
                }

                // add widgets for a new implant after the implant list is updated
                // but only if they are not supposed to be deleted upon creation
                if (!ApplicationSettingsProviderImplantPlanning.Instance.DisableImplantPositioningWidgets)
                {
                    // Widgets are added only when the setting allows them and the current tooth
                    // actually received an implant.
                    if (CurrentTooth?[ToothPartType.Implant] != null)
                    {
                        AddImplantWidgets();
                    }
                }

                // Check the accuracy of the initial implant placement for debugging
                if (Viewer.CustomerID == 0 && Debugger.IsAttached && CurrentTooth[ToothPartType.Implant] != null)
                {
                    // Compares squared lengths so no square root is needed. With a hypothetical
                    // epsilon of 0.5, a deviation of 0.6 gives 0.36 > 0.25 and throws, and the
                    // generic catch below then takes the exception.
                    if ((_clickedNewImplantLocation - CurrentTooth[ToothPartType.Implant].GetCenter()).GetSquareLength() > _acceptedEpsilonForPlacement * _acceptedEpsilonForPlacement)
                    {
                        throw new Exception("Dear developer: Implant location deviates too strong from clicked position " + (_clickedNewImplantLocation - CurrentTooth[ToothPartType.Implant].GetCenter()).GetLength() + "mm, please check why (#5428).");
                    }
                }
            }
            catch (SurgicalGuide.UnsignedLibraryException)
            {
                // Both catch blocks only unlock the secondary views and break into an attached
                // debugger; the method then continues to close the popup.
                _lockSecondaryViews = false;
                if (Viewer.CustomerID == 0 && Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
            catch (Exception)
            {
                _lockSecondaryViews = false;
                if (Viewer.CustomerID == 0 && Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
            // Reached after success or a caught exception, but not after the template branch,
            // which returns earlier.
            ClosePopup();
        }

        /// <summary>
        /// Returns true when the hit object is one of these: a cut texture in the primary scene,
        /// the cut texture of any opened view, the processor's DICOM object, or the passed object
        /// itself if it is a tooth part whose type may receive placement clicks. The match is by
        /// reference against partInfo.ViewerObject.
        /// </summary>
        private bool isViewerObjectClickableForImplantPlacement(ViewerObject viewerObject, ObjectPartInfo partInfo)
        {
            List<ViewerObject> candidates = ImplantPlanningHelper.CutTexturesInScenePrimary;
            ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => candidates.Add(ipv.CutTextureObject));
            candidates.Add(((ImplantPlanningProcessorBase)m_processor).DicomObject); // if jaw is visible, add it

            if ((viewerObject is ToothPart toothPart) && ToothPartTypeCollection.MayReceiveClicksForPlacingImplants.Contains(toothPart.PartType))
                candidates.Add(viewerObject);

            foreach (var candidate in candidates)
            {
                if (candidate == partInfo.ViewerObject)
                    return true;
            }
            return false;
        }
        #endregion

        #region ImplantPlanningViewClosed

        /// <summary>
        /// Unhooks the processor events from the closed view's scene and drops its preview entry,
        /// so later mouse moves no longer touch that view. Events without a view are ignored.
        /// </summary>
        private void OnCloseImplantPlanningView(object sender, DentalHelperLib.ImplantPlanningEventArgs e)
        {
            if (e.ipv == null)
                return;
            AddRemoveProcessorEventsForScene(false, e.ipv.SceneSecondary);
            if (_activeImplantPreviews.ContainsKey(e.ipv.SceneSecondary))
            {
                _activeImplantPreviews.Remove(e.ipv.SceneSecondary);
            }
        }
        #endregion

        #region CTRL key control over mouse-freeforming-mode

        /// <summary>
        /// When Ctrl goes down, refreshes the freeform settings for the view of the first currently
        /// active freeform object, taken as an implant. This is skipped during a rotation or a
        /// length or diameter adjustment.
        /// </summary>
        private void Viewer_OnViewerCtrlKeyDown(object sender, KeyEventArgs e)
        {
            if (m_processor == null) return;
            if (e.KeyCode != Keys.ControlKey) return;
            if (RotationWidgetHelper.RotationOngoing || ImplantLengthManipulator.diameteradjustmentongoing || ImplantLengthManipulator.lengthadjustmentongoing) return;

            PlanningImplant implant = ((Viewer)sender)?.FreeformObjectsCurrentlyActive?.FirstOrDefault() as PlanningImplant;
            UpdateFreeformSettingsOfViewer(ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(implant), false);
        }

        /// <summary>
        /// Mirrors the key-down handler, but first removes the rotation point marker from the scene
        /// and clears the reference to it.
        /// </summary>
        private void Viewer_OnViewerCtrlKeyUp(object sender, KeyEventArgs e)
        {
            if (m_processor == null) return;
            if (e.KeyCode != Keys.ControlKey) return;
            if (RotationWidgetHelper.RotationOngoing || ImplantLengthManipulator.diameteradjustmentongoing || ImplantLengthManipulator.lengthadjustmentongoing) return;
            //remove the green mark visible in implant positioning freeforming
            if (voRotationPoint is not null)
            {
                Scene.RemoveObject(voRotationPoint);
                voRotationPoint = null;
            }
            PlanningImplant implant = (sender as Viewer)?.FreeformObjectsCurrentlyActive?.FirstOrDefault() as PlanningImplant;
            UpdateFreeformSettingsOfViewer(ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(implant), false);
        }
        #endregion

        #region React on events

        /// <summary>
        /// Refreshes the visibility of the inactive-implant buttons, but only for changes to
        /// implant parts.
        /// </summary>
        private void ImplantPositioningProcessorControl_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            if (m_processor != null && e.Part is PlanningImplant)
                UpdateInactiveImplantButtonsGridVisibility();
        }

        /// <summary>
        /// Follows focus changes from the helper. An implant whose tooth is selectable, or a
        /// selectable anchor pin, becomes the current component, and then the processor state is
        /// updated. Any other focus returns without updating the state, and all changes are ignored
        /// while rejecting.
        /// </summary>
        private void ImplantPlanningHelper_FocusedImplantChangedEvent()
        {
            if (Processor == null || Scene == null || IsRejecting) return;
            if ((ImplantPlanningHelper.FocusedImplant as PlanningImplant) is PlanningImplant implant && SelectableTeeth.Contains(implant.Tooth))
            {
                SetCurrentActiveComponent(implant.Tooth);
            }
            else if (ImplantPlanningHelper.FocusedImplant is AnchorPin ap && SelectableAnchorPins.Contains(ap))
            {
                SetCurrentActiveComponent(AnchorPinEntries.FirstOrDefault((e => e.CurrentAnchorPin == ap))); //since we only have 1 anchor pin per entry, this is unambiguous
            }
            else { return; }
            UpdateProcessorState();
        }
        #endregion

        #region Internal functions


        /// <summary>
        /// Removes the widgets first, then adds implant and sleeve widgets when a tooth is current,
        /// or resets the anchor pin widgets otherwise. It adds nothing only when widgets are
        /// disabled by the setting and the control is rejecting.
        /// </summary>
        private void UpdateWidgets()
        {
            RemoveWidgets();
            if (ApplicationSettingsProviderImplantPlanning.Instance.DisableImplantPositioningWidgets && IsRejecting == true)
            {
                return;
            }
            if (CurrentTooth != null)
            {
                AddImplantWidgets();
                ResetSleeveWidgets(null);
            }
            else
            {
                ResetAnchorPinWidgets();
            }
        }
        /// <summary>
        /// Resets the rotation, occlusal, length, anchor pin and bone level visuals. Sleeve widgets
        /// are then reset in the primary scene unless an opened view has a valid mouse ray; if
        /// several do, the last one in the list is used.
        /// </summary>
        private void ResetWidgets()
        {
            RotationWidgetHelper?.ResetRotationControls();
            OcclusalTranslationWidgetHelper.RemoveProstheticWidget();
            ImplantLengthManipulator?.AddRemoveLengthManipulatorWidget(CurrentTooth);
            ResetAnchorPinWidgets();
            ResetBoneLevelVisualisation();
            Scene scene = this.GetScene();
            foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
            {
                if (ipv.SceneSecondary.MouseRay.isValid == true)
                {
                    scene = ipv.SceneSecondary;
                }
            }
            ResetSleeveWidgets(scene);
        }
        /// <summary>
        /// Removes the rotation, length and diameter, occlusal and prosthetic translation, and
        /// sleeve widgets, skipping any helper that is null, then calls
        /// ManualSleeveEditControlWindowHide.
        /// </summary>
        private void RemoveWidgets()
        {
            RotationWidgetHelper?.RemoveRotationWidgets();
            ImplantLengthManipulator?.RemoveLengthAndDiameterManipulators();
            OcclusalTranslationWidgetHelper?.RemoveProstheticWidget();
            ProstheticTranslationWidgetHelper?.RemoveProstheticWidget();
            RemoveSleeveWidgets();
            ManualSleeveEditControlWindowHide();
        }

        #endregion
    }
}
