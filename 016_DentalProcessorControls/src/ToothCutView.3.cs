/*
 * Implements the snapping, drawing and mouse handling of a two-endpoint distance measurement in
 * the cut view, with every marker, the arrow and the label shown in both the secondary and the
 * primary scene. Mouse-down either grabs the marker nearest the click or places the next inactive
 * point, mouse-move drags the grabbed point and flags a re-snap, and mouse-up releases it. Each
 * frame OnBeginFrame refreshes the hover preview, then calls Snap(), which acts only after
 * RequireSnap has set snapRequired, and redraws markers, arrow and text. Snapping passes a point
 * through SnapToCutRectangle and then SnapToIntersectionCurves, within a radius derived from the
 * view size, and endpoints left unsnapped keep the previously measured length.
 */
using DentalConfig;
using DentalData.Config;
using DentalData.Resources.Lang;
using DentalServices.Math;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Forms;

using DentalHelperLib;

using Vec3 = DentalBaseDotNet.Vec3;
using ArrowObject = DentalBaseDotNet.ArrowObject;
using CPlane = DentalBaseDotNet.CPlane;
using CutViewRectangleObject = DentalBaseDotNet.CutViewRectangleObject;
using Viewer = DentalBaseDotNet.Viewer;
using SphereObject = DentalBaseDotNet.SphereObject;
using TextObject = DentalBaseDotNet.TextObject;
using CylinderObject = DentalBaseDotNet.CylinderObject;
using Ray = DentalBaseDotNet.Ray;
using ViewerObject = DentalBaseDotNet.ViewerObject;
using ViewerMouseEventArgs = DentalBaseDotNet.ViewerMouseEventArgs;
using ObjectPartInfo = DentalBaseDotNet.ObjectPartInfo;
using ViewDirection = DentalBaseDotNet.ViewDirection;
using FreeformType = DentalBaseDotNet.FreeformType;

namespace DentalProcessorControls
{
    public partial class ToothCutView
    {
        private partial class QuickMeasureHelper : IDisposable
        {
            /// <summary>
            /// Supplies the viewer objects a point may snap to; during a left-button drag over the
            /// secondary scene all of them are searched.
            /// </summary>
            public delegate IEnumerable<ViewerObject> GetPartsOfInterestDelegate();

            #region Snapping logic (SnapToCutRectangle, SnapToIntersectionCurves, MaxSnapDist, Snap, RequireSnap, UpdateMainArrowSize, ...)
            /// <summary>
            /// Moves a point onto the nearest intersection-line hit, but only if that hit,
            /// projected onto the cut plane, lies within MaxSnapDist of the point's current
            /// location. Returns without change when the point is null, unplaced or has snapping
            /// off, or when the cut view, its scenes or the rectangle are missing.
            /// </summary>
            private void SnapToIntersectionCurves(MeasurementPoint point)
            {
                if (point == null)
                    return;
                // Set only on a successful snap; the finally block clears point.info on every
                // other exit, including the early returns, which is what makes LostSnapping true
                // for a point that wanted to snap.
                var debug = false;
                try
                {
                    if (_cutRectangle == null || _cutView == null
                        || _cutView.SceneSecondary == null
                        || _cutView.ScenePrimary == null
                        || !point.location.HasValue
                        || !point.snap)
                        return;
                    // Waits with a limit of 100 for the primary scene's ID-to-object map; if the
                    // lock is not taken the search is skipped and, through the finally block, the
                    // point counts as not snapped.
                    using (var l = new Viewer.LockMapIDToViewerObject(_cutView.ScenePrimary, 100))
                    {
                        if (!l.LockTaken)
                            return;
                        var plane = _cutRectangle.GetPlane();
                        var mousePos = point.location.Value;
                        ObjectPartInfo infoAlwaysIntersectionLine = null;
                        ObjectPartInfo infoCurvatureCheck = null;

                        // maximal snap distance
                        var maxSnapDist = MaxSnapDist();

                        // During a left-only drag with the mouse over the secondary scene every
                        // part of interest is searched, so the point can jump to another object;
                        // otherwise only the secondary counterpart of the point's current target
                        // is searched.
                        var viewers = new List<ViewerObject>();
                        // are we moving the mouse to a new site?
                        if (_cutView.SceneSecondary.IsMouseDirectlyAboveThisViewerRightNow
                            && (Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left
                            && (Control.MouseButtons & MouseButtons.Right) != MouseButtons.Right)
                        {
                            if (_getPartsOfInterest != null)
                                viewers.AddRange(_getPartsOfInterest());
                        }
                        else
                        {
                            var pv = _cutView.GetSecondary(point.target);
                            if (pv != null)
                                viewers.Add(pv);
                        }

                        // Fills infoAlwaysIntersectionLine with the hit on an intersection line;
                        // infoCurvatureCheck goes in by reference as null and may come back set as
                        // a second candidate.
                        TryFindNearestPointOnIntersectionLine(viewers, mousePos, plane, MaxSnapDist(), out infoAlwaysIntersectionLine, ref infoCurvatureCheck);

                        if (infoAlwaysIntersectionLine != null)
                        {
                            // With the left button up, the second candidate replaces the line hit
                            // whenever the two lie closer than MaxSnapDist to each other.
                            if (infoCurvatureCheck != null && (Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left)
                                if (infoCurvatureCheck.LocationGlobal.distanceTo(infoAlwaysIntersectionLine.LocationGlobal) < MaxSnapDist())
                                {
                                    infoAlwaysIntersectionLine = infoCurvatureCheck; // direct intersection is as good as intersection line
                                    infoCurvatureCheck.LocationGlobal.distanceTo(mousePos);
                                }

                            // The distance test uses the hit projected onto the cut plane, while
                            // the point itself is stored at the unprojected global location of the
                            // hit.
                            var projectedPos = plane.projectPoint(infoAlwaysIntersectionLine.LocationGlobal);
                            if (mousePos.distanceTo(projectedPos) < maxSnapDist)
                            {
                                point.info = infoAlwaysIntersectionLine;
                                point.location = infoAlwaysIntersectionLine.LocationGlobal;
                                point.target = infoAlwaysIntersectionLine.obj;
                                debug = true;
                            }
                        }

                    }
                }
                finally
                {
                    if (!debug) // failed?
                        point.info = null;
                }
            }

            /// <summary>
            /// maximal snap distance
            /// </summary>
            private double MaxSnapDist()
            {
                // Returns 0 without a secondary scene; since every caller compares with a strict
                // less-than, no distance then counts as close enough.
                if (_cutView == null || _cutView.SceneSecondary == null)
                    return 0;
                // True only when every slot is non-null and active; an empty collection also
                // yields true, since All holds for no elements.
                var hasThreeSpheresMarked = _measurementPoints != null && _measurementPoints.All(x => x != null && x.active); // we clicked the first and the second
                // Example: a view 400 wide and 800 high gives 400 / 40 = 10 while points are still
                // being placed, and 400 / 20 = 20 once all are active, so the snap radius doubles.
                return Math.Min(_cutView.SceneSecondary.ViewWidth, _cutView.SceneSecondary.ViewHeight) / (hasThreeSpheresMarked ? 20 : 40);
            }

            /// <summary>
            /// Snaps one point, then re-places endpoints that stayed unsnapped so the segment keeps
            /// the length that the previous call stored in lastPointDist.
            /// </summary>
            private void Snap(MeasurementPoint point)
            {
                SnapToCutRectangle(point);
                SnapToIntersectionCurves(point);

                var bothPointsPlaced = _measurementPoints[0] != null
                    && _measurementPoints[1] != null
                    && _measurementPoints[0].active
                    && _measurementPoints[1].active
                    && _measurementPoints[0].location.HasValue
                    && _measurementPoints[1].location.HasValue;

                // keep the last measured length for points that are not snapped
                if (lastPointDist.HasValue
                    && (Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left
                    && _selectedMarker == null
                    && bothPointsPlaced)
                {
                    // Example with both points unsnapped: start (0,0,0), end (4,0,0) and
                    // lastPointDist 2 give center (2,0,0) and unit direction (1,0,0), so the
                    // points move to (1,0,0) and (3,0,0); when both are snapped nothing moves.
                    var start = _measurementPoints[0].location.Value;
                    var end = _measurementPoints[1].location.Value;
                    var direction = end - start;
                    if (!_measurementPoints[0].IsSnapped && !_measurementPoints[1].IsSnapped)
                    {
                        var center = start + direction * 0.5;
                        direction.Normalize();
                        _measurementPoints[0].location = center - direction * 0.5 * lastPointDist.Value;
                        _measurementPoints[1].location = center + direction * 0.5 * lastPointDist.Value;
                    }
                    else if (!_measurementPoints[0].IsSnapped)
                    {
                        // Only the first point is free: it is put lastPointDist back from the
                        // snapped end, along the current direction.
                        direction.Normalize();
                        _measurementPoints[0].location = end - direction * lastPointDist.Value;
                    }
                    else if (!_measurementPoints[1].IsSnapped)
                    {
                        // Only the second point is free: it is put lastPointDist forward from the
                        // snapped start.
                        direction.Normalize();
                        _measurementPoints[1].location = start + direction * lastPointDist.Value;
                    }
                }

                // Recorded after every call, so the next call compares against the length left by
                // this one; it resets to null whenever a slot is missing, inactive or unplaced.
                if (bothPointsPlaced)
                    lastPointDist = _measurementPoints[0].location.Value.distanceTo(_measurementPoints[1].location.Value);
                else
                    lastPointDist = null;
            }

            /// <summary>
            /// Only sets the flag; the snapping itself runs at the next Snap() call, which
            /// OnBeginFrame makes every frame.
            /// </summary>
            public void RequireSnap()
            {
                snapRequired = true;
            }

            public void UpdateMainArrowSize()
            {
                if (_arrowInMainScene == null)
                    return;
                UpdateArrowSize(_arrowInMainScene);
            }

            /// <summary>
            /// Acts only after RequireSnap, then clears the flag so unchanged points are not
            /// re-snapped every frame.
            /// </summary>
            public void Snap()
            {
                if (!snapRequired)
                    return;
                // Slot order matters because each Snap(point) call also adjusts and records the
                // pair's length using the other point's current location.
                for (var i = 0; i < _measurementPoints.Count(); i++)
                {
                    if (_measurementPoints[i] != null
                        && _measurementPoints[i].active)
                        Snap(_measurementPoints[i]);
                }
                UpdateUI();
                snapRequired = false;
            }

            #endregion

            #region UpdateUI() and gui-part
            /// <summary>
            /// Redraws markers, arrow and label from the current point state; UpdateMarkers must
            /// run first because it deactivates points without a location.
            /// </summary>
            private void UpdateUI()
            {
                UpdateMarkers();
                UpdateArrow();
                UpdateText();
            }

            /// <summary>
            /// Resets every marker to the small radius and no highlight, then highlights only the
            /// marker nearest the mouse ray when it lies within MaxSnapDist, enlarging its
            /// primary-scene copy and showing the selection cylinder on it in the marker's color.
            /// </summary>
            private void UpdateMarkers()
            {
                if (_cutView == null || _selectedCylinder == null)
                    return;
                foreach (var x in _measurementPoints)
                {
                    if (x != null)
                    {
                        x.markerInMainScene.Radius = 0.01;
                        x.highlight = false;
                        x.UpdateMarker();
                    }
                }

                // The comparison reads lastDistToMouse; OnBeginFrame calls
                // UpdateMarkerMouseDistances before it calls UpdateUI.
                var nearestMarker = FindNearestMarker(_cutView.SceneSecondary.MouseRay);
                var maxSnapDist = MaxSnapDist();
                if (nearestMarker != null
                    && nearestMarker.lastDistToMouse < maxSnapDist)
                {
                    // Location and axis are assigned only on a real change, since this runs every
                    // frame; the cylinder axis follows the secondary view direction.
                    if (!_selectedCylinder.Location.isAlmostEqual(nearestMarker.location.Value))
                        _selectedCylinder.Location = nearestMarker.location.Value;
                    if (!_selectedCylinder.AxisDirection.isAlmostEqual(_cutView.SceneSecondary.ViewDirection))
                        _selectedCylinder.AxisDirection = _cutView.SceneSecondary.ViewDirection;
                    _selectedCylinder.Visible = true;
                    _selectedCylinder.ColorDiffuse = nearestMarker.marker.ColorDiffuse;
                    nearestMarker.highlight = true;
                    nearestMarker.markerInMainScene.Radius = minCutViewWidth;
                }
                else
                {
                    _selectedCylinder.Visible = false;
                }
            }

            /// <summary>
            /// Shows the hover preview at the intersection-line point nearest to where the mouse
            /// ray meets the cut plane; while the left button is down, when the mouse is over
            /// another viewer, or when no hit is found, the finally block passes null and the
            /// preview is hidden.
            /// </summary>
            private void UpdateMouseSnapPreview()
            {
                if (_cutView == null || _cutView.SceneSecondary == null
                    || _nearestToMouse == null)
                    return;
                ObjectPartInfo infoForIntersections = null;
                try
                {
                    if (!_cutView.SceneSecondary.IsMouseDirectlyAboveThisViewerRightNow
                        || (Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
                        return;
                    var mouseRay = _cutView.SceneSecondary.MouseRay;
                    if (!mouseRay.isValid)
                        return;
                    var mousePos = Vec3.Zero;
                    if (!mouseRay.Intersect(_cutView.CutPlane, ref mousePos))
                        return;
                    using (var l = new Viewer.LockMapIDToViewerObject(_cutView.ScenePrimary, 100))
                    {
                        if (!l.LockTaken)
                            return;
                        List<ViewerObject> viewers = null;
                        if (_getPartsOfInterest != null)
                        {
                            viewers = new List<ViewerObject>();
                            viewers.AddRange(_getPartsOfInterest());
                        }
                        if (viewers == null || !viewers.Any())
                            return;
                        // The part the preview showed last frame goes in as the second candidate
                        // of the search.
                        var info = _nearestToMouse.PartInfo;
                        TryFindNearestPointOnIntersectionLine(viewers, mousePos, _cutView.CutPlane, MaxSnapDist(), out infoForIntersections, ref info);
                    }
                }
                finally
                {
                    // Runs on every exit past the first guard, so the preview is always refreshed
                    // and the hover point is forwarded to IDistanceToAntagonists.
                    _nearestToMouse.Update(infoForIntersections);
                    IDistanceToAntagonistsHandleDistanceUnderMouseFromExternalSource();
                }
            }

            /// <summary>
            /// Shows both arrows between the two active points, copying an endpoint only when it
            /// changed, and hides them when either slot is missing or inactive.
            /// </summary>
            private void UpdateArrow()
            {
                if (_arrow == null)
                    return;
                if (_measurementPoints[0] != null
                    && _measurementPoints[1] != null
                    && _measurementPoints[0].active
                    && _measurementPoints[1].active)
                {
                    if (!_arrow.Start.isAlmostEqual(_measurementPoints[0].location.Value))
                    {
                        _arrow.Start = _measurementPoints[0].location.Value;
                        _arrowInMainScene.Start = _arrow.Start;
                    }
                    if (!_arrow.End.isAlmostEqual(_measurementPoints[1].location.Value))
                    {
                        _arrow.End = _measurementPoints[1].location.Value;
                        _arrowInMainScene.End = _arrow.End;
                    }
                    _arrow.Visible = true;
                    _arrowInMainScene.Visible = true;
                    // Color priority: any point with snapping off gives the plain color, otherwise
                    // any point without a snap target gives the unsnapped color, and only when
                    // both are snapped the snapped color.
                    if (_measurementPoints.Any(x => !x.snap))
                    {
                        SetArrowColor(_arrowColor);
                    }
                    else
                    if (_measurementPoints.Any(x => !x.IsSnapped))
                    {
                        SetArrowColor(_arrowColorUnSnapped);
                    }
                    else
                    {
                        SetArrowColor(_arrowColorSnapped);
                    }
                    UpdateArrowSize(_arrow);
                    UpdateArrowSize(_arrowInMainScene);
                }
                else
                {
                    _arrow.Visible = false;
                    _arrowInMainScene.Visible = false;
                }
            }

            private void SetArrowColor(Color color)
            {
                _arrow.ColorDiffuse = color;
                _arrowInMainScene.ColorDiffuse = color;
            }

            /// <summary>
            /// Sets the arrow's shape from zoom-compensated radii, storing both radius settings
            /// negated exactly as computed; the head-length share is capped at 30 percent of the
            /// length or four head radii.
            /// </summary>
            private void UpdateArrowSize(ArrowObject arrow)
            {
                var dist = arrow.Start.distanceTo(arrow.End);
                var desiredArrowBodyRadius = DesiredArrowBodyRadius(arrow);
                var desiredArrowHeadRadius = DesiredArrowHeadRadius(arrow);
                // Example: length 10 and head radius 0.5 give min(3, 2) / 10 = 0.2; a zero length
                // divides by 1 instead, giving 0.
                var arrowBodyToLengthRatio = Math.Min(dist * 0.3, desiredArrowHeadRadius * 4) / (dist != 0 ? dist : 1);
                var oldSettings = new Vec3(arrow.BodyRadiusToLengthRatio, arrow.HeadRadiusToBodyRadiusRatio, arrow.BodyHeadLengthRatio);
                var newSettings = new Vec3(-desiredArrowBodyRadius, -desiredArrowHeadRadius, arrowBodyToLengthRatio);
                // Skips writing when all three values are nearly unchanged, since this runs every
                // frame for both arrows.
                if (oldSettings.isAlmostEqual(newSettings))
                    return;
                arrow.BodyRadiusToLengthRatio = -desiredArrowBodyRadius;
                arrow.HeadRadiusToBodyRadiusRatio = -desiredArrowHeadRadius;
                arrow.BodyHeadLengthRatio = arrowBodyToLengthRatio;
            }

            /// <summary>
            /// Places the length label at whichever endpoint lies further along the secondary
            /// view's right axis, and hides it when a slot is missing or inactive or any point has
            /// lost its snap.
            /// </summary>
            private void UpdateText()
            {
                if (_text == null)
                    return;
                if (_measurementPoints[0] != null
                    && _measurementPoints[1] != null
                    && _measurementPoints[0].active
                    && _measurementPoints[1].active
                    && _cutView != null && _cutView.SceneSecondary != null)
                {
                    // show text only if none of the snapping points lost snapping
                    if (_measurementPoints.All(x => !x.LostSnapping))
                    {
                        var right = _cutView.SceneSecondary.ViewAxisRight;
                        var posText = right.Dot(_measurementPoints[0].location.Value) > right.Dot(_measurementPoints[1].location.Value) ? _measurementPoints[0].location.Value : _measurementPoints[1].location.Value;
                        if (!_text.Location.isAlmostEqual(posText))
                            _text.Location = posText;

                        // Debug mode prints the raw distance; otherwise it is formatted through
                        // UserInputFloat with the configured number of digits after the decimal
                        // point.
                        if (DebugMode)
                            _text.Text = "  " + Math.Abs(_measurementPoints[0].location.Value.distanceTo(_measurementPoints[1].location.Value)).ToString();
                        else
                            _text.Text = "  " + UserInputFloat.ToString(Math.Abs(_measurementPoints[0].location.Value.distanceTo(_measurementPoints[1].location.Value)), ApplicationSettings.ToothCutViewDigitsAfterDecimalPoint, true, false);

                        UpdateTextObjectFontSize(_text);
                        _text.Visible = true;
                    }
                    else
                    {
                        _text.Visible = false;
                    }
                }
                else
                {
                    _text.Visible = false;
                }
            }

            /// <summary>
            /// This method is crucial because it guarantees that the distance tool does not scale with zoom factor
            /// </summary>
            private double DesiredArrowBodyRadius(Viewer viewer, Vec3 pos)
            {
                // Example: a zoom factor of 2 at pos gives 0.01 / 2 = 0.005; a missing viewer or a
                // factor of 0 or less falls back to 1, giving 0.01, and the result is capped at 1,
                // reached when the factor is 0.01 or smaller.
                var zoomFactor = 1.0;
                if (viewer != null)
                {
                    zoomFactor = viewer.GetZoomFactor(pos);
                    if (zoomFactor <= 0)
                        zoomFactor = 1.0;
                }
                return Math.Min(1.0, 0.01 / zoomFactor);
            }

            private double DesiredArrowBodyRadius(ArrowObject arrow)
            {
                if (arrow == null)
                    return 0.01;
                // Takes the larger of the two endpoint sizes, so the endpoint with the smaller
                // zoom factor decides the thickness; without an arrow the uncompensated 0.01 is
                // used.
                return Math.Max(DesiredArrowBodyRadius(arrow.Viewer, arrow.Start), DesiredArrowBodyRadius(arrow.Viewer, arrow.End));
            }

            private double DesiredArrowHeadRadius(ArrowObject arrow)
            {
                // The head radius is the body radius times the configured ratio field, so it
                // scales with zoom the same way.
                return DesiredArrowBodyRadius(arrow) * _arrowBodyRadiusToArrowHeadRadius;
            }

            private void UpdateTextObjectFontSize(TextObject tObj)
            {
                if (tObj == null || tObj.Viewer == null)
                    return;
                // Uses the same zoom compensation: seven times the body radius at the label
                // position, for example 0.035 at zoom factor 2.
                tObj.FontSize = DesiredArrowBodyRadius(tObj.Viewer, tObj.Location) * 7.0;
            }
            #endregion
            #region Scene Events: e.g. key down events to delete measurement nodes.
            /// <summary>
            /// The hover preview is refreshed before the dispatcher check, so it still runs when
            /// called off the toothCutView UI thread while the rest does not.
            /// </summary>
            private void OnBeginFrame(Viewer viewer)
            {
                UpdateMouseSnapPreview();
                if (_cutView == null || _cutView.toothCutView == null || !_cutView.toothCutView.Dispatcher.CheckAccess())
                    return;
                // While the primary scene is in free gizmo move and the secondary viewer lacks
                // input focus, distances, snapping and redraw are skipped.
                if (_cutView.ScenePrimary.FreeformSettings.type == FreeformType.Free // free move with gizmo active
                    && !_cutView.SceneSecondary.ViewerInputFocus) // user not working in this viewer 
                    return;
                UpdateMarkerMouseDistances();
                // Does nothing unless RequireSnap was called since the last snap.
                Snap(); // to be only updated when node positions change
                UpdateUI(); // to be up-to-date every frame
            }

            /// <summary>
            /// Ignores clicks without part info, or while the secondary scene's mouse view is
            /// active.
            /// </summary>
            private void OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
            {
                if (argsMayBeNull == null || _cutView == null || _cutView.SceneSecondary == null || _cutView.SceneSecondary.IsMouseViewIsActivated || argsMayBeNull.ObjectPartInfo == null)
                    return;

                // A right click while the left button is held cancels the point being dragged by
                // deactivating it.
                if (((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left) && (argsMayBeNull.Button == MouseButtons.Right))
                {
                    // unselect existing
                    if (_selectedMarker != null)
                    {
                        _selectedMarker.active = false;
                        _selectedMarker = null;
                    }
                    return;
                }

                // Exactly the left button, with no other button, must be held to place or grab a
                // point.
                if (Control.MouseButtons != MouseButtons.Left) // only left mouse button down should lead to something
                    return;

                if (_selectedMarker != null) // cant select something, that is currently selected
                    return;

                // process left mouse button
                MeasurementPoint selectedMarker = null;
                // A click within MaxSnapDist of an existing marker grabs that marker; otherwise a
                // new point is placed.
                var nearestMarker = FindNearestMarker(argsMayBeNull.ObjectPartInfo.RayGlobal);
                var maxSnapDist = MaxSnapDist();
                if (nearestMarker != null
                    && nearestMarker.lastDistToMouse < maxSnapDist)
                {
                    selectedMarker = nearestMarker;
                }
                // With all slots active the measurement restarts: every slot is deactivated and
                // the click becomes slot 0. The new point snaps unless Control alone is held, and
                // if no snap target is found it falls back to free placement.
                if (selectedMarker == null)
                {
                    // clear, when all points active
                    if (_measurementPoints.All(x => x.active))
                        foreach (var q in _measurementPoints)
                            q.active = false;
                    // new point
                    var processed = false;
                    for (var i = 0; i < _measurementPoints.Count(); i++)
                    {
                        if (!_measurementPoints[i].active)
                        {
                            _measurementPoints[i].info = argsMayBeNull.ObjectPartInfo;
                            _measurementPoints[i].location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                            _measurementPoints[i].active = true;
                            processed = true;
                            _measurementPoints[i].snap = !(Control.ModifierKeys == Keys.Control);
                            Snap(_measurementPoints[i]);
                            // stop snapping, if lost snapping
                            if (_measurementPoints[i].LostSnapping)
                                _measurementPoints[i].snap = false;
                            _selectedMarker = _measurementPoints[i]; // there is allways one in movement with active mouse button
                            break;
                        }
                    }
                    // After the reset some slot is always inactive, so this runs only when there
                    // are no slots.
                    if (!processed)
                        ClearMeasurment();
                }
                else
                {
                    // existing, set interaction to modification                
                    selectedMarker.location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                    // Grabbing an existing marker moves it to the click, re-snaps it and makes it
                    // the dragged marker; like a new point, it stops snapping if no target was
                    // found.
                    selectedMarker.active = true;
                    Snap(selectedMarker);
                    _selectedMarker = selectedMarker; // there is allways one in movement with active mouse button
                                                      // stop snapping, if lost snapping
                    if (_selectedMarker.LostSnapping)
                        _selectedMarker.snap = false;
                }
                UpdateUI();
            }

            /// <summary>
            /// Forwards the snap point under the mouse to IDistanceToAntagonists, converted when it
            /// belongs to a viewer other than the primary scene, but only when the setting is on
            /// and the mouse is over the secondary scene; a part info without a viewer object is
            /// sent as null.
            /// </summary>
            private void IDistanceToAntagonistsHandleDistanceUnderMouseFromExternalSource()
            {
                if (!ApplicationSettings.ToothCutViewBindClicksToDistanceToAntagonist)
                    return;
                if (_cutView == null)
                    return;
                if (!_cutView.SceneSecondary.IsMouseDirectlyAboveThisViewerRightNow)
                    return;
                var mouse_opi = NearestSnapPointToMouse;
                if (mouse_opi?.ViewerObject == null)
                    mouse_opi = null;
                if (mouse_opi != null && mouse_opi.Viewer != _cutView.ScenePrimary)
                    mouse_opi = _cutView.ConvertObjectPartInfoFromSecondaryScene(mouse_opi);

                IDistanceToAntagonists.HandleDistanceUnderMouseFromExternalSource(mouse_opi);
            }

            /// <summary>
            /// Delete removes the dragged marker if there is one, otherwise the first highlighted
            /// marker; deactivation hides it at the next UpdateMarker.
            /// </summary>
            private void SceneSecondary_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Delete)
                {

                    if (_selectedMarker != null)
                    {
                        _selectedMarker.active = false;
                        _selectedMarker = null;
                    }
                    else
                    {
                        foreach (var x in _measurementPoints)
                        {
                            if (x != null && x.highlight)
                            {
                                x.active = false;
                                break;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Only the left button ends a drag; UpdateUI redraws at once so the highlight reflects
            /// the release.
            /// </summary>
            private void OnMouseUp(object sender, MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left)
                    return;
                _selectedMarker = null;
                UpdateUI();
            }

            /// <summary>
            /// Releases any drag regardless of button and without redrawing; the next frame's
            /// UpdateUI does that.
            /// </summary>
            private void OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull)
            {
                _selectedMarker = null;
            }

            /// <summary>
            /// During a left-button drag, moves the grabbed marker to the object point under the
            /// mouse and requests a snap, which Snap() performs right away instead of waiting for
            /// the next frame; holding Control alone turns snapping off for the point.
            /// </summary>
            private void OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
            {
                if (argsMayBeNull == null || argsMayBeNull.Button != MouseButtons.Left || _cutView == null || _cutView.SceneSecondary == null || _cutView.SceneSecondary.IsMouseViewIsActivated || argsMayBeNull.ObjectPartInfo == null)
                    return;

                if (_selectedMarker != null)
                {
                    RequireSnap();
                    _selectedMarker.location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                    _selectedMarker.snap = !(Control.ModifierKeys == Keys.Control);
                }
                // Also runs without a grabbed marker, but then acts only if a snap was already
                // required.
                Snap();
                if (_selectedMarker != null
                    && _selectedMarker.LostSnapping)
                    _selectedMarker.snap = false;
                UpdateUI();
            }
            #endregion
            #region private inner classes: QuickMeasure (and NearestPointToMouseVisualizer)
            /// <summary>
            /// One endpoint: location is its position, info and target the snapped part, with a
            /// marker in each scene. snap means snapping is wanted; IsSnapped means a part was
            /// found and LostSnapping that it was wanted but not found, and both are false while
            /// snap is off.
            /// </summary>
            private class MeasurementPoint : IDisposable
            {
                public ObjectPartInfo info = null;
                public ViewerObject target = null;
                public Vec3? location = null;

                public SphereObject marker = null;
                public bool active = false;
                public bool snap = false;
                public bool highlight = false;
                public SphereObject markerInMainScene = null;

                private Color _markerColor = DentalData.Config.ColorParams.GetColor("ToothCutView.MeasurementPointColor");
                private Color _markerColorSnapped = DentalData.Config.ColorParams.GetColor("ToothCutView.MeasurementPointSnappedColor");
                private Color _markerColorUnSnapped = DentalData.Config.ColorParams.GetColor("ToothCutView.MeasurementPointUnSnappedColor");

                /// <summary>
                /// Compared against MaxSnapDist when picking the nearest marker; it is not set
                /// inside this class.
                /// </summary>
                public double lastDistToMouse = 0;

                public bool IsSnapped
                {
                    get { return snap && info != null && info.obj != null; }
                }
                public bool LostSnapping
                {
                    get { return snap && (info == null || info.obj == null); }
                }

                /// <summary>
                /// A point without a location is deactivated and hidden; otherwise the marker moves
                /// on change, shows only when active and takes the plain, snapped or unsnapped
                /// color, and the primary-scene marker copies its visibility.
                /// </summary>
                public void UpdateMarker()
                {
                    if (location.HasValue)
                    {
                        if (!marker.Location.isAlmostEqual(location.Value))
                        {
                            marker.Location = location.Value;
                            markerInMainScene.Location = location.Value;
                        }
                        marker.Visible = active;
                        if (!snap)
                        {
                            SetMarkerColor(_markerColor);
                        }
                        else
                        if (IsSnapped)
                        {
                            SetMarkerColor(_markerColorSnapped);
                        }
                        else
                        {
                            SetMarkerColor(_markerColorUnSnapped);
                        }
                    }
                    else
                    {
                        active = false;
                        marker.Visible = false;
                    }
                    markerInMainScene.Visible = marker.Visible;
                }

                private void SetMarkerColor(System.Drawing.Color color)
                {
                    marker.ColorDiffuse = color;
                    markerInMainScene.ColorDiffuse = color;
                }

                /// <summary>
                /// Nulls each field after disposing it, so a repeated call skips markers that are
                /// already gone.
                /// </summary>
                public void Dispose()
                {
                    if (marker != null)
                    {
                        marker.Dispose();
                        marker = null;
                    }
                    if (markerInMainScene != null)
                    {
                        markerInMainScene.Dispose();
                        markerInMainScene = null;
                    }
                    target = null;
                    info = null;
                }
            }
            /// <summary>
            /// Pair of hover spheres, a larger one in the secondary scene and a smaller one in the
            /// primary, kept out of serialization and drawn unclipped; Update shows both at a part
            /// info's location or hides them for null, and PartInfo returns the last value given.
            /// </summary>
            private class NearestPointToMouseVisualizer : IDisposable
            {
                SphereObject _marker = null;
                SphereObject _markerInMainScene = null;
                ObjectPartInfo _info = null;
                Color _markerColor = DentalData.Config.ColorParams.GetColor("ToothCutView.NearestToMouseVisualizer", Color.LightGray);

                public NearestPointToMouseVisualizer(CutViewControl cutView)
                {
                    _marker = cutView.SceneSecondary.AddSphereMarker(Vec3.Zero, 0.013, _markerColor, true);
                    _marker.Visible = false;
                    _marker.SerializationDisabled = true;
                    _marker.AlwaysDrawUnclipped = true;
                    _marker.ColorDiffuse = _markerColor;

                    _markerInMainScene = cutView.ScenePrimary.AddSphereMarker(Vec3.Zero, 0.01, _markerColor, true);
                    _markerInMainScene.Visible = false;
                    _markerInMainScene.SerializationDisabled = true;
                    _markerInMainScene.AlwaysDrawUnclipped = true;
                    _markerInMainScene.ColorDiffuse = _markerColor;
                }

                public void Update(ObjectPartInfo opi)
                {
                    _info = opi;
                    if (opi == null)
                    {
                        _marker.Visible = false;
                        _markerInMainScene.Visible = false;
                        return;
                    }
                    _marker.Location = _info.LocationGlobal;
                    _markerInMainScene.Location = _info.LocationGlobal;

                    _marker.Visible = true;
                    _markerInMainScene.Visible = true;
                }

                public void Dispose()
                {
                    if (_marker != null)
                    {
                        _marker.Dispose();
                        _marker = null;
                    }
                    if (_markerInMainScene != null)
                    {
                        _markerInMainScene.Dispose();
                        _markerInMainScene = null;
                    }
                    _info = null;
                }

                public ObjectPartInfo PartInfo
                {
                    get { return _info; }
                }
            }
            #endregion
        }
    }
}
