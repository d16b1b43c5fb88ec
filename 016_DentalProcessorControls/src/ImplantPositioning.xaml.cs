namespace DentalProcessorControls
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Management;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Forms;
    using System.Windows.Threading;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using DentalData.Config;
    using DentalData.ImplantPlanning;
    using DentalGUIHelper;
    using DentalHelperLib;
    using DentalProcessorControls.Utility;
    using DentalProcessors;
    using Keys = System.Windows.Forms.Keys;
    using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

    #endregion

    /// <summary>
    ///   Interaction logic for ImplantPositioning.xaml
    /// </summary>
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {
        #region Multiple Usage Methods

        #region ChangeFreeformSettingsToImplant

        private void PositionImplant_OnViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix,
            ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            var viewer = vobj.Viewer;

            PlanningImplant implant = vobj as PlanningImplant;
            if (m_processor == null || Scene == null || implant == null || ImplantPlanningHelper.IsImplant(implant) == false)
                return;
            ImplantPlanningHelper.ActivateDicomPreviewMode(m_processor.DicomObject);
            ChangedSomething = true;

            // FreeformObject Implant might be implantNotFromCurrentMainViewer. In that case we have to transform the relativeMatrix
            // into the panoramic viewer first, then into the main viewer projected via the dicom to it.
            var sourceIPV = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(vobj);
            // Starts as the raw relative matrix. It is replaced only when the move came from a
            // panoramic secondary view. Everything below (widgets, helper objects, length arrow)
            // uses this one matrix, so all of them move in primary-viewer space.
            Matrix4 transformationMatrixToPrimaryViewer = relativeMatrix;

            // Check if Implant was moved in a secondary viewer.
            if (sourceIPV != null)
            {
                // get the pirmary implant to freeform
                implant = sourceIPV.GetPrimary(implant) as PlanningImplant;

                // Check if the viewer is a panoramic viewer, because the relativeMatrix is determined by the viewer.
                // For the primary 3D Viewer the World space is the current world (global) coordinate system.
                // For the secondary Panoramic Viewer, the world coordinate system is a spoofed non cartesian
                // space which has to be 'de-spoofed' by using the PanoramaMapMesh.
                if (sourceIPV.IsPanoramic)
                {
                    // Panoramic world space is not cartesian, so the relative matrix cannot be
                    // applied directly. It is mapped through the panorama mesh of that view's
                    // DICOM object, using the primary implant resolved just above.
                    transformationMatrixToPrimaryViewer = PanoramaMapMesh.GetPanoramaTransformationMatrix(
                        sourceIPV.DicomObject, implant, relativeMatrix);
                }

                // The relative transformation matrix is applied to the implant
                implant.MatrixToWorld *= transformationMatrixToPrimaryViewer;
            }

            // The freeform delta is not applied to the widgets while a rotation or a
            // prosthetic-widget drag is in progress. Otherwise the dragged widget would also be
            // shifted by the movement it is itself producing.
            if (RotationWidgetHelper?.RotationOngoing != true && !ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing)
            {
                RotationWidgetHelper?.MoveWidgets(transformationMatrixToPrimaryViewer);

                if (ProstheticTranslationWidgetHelper.m_prostheticTranslationWidget != null)
                {
                    ProstheticTranslationWidgetHelper.m_prostheticTranslationWidget.MatrixToWorld *= transformationMatrixToPrimaryViewer;
                }
            }

            //Need the check to establish compatibility between tbase width feature and optimization after prosthetic re-design
            if (RotationWidgetHelper != null && RotationWidgetHelper.RotationOngoing == true && ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing == false)
            {
                // During a widget rotation the prosthetic translation widget is removed instead of
                // moved. Viewer_MouseUp adds it back once no prosthetic movement is ongoing.
                ProstheticTranslationWidgetHelper.RemoveProstheticWidget();
            }

            // Move the arrow widget of the implant length widget.
            ImplantLengthManipulator.MoveWidget(transformationMatrixToPrimaryViewer);

            // Used by the filter below. While an axial 2D rotation runs, emergence profile views
            // are not refocused on every move.
            bool axial2DWidgetRotationOngoing =
                RotationWidgetHelper != null && RotationWidgetHelper.RotationOngoing &&
                RotationWidgetHelper.currentRotationTooth.Value == DentalProcessors.Models.Interface.Services.ILibraryPartRotationHelper.RotationMode.Axial2D;

            // The source secondary view is excluded because it already shows the moved object.
            // ToList() takes a snapshot before the ForEach runs.
            ImplantPlanningHelper.OpenedImplantPlanningViews.Where(ipvToUpdate =>
                !(axial2DWidgetRotationOngoing && ipvToUpdate.ImplantPlanningViewType == ImplantPlanningViewType.EmergenceProfile) &&
                ipvToUpdate.IsImplantDependent && !ReferenceEquals(ipvToUpdate, sourceIPV)).ToList().ForEach(
                    ipvToUpdate =>
                    {
                        ipvToUpdate.UpdateImplantFocus();
                    });

            foreach (var helperObject in m_processor.Helping3DObjects)
            {
                // Helper objects follow the implant by the same relative matrix, so their offset
                // from it stays constant during the drag.
                helperObject.MatrixToWorld *= transformationMatrixToPrimaryViewer;
            }

            m_processor.UpdatePanoramaMappedImplantAndSuperstructureMeshes(implant);

            // update all preview implants in panoramic viewer
            if (CurrentTooth != null && ImplantPlanningHelper.HasSleeve(CurrentTooth))
            {
                foreach (var ipvPuan in ImplantPlanningHelper.OpenedImplantPlanningViews)
                {
                    if (!ipvPuan.IsPanoramic)
                        continue;

                    PanoramaMapMesh.UpdateTransformedMesh(ipvPuan.DicomObject, ipvPuan.GetSecondary(CurrentTooth[ToothPartType.Sleeve]), CurrentTooth[ToothPartType.Sleeve], false);
                    ipvPuan.SceneSecondary.EnforceDrawSoon();
                }
            }

            // Marks that the panorama-mapped meshes of all teeth must be rebuilt. This is done
            // once in Viewer_MouseUp, not on every move event.
            _dirtyMeshes = true;

            // Update the implant position/angulation infos
            ImplantPlanningHelper.UpdateImplantTextObject(implant, true);

            // Update the ImplantDirectionObjects
            ImplantPlanningHelper.UpdateImplantDirectionObjectsInAllSecondaryViews();

            // The implant was possibly moved away from other, already finished parts. This means collisions may be resolved.
            ImplantPositioningProcessor.RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection.TestForCollisionsInImplantPlanning, GetJaw());

            if (ApplicationSettings.ImplantPlanningDebugMode == true)
            {
                if (_axisOcclusalDebugArrow == null)
                {
                    // The debug arrow is created lazily, only once, and then reused on later
                    // moves.
                    _axisOcclusalDebugArrow = new ArrowObject(Scene, new LineSegment());
                    _axisOcclusalDebugArrow.SetColorDiffuseAndSpecular(Color.White);
                    _axisOcclusalDebugArrow.ColorAmbient = Color.White;
                    _axisOcclusalDebugArrow.IsAddedToViewer = true;
                    _axisOcclusalDebugArrow.Visible = true;
                }

                _axisOcclusalDebugArrow.Start = implant.GetCenter();
                // The arrow runs from the implant center 30 units along its up axis.
                _axisOcclusalDebugArrow.End = implant.GetCenter() + (30 * implant.AxisUp);
            }
        }

        private void ImplantToothpartUpdateFreeformSettings_OnMouseDownObject(
            ViewerMouseEventArgs argsMayBeNull)
        {
            if (m_processor == null || Scene == null || argsMayBeNull == null || argsMayBeNull.ViewerObject.FreeformingAllowed == false
                || argsMayBeNull.Button != MouseButtons.Left)
                return;

            if (_currentProcessorState != ImplantPositioningProcessorState.PositionImplant)
                return;

            var implant = argsMayBeNull.ViewerObject as PlanningImplant;
            if (!ImplantPlanningHelper.IsImplant(implant)) return;

            // The sign of the dot product between the click offset from the implant center and its
            // up axis tells which end was grabbed. A click above the center gives -1, a click
            // below gives +1, so rotation pivots about the opposite end.
            _rotationPointDirectionFactor =
                (argsMayBeNull.ObjectPartInfo.LocationGlobal - implant.GetCenter()).Dot(implant.AxisUp) > 0
                    ? -1.0
                    : 1.0;

            ImplantPlanningView ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(
                argsMayBeNull.ViewerObject);
            if (ipv != null)
                ipv.HideCursorIndicator = true;

            // Set before UpdateFreeformSettingsOfViewer so that the enter handler stops
            // recomputing the pivot end. Viewer_MouseUp clears it.
            _freeformingInProgress = true;
            UpdateFreeformSettingsOfViewer(ipv);
        }

        private void ImplantToothPartUpdateFreeformSettings_OnMouseEnterObject(
            ViewerMouseEventArgs argsMayBeNull)
        {
            if (m_processor == null || Scene == null || argsMayBeNull == null || argsMayBeNull.ViewerObject.FreeformingAllowed == false
                || argsMayBeNull.Button != MouseButtons.Left)
                return;

            if (_currentProcessorState != ImplantPositioningProcessorState.PositionImplant)
                return;

            PlanningImplant implant = argsMayBeNull.ViewerObject as PlanningImplant;
            if (!ImplantPlanningHelper.IsImplant(implant)) return;

            // No end change while a widget rotation runs, so the pivot stays fixed mid-rotation.
            if (RotationWidgetHelper.RotationOngoing)
                return;

            ImplantPlanningView ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(
                argsMayBeNull.ViewerObject);

            // Check which implant end is near the cursor.
            if (_freeformingInProgress == false)
                _rotationPointDirectionFactor =
                    (argsMayBeNull.ObjectPartInfo.LocationGlobal - implant.GetCenter()).Dot(implant.AxisUp) > 0
                        ? -1.0
                        : 1.0;

            if (ipv != null)
                ipv.HideCursorIndicator = true;

            _freeformingInProgress = true;
            UpdateFreeformSettingsOfViewer(ipv);
        }

        #endregion

        #region MouseHandling

        /// <summary>
        /// Gets called on mouse move over a viewer (i.e. not if a object under the cursor exists)
        /// </summary>
        public void Viewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (GetScene() == null)
                return;

            // With the right button held, the previews keep their current visibility. The
            // panoramic viewer may be rotating and the primary viewer is not redrawn.
            if (_activeImplantPreviews != null && (e.Button & MouseButtons.Right) == 0)
            {
                // While right mouse button is pressed the panoramic viewer can be rotated.
                // Therefore the preview must be visible as the primary viewer is not marked as dirty
                // (and will still be visible without the preview).

                foreach (var preview in _activeImplantPreviews.Values)
                    // This field is set false initially and must be true when the cursor moves over an eligible viewer object.
                    preview.Visible = _isMouseOnViewerObject;
            }

            // Reset after every plain move. Viewer_OnMouseMoveOverObject sets it true again when
            // the cursor is over an eligible object, so a stale true cannot keep previews shown.
            _isMouseOnViewerObject = false;
        }

        /// <summary>
        /// Gets called on mouse move over a viewer object.
        /// </summary>
        private void Viewer_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // Not scene, not interested (or nothing to handle). nothing to do.
            if (GetScene() == null || argsMayBeNull == null)
                return;

            // Stops further handlers for this event once this handler has taken it.
            argsMayBeNull.IgnoreFurtherEvents = true;
            Vec3 mouseHitsEligibleObjectLocation = argsMayBeNull.ObjectPartInfo.LocationGlobal;

            var planningView =
                ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);
            // Objects in secondary planning views are always eligible. In the primary viewer only
            // objects passing the clickability check are eligible. NaN marks a hit that is not
            // eligible.
            if (planningView == null && !isViewerObjectClickableForImplantPlacement(argsMayBeNull.ViewerObject, argsMayBeNull.ObjectPartInfo))
            {
                mouseHitsEligibleObjectLocation = Vec3.NaN;
            }

            // Hide the preview implant and abort if the cursor does not point to an eligible point in a viewer object.
            if (mouseHitsEligibleObjectLocation.isNaN_Or_Infinity)
            {
                if (_activeImplantPreviews != null)
                    foreach (var ipv in _activeImplantPreviews.Values)
                        ipv.Visible = false;

                _isMouseOnViewerObject = false;
                return;
            }

            _isMouseOnViewerObject = true;

            if (_activeImplantPreviews != null)
            {
                var updatedLocation = mouseHitsEligibleObjectLocation;
                if (planningView != null)
                    updatedLocation = planningView.GetPrimaryCoordinate(mouseHitsEligibleObjectLocation);
                UpdatePreviewLocation(updatedLocation);
            }
        }

        private void Viewer_MouseUp(object sender, MouseEventArgs e)
        {
            // Early abort
            if (e.Button != MouseButtons.Left || m_processor == null || Scene == null)
                return;

            if (radioButtonMoveAxis.IsChecked == true || radioButtonMoveXY.IsChecked == true ||
                radioButtonRotateEnds.IsChecked != false || radioButtonRotateAxis.IsChecked == true)
            {
                // Update the view
                foreach (var ipv in ImplantPlanningHelper.OpenedImplantPlanningViews)
                {
                    // Only the view whose viewer raised the mouse-up gets its manipulation hints
                    // and cursor indicator reset.
                    if (ReferenceEquals(sender as Viewer, ipv.SceneSecondary))
                    {
                        ipv.UpdateManipulationHintsAndOrientationPreview(ManipulationHintType.None);
                        ipv.HideCursorIndicator = false;
                    }
                }
            }

            m_processor.RemoveHelping3DObjects();

            if (_dirtyMeshes)
            {
                // if this list is adapted later, look for the additional place
                foreach (var tooth in currentToothComboBox.Items)
                {
                    // Combo box items may not be teeth, and only teeth that have an implant are
                    // rebuilt.
                    if (!(tooth is Tooth) || ImplantPlanningHelper.HasImplant(tooth as Tooth) == false) continue;
                    m_processor.UpdatePanoramaMappedImplantAndSuperstructureMeshes(GetImplantOfTooth(tooth as Tooth),
                        false);
                }

                _dirtyMeshes = false;
            }

            // freeforming is not in progress anymore.
            _freeformingInProgress = false;

            // Widgets are re-added after a prosthetic widget drag. The flag itself is cleared at
            // the end of this method, after the widget checks that depend on it.
            if (RotationWidgetHelper != null && ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing == true)
                AddImplantWidgets();

            // Re-adds the prosthetic widget if it was removed during a rotation and no prosthetic
            // drag is ongoing.
            if (_superstructureWidget && ProstheticTranslationWidgetHelper != null && ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing == false && ProstheticTranslationWidgetHelper.m_prostheticTranslationWidget == null)
            {
                var superstructureAndConfig = GetTopSuperstructureAndConfigBelowSupport();
                ProstheticTranslationWidgetHelper.AddProstheticWidget(superstructureAndConfig.Key, superstructureAndConfig.Value);
            }

            if (ProstheticTranslationWidgetHelper != null) ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing = false;
        }

        private void Viewer_MouseWheel(object sender, MouseEventArgs e)
        {
            bool isTypeChange = _currentProcessorState == ImplantPositioningProcessorState.SetNewImplant;
            if (RotationWidgetHelper != null && (RotationWidgetHelper.RotationOngoing || ProstheticTranslationWidgetHelper.prostheticWidgetMovementOngoing))
                return;

            // The wheel acts only in two cases. Either the new-implant state shows a visible
            // preview in this scene, or the mouse is over the current tooth's implant. Everything
            // else is ignored.
            if (!(isTypeChange && _activeImplantPreviews != null && _activeImplantPreviews.Count > 0 &&
                _activeImplantPreviews[GetScene()].Visible) &&
                (MouseOverImplant == null || MouseOverImplant.Tooth.ToothNumber != CurrentTooth.ToothNumber)) return;

            DateTime currentTime = DateTime.Now;
            // Compares ticks (100 ns units), so type switches closer together than the interval
            // are dropped. The timestamp is updated only when a switch succeeds.
            if (currentTime.Ticks - _lastMouseWheelImplantSwitch <= _mouseWheelImplantSwitchInterval) return;

            // An exact comparison: Shift combined with any other modifier matches neither branch.
            if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift)
            {
                if (SwitchToNextImplantType(e.Delta > 0))
                {
                    SolverenNotification.Show(
                        ConfigBase.Translation["ImplantPositioningProcessor.ImplantTypeChangedNotification.Message"] +
                        CurrentlySelectedImplantConfiguration.SelectedType,
                        "ImplantPositioningProcessor.ImplantTypeChangedNotification.Title", MessageBoxImage.Asterisk, true);

                    // Reopen the implant library popup window.
                    if (ApplicationSettingsProviderImplantPlanning.Instance.UseImplantSelectionDialogPopup)
                        UpdateCurrentToothEntryTypeSubtype(SelectedType, SelectedSubtype);

                    _lastMouseWheelImplantSwitch = DateTime.Now.Ticks;
                }
                else
                {
                    // The location is the preview in the new-implant state and the hovered implant
                    // otherwise, which matches the two cases let through above.
                    var location = isTypeChange ? _activeImplantPreviews[GetScene()].Location : MouseOverImplant.Location;
                    ForbiddenTypeSwitchAnimation(location, (DentalData.Scene)sender);
                }
            }
            else if (System.Windows.Forms.Control.ModifierKeys == Keys.Control)
            {
                if (SwitchToNextImplantSubtype(e.Delta > 0))
                {
                    SolverenNotification.Show(
                        ConfigBase.Translation["ImplantPositioningProcessor.ImplantSubtypeChangedNotification.Message"] +
                        CurrentlySelectedImplantConfiguration.SelectedSubtype,
                        "ImplantPositioningProcessor.ImplantSubtypeChangedNotification.Title", MessageBoxImage.Asterisk, true);

                    // Reopen the implant library popup window.
                    if (ApplicationSettingsProviderImplantPlanning.Instance.UseImplantSelectionDialogPopup)
                        UpdateCurrentToothEntrySubtype(SelectedSubtype);

                    _lastMouseWheelImplantSwitch = DateTime.Now.Ticks;
                }
                else
                {
                    var location = isTypeChange ? _activeImplantPreviews[GetScene()].Location : MouseOverImplant.Location;
                    ForbiddenTypeSwitchAnimation(location, (DentalData.Scene)sender);
                }
            }

            if (_changeTypeHourglass != null)
            {
                _changeTypeHourglass.Dispose();
                _changeTypeHourglass = null;
            }
        }

        #endregion

        #region Event Handling

        private void DicomDataSettings_DensityReferenceChanged(object sender, DensityReferenceChangedEventArgs args)
        {
            // Only a change to this one density reference affects the mesh visualization choices.
            if (m_processor == null || args.ChangedReference != DensityReferenceType.ABG_Silkolb) return;

            PopulateImplantMeshVisualizationComboBox();
        }

        #endregion
        #region ImplantAddition

        private void AddNewImplant_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            // The left button must be the only button pressed, so combined-button gestures do not
            // place an implant.
            if (argsMayBeNull == null || argsMayBeNull.ViewerObject == null || m_processor == null ||
                argsMayBeNull.Button != MouseButtons.Left || _currentProcessorState != ImplantPositioningProcessorState.SetNewImplant ||
                MouseHelper.IsMouseButtonPressedExclusively(MouseButtons.Left) == false || MenuSelectionImplant == null)
                return;

            // Don't use implants where the user has not selected any type/subtype combination.
            if (ApplicationSettingsProviderImplantPlanning.Instance.UseImplantSelectionDialogPopup &&
                (_implantLibraryViewPopup == null || !_implantLibraryViewPopup.HasTypeSubtypeSelection))
                return;

            // test if object is panoramic / cutTexture mesh
            var ipv = ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(argsMayBeNull.ViewerObject);
            if (ipv == null)
            {
                if (isViewerObjectClickableForImplantPlacement(argsMayBeNull.ViewerObject, argsMayBeNull.ObjectPartInfo))
                {
                    AddNewImplantToScene(argsMayBeNull.ObjectPartInfo.LocationGlobal);
                    Scene.Focus();
                }
            }
            else if (ipv != null && ReferenceEquals(ipv.CutTextureObject, argsMayBeNull.ObjectPartInfo.ViewerObject))
            {
                AddNewImplantToScene(
                    ipv.GetPrimaryCoordinate(argsMayBeNull.ObjectPartInfo.LocationGlobal));
                if (ipv.SceneSecondary != null) ipv.SceneSecondary.Focus();
                // check if widgets are supposed to be shown atm
                if (!ApplicationSettingsProviderImplantPlanning.Instance.DisableImplantPositioningWidgets && CurrentTooth != null && CurrentTooth[ToothPartType.Implant] != null)
                {
                    // Add view positioning Widgets again.
                    AddImplantWidgets();
                    ImplantLengthManipulator.AddRemoveLengthManipulatorWidget(CurrentTooth);
                }
            }
        }

        private bool isViewerObjectClickableForImplantPlacement(ViewerObject viewerObject, ObjectPartInfo partInfo)
        {
            // Add is called on the list returned by this property. Whether that changes shared
            // state depends on whether the property returns a new list each time.
            List<ViewerObject> teethAndJaw = ImplantPlanningHelper.CutTexturesInScenePrimary;
            teethAndJaw.Add(m_processor.DicomObject);
            if (viewerObject is ToothPart && ToothPartTypeCollection.MayReceiveClicksForPlacingImplants.Contains(((viewerObject as ToothPart).PartType)))
                teethAndJaw.Add(viewerObject);

            // only do stuff if the target object is the dicom mesh or a tooth mesh
            foreach (ViewerObject viewerObj in teethAndJaw)
                if (ReferenceEquals(viewerObj, partInfo.ViewerObject)) return true;

            return false;
        }
        #endregion
        #region View Events

        private void OnCloseImplantPlanningView(object sender, ImplantPlanningEventArgs e)
        {
            if (e.ipv != null)
            {
                AddRemoveProcessorEventsForScene(false, e.ipv.SceneSecondary);

                if (_activeImplantPreviews != null)
                {
                    // Remove all implant previews.
                    var preview = _activeImplantPreviews[e.ipv.SceneSecondary];
                    // The indexer throws if the scene has no preview entry. A null entry is
                    // skipped but still removed.
                    if (preview != null)
                        preview.Dispose();

                    _activeImplantPreviews.Remove(e.ipv.SceneSecondary);
                }
            }
        }

        #endregion

        private void Viewer_OnViewerKeyStateChange(object sender, KeyEventArgs e)
        {
            if (m_processor == null) return;

            if (e.KeyCode == Keys.ControlKey)
            {
                var viewer = sender as Viewer;
                // Freeform settings are refreshed only when exactly one object is being
                // freeformed.
                if (viewer == null || CurrentTooth == null || viewer.FreeformObjectsCurrentlyActive.Count != 1) return;

                var implant = viewer.FreeformObjectsCurrentlyActive[0] as PlanningImplant;
                if (implant == null) return;

                UpdateFreeformSettingsOfViewer(ImplantPlanningHelper.GetImplantPlanningViewOfSecondaryViewerObject(implant));
            }
        }

        private void ShowInactiveImplantsButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null) return;

            // show all implants, but don't change the selection
            m_processor.ChangeVisibilityOfImplantsAndAdditionalParts(true, true);
        }

        private void HideInactiveImplantsButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null) return;

            // hide all implants, but don't change the selection
            m_processor.ChangeVisibilityOfImplantsAndAdditionalParts(false, true);
        }

        private void ImplantPositioningProcessorControl_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            if (m_processor == null || !(e.Part is PlanningImplant)) return;

            UpdateInactiveImplantButtonsGridVisibility();
        }

        /// <summary>
        /// This methods gets called when the FocusedImplant in the ImplantPositioning utility class gets changed.
        /// </summary>
        private void ImplantPlanningHelper_FocusedImplantChangedEvent()
        {
            if (Processor == null || Scene == null ||
                ImplantPlanningHelper.FocusedImplant == null) return;
            SelectImplantTab();
            rbAbutments.IsChecked = false;
            rbTitanBase.IsChecked = false;
            CurrentTooth = (ImplantPlanningHelper.FocusedImplant as ToothPart)?.Tooth;

            // Change current tooth selection only once to avoid stack overflow.
            if (SelectedToothFromComboBox != CurrentTooth)
            {
                SelectedToothFromComboBox = CurrentTooth;
                if (RotationWidgetHelper != null && ImplantLengthManipulator != null && CurrentTooth[ToothPartType.Implant] == null) // no implant present -> remove widgets
                {
                    RotationWidgetHelper.RemoveRotationWidgets();
                    ImplantLengthManipulator.RemoveLengthManipulators(null);
                    // Returns before the widget step when the tooth has no implant, so widgets are
                    // never added for it.
                    return;
                }

                if (!ApplicationSettingsProviderImplantPlanning.Instance.DisableImplantPositioningWidgets && CurrentTooth != null &&
                    !IsRejecting)
                {
                    if (RotationWidgetHelper != null)
                        AddImplantWidgets();
                    if (ImplantLengthManipulator != null)
                        ImplantLengthManipulator.AddRemoveLengthManipulatorWidget(CurrentTooth);
                }
            }
        }

        #endregion

        private void ChangeImplantType_Click(object sender, RoutedEventArgs e)
        {
            // If the window was open close it because it does not update when the changed Jaw.
            var toolWindow = (System.Windows.Application.Current.MainWindow as DentalCADWindow).IsToolWindowOpen(typeof(ChangeImplantTypeControl), true);
            // The tool window does not follow jaw changes, so the button toggles it: if it is open
            // it is closed and nothing else happens.
            if (toolWindow != null)
            {
                // Close the change type window and abort.
                (System.Windows.Application.Current.MainWindow as DentalCADWindow).CloseToolWindow(typeof(ChangeImplantTypeControl));
                return;
            }

            // Open the change type window and set the right tooth.
            var toolWindowNew = (System.Windows.Application.Current.MainWindow as DentalCADWindow).OpenToolWindow(
                new ChangeImplantTypeControl(GetJaw(), GetScene(), ImplantPlanningHelper.TeethOfJawThatIsCurrentlyPlannedOn));
            var changeImplantTypeControl = toolWindowNew.Control as ChangeImplantTypeControl;
            if (changeImplantTypeControl != null)
                changeImplantTypeControl.CurrentTooth = CurrentTooth;
        }

        private void ForceProcessorShutdown(bool acceptChanges)
        {
            // Set before closing so that user-control events fired during shutdown are ignored.
            _suppressUserControlEvents = true;
            // Close window
            if (IsInsideWizard)
            {
                ((DentalCADWindow)DentalCADWindow).AbortWizard(acceptChanges, true);
            }
            else
            {
                ((DentalCADWindow)DentalCADWindow).CloseProcessorWindow(typeof(ImplantPositioningProcessorControl), acceptChanges);
            }
        }

        private void ImplantPositioningProcessorControl_OnImplantTypeChanged(object sender, Tooth t)
        {
            // Teeth that are new or have no implant left need the tooth list, caches and undo
            // state rebuilt. Other teeth skip straight to the list refresh.
            if (!SelectableTeeth.Contains(t) || t.ImplantType == ImplantType.None)
            {
                // Für new Teeth haben wir ggf kein Element in SelectableTeeth, deswegen übernehmen wir ihn dort auch noch rein.
                // It's not alright to do m_processor.Teeth.Add(t) and m_processor.ApplicableTeethFlushCache();
                //  because for some unknown reasons the ApplicibibleTeethFlush.. keeps returning the old Dictionary
                //  and not the new one in which we added one.
                if (!m_processor.Teeth.Contains(t))
                {
                    // The property is assigned again instead of relying only on Add on the
                    // returned collection. The existing comment notes that flushing the cache
                    // alone kept the old dictionary.
                    var newTeeth = m_processor.Teeth;
                    newTeeth.Add(t);
                    m_processor.Teeth = newTeeth;
                }
                m_processor.ApplicableTeethFlushCache();
                ImplantPlanningHelper.TeethThatMayBeFocused = m_processor.ApplicableTeeth;

                SelectImplantTab();
                rbAbutments.IsChecked = false;
                rbTitanBase.IsChecked = false;

                PopulateCurrentToothComboBox();

                // Once no applicable teeth remain, the processor is closed with changes accepted.
                if (m_processor.ApplicableTeeth.Count == 0)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessorControls.ImplantPositioningProcessor.ChangeImplantTypeControl.DeletedAllImplants"],
                        ConfigBase.Translation["DentalProcessorControls.ImplantPositioningProcessor.ChangeImplantTypeControl.DeletedAllImplants.Title"]);

                    ForceProcessorShutdown(true);
                    return;
                }

                if (m_processor.m_UndoRedoControlInformations.ContainsKey(t) == true)
                {
                    m_processor.ReinitializeUndoRedoControlInformationOfTooth(t);
                }
                else
                {
                    m_processor.InitializeUndoRedoControlInformation(t);
                }

                // Check if the current tooth was one in which the implant was removed.
                if (CurrentTooth == t && t.ImplantType == ImplantType.None && SelectableTeeth.Count > 0)
                {
                    SelectToothToWorkOn();
                }
            }

            if (ApplicationSettingsProviderImplantPlanning.Instance.UseImplantSelectionDialogPopup)
            {
                // Update the entry selections in the popup list.
                var toothEntry =
                ToothEntries.FirstOrDefault(e => e.Tooth == t);
                if (toothEntry != null)
                {
                    // Remove the tooth if no longer selectable
                    if (t.ImplantType == ImplantType.None)
                    {
                        ToothEntries.Remove(toothEntry);
                    }
                    else
                    {
                        // Change the entry colors by creating a new object and replacing the old one.
                        ToothEntries[ToothEntries.IndexOf(toothEntry)] = new ImplantPlanning.ImplantPositioningProcessorControlToothEntry(t);
                    }
                }
                else if (t.ImplantType != ImplantType.None) // Implant added
                {
                    // The count of entries with a lower tooth number is the insertion index, so
                    // the list stays sorted by number. For example, with teeth 11, 12 and 21
                    // present, inserting 14 gives index 2.
                    int selectableTeethBeforeNewTooth =
                       ToothEntries.Where(e => t.ToothNumber > e.Tooth.ToothNumber).Count();
                    ToothEntries.Insert(selectableTeethBeforeNewTooth, new ImplantPlanning.ImplantPositioningProcessorControlToothEntry(t));
                }
                RaisePropertyChanged("ToothEntries");
            }

            // The widgets are removed when the current tooth has lost its implant, and are not
            // re-added here.
            if (CurrentTooth[ToothPartType.Implant] == null)
            {
                RotationWidgetHelper.RemoveRotationWidgets();
                ImplantLengthManipulator.RemoveLengthManipulators(null);
            }

            SelectImplantTab();
            rbAbutments.IsChecked = false;
            rbTitanBase.IsChecked = false;
            UpdateProcessorState();
            AdjustAbutmentAndInterfaceSelection();
            AdjustSelectionAndPreviewToCurrentState();
            // The tab switches are needed for the lists to be populated and must stay in this
            // order, ending on the implant tab.
            SwitchToAbutments();  // Change tab so lists will be populated
            PopulateAbutmentEntries();
            SwitchToTitanBases();  // Change tab so lists will be populated
            PopulateTitanBaseEntries();
            SwitchToImplants();  // re-change tab to default
        }
    }
}
