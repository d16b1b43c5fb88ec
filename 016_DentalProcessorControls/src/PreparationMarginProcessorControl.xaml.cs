/*
 * Manages tooth preparation-margin editing in the viewer. It picks the tab the control opens in
 * (detection or drawing/correction) and handles the mouse in the detection tab, where users add,
 * move and remove detector points with sphere-marker previews. In the drawing tab it moves a clip
 * plane or peeks through the model so the margin stays visible, and it also aims the camera at the
 * margin and checks the preparation against the other teeth. Hover, press and release share state:
 * `part_OnMouseMoveOverObject` stores the snapped point in `_pointSnapped`, the mouse-down handler
 * uses that point to remove or start moving a detector point, and the mouse-up handler re-adds it
 * when `_PointShouldBeReplaced` is set. These handlers therefore depend on the order move, down,
 * up.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Color = System.Drawing.Color;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

using static DentalConfig.ErrorReporting;

namespace DentalProcessorControls
{
public partial class PreparationMarginProcessorControl : IProcessorControl
{
	/// <summary>
	/// Returns true to open the drawing/correction tab and false for the detection tab. The checks
	/// run in priority order and the first one that decides wins. For example, with the
	/// remember-tab setting on and `_PreparationMarginLastUsedDetector` stored as true, the method
	/// returns false before the force-draw or default-tab settings are read.
	/// </summary>
	public virtual bool NeedToStartupInDrawTab(Type processorType, bool isDigitalImpression, bool isInlay, bool isVeneer)
    {
        // An imported AI margin opens the draw tab only when all of these hold: a margin exists,
        // the used flag is true, the margin is recognised as imported, a closed draw interface
        // exists and the setting allows it.
        if (PreparationMargin != null && dtj.ImportedMarginFromAIWasUsed == true)
            if (PreparationMarginIsImportedMarginFromAI(PreparationMargin))
                if (DrawInterfaceFreeClosed != null)
                    if (DentalData.Config.ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIAsSplineAlsoAsDetectButSwitchToCorrectByDefault)
                        return true;

        // Wenn die Option aktiv ist, immer zuerst im Detektierenreiter starten, wenn es die Aufgabe/Tooth ist, die seit
        // dem Start der Anwendung erstmals bearbeitet wird und der importierte AI-Rand als ersetzter Rand angezeigt wird.
        if (DentalData.Config.ApplicationSettings.PreparationMarginImportedMarginAlwaysInDetectTab)
            if (CurrentTooth != null)
                if (dtj.GetImportedMarginPart() != null)
                    if (!_GeneratedToothPartOrFreeDrawWasExistingBeforeInitialization)
                        return false;
        // Wenn der altere Draw Spline noch existiert, aber der PreparationMargin weg ist, dann einfach den
        // Draw Spline Tab zeigen.
        if (DrawInterfaceFreeClosed != null)
            if (PreparationMargin == null)
                return true;

        // Wenn dieser Preparationmarginprocessor fur einen Waxup bottom margin ist, immer in Zeichnen-Tab starten.
        if (processorType == typeof(WaxupBottomMarginProcessor))
            return true;

        // The stored nullable flag tells whether the detector was used last, so its negation
        // selects the tab; when it is null, the settings below decide.
        if (DentalData.Config.ApplicationSettings.PreparationMarginRememberTab)
            if (_PreparationMarginLastUsedDetector != null)
                return !(bool)_PreparationMarginLastUsedDetector;
        if (DentalData.Config.ApplicationSettings.PreparationMarginDetectorForceShowDrawPanel == true)
            return true;
        // Default-tab values 2 and 3 both lead to the draw tab; any other value falls through to
        // the later checks.
        if (DentalData.Config.ApplicationSettings.PreparationMarginDefaultTab == 2 || DentalData.Config.ApplicationSettings.PreparationMarginDefaultTab == 3)
            return true;
        if (isVeneer)
            if (DentalData.Config.ApplicationSettings.PreparationMarginDefaultToDrawTabForVeneers)
                return true;
        // Veneers were handled above, so this block only routes inlays (draw tab unless their
        // detect override is set) and other restorations (draw tab when the digital-impression
        // setting is on).
        if (isDigitalImpression || DentalData.Config.ApplicationSettings.ModelCreatorMode)
        {
            if (isInlay)
                if (!(DentalData.Config.ApplicationSettings.PreparationMarginDefaultTabDetectForInlaysEvenInDigitalImpressionScans))
                    return true;
            if (!(isVeneer || isInlay))
                if (DentalData.Config.ApplicationSettings.PreparationMarginDefaultToDrawTabForDigitalImpressionScans)
                    return true;
        }
        return false; // Otherwise show detection by default.
    }

	/// <summary>
	/// Maps the toggle buttons to an index: 0 for detect, 1 for correct/draw, and -1 when neither
	/// is checked. A null `IsChecked` counts as unchecked, and detect wins if both are checked.
	/// </summary>
	public int ActiveTab
    {
        get
        {
            if (btnDetect.IsChecked ?? false)
                return 0;
            else if (btnCorrectDraw.IsChecked ?? false)
                return 1;
            else
                return -1;
        }
    }

	/// <summary>
	/// Finishes a point move begun on mouse-down. If the press removed a snapped point and the
	/// release happens at exactly the same pixel, a point is added again at the stored 3D click
	/// location. When the pixel differs, nothing is re-added and `_PointShouldBeReplaced` stays set
	/// until the next left press clears it.
	/// </summary>
	void PreparationMarginProcessorControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (_PointShouldBeReplaced)
            {
                if (_LastClickedLocation2D == e.Location)
                {
                    RetVal ret;
                    if (detector != null)
                    {
                        if (btnDetect.IsChecked ?? false)
                        {
                            double maxError;
                            double refInnenwinkelDeg;
                            GetMarginDetectorMouseClickGuessParameters(out maxError, out refInnenwinkelDeg);
                            Vertex vertex = new Vertex();
                            // The hover preview calls this with true as the last argument; here
                            // false is passed and the UI is then refreshed from the detector's
                            // added vertices.
                            ret = detector.AddPointByUser(_LastClickedLocation3D, maxError, refInnenwinkelDeg, true, ref vertex, false);
                            UpdateUIAfterPreprationMarginChange(detector.AddedVertices);
                            if (ret == RetVal.NoError)
                            {
                                // The start button and status text change only after a successful
                                // add; `Button_Status` below still runs whatever `AddPointByUser`
                                // returned.
                                startButton.IsEnabled = ReadyToStart;
                                statusTextBlock.Text = DentalConfig.ConfigBase.Translation["PreparationMarginProcessor.pressStart"];
                            }
                            Button_Status();
                            if (ret == RetVal.NoError && startButton.IsEnabled)
                            {
                                // The first successful add always auto-starts detection and clears
                                // `m_firstRun`. After that, adds start detection only when the
                                // auto-start setting is on.
                                if (m_firstRun || DentalData.Config.ApplicationSettings.PreparationMarginDetectorAutoStart)
                                {
                                    if (startButton.IsEnabled)
                                    {
                                        m_firstRun = false;
                                        StartDetectorASAP();
                                    }
                                }                                
                            }                            
                            _PointShouldBeReplaced = false;
                        }
                    }
                }
            }
            // Runs on every release: it clears the ray displacement that mouse-down may have set
            // and drops the snapped point, so the next hover computes it again.
            if (GetScene() != null)
            {
                GetScene().AdditionalMouseOrTouchRayDisplacement = Vec3.Zero;
                _pointSnapped = null;
            }
        }

	/// <summary>
	/// Handles presses in the detection tab while add-point mode is on. Shift+left deletes the
	/// snapped point. A plain left press removes the snapped point and marks it for re-adding on
	/// release, which makes a drag a move. A right press while a move is pending deletes the point,
	/// or the control point under the cursor, and cancels the move. Exceptions are passed to
	/// `HandleException` and shown in a message box.
	/// </summary>
	void PreparationMarginProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (dtj == null)
                return;
            Scene scene = GetScene();
            if (argsMayBeNull == null)
                return;
            // A left press starts a new gesture and resets every per-click flag. A right press
            // leaves `_PointShouldBeReplaced` as it is, so the right-button branch below can still
            // see a pending move.
            if (argsMayBeNull.Button == MouseButtons.Left || scene == null)
                {
                    _detectorClickPointIgnoreNextLeftMouseUp = false;
                    _PointRemovedOnDown = false;
                    _PointShouldBeReplaced = false;
                    _MarginAndTabUnchanged = false;
                }
            if (argsMayBeNull.IgnoreFurtherEvents == true)
                return;
            // Here a null `IsChecked` counts as checked, so only an explicitly unchecked detect
            // button stops the handler.
            if (!(btnDetect.IsChecked ?? true))
                return;
            if (!(addPoint.IsChecked ?? false))
                return;

            try
            {
                // For a single touch with the left button, a hover event is built first, with the
                // pressed button masked out. This fills `_pointSnapped` and the marker as if the
                // cursor had moved there before the press.
                if (detector != null)
                    if (scene.TouchScreenFingersOnScreenCountRightNow == 1 && argsMayBeNull.Button == MouseButtons.Left)
                    {
                        part_OnMouseMoveOverObject(new ViewerMouseEventArgs(argsMayBeNull.ObjectPartInfo, new MouseEventArgs(Control.MouseButtons & ~argsMayBeNull.Button, 0, argsMayBeNull.X, argsMayBeNull.Y, 0)));
                    }
                if (detector != null)
                {
                    if ((Control.ModifierKeys & Keys.Shift) != 0 && argsMayBeNull.Button == MouseButtons.Left)
                    {
                        _PointRemovedOnDown = true;
                        if (_pointSnapped != null)
                        {
                            // 0.01 is the tolerance passed for matching the snapped point to a
                            // detector point.
                            RemoveDetectorPoint(_pointSnapped.Value, 0.01);
                            UpdateUIAfterPreprationMarginChange(detector.AddedVertices);
                        }
                        _pointSnapped = null;
                    } else if (argsMayBeNull.Button == MouseButtons.Left)
                    {
                        part_OnMouseMoveOverObject(argsMayBeNull);
                        if (_pointSnapped != null)
                        {
                            // The removal result decides whether a move is pending: only a point
                            // that was actually removed is re-added on release.
                            _PointShouldBeReplaced = RemoveDetectorPoint(_pointSnapped.Value, 0.01);

                            if (_PointShouldBeReplaced == true)
                            {
                                // Only do this if the click was actually nearby the point, and not just at validation test by user.                        
                                Vec3 pointOld = _pointSnapped.Value;
                                // Runs only when the touch widget has a positive world size at the
                                // old point and the left button is held. It stores the offset from
                                // the mouse ray to the grabbed point, so later rays are shifted
                                // onto it. The offset is set only while the displacement is still
                                // zero, and it is cleared on release and on hover with no button
                                // pressed.
                                if (scene.GetTouchScreenWidgetModeWorldSize(pointOld) > 0)
                                    if (addPoint.IsChecked == true && (Control.MouseButtons & MouseButtons.Left) != 0)
                                    {
                                        if (scene.AdditionalMouseOrTouchRayDisplacement.isZeroVector)
                                            scene.AdditionalMouseOrTouchRayDisplacement = pointOld - scene.MouseRay.GetNearestPoint(pointOld);
                                    }
                            }

                            UpdateUIAfterPreprationMarginChange(detector.AddedVertices);
                            // Both positions are kept for the mouse-up handler: the 2D pixel to
                            // detect a drag, the 3D location to re-add the point.
                            _LastClickedLocation2D = argsMayBeNull.Location;
                            _LastClickedLocation3D = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            // If the removal failed, the press is recorded as a removal and no
                            // move is pending.
                            _PointRemovedOnDown = !_PointShouldBeReplaced;
                        }
                        _pointSnapped = null;
                    }else if (_PointShouldBeReplaced && argsMayBeNull.Button == MouseButtons.Right)
                    {
                        // With nothing snapped, the control point under the cursor is removed
                        // instead of a detector point.
                        if (!_pointSnapped.HasValue)
                        {                           
                            RemoveControlPointUnderCursor();
                        }
                        else
                        {
                             RemoveDetectorPoint(_pointSnapped.Value, 0.01);
                        }
                        // Sets the flag to ignore the next left release and clears
                        // `_PointShouldBeReplaced`, so the pending move is dropped instead of
                        // being re-added on release.
                        _detectorClickPointIgnoreNextLeftMouseUp = true;
                        _pointSnapped = null;
                        UpdateUIAfterPreprationMarginChange(detector.AddedVertices);
                        _PointShouldBeReplaced = false;
                        _PointRemovedOnDown = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
                SolverenMessageBox.Show("Error: " + ex);
            }
        }

	/// <summary>
    /// Hide neighbors only if this does not hide our margin or boxes around where we want to click...
    /// </summary>
    private ObjectPartInfo GetCorrectPartIfNothingElseUnderMousePartInTheRay(ObjectPartInfo objPart)
    {
        if (dtj == null)
            return null;
        if (GetScene() == null)
            return null;
        if (objPart == null)
            return null;

        // Starts from the given part and walks the ray hits. A hit on `MarkerPart` replaces the
        // result and the scan goes on, while the first native triangle-mesh collider replaces it
        // and stops the scan. The input part is returned when the cast yields null. Null is
        // returned if `dtj`, the scene or the input part is missing.
        ObjectPartInfo objpartReturn = objPart;
        var objects = GetScene().castRay(GetScene().MouseRay, false, false, true, double.MinValue, double.MaxValue);
        if (objects != null)
        {
            foreach (var objPart2 in objects)
            {
                if (objPart2.obj != null)
                {
                    if (objPart2.obj == MarkerPart)
                        objpartReturn = objPart2;
                    else if (objPart2.obj.IsMouseCollider == MouseColliderState.NativeTriangleMesh)
                    {
                        objpartReturn = objPart2;
                        break;
                    }
                }
            }
        }
        return objpartReturn;
    }

	/// <summary>
	/// Positions the camera for the margin. It picks objects to center and zoom on, and may rotate
	/// the view, either looking down the insertion axis or, when the from-top setting is off, at an
	/// oblique angle to the margin axis. It then re-centers or zooms. With view animation on, the
	/// change is wrapped in `AnimateFrom` and `AnimateTo`.
	/// </summary>
	public virtual void SetDefaultView()
    {
        if (DentalData.Config.ApplicationSettings.ViewerAnimateViewChanges)
            GetScene().AnimateFrom();
        bool cameraChanged = false;
        ViewerObject objectToZoom = this.Part;
        ViewerObject objectToCenter = null;
        // The center target is the margin, else the imported margin part. The zoom target is the
        // whole part unless zoom-to-preparation is on and a center target exists.
        if (PreparationMargin != null)
            objectToCenter = PreparationMargin;
        else if (dtj.GetImportedMarginPart() != null)
            objectToCenter = dtj.GetImportedMarginPart();
        if (DentalData.Config.ApplicationSettings.PreparationMarginZoomToPreparation)
            if (objectToCenter != null)
                objectToZoom = objectToCenter; // Only using margin or full tooth.

        if (DentalData.Config.ApplicationSettings.PreparationMarginSetViewFromTop)
        {
            // Falls back to the occlusal segmentation axis when the insertion axis is NaN,
            // infinite or zero. If both axes are unusable, the view is not rotated.
            Vec3 axis = dtj.GetAxisInsertionForTooth(CurrentTooth);
            if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                axis = CurrentTooth.AxisOcclusalForSegmentation;
            if ( !(axis.isNaN_Or_Infinity || axis.isZeroVector))
            {
                // `dotInside` is positive when the view direction points along the negative axis.
                // The view is rotated whenever auto-accept is off, and also when it is on but
                // `dotInside` is negative. So with auto-accept on and the camera already on the
                // right side, the view is kept.
                double dotInside = -axis.Dot(Part.Viewer.ViewDirection);
                // A null `_autoAcceptImportedMargin` falls back to whether the wizard-mode setting
                // equals 2. For example, null with the setting at 2 gives true.
                if (!_autoAcceptImportedMargin.GetValueOrDefault(DentalData.Config.ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2) || dotInside < 0)
                {
                    Matrix4 mat = Matrix4.RotationWithPreferredAxis(Part.Viewer.ViewDirection, -axis, Part.Viewer.ViewAxisRight);
                    GetScene().SetViewAxes(Vec3.Zero, mat.MultDirMatrix(Part.Viewer.ViewAxisUp), mat.MultDirMatrix(Part.Viewer.ViewDirection));
                    cameraChanged = true;
                } 
            }
        }
        else if (!PreparationMarginAxis.isNaN_Or_Infinity && !PreparationMarginAxis.isZeroVector)
        {
            // Rotates when the view is too flat (`dotInside` below 0.2), or almost straight along
            // the axis (above 0.95) without auto-accept, or when `dotRight` is negative. For
            // example, `dotInside` 0.97 with auto-accept off rotates, but with auto-accept on it
            // keeps the view unless `dotRight` is below zero.
            double dotInside = -PreparationMarginAxis.Dot(Part.Viewer.ViewDirection);
            double dotRight = PreparationMarginAxis.Cross(Part.Viewer.ViewAxisRight).Dot(Part.Viewer.ViewDirection);
            if (dotInside < 0.2 || (dotInside > 0.95 && !_autoAcceptImportedMargin.GetValueOrDefault(DentalData.Config.ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2)) || (dotRight < 0))
            {
                // Two steps: first align the view direction with the negative margin axis, keeping
                // the right axis where possible, then tilt about the right axis by π/4 (45°) to
                // get an oblique view.
                Matrix4 mat = Matrix4.RotationWithPreferredAxis(Part.Viewer.ViewDirection, -PreparationMarginAxis, Part.Viewer.ViewAxisRight);
                Matrix4 matfixedAngle = Matrix4.Rotation(Part.Viewer.ViewAxisRight, Math.PI / 4);
                Part.Viewer.SetViewAxes(Vec3.Zero, mat.MultDirMatrix(Part.Viewer.ViewAxisUp), mat.MultDirMatrix(Part.Viewer.ViewDirection));
                Part.Viewer.SetViewAxes(Vec3.Zero, matfixedAngle.MultDirMatrix(Part.Viewer.ViewAxisUp), matfixedAngle.MultDirMatrix(Part.Viewer.ViewDirection));
                cameraChanged = true;
            }
        }
        // With auto-accept and a center target, the view is only re-centered, not zoomed.
        // Otherwise it zooms only when the camera changed: to the whole scene if there is no zoom
        // object or its box is empty.
        if (_autoAcceptImportedMargin.GetValueOrDefault(DentalData.Config.ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2) && objectToCenter != null)
        {
            GetScene().SetViewCenter(objectToCenter.GetCenter());
        }
        else if (cameraChanged)
        {
            if (objectToZoom == null || objectToZoom.BoundingBox.IsEmpty)
                GetScene().ZoomToFullScene();
            else
                GetScene().ZoomToScene(objectToZoom.BoundingBox);
        }
        if (DentalData.Config.ApplicationSettings.ViewerAnimateViewChanges)
            GetScene().AnimateTo(DentalData.Config.ApplicationSettings.AnimateViewTransitionDuration, true);
    }

	/// <summary>
	/// After an undo or redo succeeds, the button states are refreshed so they match the restored
	/// spline.
	/// </summary>
	void m_UndoRedoControlInformationForFreeDrawOpen_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
    {
        Button_Status();
    }

	void m_UndoRedoControlInformationForFreeDrawClosed_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
    {
        Button_Status();
    }

	/// <summary>
	/// Besides refreshing the buttons, this notifies bindings of the repair state. It resets the
	/// repair button when `dtj`, its repair edit object and `MarkerPart` all exist and the stored
	/// pre-edit backup id is not below the current one.
	/// </summary>
	void m_UndoRedoControlInformationForRepairObject_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
    {
        Button_Status();
        RaisePropertyChanged(nameof(PreparationMarginRepairIsMeshEditMode));
        RaisePropertyChanged(nameof(PreparationMarginRepairIsReady));
        if (this.dtj != null)
            if (this.dtj.m_RepairEditObject != null)
            if (this.MarkerPart != null)
                if (this.dtj.m_RepairEditObject.repairspline_backup_id_before_edit >= this.dtj.m_RepairEditObject.Backup_FindBackupID()) // Don't use "==" as the merge spline can have been removed if the merge edit was canceled.
            {
                    ResetRepairButtonImplementation();
            }
    }

	void m_UndoRedoControlInformationForFreeDrawOpen_OnUndoRedoActionFailedEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
    {
    }

	void m_Viewer_MouseMove(object sender, MouseEventArgs e)
    {
        if (this == null)
            return;
        Scene scene = GetScene();
        if (scene == null)
            return;
        // Once the cursor is over no object at all, the neighbor hiding and the current clip plane
        // set during hover are turned off.
        if (scene.ObjectsUnderCursorCount == 0)
        {
            HideNeighbors_DisableCurrenctClipPlane();
        }
    }

	/// <summary>
	/// The union of the oriented boxes of the margin, the closed draw interface and the open draw
	/// interface. It is empty when none of them exist, which callers check with `IsEmpty`.
	/// </summary>
	OBox3 CurrentPreparationBox
    {
        get
        {
            OBox3 p = OBox3.EmptyBox;
            if (PreparationMargin != null)
                p.ExtendBy(PreparationMargin.BoundingBoxO, true);
            if (DrawInterfaceFreeClosed != null)
                p.ExtendBy(DrawInterfaceFreeClosed.BoundingBoxO, true);
            if (m_DrawInterfaceFree != null)
                p.ExtendBy(m_DrawInterfaceFree.BoundingBoxO, true);
            return p;
        }
    }

	/// <summary>
	/// Gives the pick radius for hitting a detector point: the remove range when remove mode is
	/// checked, else the move range, scaled by `ControlPointSizeFactor`. When the touch widget is
	/// active (bit 0 of the mode set, positive pixel size), the result is at least the widget's
	/// world size at `basePos`. For example, range 0.3 and factor 2 give 0.6, and a widget size of
	/// 0.8 raises it to 0.8. It returns 0 when `dtj`, the scene or the detector is missing, or when
	/// detect is unchecked.
	/// </summary>
	private double GetRemovePointByUserDistanceRange(Vec3 basePos)
    {
        if (dtj == null)
            return 0;
        Scene scene = GetScene();
        if (scene == null)
            return 0;        
        if (detector == null || !(btnDetect.IsChecked ?? true))
            return 0;

        double Threshold = removePoint.IsChecked == true ? DentalData.Config.ApplicationSettings.PreparationMarginControlPointRemovePointByUserDistanceRange : DentalData.Config.ApplicationSettings.PreparationMarginControlPointMovePointByUserDistanceRange;
        Threshold *= ControlPointSizeFactor;

        if (scene.TouchScreenWidgetModeEnabledNow && (scene.TouchScreenWidgetMode & 1) != 0 && scene.TouchScreenWidgetModePixelSize > 0.0f)
            Threshold = Math.Max(Threshold, scene.GetTouchScreenWidgetModeWorldSize(basePos));

        return Threshold;
    }

	/// <summary>
	/// Hover handler, run only for the control's own tooth part. Every call first clears
	/// `_pointSnapped` and disposes the previous marker. In the detection tab it shows what a press
	/// would do: an orange marker on an existing point that would be grabbed, a green preview of a
	/// new point, or a red marker on a point that would be removed. In the drawing tab it peeks
	/// through the model or moves a clip plane.
	/// </summary>
	void part_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
    {
        _pointSnapped = null;
        if (dtj == null)
            return;
        if (argsMayBeNull == null || argsMayBeNull.ViewerObject == null || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity)
            return;
        ToothPart part = this.Part;
        if (part == null || part != argsMayBeNull.ViewerObject)
            return;
        Scene scene = GetScene();
        if (scene == null)
            return;

        // No matter what happens later, always remove any added sphere marker...
        if (m_AddPointSphereMarker != null)
        {
            m_AddPointSphereMarker.Dispose();
            m_AddPointSphereMarker = null;
        }

        if (btnDetect.IsChecked ?? false)
        {
            // The ray displacement is cleared whenever no button is held, so it lasts only while
            // dragging.
            if (Control.MouseButtons == 0)
                scene.AdditionalMouseOrTouchRayDisplacement = Vec3.Zero;
            if (detector != null)
            {
                if (_PointShouldBeReplaced || addPoint.IsChecked == true)
                {
                    ObjectPartInfo objPart = argsMayBeNull.ObjectPartInfo;
                    var vertexToRemove = detector.RemovePointByUser(objPart.LocationGlobal, GetRemovePointByUserDistanceRange(objPart.LocationGlobal), true);
                    if (!vertexToRemove.IsNull)
                    {
                        // Vertex positions are local to the part, so they go through
                        // `MatrixToWorld`. The marker is lifted 0.01 along the normal, and its
                        // radius scales with `ControlPointSizeFactor`.
                        Vec3 point = part.MatrixToWorld * vertexToRemove.Position;
                        _pointSnapped = point;
                        m_AddPointSphereMarker = GetScene().AddSphereMarker(point + vertexToRemove.Normal * 0.01, 0.015 * ControlPointSizeFactor, Color.Orange);
                    }
                    else
                    {
                        double maxError;
                        double refInnenwinkelDeg;
                        GetMarginDetectorMouseClickGuessParameters(out maxError, out refInnenwinkelDeg);
                        Vertex vertex = new Vertex();
                        // The last argument true makes this a preview: only the resulting vertex
                        // is used, to place the marker. The marker is orange if a move is pending,
                        // green otherwise.
                        if (detector.AddPointByUser(objPart.LocationGlobal, maxError, refInnenwinkelDeg, true, ref vertex, true) == RetVal.NoError)
                        {
                            if (!vertex.IsNull)
                                m_AddPointSphereMarker = GetScene().AddSphereMarker(part.MatrixToWorld * vertex.Position, 0.01 * ControlPointSizeFactor, _PointShouldBeReplaced ? Color.Orange : Color.LightGreen);
                        }
                    }
                    if (m_AddPointSphereMarker != null)
                    {
                        // The marker is flagged as a control point only while the left button is
                        // held.
                        if ((Control.MouseButtons & MouseButtons.Left) != 0)
                            m_AddPointSphereMarker.IsControlPoint = 1;
                        else
                            m_AddPointSphereMarker.IsControlPoint = 0;
                        // Forces a redraw so the marker appears at once instead of on the next
                        // scheduled frame.
                        GetScene().EnforceDrawNow();
                    }
                }
                else
                if (removePoint.IsChecked == true)                
                {
                    ObjectPartInfo objPart = argsMayBeNull.ObjectPartInfo;
                    var vertexToRemove = detector.RemovePointByUser(objPart.LocationGlobal, GetRemovePointByUserDistanceRange(objPart.LocationGlobal), true);
                    if (!vertexToRemove.IsNull)
                    {
                        m_AddPointSphereMarker = GetScene().AddSphereMarker(part.MatrixToWorld * vertexToRemove.Position + vertexToRemove.Normal * 0.01, 0.02 * ControlPointSizeFactor, Color.Red);
                        GetScene().EnforceDrawNow();
                    }
                }
            }
        }
        else
        {
            scene.AdditionalMouseOrTouchRayDisplacement = Vec3.Zero; // Do always clear this one if the draw points interfaces are active.

            if (checkBoxHideNeighbors == null || !(checkBoxHideNeighbors.IsChecked ?? false))
                return;

            if (PeekThroughEnabled)
            {
                // The reference point defaults to `lastClick`. An open spline with more than one
                // point uses its second-to-last control point. A closed spline with more than
                // three points, or else the closed draw interface with more than three points,
                // uses the control point nearest the cursor.
                Vec3 referenceSplinePointPos = lastClick;
                if (m_DrawInterfaceFree.ControlPointCount > 1 && !m_DrawInterfaceFree.ClosedSpline)
                {
                    referenceSplinePointPos = m_DrawInterfaceFree.GetControlPoint(m_DrawInterfaceFree.ControlPointCount - 2);
                }
                else if (m_DrawInterfaceFree.ControlPointCount > 3 && m_DrawInterfaceFree.ClosedSpline)
                {
                    referenceSplinePointPos = m_DrawInterfaceFree.GetControlPoint(m_DrawInterfaceFree.GetNearestControlPointID(argsMayBeNull.ObjectPartInfo.LocationGlobal));
                }
                else if (DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount > 3 && DrawInterfaceFreeClosed.ClosedSpline)
                {
                    referenceSplinePointPos = DrawInterfaceFreeClosed.GetControlPoint(DrawInterfaceFreeClosed.GetNearestControlPointID(argsMayBeNull.ObjectPartInfo.LocationGlobal));
                }
                dtj.PeekThrough(MarkerPart, m_DrawInterfaceFree.CurrentClickTargetObjectSingle, referenceSplinePointPos, argsMayBeNull.ObjectPartInfo.LocationGlobal, FeatureLabel.ImportedMarginLabelPointOutsideToothTop);
            }
            else if (ClipPlanesByMouseAllowed)
            {
                // The box is enlarged by 1.2. Nothing happens if it is empty, if the margin axis
                // is unusable, or if the tooth is missing or already has a `PreparationExtended`
                // part.
                OBox3 objectBox = CurrentPreparationBox;
                objectBox = objectBox.GetScaled(1.2);

                if (objectBox.IsEmpty || PreparationMarginAxis.isNaN_Or_Infinity || PreparationMarginAxis.isZeroVector)
                    return;

                Tooth t = CurrentTooth;
                if (t == null || t[ToothPartType.PreparationExtended] != null)
                    return;

                Vec3 center = objectBox.Center;
                Vec3 pos = argsMayBeNull.ObjectPartInfo.LocationGlobal;

                // Calculate mouse position on plane whose normal is the marigin's axis of insertion:
                CPlane plane = new CPlane(PreparationMarginAxis, center);

                // Calculate plane's normal pointing in the mouse's direction
                Vec3 planeNormal = plane.projectVector(pos - center).GetNormalized();

                // The clip normal is the cursor's offset from the box center projected into the
                // plane perpendicular to the margin axis. A cursor straight above the center along
                // the axis projects to zero length and leaves the clip plane as it was.
                if (planeNormal.Length > 0.0001 && !planeNormal.isNaN_Or_Infinity)
                {
                    // Get the plane startPoint slightly offset by the mouse position to prevent depth interleaving ugliness
                    double offset = 0.5;

                    // Push the cutting plane further out so that the neighbouring vertices stay behind it.
                    if (argsMayBeNull.ObjectPartInfo.VertexID >= 0)
                    {
                        // Raises the offset so that each neighbor found by `GetNeighborhood(7,
                        // 1.0)` lies at least 0.5 behind the plane. For example, a neighbor 0.8
                        // beyond the cursor along the normal gives an offset of 1.3.
                        part.ApplyTransformationToMeshUsingJawMatrix();
                        var vertex = Part.GetVertexAt(argsMayBeNull.ObjectPartInfo.VertexID);
                        var neighbors = vertex.GetNeighborhood(7, 1.0);
                        if (neighbors != null)
                            foreach (var v in neighbors)
                            {
                                double newOffset = plane.projectVector(v.Position - pos).Dot(planeNormal) + 0.5;
                                if (newOffset > offset)
                                    offset = newOffset;
                            }
                    }
                    if (BackfaceCullingAllowed)
                    {
                        // The original culling flag is saved only while no valid clip plane
                        // exists, so repeated hovers do not overwrite it with true.
                        if (!m_ClipPlane.isValid())
                        {
                            m_TriangleBackfaceCullingOld = Part.TriangleBackfaceCulling;
                        }
                        Part.TriangleBackfaceCulling = true;
                    }

                    // The start point is then moved along the clip normal to where that ray leaves
                    // the enlarged box, if it hits the box.
                    Vec3 startPoint = pos + planeNormal * offset;

                    // Intersect the ray from this start point into the opposite direction of the plane normal with the box, so that the clipped 
                    // outer vertices all lie in this part of the plane, and not somewhere else
                    if (!objectBox.IsEmpty && !planeNormal.isZeroVector && !planeNormal.isNaN_Or_Infinity)
                    {
                        double distanceNearTmp = 0, distanceFarTmp = 0;
                        Ray moveToTheOtherSide = new Ray(startPoint, planeNormal);
                        if (objectBox.IntersectRay(moveToTheOtherSide, ref distanceNearTmp, ref distanceFarTmp))
                        {
                            startPoint = moveToTheOtherSide.GetPoint(distanceFarTmp);
                        }
                    }

                    m_ClipPlane = new CPlane(planeNormal, startPoint);
                    // The plane is set in the scene's clip-plane slot 7.
                    part.Scene.set_ViewClipPlanes(7, m_ClipPlane);
                }
            }
        }
    }

	/// <summary>
	/// True only when the setting is on and `dtj` is a `DuplicateDentureMarginOldProcessor`.
	/// </summary>
	public bool ApplyMarginButtonEnabled
    {
        get
        {
            return DentalData.Config.ApplicationSettings.DuplicateDentureApplyMarginButtonEnabled && dtj is DuplicateDentureMarginOldProcessor;
        }
    }

    /// <summary>
    /// Blocking wrapper. It passes a null helper, so the async method creates one with
    /// `AsyncEnabled` false and `.Result` waits for the answer.
    /// </summary>
    public static bool CheckPreparationIsConsistentWithOtherTeeth(Tooth t, ViewerObject prepMarginOrDrawInterface)
    {
        return CheckPreparationIsConsistentWithOtherTeethAsync(null, t, prepMarginOrDrawInterface).Result;
    }

	/// <summary>
	/// Returns true for null inputs or a passing check. On a failed check the message is shown:
	/// answer 0 marks the margin or spline as user-ignored and returns true, answer 1 returns
	/// false, and any other answer returns true. Only `MeshCurveObjectDotNet` and
	/// `SplineCurveDrawingInterface` can take the ignored flag.
	/// </summary>
	public static async Task<bool> CheckPreparationIsConsistentWithOtherTeethAsync(AsyncAwaitHelper asyncHelper, Tooth t, ViewerObject prepMarginOrDrawInterface)
    {
        if (t == null || prepMarginOrDrawInterface == null)
            return true;
        if (asyncHelper == null) 
        {
            // A helper created here has async disabled, so the check below runs through it with
            // async turned off.
            asyncHelper = new AsyncAwaitHelper();
            asyncHelper.AsyncEnabled = false;
        }
        if (!(await asyncHelper.callFuncAsync(() => { return PreparationMarginProcessor.CheckPreparationIsConsistentWithOtherTeeth(t, prepMarginOrDrawInterface, true, false); })))
        {
            var ret = PreparationMarginProcessor.ShowPreparationIsConsistentWithOtherTeethMessage();
            if (ret == 0)
            {
                if (prepMarginOrDrawInterface is MeshCurveObjectDotNet meshCurve)
                    meshCurve.PreparationMarginUserIgnoredToothInconsistensyAlongJaw = true;
                else
                if (prepMarginOrDrawInterface is SplineCurveDrawingInterface drawSpline)
                    drawSpline.PreparationMarginUserIgnoredToothInconsistensyAlongJaw = true;
            }
            else if (ret == 1) //cancel
            {
                return false;
            }
        }
        return true;
    }
}
}
