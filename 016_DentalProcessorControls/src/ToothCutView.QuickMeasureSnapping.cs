/*
 * Lets the user measure the distance between two points in the secondary (cut) scene of
 * ToothCutView, with each point mirrored into the primary scene. QuickMeasureHelper subscribes to
 * the secondary scene's mouse, key and begin-frame events. A mouse press places or picks a point
 * and a left drag moves it. Each point is projected onto the cut rectangle's plane and, if
 * snapping is on, pulled onto the nearest place where a visible mesh crosses that plane. UpdateUI
 * then redraws the markers, the arrow between the first two points and the distance label. The
 * handlers share _measurementPoints, _selectedMarker (the point being dragged), lastPointDist and
 * the snapRequired flag.
 */
namespace DentalProcessorControls {

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Color = System.Drawing.Color;
using Control = System.Windows.Forms.Control;
using Keys = System.Windows.Forms.Keys;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;

/// <summary>
/// Interaction logic for ToothCutView.xaml
/// </summary>
public partial class ToothCutView : UserControl, IDisposable, ToothCutViewController {

    private partial class QuickMeasureHelper : IDisposable {

        /// <summary>
        /// Supplies the candidate objects for snapping while the user drags with only the left
        /// button held over the secondary viewer.
        /// </summary>
        public delegate IEnumerable<ViewerObject> GetPartsOfInterestDelegate();

        /// <summary>
        /// State of one measured point: where it is, what it is snapped to, and two spheres
        /// (secondary and main scene) that UpdateMarker keeps at the same place and color.
        /// </summary>
        private class MeasurementPoint : IDisposable {

            /// <summary>
            /// Colors for the three marker states: snapping off, snapped, and snapping requested
            /// but no snap target held.
            /// </summary>
            private Color _markerColor = Config.ColorParams.GetColor("ToothCutView.MeasurementPointColor");
            private Color _markerColorSnapped = Config.ColorParams.GetColor("ToothCutView.MeasurementPointSnappedColor");
            private Color _markerColorUnSnapped = Config.ColorParams.GetColor("ToothCutView.MeasurementPointUnSnappedColor");
            public ObjectPartInfo info;
            public ViewerObject target;
            public Vec3? location;
            public SphereObject marker;
            public bool active;
            /// <summary>
            /// Snapping requested for this point. It is cleared when the point is placed with Ctrl,
            /// or when a placement or drag ends with LostSnapping true.
            /// </summary>
            public bool snap;
            public bool highlight;
            public SphereObject markerInMainScene;
            /// <summary>
            /// Cached distance from the mouse ray to the marker. It is set each frame by
            /// UpdateMarkerMouseDistances and read by FindNearestMarker.
            /// </summary>
            public double lastDistToMouse;
            /// <summary>
            /// Snapped and LostSnapping split the snap-requested case by whether info still names
            /// an object. SnapToIntersectionCurves clears info whenever it fails.
            /// </summary>
            public bool IsSnapped => snap && info != null && info.obj != null;
            public bool LostSnapping => snap && (info == null || info.obj == null);

            /// <summary>
            /// The spheres are moved only when the location really changed, so an unchanged point
            /// causes no property writes on either sphere.
            /// </summary>
            public void UpdateMarker() {
                if (location != null) {
                    if (!marker.Location.isAlmostEqual(location.Value)) {
                        marker.Location = location.Value;
                        markerInMainScene.Location = location.Value;
                    }
                    marker.Visible = active;
                    if (!snap) {
                        SetMarkerColor(_markerColor);
                    } else if (IsSnapped) {
                        SetMarkerColor(_markerColorSnapped);
                    } else {
                        SetMarkerColor(_markerColorUnSnapped);
                    }
                } else {
                    // A point with no location cannot be drawn, so it is deactivated rather than
                    // left active and hidden.
                    this.active = false;
                    marker.Visible = false;
                }
                // The main-scene copy follows the secondary marker's visibility in both branches.
                this.markerInMainScene.Visible = this.marker.Visible;
            }

            private void SetMarkerColor(Color color) {
                marker.ColorDiffuse = color;
                markerInMainScene.ColorDiffuse = color;
            }

            /// <summary>
            /// Releases both spheres and nulls every reference, so a second Dispose call does
            /// nothing.
            /// </summary>
            public void Dispose() {
                if (marker != null) {
                    marker.Dispose();
                    marker = null;
                }
                if (markerInMainScene != null) {
                    markerInMainScene.Dispose();
                    markerInMainScene = null;
                }
                target = null;
                info = null;
            }
        }

        /// <summary>
        /// Detaches the same six handlers that enabling attaches. With no view or secondary scene
        /// it returns without doing anything.
        /// </summary>
        private void UnRegisterEvents() {
            if (_cutView == null ||
                _cutView.SceneSecondary == null) {
                return;
            }
            _cutView.SceneSecondary.OnMouseDownObject -= OnMouseDownObject;
            _cutView.SceneSecondary.OnMouseMoveOverObject -= OnMouseMoveOverObject;
            _cutView.SceneSecondary.MouseUp -= OnMouseUp;
            _cutView.SceneSecondary.OnMouseUpObject -= OnMouseUpObject;
            _cutView.SceneSecondary.OnBeginFrame -= OnBeginFrame;
            _cutView.SceneSecondary.OnViewerKeyDown -= SceneSecondary_KeyDown;
        }
        public bool Enabled {
            get {
                return _enabled;
            }
            set {
                // Ignoring an unchanged value keeps the handlers from being attached twice or
                // detached twice.
                if (value == _enabled) {
                    return;
                }
                _enabled = value;
                if (!_enabled) {
                    UnRegisterEvents();
                    // Disabling also hides the current measurement, so nothing is left on screen
                    // without handlers to edit it.
                    ClearMeasurment();
                } else {
                    RegisterEvents();
                }
            }
        }

        /// <summary>
        /// Only deactivates the points. Locations, snap info and sphere objects stay, and UpdateUI
        /// then hides the markers, arrow and text.
        /// </summary>
        public void ClearMeasurment() {
            for (int i = 0; i < _measurementPoints.Count(); ++i) {
                if (_measurementPoints[i] != null) {
                    _measurementPoints[i].active = false;
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Measures the distance from the ray under the screen mouse position to every active
        /// marker. Inactive ones get double.MaxValue.
        /// </summary>
        private void UpdateMarkerMouseDistances() {
            if (_cutView == null ||
                _cutView.SceneSecondary == null) {
                return;
            }

            var point = Control.MousePosition;
            var ray = _cutView.SceneSecondary.MouseRayAtMousePositionOnScreen(point.X, point.Y);
            // With an invalid ray, the distances from the previous call stay in place.
            if (!ray.isValid) {
                return;
            }
            var ls = new LineSegment(ray.Origin, ray.Origin + ray.Direction);
            foreach (var marker in _measurementPoints) {
                if (marker == null) {
                    continue;
                }
                if (!marker.active) {
                    marker.lastDistToMouse = double.MaxValue;
                } else {
                    marker.lastDistToMouse = ls.distanceTo(marker.marker.Location, true);
                }
            }
        }

        /// <summary>
        /// Returns the active point with the smallest cached lastDistToMouse, or null when none is
        /// active. Because the comparison is strict, a tie keeps the earlier point.
        /// </summary>
        private MeasurementPoint FindNearestMarker(Ray r) {
            MeasurementPoint result = null;
            foreach (var m in _measurementPoints) {
                if (m == null || !m.active) {
                    continue;
                }
                if (result == null ||
                    m.lastDistToMouse < result.lastDistToMouse) {
                    result = m;
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the point onto the cut rectangle's plane by orthogonal projection, so both
        /// measured points lie in the viewed section.
        /// </summary>
        private void SnapToCutRectangle(MeasurementPoint point) {
            if (_cutRectangle == null ||
                _cutView.SceneSecondary == null ||
                point == null ||
                point.location == null) {
                return;
            }

            var plane = _cutRectangle.GetPlane();
            point.location = plane.projectPoint(point.location.Value);
        }

        /// <summary>
        /// Looks for the nearest point on the cut plane's crossing with a mesh and moves the point
        /// there if it lies within MaxSnapDist. The finally block clears point.info on every path
        /// that does not snap, including the early returns. An unsnapped point therefore never
        /// keeps stale info, and LostSnapping becomes true when snap was requested.
        /// </summary>
        private void SnapToIntersectionCurves(MeasurementPoint point) {
            if (point == null) {
                return;
            }

            bool result = false;
            try {
                if (_cutRectangle == null ||
                    _cutView == null ||
                    _cutView.SceneSecondary == null ||
                    point.location == null ||
                    !point.snap) {
                    return;
                }

                var cplane = _cutRectangle.GetPlane();
                double minDist = double.MaxValue;
                var point3D = point.location.Value;
                ObjectPartInfo resultInfo = null;
                ObjectPartInfo otherInfo = null;

                double maxSnapDist = MaxSnapDist();
                // This search radius shrinks to each better hit. Later objects must beat the
                // current best, and the bounding-box test below can then reject more of them.
                double maxDistPossible = maxSnapDist;
                var list = new List<ViewerObject>();
                const int mButtonL = (int)MouseButtons.Left;
                const int mButtonR = (int)MouseButtons.Right;
                const MouseButtons leftMouseButtons = (MouseButtons)mButtonL;
                const MouseButtons rightMouseButtons = (MouseButtons)mButtonR;
                // While dragging with only the left button over this viewer, every part of
                // interest is a candidate. Otherwise only the secondary-scene counterpart of the
                // current target is tried.
                if (_cutView.SceneSecondary.IsMouseDirectlyAboveThisViewerRightNow && (Control.MouseButtons & leftMouseButtons) == leftMouseButtons && (Control.MouseButtons & rightMouseButtons) != rightMouseButtons) {
                    if (this._getPartsOfInterest != null) {
                        list.AddRange(this._getPartsOfInterest());
                    }
                } else {
                    var secondary = _cutView.GetSecondary(point.target);
                    if (secondary != null) {
                        list.Add(secondary);
                    }
                }
                // Skips objects that are not meshes, are hidden or disposed. It also skips every
                // object while freeforming runs in the primary scene.
                foreach (var ooo in list) {
                    if (!ooo.IsMeshObject ||
                        !ooo.Visible ||
                        ooo.IsDisposedViewerObject ||
                        _cutView.ScenePrimary.IsFreeformingGoingOnRightNow (true)) {
                        continue;
                    }
                    // The search runs on the object that GetPrimary returns for the candidate.
                    var secondary2 = _cutView.GetPrimary(ooo);
                    if (secondary2 == null || secondary2.IsDisposedViewerObject) {
                        continue;
                    }
                    ObjectPartInfo nearestPointInPlane = null;
                    try {
                        // Objects under a soft or hard render lock are not queried.
                        if ((secondary2.IsRenderLockActive & RenderLockType.SoftAndHard) != RenderLockType.None) {
                            continue;
                        }
                        var bbOfitoo = secondary2.TryGetBoundingBoxOSwallowingAllExceptions();
                        if (bbOfitoo == null) {
                            continue;
                        }
                        var bboxOfIoo = bbOfitoo.Value;
                        if (bboxOfIoo.IsEmpty) {
                            continue;
                        }
                        var aLocation = secondary2.Location;
                        // Quick rejection based on the object's location. With a box diagonal of
                        // 10 and a location 6 from the plane, 6 > 5 and the object is skipped.
                        if (cplane.GetDistance (aLocation) > bboxOfIoo.DiagonalLength * 0.5) {
                            continue;
                        }

                        // No surface point can be closer than the nearest point of the bounding
                        // box, so an object whose box is already out of range is skipped.
                        Vec3 globalP = bboxOfIoo.GetNearestPoint(point3D, false);
                        if (globalP.distanceTo(point3D) > maxDistPossible) {
                            continue;
                        }

                        nearestPointInPlane = secondary2.findNearestPointInPlane(point3D, cplane, maxDistPossible, true);
                    } catch {
                    }
                    // Only hits that lie on the cut plane, within 1e-5, count as snap candidates.
                    if (nearestPointInPlane != null && cplane.distanceTo(nearestPointInPlane.LocationGlobal) < 1e-5) {
                        // A hit on the object the point is already snapped to is kept as
                        // otherInfo. If it is the same spot, the existing info object is reused,
                        // so the snap stays on the same curve.
                        if (point.info != null && point.info.obj == secondary2) {
                            var v = nearestPointInPlane.LocationGlobal;
                            if (v.distanceTo(point.info.LocationGlobal) < 1e-5) { // the same point
                                otherInfo = point.info; // keep the snap to one of this kind of curves
                                nearestPointInPlane = point.info;
                            } else {
                                otherInfo = nearestPointInPlane;
                            }
                        }
                        Vec3 globalP2 = nearestPointInPlane.LocationGlobal;
                        var d2 = globalP2.distanceTo(point3D);
                        if (d2 < minDist) {
                            resultInfo = nearestPointInPlane;
                            minDist = d2;
                            maxDistPossible = minDist;
                        }
                    }
                }
                if (resultInfo != null) {
                    // When the left button is up, the point prefers to stay on its current object
                    // if that hit lies within MaxSnapDist of the overall best. This stops it from
                    // jumping between nearby curves.
                    if (otherInfo != null && (Control.MouseButtons & leftMouseButtons) != leftMouseButtons) {
                        var candidatesResult = otherInfo.LocationGlobal;
                        var resultDist = candidatesResult.distanceTo(resultInfo.LocationGlobal);
                        if (resultDist < MaxSnapDist()) {
                            resultInfo = otherInfo;

                            minDist = otherInfo.LocationGlobal.distanceTo(point3D);
                        }
                    }

                    // The snap is accepted only if the hit, projected onto the plane, lies within
                    // maxSnapDist of the point's location. The point then takes the hit's info,
                    // location and object.
                    var snappedResultToC1Plane = cplane.projectPoint(resultInfo.LocationGlobal);
                    if (point3D.distanceTo(snappedResultToC1Plane) < maxSnapDist) {
                        point.info = resultInfo;
                        point.location = resultInfo.LocationGlobal;
                        point.target = resultInfo.obj;
                        result = true;
                    }
                }
            } finally {
                if (!result) {
                    point.info = null;
                }
            }
        }

        /// <summary>
        /// The snap and pick tolerance follows the view size. For an 800×600 view it is 600/40 =
        /// 15, or 600/20 = 30 once all points are active. With no secondary scene it returns 0.
        /// </summary>
        double MaxSnapDist() {
            if (_cutView == null ||
                _cutView.SceneSecondary == null) {
                return 0;
            }

            bool reducedMode = _measurementPoints != null && _measurementPoints.All(x => x != null && x.active);
            return Math.Min(_cutView.SceneSecondary.ViewWidth, _cutView.SceneSecondary.ViewHeight) / (reducedMode ? 20 : 40);
        }

        /// <summary>
        /// Projects the point onto the plane, then tries to snap it to a curve. When no drag is in
        /// progress, the pair is then adjusted so the two points stay lastPointDist apart.
        /// </summary>
        private void Snap(MeasurementPoint point) {
            SnapToCutRectangle(point);
            SnapToIntersectionCurves(point);

            // locate both points on the line defined by them - center the result around their center
            if (lastPointDist != null &&
                (Control.MouseButtons & MouseButtons.Left) != MouseButtons.Left && _selectedMarker == null &&
                _measurementPoints[0] != null && _measurementPoints[1] != null &&
                _measurementPoints[0].active && _measurementPoints[1].active &&
                _measurementPoints[0].location != null && _measurementPoints[1].location != null) {
                // If neither point is snapped, both move symmetrically about their midpoint. For
                // p0=(0,0,0), p1=(4,0,0) and lastPointDist 2, the midpoint is (2,0,0) and the
                // points become (1,0,0) and (3,0,0). If only one point is snapped, the other
                // slides along their line.
                var p0 = _measurementPoints[0].location.Value;
                var p1 = _measurementPoints[1].location.Value;
                var p10 = p1 - p0;
                if (_measurementPoints[0].IsSnapped == false && _measurementPoints[1].IsSnapped == false) {
                    var center = p0 + p10 * 0.5;
                    p10.Normalize();
                    _measurementPoints[0].location = center - p10 * 0.5 * lastPointDist.Value;
                    _measurementPoints[1].location = center + p10 * 0.5 * lastPointDist.Value;
                } else if (_measurementPoints[0].IsSnapped == false) {
                    p10.Normalize();
                    _measurementPoints[0].location = p1 - p10 * lastPointDist.Value;
                } else if (_measurementPoints[1].IsSnapped == false) {
                    p10.Normalize();
                    _measurementPoints[1].location = p0 + p10 * lastPointDist.Value;
                }
            }

            // Records the current separation for the next call. It becomes null as soon as either
            // point is missing or inactive.
            if (_measurementPoints[0] != null &&
                _measurementPoints[1] != null &&
                _measurementPoints[0].active &&
                _measurementPoints[1].active &&
                _measurementPoints[0].location != null &&
                _measurementPoints[1].location != null) {
                lastPointDist = _measurementPoints[0].location.Value.distanceTo(_measurementPoints[1].location.Value);
            } else {
                lastPointDist = null;
            }
        }

        /// <summary>
        /// Marks that the next Snap() call must re-snap the points. Without this, Snap() does
        /// nothing.
        /// </summary>
        public void RequireSnap() {
            snapRequired = true;
        }
        public void Snap() {
            if (!snapRequired) {
                return;
            }
            // Re-snaps every active point in order. The pair adjustment inside Snap(point) may
            // move the other point too.
            for (int i = 0; i < _measurementPoints.Count(); ++i) {
                if (_measurementPoints[i] != null && _measurementPoints[i].active) {
                    Snap(_measurementPoints[i]);
                }
            }
            UpdateUI();
            snapRequired = false;
        }

        /// <summary>
        /// Markers are updated first, so the arrow and text see their current state.
        /// </summary>
        private void UpdateUI() {
            UpdateMarkers();
            UpdateArrow();
            UpdateText();
        }

        /// <summary>
        /// Resets every marker to the small radius with no highlight. It then highlights the point
        /// nearest the mouse, if that point lies within MaxSnapDist.
        /// </summary>
        private void UpdateMarkers() {
            if (_cutView == null || _selectedCylinder == null) {
                return;
            }
            // reset
            foreach(var hovered in _measurementPoints) { // reset
                if (hovered == null) {
                    continue;
                }
                const double size = 0.01;
                hovered.markerInMainScene.Radius = size;
                hovered.highlight = false;
                hovered.UpdateMarker();
            }

            MeasurementPoint nearestMarker = FindNearestMarker(_cutView.SceneSecondary.MouseRay);
            double MaxDistToMouse = MaxSnapDist();
            if (nearestMarker != null && nearestMarker.lastDistToMouse < MaxDistToMouse) {
                // The hover cylinder is placed on the highlighted point, aligned with the view
                // direction and given the marker's color. The main-scene copy of that point is
                // enlarged to minCutViewWidth.
                if (!_selectedCylinder.Location.isAlmostEqual(nearestMarker.location.Value)) {
                    _selectedCylinder.Location = nearestMarker.location.Value;
                }

                if (!_selectedCylinder.AxisDirection.isAlmostEqual(_cutView.SceneSecondary.ViewDirection)) {
                    _selectedCylinder.AxisDirection = _cutView.SceneSecondary.ViewDirection;
                }
                _selectedCylinder.Visible = true;
                _selectedCylinder.ColorDiffuse = nearestMarker.marker.ColorDiffuse;
                nearestMarker.highlight = true;
                nearestMarker.markerInMainScene.Radius = minCutViewWidth;
            } else {
                _selectedCylinder.Visible = false;
            }
        }

        /// <summary>
        /// Draws the arrow from the first point to the second when both are active, with identical
        /// geometry in both scenes.
        /// </summary>
        private void UpdateArrow() {
            if (_arrow == null) {
                return;
            }
            if (_measurementPoints[0] != null &&
                _measurementPoints[1] != null &&
                _measurementPoints[0].active &&
                _measurementPoints[1].active) {
                if (!_arrow.Start.isAlmostEqual(_measurementPoints[0].location.Value)) {
                    _arrow.Start = _measurementPoints[0].location.Value;
                    _arrowInMainScene.Start = _arrow.Start;
                }
                if (!_arrow.End.isAlmostEqual(_measurementPoints[1].location.Value)) {
                    _arrow.End = _measurementPoints[1].location.Value;
                    _arrowInMainScene.End = _arrow.End;
                }
                _arrow.Visible = true;
                _arrowInMainScene.Visible = true;
                // Arrow color uses the plain color if any point has snapping off, the unsnapped
                // color if a point requested snapping but holds no target, and the snapped color
                // only when all points are snapped.
                if (_measurementPoints.Any(x => x.snap == false)) {
                    SetArrowColor(_arrowColor);
                } else if (_measurementPoints.Any(x => x.IsSnapped == false)) {
                    SetArrowColor(_arrowColorUnSnapped);
                } else {
                    SetArrowColor(_arrowColorSnapped);
                }
                UpdateArrowSize(_arrow);
                UpdateArrowSize(_arrowInMainScene);
            } else {
                _arrow.Visible = false;
                _arrowInMainScene.Visible = false;
            }
        }

        private void SetArrowColor(Color color) {
            _arrow.ColorDiffuse = color;
            _arrowInMainScene.ColorDiffuse = color;

        }

        /// <summary>
        /// Sizes the arrow from the zoom-based radii. For a length of 10 and a head radius of 0.05,
        /// BodyHeadLengthRatio is min(3, 0.2)/10 = 0.02. A zero length divides by 1 and gives 0.
        /// </summary>
        private void UpdateArrowSize(ArrowObject arrow) {
            // Despite its name, this variable holds the arrow's length.
            var radiusToLengthRatio = arrow.Start.distanceTo(arrow.End);
            var bodyRadius = DesiredArrowBodyRadius(arrow.Viewer);
            var desiredArrowHeadRadius = DesiredArrowHeadRadius(arrow.Viewer);
            var bodyHeadLengthRatio = Math.Min(radiusToLengthRatio * 0.3, desiredArrowHeadRadius * 4.0) / (radiusToLengthRatio == 0 ? 1 : radiusToLengthRatio);
            var current = new Vec3(arrow.BodyRadiusToLengthRatio, arrow.HeadRadiusToBodyRadiusRatio, arrow.BodyHeadLengthRatio);
            var desired = new Vec3(-bodyRadius, -desiredArrowHeadRadius, bodyHeadLengthRatio);
            // Writes the three properties only when at least one differs from the desired value.
            if (current.isAlmostEqual(desired)) {
                return;
            }
            arrow.BodyRadiusToLengthRatio = -bodyRadius;
            arrow.HeadRadiusToBodyRadiusRatio = -desiredArrowHeadRadius;
            arrow.BodyHeadLengthRatio = bodyHeadLengthRatio;
        }

        /// <summary>
        /// Shows the distance next to the point that lies further along the view's right axis. The
        /// label is hidden while either point has lost its snap target, or while fewer than two
        /// points are active.
        /// </summary>
        private void UpdateText() {
            if (_text == null) {
                return;
            }

            if (_measurementPoints[0] != null &&
                _measurementPoints[1] != null &&
                _measurementPoints[0].active &&
                _measurementPoints[1].active  &&
                _cutView != null &&
                _cutView.SceneSecondary != null) {

                if (_measurementPoints.All(x => x.LostSnapping == false)) {
                    var rightAxis = _cutView.SceneSecondary.ViewAxisRight;
                    var dot0 = rightAxis.Dot (_measurementPoints[0].location.Value);
                    var dot1 = rightAxis.Dot (_measurementPoints[1].location.Value);
                    var point = dot0 > dot1 ? _measurementPoints[0].location.Value : _measurementPoints[1].location.Value;
                    if (!_text.Location.isAlmostEqual(point)) {
                        _text.Location = point;
                    }
                    var dist = Math.Abs(_measurementPoints[0].location.Value.distanceTo(_measurementPoints[1].location.Value));
                    // Debug mode prints the raw double. Otherwise the value is formatted with the
                    // configured number of decimal digits. The leading spaces keep the text off
                    // the marker.
                    if (DebugMode) {
                        _text.Text = "  " + dist.ToString();
                    } else {
                        _text.Text = "  " + UserInputFloat.ToString(dist, ApplicationSettings.ToothCutViewDigitsAfterDecimalPoint, true);
                    }
                    _text.FontSize = TextObjectFontSize(_text.Viewer);
                    _text.Visible = true;
                } else {
                    _text.Visible = false;
                }
            } else {
                _text.Visible = false;
            }
        }

        /// <summary>
        /// The body radius is 0.01 divided by the zoom factor, capped at 1. Zoom 2 gives 0.005,
        /// zoom 0.005 gives 1. A missing viewer or a zoom of 0 or less counts as zoom 1.
        /// </summary>
        private double DesiredArrowBodyRadius(Viewer Viewer) {
            var zoomFactor = Viewer == null || Viewer.ZoomFactor <= 0 ? 1.0 : Viewer.ZoomFactor;
            return Math.Min(1.0, 0.01 / zoomFactor);
        }

        private double DesiredArrowHeadRadius(Viewer Viewer) {
            return DesiredArrowBodyRadius(Viewer) * _arrowBodyRadiusToArrowHeadRadius;
        }

        /// <summary>
        /// Text height is seven times the arrow body radius, so the label scales with zoom like the
        /// arrow does.
        /// </summary>
        private double TextObjectFontSize(Viewer Viewer) {
            var heightInSceneSpace = DesiredArrowBodyRadius(Viewer) * 7.0;
            return heightInSceneSpace;
        }


        /// <summary>
        /// Skipped when the primary scene's freeform type is TryNone and the secondary viewer lacks
        /// input focus. Otherwise it refreshes mouse distances, runs any pending snap, and redraws.
        /// </summary>
        private void OnBeginFrame(Viewer viewer) {
            if (_cutView.ScenePrimary.FreeformSettings.type == FreeformType.TryNone && !_cutView.SceneSecondary.ViewerInputFocus) {
                return;
            }
            UpdateMarkerMouseDistances();
            Snap();
            UpdateUI();
        }

        /// <summary>
        /// Holding the left button while pressing the right one deletes the marker being dragged. A
        /// pure left press picks the marker nearest the mouse for dragging, or places a new point
        /// at the hit.
        /// </summary>
        private void OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull) {
            if (argsMayBeNull == null ||
                _cutView == null ||
                _cutView.SceneSecondary == null ||
                _cutView.SceneSecondary.IsMouseViewIsActivated ||
                argsMayBeNull.ObjectPartInfo == null) {
                return;
            }

            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left &&
                argsMayBeNull.Button == MouseButtons.Right) {
                // a delete
                if (_selectedMarker != null) {
                    _selectedMarker.active = false;
                    _selectedMarker = null;
                }
                return;
            }
            // Any other button combination, or a press while a drag is in progress, is ignored.
            if(Control.MouseButtons != MouseButtons.Left) {
                return;
            }

            if (_selectedMarker != null) {
                return;
            }

            MeasurementPoint selectedMarker = null;
            // override
            var nearestMarker = FindNearestMarker(argsMayBeNull.ObjectPartInfo.RayGlobal);
            var MaxSnapDistance = MaxSnapDist();
            if (nearestMarker != null && nearestMarker.lastDistToMouse < MaxSnapDistance) {
                selectedMarker = nearestMarker;
            }

            if (selectedMarker == null) {
                // When every slot is already active, a new press starts a fresh measurement. All
                // points are cleared, and the first slot receives the new point.
                if (_measurementPoints.All(x => x.active == true)) {
                    foreach (var m in _measurementPoints) {
                        m.active = false;
                    }
                }
                bool added = false;
                for (int i = 0; i < _measurementPoints.Count(); ++i) {
                    if (_measurementPoints[i].active == false) {
                        _measurementPoints[i].info = argsMayBeNull.ObjectPartInfo;
                        _measurementPoints[i].location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                        _measurementPoints[i].active = true;
                        added = true;
                        // Holding exactly Ctrl places the point without snapping. If snapping was
                        // requested but found no target, it is switched off, so the marker shows
                        // the plain color.
                        _measurementPoints[i].snap = !(Control.ModifierKeys == Keys.Control);
                        Snap(_measurementPoints[i]);
                        if (_measurementPoints[i].LostSnapping) {
                            _measurementPoints[i].snap = false;
                        }
                        _selectedMarker = _measurementPoints[i];
                        break;
                    }
                }
                if (!added) {
                    ClearMeasurment();
                }
            }

            // A picked marker jumps to the hit location, is re-snapped and becomes the dragged
            // marker.
            if (selectedMarker != null) {
                selectedMarker.location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                selectedMarker.active = true;
                Snap(selectedMarker);
                _selectedMarker = selectedMarker;
                if (_selectedMarker.LostSnapping) {
                    _selectedMarker.snap = false;
                }
            }
            UpdateUI();
        }

        /// <summary>
        /// Delete removes the dragged marker if there is one. Otherwise it removes the first
        /// highlighted (hovered) point. Visuals refresh on the next UpdateUI.
        /// </summary>
        private void SceneSecondary_KeyDown(object sender, KeyEventArgs e) {
            if (e.KeyCode != Keys.Delete) {
                return;
            }
            if (_selectedMarker != null) {
                _selectedMarker.active = false;
                _selectedMarker = null;
            } else {
                foreach (var m in _measurementPoints) {
                    if (m == null) {
                        continue;
                    }
                    if (m.highlight) {
                        m.active = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Releasing the left button ends the drag. The next Snap(point) calls may then apply the
        /// pair-distance adjustment again.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e) {
            if (e.Button != MouseButtons.Left) {
                return;
            }
            this._selectedMarker = null;
            UpdateUI();
        }

        /// <summary>
        /// Ends the drag on any button release over an object.
        /// </summary>
        private void OnMouseUpObject(ViewerMouseEventArgs argsMayBeNull) {
            this._selectedMarker = null;
        }
        /// <summary>
        /// During a left drag, the dragged marker follows the hit point and is re-snapped. Ctrl
        /// turns snapping off for that move.
        /// </summary>
        private void OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull) {
            if (argsMayBeNull == null ||
                argsMayBeNull.Button != MouseButtons.Left ||
                _cutView == null ||
                _cutView.SceneSecondary == null ||
                _cutView.SceneSecondary.IsMouseViewIsActivated ||
                argsMayBeNull.ObjectPartInfo == null) {
                return;
            }
            if (_selectedMarker != null) {
                this.RequireSnap();
                _selectedMarker.location = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                _selectedMarker.snap = !(Control.ModifierKeys == Keys.Control);
            }
            this.Snap();
            if (_selectedMarker != null && _selectedMarker.LostSnapping) {
                _selectedMarker.snap = false;
            }
            UpdateUI();
        }
    }

    /// <summary>
    /// Counts live locks in a static counter shared by all instances. Constructing one adds 1, and
    /// each Dispose call subtracts 1. The count is accurate only if each instance is disposed
    /// exactly once.
    /// </summary>
    private class IgnoreAutoRotationLock : IDisposable {
        public static int counter;
        public IgnoreAutoRotationLock() {
            counter++;
        }
        public void Dispose() {
            counter--;
        }
    }
    private partial class CutByPartsCalculator {
        private static Func<Tooth, int> dtg;

    }
}
}
