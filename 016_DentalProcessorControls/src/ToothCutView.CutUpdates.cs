/*
 * Positions a cutting rectangle in a dental 3D scene and keeps a secondary cut view, clip planes
 * and intersection-line render effects in step with it. A tooth bow spline estimated from the jaw
 * maps a slider parameter between 0 and 1 to points along the arch. Moving the slider applies a
 * relative transform to the alignment edit interface. Placing the cut at a location syncs the
 * slider, the clip planes and the secondary camera. The methods share _toothBow, _bowUp,
 * _lastBowParam, _teethWithPosition and _cutRectangle, so UpdateToothBow (which also refreshes
 * _teethWithPosition) must run before SetInitialCutPosition can use the bow.
 */
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using DentalData;
    using DentalGUIHelper;
    using DentalHelperLib;

    using GalaSoft.MvvmLight.Messaging;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using Color = System.Drawing.Color;
    using Matrix4 = DentalBaseDotNet.Matrix4;
    using Point = System.Windows.Point;
    using Scene = DentalData.Scene;
    using Viewer = DentalBaseDotNet.Viewer;
    using config = DentalData.Config.ApplicationSettings;
    using LineSegment = DentalBaseDotNet.LineSegment;

    /// <summary>
    ///   Interaction logic for ToothCutView.xaml.
    /// </summary>
    public partial class ToothCutView
    {
        #region Methods

        /// <summary>
        /// Puts the orientation marker on a corner of the cut rectangle's oriented box, scaling
        /// each axis to the sum of the box's first two axis lengths so the marker grows with the
        /// rectangle; for example, lengths x=10 and y=6 give 16-unit marker axes. Nothing happens
        /// while either object is missing.
        /// </summary>
        protected void UpdateOrientationMarker()
        {
            if (this._cutRectangle == null || this._orientationMarker == null)
            {
                return;
            }

            Vec3 lengths = this._cutRectangle.BoundingBoxO.AxisLengths;
            double length = lengths.x + lengths.y;

            // GetNormalizedOrDefault returns the zero vector for a degenerate box axis, which
            // collapses that marker axis instead of normalizing a zero-length vector; corner index
            // 7 of the box is the origin.
            this._orientationMarker.MatrixToWorld =
                Matrix4.TransformationToCoordinateSystem(
                    axisX: this._cutRectangle.BoundingBoxO.GetAxis(0).GetNormalizedOrDefault(Vec3.Zero) * length,
                    axisY: this._cutRectangle.BoundingBoxO.GetAxis(1).GetNormalizedOrDefault(Vec3.Zero) * length,
                    axisZ: this._cutRectangle.BoundingBoxO.GetAxis(2).GetNormalizedOrDefault(Vec3.Zero) * length,
                    origin: this._cutRectangle.BoundingBoxO.GetCorner(7));
        }

        /// <summary>
        /// Sets the starting pose of the cut. With a bow, the centre lies on the bow at the middle
        /// sorted tooth, or at u=0.5. Without a bow, it is the centre of a single-tooth part's box
        /// or of the union of visible meshes. It then builds a frame from that centre, moves the
        /// alignment edit interface there, and lets SetCutsFromPosition sync the slider, clip
        /// planes and views.
        /// </summary>
        private void SetInitialCutPosition()
        {
            if (this._scene == null || this._alignmentEditInterface == null)
            {
                return;
            }

            this.ResetCutControls();

            // This stays the normal only when there is no bow; in the bow branch the out parameter
            // replaces it with the bow normal.
            Vec3 upVector = Vec3.AxisX;
            Vec3 rectCenter;

            if (this._toothBow != null)
            {
                double center = 0.5;

                // set cut center to middle of tooth if available
                if (this._teethWithPosition != null && this._teethWithPosition.Count > 0)
                {
                    // The list is sorted along the jaw by UpdateToothComboBox, so Count / 2 picks
                    // the middle tooth; for example, 14 teeth give index 7.
                    Vec3? toothCenter = this._teethWithPosition[index: this._teethWithPosition.Count / 2].Center;
                    if (toothCenter.HasValue)
                    {
                        int index1 = 0, index2 = 0;
                        this._toothBow.GetNearestRenderPoint(
                            referencePoint: toothCenter.Value,
                            index1: ref index1,
                            index2: ref index2);

                        // Turns the two nearest render point indices into a bow parameter in [0,
                        // 1], so the cut starts at that tooth rather than at the bow midpoint.
                        center = this._toothBow.GetPointParameterBetween0And1(index1: index1, index2: index2);
                    }
                }

                // The bow normal at the chosen parameter comes back as upVector and later becomes
                // the negated Z axis of the rectangle frame.
                rectCenter = this._toothBow.RenderPointByParameterBetween0And1(
                    u: center,
                    skipDoublePoints: true,
                    normal: out upVector);
            }
            else
            {
                // The default box is empty; ExtendBy grows it part by part.
                OBox3 centerBox = default(OBox3);

                if (this._jaw != null)
                {
                    foreach (ToothPart part in this._jaw.AllParts)
                    {
                        // Each part is added to the union before the test. The first single-tooth
                        // part with a non-empty box then replaces the whole union, so the union of
                        // all parts is used only when no such part exists.
                        centerBox.ExtendBy(pOBox: part.BoundingBox, removeExtendedFlag: false);

                        if (part.Teeth.Count == 1 && !part.BoundingBox.IsEmpty)
                        {
                            centerBox = part.BoundingBox;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a jaw, the box covers only visible, undisposed mesh objects of the
                    // primary scene.
                    foreach (ViewerObject vo in this._addedViewerObjectsPrimary)
                    {
                        if (!vo.Visible || !vo.IsMeshObject || vo.IsDisposedViewerObject)
                        {
                            continue;
                        }

                        centerBox.ExtendBy(pOBox: vo.BoundingBox, removeExtendedFlag: false);
                    }
                }

                // An empty box, such as one from a scene with no qualifying objects, places the
                // cut at the world origin.
                rectCenter = centerBox.IsEmpty ? Vec3.Zero : centerBox.Center;
            }

            upVector.Normalize();
            // With a bow, the rectangle's up direction is _bowUp from UpdateToothBow; otherwise it
            // is world Z.
            Vec3 rectUp = this._toothBow == null ? Vec3.AxisZ : this._bowUp;
            // Forward is perpendicular to both the normal and the up direction. Without a bow,
            // upVector is X and rectUp is Z, so with the usual cross product, forward is -Y.
            Vec3 rectForward = upVector.Cross(vec: rectUp);

            // The frame uses forward as X, up as Y and the negated bow normal as Z, centred at
            // rectCenter.
            Matrix4 target = Matrix4.TransformationToCoordinateSystem(axisX: rectForward, axisY: rectUp, axisZ: -upVector, origin: rectCenter);
            // Combining the interface's current from-world matrix with the target moves it from
            // its present pose to the target pose, instead of adding the target on top of wherever
            // it already was.
            this._alignmentEditInterface.Transform(this._alignmentEditInterface.MatrixFromWorld * target);

            // Syncs the slider, clip planes and secondary view to the new centre; this must follow
            // the transform so all of them see the final pose.
            this.SetCutsFromPosition(location: rectCenter);
        }

        /// <summary>
        /// Zooms the viewer to a 20-unit square around its current view centre in the view plane,
        /// leaving the depth axis unscaled; a null viewer is ignored.
        /// </summary>
        private void SetDefaultZoom(Viewer viewer)
        {
            if (viewer == null)
            {
                return;
            }

            const double Width = 20.0;
            var box = new OBox3(
                center: viewer.ViewCenter,
                axisX: viewer.ViewAxisRight * Width,
                axisY: viewer.ViewAxisUp * Width,
                axisZ: viewer.ViewAxisZ);

            viewer.ZoomToBox(box);
        }

        /// <summary>
        /// Rebuilds the tooth bow spline from the jaw estimates and disposes the old bow first. If
        /// both estimates are non-empty with equal counts, the bow runs through their pairwise
        /// midpoints and is drawn orange. Otherwise it uses one estimate alone: bottomPoints in
        /// red, or topPoints in blue. If neither has points, there is no bow. It then derives
        /// _bowUp, enables or disables the slider, and refreshes the tooth list.
        /// </summary>
        private void UpdateToothBow()
        {
            if (this._scene == null)
            {
                return;
            }

            if (this._toothBow != null)
            {
                this._toothBow.Dispose();
                this._toothBow = null;
            }

            // bottomPoints holds the estimate made with upperJaw true, and topPoints the one made
            // with upperJaw false.
            List<KeyValuePair<int, Vec3>> bottomPoints = ToothBowCurve.Estimate(jaw: this._jaw, upperJaw: true, scene: this._scene);
            List<KeyValuePair<int, Vec3>> topPoints = ToothBowCurve.Estimate(jaw: this._jaw, upperJaw: false, scene: this._scene);

            // get middle
            if (topPoints != null && bottomPoints != null && topPoints.Count == bottomPoints.Count && topPoints.Count != 0)
            {
                this._toothBow = new SplineCurveDrawingInterface(viewer: this._scene, allowInserting: false, loop: false, degree: 4)
                                     {
                                         IsAddedToViewer = false,
                                         SerializationDisabled = true,
                                         ColorOfLine = Color.Orange,
                                         ColorOfErrors = Color.Orange
                                     };

                // After the reversal, element i of bottomPoints is averaged with the element at
                // the opposite end of the original topPoints order; for example, with 16 points
                // each, bottom[0] pairs with the last original top point.
                topPoints.Reverse(); // for correct orientation

                for (int i = 0; i < bottomPoints.Count; i++)
                {
                    this._toothBow.AddControlPoint(
                        point: ((bottomPoints[index: i].Value + topPoints[index: i].Value) * 0.5),
                        normal: Vec3.AxisZ);
                }
            }
            else if (bottomPoints != null && bottomPoints.Count > 0)
            {
                // In the bottom-only case the curve follows the estimate in reverse order, while
                // the top-only case below keeps the estimate's own order.
                bottomPoints.Reverse(); // for correct orientation

                this._toothBow = new SplineCurveDrawingInterface(viewer: this._scene, allowInserting: false, loop: false, degree: 4)
                                     {
                                         IsAddedToViewer = false,
                                         SerializationDisabled = true,
                                         ColorOfLine = Color.Red,
                                         ColorOfErrors = Color.Red
                                     };

                foreach (KeyValuePair<int, Vec3> pair in bottomPoints)
                {
                    this._toothBow.AddControlPoint(point: pair.Value, normal: Vec3.AxisZ);
                }
            }
            else if (topPoints != null && topPoints.Count > 0)
            {
                this._toothBow = new SplineCurveDrawingInterface(viewer: this._scene, allowInserting: false, loop: false, degree: 4)
                                     {
                                         IsAddedToViewer = false,
                                         SerializationDisabled = true,
                                         ColorOfLine = Color.Blue,
                                         ColorOfErrors = Color.Blue
                                     };

                foreach (KeyValuePair<int, Vec3> pair in topPoints)
                {
                    this._toothBow.AddControlPoint(point: pair.Value, normal: Vec3.AxisZ);
                }
            }

            // compute orientation of tooth bow for better slider handling
            if (this._toothBow != null && this._toothBow.ControlPointCount >= 16)
            {
                const int PointToCheck = 0;
                this._bowUp = (this._toothBow.ControlPoints[index: PointToCheck] - this._toothBow.ControlPoints[index: 8])
                    .Cross(this._toothBow.ControlPoints[index: PointToCheck] - this._toothBow.ControlPoints[index: 15]);
                this._bowUp.Normalize();

                // Moves the slider to the parameter nearest the current interface location on the
                // new bow.
                this.UpdateSliderValue();
                this.toothBowSlider.IsEnabled = true;
            }
            else
            {
                this._bowUp = Vec3.AxisZ;
                this.toothBowSlider.IsEnabled = false;
            }

            this.UpdateToothComboBox();
        }

        /// <summary>
        /// Collects the teeth that have at least one part belonging to that tooth alone and not of
        /// the attachment, bridge or butt type, and whose centre exists and is finite. It sorts
        /// them along the jaw and stores them both as _teethWithPosition and as the combo box
        /// items. It needs both a scene and a jaw; otherwise the previous list stays.
        /// </summary>
        private void UpdateToothComboBox()
        {
            if (this._scene == null || this._jaw == null)
            {
                return;
            }

            var ignoredPartTypes = new ToothPartTypeCollection(
                ToothPartType.Attachment,
                ToothPartType.Bridge,
                ToothPartType.Butt);

            var teethWithPosition = new List<Tooth>();

            foreach (Tooth tooth in this._jaw.Teeth)
            {
                List<ToothPart> parts = tooth.Parts;
                // The local function captures ignoredPartTypes, so the same excluded types apply
                // to every tooth.
                bool CheckParts(ToothPart p) => p.Teeth.Count == 1 && !ignoredPartTypes.Contains(p.PartType);

                if (parts.Where(CheckParts).Count() != 0)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (tooth.Center != null && !tooth.Center.Value.isNaN_Or_Infinity)
                    {
                        teethWithPosition.Add(tooth);
                    }
                }
            }

            // This ordering is what lets SetInitialCutPosition take the middle element as the
            // middle tooth.
            ToothSorter.SortTeethAlongJaw(teeth: teethWithPosition);
            this._teethWithPosition = teethWithPosition;

            this._toothCutViewSettings.toothComboBox.ItemsSource = teethWithPosition;
        }

        /// <summary>
        /// Moves the cut when the slider parameter differs from _lastBowParam. It reads the bow
        /// point and normal at the old and new parameters, then applies a relative transform that
        /// translates between the points and turns the old normal onto the new one. A zero normal
        /// at either end aborts the move without updating _lastBowParam.
        /// </summary>
        private void UpdateCutPositionFromSliders()
        {
            if (this._toothBow == null || this._scene == null)
            {
                return;
            }

            // UpdateSliderValue stores _lastBowParam before setting the slider value, so a value
            // change from that method that reaches here finds equal parameters and does not move
            // the cut again.
            if (this.toothBowSlider.Value.Value == this._lastBowParam)
            {
                return;
            }

            if (this._alignmentEditInterface == null)
            {
                return;
            }

            Vec3 upStart;
            Vec3 rectCenterStart = this._toothBow.RenderPointByParameterBetween0And1(u: this._lastBowParam, skipDoublePoints: true, normal: out upStart);
            if (upStart.isZeroVector)
            {
                return;
            }
            upStart.Normalize();

            Vec3 rectCenterTarget = this._toothBow.RenderPointByParameterBetween0And1(u: this.toothBowSlider.Value.Value, skipDoublePoints: true, normal: out Vec3 upTarget);
            if (upTarget.isZeroVector)
            {
                return;
            }
            upTarget.Normalize();

            // Translates by the difference of the bow points and rotates the old normal into the
            // new one about the target point; on a straight stretch both normals match, leaving a
            // pure translation.
            Matrix4 target = Matrix4.Translation(offset: rectCenterTarget - rectCenterStart) *
                             Matrix4.Rotation(axisFrom: upStart, axisTo: upTarget, rotationCenter: rectCenterTarget);

            this._alignmentEditInterface.Transform(target);
            // The parameter is stored only after the transform succeeds, so an aborted move is
            // measured from the same old point next time.
            this._lastBowParam = this.toothBowSlider.Value.Value;

            // Both scenes are asked to redraw, because the cut affects the main view and the
            // secondary cut view.
            this._scene.EnforceDrawSoon();
            if (this._cutView.SceneSecondary != null)
            {
                this._cutView.SceneSecondary.EnforceDrawSoon();
            }
        }

        /// <summary>
        /// Fits the click rectangle over the secondary view. It lies in the cut plane at the
        /// projection of the view centre, with axes along the view's right, up and viewing
        /// directions.
        /// </summary>
        private void UpdateClickRectangle()
        {
            if (this._cutView == null)
            {
                return;
            }

            Scene cutViewScene = this._cutView.SceneSecondary;

            // Each side is at least _rectSize, so a small or zoomed-in view still gets a usable
            // click area.
            double width = Math.Max(cutViewScene.ViewWidth, _rectSize);
            double height = Math.Max(cutViewScene.ViewHeight, _rectSize);

            CPlane plane = this._cutRectangle.GetPlane();
            Vec3 center = plane.projectPoint(p: cutViewScene.ViewCenter);

            this._clickRectangle.MatrixToWorld = Matrix4.TransformationToCoordinateSystem(
                axisX: (cutViewScene.ViewAxisRight * width),
                axisY: (cutViewScene.ViewAxisUp * height),
                axisZ: cutViewScene.ViewDirection,
                origin: center);
        }

        /// <summary>
        ///   Updates the views.
        /// </summary>
        /// <param name="triggerRedrawSoon">if set to <c>true</c> [trigger redraw soon].</param>
        private void UpdateViews(bool triggerRedrawSoon = true)
        {
            // Aligns the secondary camera with the cut rectangle, then refreshes the click
            // rectangle and the measurement snap. It returns early without a secondary scene or
            // rectangle.
            if (this._cutView == null || this._cutView.SceneSecondary == null || this._cutRectangle == null)
            {
                return;
            }

            Scene secondaryScene = this._cutView.SceneSecondary;
            CutViewRectangleObject cuttingRectangle = this._cutRectangle;

            // The view's X and Y follow the rectangle's local axes, and the view Z is opposite the
            // rectangle's Z, so the camera faces the cut plane from one fixed side.
            secondaryScene.SetViewAxes(
                axisX: cuttingRectangle.MatrixToWorld.MultDirMatrix(v: Vec3.AxisX),
                axisY: cuttingRectangle.MatrixToWorld.MultDirMatrix(v: Vec3.AxisY),
                axisZ: cuttingRectangle.MatrixToWorld.MultDirMatrix(v: -Vec3.AxisZ));

            secondaryScene.SetViewCenter(pos: cuttingRectangle.Location);
            secondaryScene.SetRotationCenter(location: cuttingRectangle.Location, synchronizeViews: false);

            // The view width is twice the rectangle's X axis length; for example, a length of 12
            // gives a width of 24.
            secondaryScene.ViewWidth = 2 * cuttingRectangle.BoundingBoxO.AxisLengths.x;

            this.UpdateClickRectangle();

            if (this._quickMeasureHelper != null)
            {
                this._quickMeasureHelper.Snap();
            }

            if (triggerRedrawSoon)
            {
                secondaryScene.EnforceDrawSoon();
            }
        }

        /// <summary>
        /// Updates the clip planes.
        /// </summary>
        /// <param name="scene">The scene.</param>
        private void UpdateClipPlanes(Scene scene)
        {
            // Places two clip planes on the cut rectangle's plane and sets how the second one
            // draws its intersection line. It does nothing without a scene or rectangle.
            if (scene == null || this._cutRectangle == null)
            {
                return;
            }

            CPlane cp = this._cutRectangle.GetPlane();
            Color intersectionLineColor = this._cutColor;

            // The first plane is used only when the clip-cap-without-back radio button is checked;
            // an unset IsChecked counts as unchecked.
            if (this._toothCutViewSettings.clipCapWithoutBackRadioButton.IsChecked.GetValueOrDefault(defaultValue: false))
            {
                // This plane sits 0.05 units along the normal from the plane used for the second
                // clip plane.
                scene.set_ViewClipPlanes(cpID: this._clipPlaneIds.Item1,
                                         cp: new CPlane(pNormal: cp.Normal, pPoint: cp.Point + cp.Normal * 0.05));
                scene.set_ViewClipPlanesEnabled(cpID: this._clipPlaneIds.Item1, b: true);
            }
            else
            {
                scene.set_ViewClipPlanesEnabled(cpID: this._clipPlaneIds.Item1, b: false);
            }

            // The second plane lies exactly on the cut plane and is always enabled.
            scene.set_ViewClipPlanes(cpID: this._clipPlaneIds.Item2, cp: new CPlane(pNormal: cp.Normal, pPoint: cp.Point));
            scene.set_ViewClipPlanesEnabled(cpID: this._clipPlaneIds.Item2, b: true);

            // In intersection-line mode the clip plane's own line is switched off; otherwise it is
            // drawn 1 pixel wide in _cutColor.
            if (this._intersectionLineDrawingEnabled)
            {
                scene.set_ViewClipPlaneDrawIntersectionLine(
                    clipPlaneID: this._clipPlaneIds.Item2,
                    draw: false);
            }
            else
            {
                scene.set_ViewClipPlaneIntersectionLineWidth(clipPlaneID: this._clipPlaneIds.Item2, lineWidth: 1);
                scene.set_ViewClipPlaneIntersectionLineColor(clipPlaneID: this._clipPlaneIds.Item2, color: intersectionLineColor);

                // Transparency sorting counts as on when the scene's mode lies between the WBOI
                // and PeelingEVR mode constants inclusive and some secondary object uses vertex
                // colouring with opacity other than 1; in that case the line is not drawn.
                bool TransparencySortingOn = scene.TransparencyMode >= Viewer.modeTransparencyWBOI &&
                                             scene.TransparencyMode <= Viewer.modeTransparencyPeelingEVR &&
                                             this._addedViewerObjectsSecondary.Any(x => x.UseVertexColoring && !(x.Opacity == 1));

                scene.set_ViewClipPlaneDrawIntersectionLine(clipPlaneID: this._clipPlaneIds.Item2, draw: !TransparencySortingOn);
            }

            scene.EnforceDrawSoon();
        }

        /// <summary>
        /// Updates the secondary clip planes.
        /// </summary>
        private void UpdateSecondaryClipPlanes()
        {
            // Refreshes clip planes for the secondary scene when any of the three drawing modes is
            // on, then refreshes the render effect of each secondary object paired with a primary
            // one. With no mode on, the clip planes keep their last state.
            if (this._cutView == null || this._cutView.SceneSecondary == null)
            {
                return;
            }

            if (this._clippedMeshDrawingEnabled)
            {
                this.UpdateClipPlanes(scene: this._cutView.SceneSecondary);
            }
            else if (this._intersectionLineDrawingEnabled)
            {
                this.UpdateClipPlanes(scene: this._cutView.SceneSecondary);
            }
            else if (this._clipCapDrawingEnabled)
            {
                // Clip-cap mode also gives every secondary object shininess 1 and a black specular
                // colour.
                this.UpdateClipPlanes(scene: this._cutView.SceneSecondary);

                foreach (ViewerObject vo in this._addedViewerObjectsSecondary)
                {
                    vo.ColorShininess = 1;
                    vo.ColorSpecular = Color.Black;
                }
            }

            foreach (ViewerObject vo in this._cutView.PrimaryViewObjects)
            {
                ViewerObject secondaryPart = this._cutView.GetSecondary(primaryObject: vo);

                // Primary objects that have been disposed are skipped, so their secondary
                // counterparts keep their current effect.
                if (!vo.IsDisposedViewerObject)
                {
                    this.UpdateRenderEffect(secondaryPart: secondaryPart);
                }
            }
        }

        /// <summary>
        /// Finds the shared intersection mesh created for a main-scene object and configures it as
        /// an intersection line against the cut rectangle. Objects without an entry are ignored.
        /// </summary>
        private void UpdateMainSceneIntersectionLine(ViewerObject vobjInMainScene)
        {
            if (vobjInMainScene == null || this._cutRectangle == null)
            {
                return;
            }

            this._mainViewIntersectionCurveObjects.TryGetValue(key: vobjInMainScene, value: out ViewerObject cutMesh);

            if (cutMesh == null)
            {
                return;
            }

            cutMesh.SetRenderEffect("IntersectionLine");
            // The intersector matrix is the rectangle's from-world matrix followed by a 0.1
            // scaling, the same value the secondary parts get in intersection-line mode.
            cutMesh.SetRenderEffectParameter(name: "intersector_matrix", value: this._cutRectangle.MatrixFromWorld * Matrix4.Scaling(factor: 0.1));
            cutMesh.LineThickness = 2;
        }

        /// <summary>
        /// Updates the render effect of a secondary part.
        /// </summary>
        /// <param name="secondaryPart">The secondary part.</param>
        private void UpdateRenderEffect(ViewerObject secondaryPart)
        {
            // Chooses the secondary object's render effect by mode, in this priority: clipped
            // mesh, then intersection line, then clip cap. With none enabled, the effect is left
            // as it is.
            if (secondaryPart == null || this._cutView == null)
            {
                return;
            }

            if (this._clippedMeshDrawingEnabled)
            {
                ViewerObject primaryPart = this._cutView.GetPrimary(secondaryObject: secondaryPart);
                // A missing primary, or a primary whose effect name is on
                // renderEffectNameBlacklist, clears the secondary effect instead of copying it.
                if (primaryPart != null && !renderEffectNameBlacklist.Contains(item: primaryPart.RenderEffectName))
                {
                    // copyOnlyOnDifference receives whether the two effect names currently differ.
                    secondaryPart.SetRenderEffectFrom(otherViewerObject: primaryPart, copyOnlyOnDifference: secondaryPart.RenderEffectName != primaryPart.RenderEffectName);
                }
                else
                {
                    secondaryPart.SetRenderEffect(renderEffectName: null);
                }

                return;
            }

            if (this._intersectionLineDrawingEnabled)
            {
                secondaryPart.SetRenderEffect("IntersectionLine");
                // This needs _cutRectangle; the method checks only the part and the cut view.
                secondaryPart.SetRenderEffectParameter(name: "intersector_matrix", value: this._cutRectangle.MatrixFromWorld * Matrix4.Scaling(factor: 0.1));
                secondaryPart.SetRenderEffectParameter(name: "allow_vertex_colors", value: true);
                secondaryPart.LineThickness = 2;
                return;
            }

            if (this._clipCapDrawingEnabled)
            {
                secondaryPart.SetRenderEffect(renderEffectName: "ClipCap");
            }
        }

        /// <summary>
        /// Updates the secondaryClipPlanes.
        /// </summary>
        private void UpdateClipPlanes()
        {
            // Refreshes the secondary scene first, then the intersection line of every tracked
            // main-scene object, then flags the space ruler marker for update.
            this.UpdateSecondaryClipPlanes();

            foreach (ViewerObject vo in this._mainViewIntersectionCurveObjects.Keys)
            {
                this.UpdateMainSceneIntersectionLine(vobjInMainScene: vo);
            }

            this._spaceRulerMarkerUpdateNeeded = true;
        }

        /// <summary>
        /// Re-anchors the cut at a location. The slider is synced first, so _lastBowParam already
        /// matches and a resulting slider change does not move the cut a second time. The interface
        /// is then moved, followed by the clip planes and the views.
        /// </summary>
        private void SetCutsFromPosition(Vec3 location)
        {
            this.UpdateSliderValue(location: location);

            if (this._alignmentEditInterface != null)
            {
                this._alignmentEditInterface.Location = location;
                this._alignmentEditInterface.UpdateRotationCenter();
            }

            this.UpdateClipPlanes();
            this.UpdateViews(triggerRedrawSoon: true);
        }

        /// <summary>
        /// Syncs the slider to the alignment edit interface's current location, if that interface
        /// exists.
        /// </summary>
        private void UpdateSliderValue()
        {
            if (this._alignmentEditInterface == null)
            {
                return;
            }

            this.UpdateSliderValue(location: this._alignmentEditInterface.Location);
        }

        /// <summary>
        /// Maps a location to the nearest bow parameter and writes it to _lastBowParam before the
        /// slider. Without a bow, only a measurement snap is requested.
        /// </summary>
        private void UpdateSliderValue(Vec3 location)
        {
            int index1 = 0, index2 = 0;
            if (this._toothBow != null)
            {
                this._toothBow.GetNearestRenderPoint(referencePoint: location, index1: ref index1, index2: ref index2);

                double toothBowValue = this._toothBow.GetPointParameterBetween0And1(index1: index1, index2: index2);
                this._lastBowParam = toothBowValue;
                this.toothBowSlider.Value = toothBowValue;
            }

            if (this._quickMeasureHelper != null)
            {
                this._quickMeasureHelper.RequireSnap();
            }
        }

        /// <summary>
        /// Saves the control's actual size so SetCutViewDimensionsFromApplicationSetting can
        /// restore it later.
        /// </summary>
        private void StoreCutViewDimensionsToApplicationSettings()
        {
            config.ToothCutViewWidth = this.ActualWidth;
            config.ToothCutViewHeight = this.ActualHeight;
        }

        /// <summary>
        /// Sets the cut view dimensions using width and height values stored in application settings.
        /// </summary>
        /// <param name="cutView">The cut view to set.</param>
        public static void SetCutViewDimensionsFromApplicationSetting(ToothCutView cutView)
        {
            cutView.SetCutViewDimensions(
                width: config.ToothCutViewWidth,
                height: config.ToothCutViewHeight);
        }

        /// <summary>
        /// Clamps the requested size to at most the owner window size minus 300 and at least the
        /// minimum size, then rounds it. For example, an owner width of 1200, a stored width of
        /// 1000 and MinWidth 400 give 900. Afterwards it re-anchors the tool window and refits the
        /// rectangle.
        /// </summary>
        private void SetCutViewDimensions(double width, double height)
        {
            if (this.cutViewControl == null || this._ownerWindow == null || this.ToolWindowHost == null)
            {
                return;
            }

            this.Width = Math.Round(Math.Max(Math.Min(width, this._ownerWindow.Width - 300), this.MinWidth));
            this.Height = Math.Round(Math.Max(Math.Min(height, this._ownerWindow.Height - 300), this.MinHeight));
            this.ToolWindowHost.UpdateAnchorFromWindowPosition(onlyImportant: false);

            this.UpdateCutRectangleFromCutView();
        }

        /// <summary>
        /// Rescales only the cut rectangle's Y axis so its Y length becomes half the secondary view
        /// height. For example, ViewHeight 30 with a current Y length of 10 gives factor 1.5 and a
        /// length of 15. It then refreshes the marker, the views and the rotation centre.
        /// </summary>
        protected void UpdateCutRectangleFromCutView()
        {
            if (this._cutRectangle == null || this._cutView == null || this._cutView.SceneSecondary == null || this._alignmentEditInterface == null)
            {
                return;
            }

            Vec3 curLengths = this._cutRectangle.BoundingBoxO.AxisLengths;

            this._cutRectangle.MatrixToWorld =
                Matrix4.Scaling(
                    factor: new Vec3(x: 1, y: this._cutView.SceneSecondary.ViewHeight * 0.5 / curLengths.y, z: 1)) *
                this._cutRectangle.MatrixToWorld;

            this.UpdateOrientationMarker();

            this.UpdateViews();
            this._alignmentEditInterface.UpdateRotationCenter();
        }

        /// <summary>
        /// Adds a viewerObject to the scene.
        /// Starts watching for relevant Messages for it.
        /// </summary>
        /// <param name="vobjInMainScene">the ViewerObject that is about to be added</param>
        /// <returns>indicator if another call to <see cref="AddMainViewerIntersectionCurveObject" /></returns>
        private bool AddMainViewerIntersectionCurveObject(DentalBaseDotNet.ViewerObject vobjInMainScene)
        {
            // With the main-viewer intersection-line setting off, nothing is created and true is
            // returned.
            if (!DentalData.Config.ApplicationSettings.ToothCutViewShowIntersectionLineInMainViewer)
            {
                return true;
            }

            // be sure to only allow ViewerObjects
            if (vobjInMainScene == null || !vobjInMainScene.IsMeshObject)
            {
                return true;
            }

            // The method returns false only when no shared mesh could be built. In that case the
            // object is first handled as removed, and callers can use the result to decide on
            // another attempt.
            ViewerObject cutMesh;

            this._mainViewIntersectionCurveObjects.TryGetValue(key: vobjInMainScene, value: out cutMesh);
            if (cutMesh != null)
            {
                // if resurrecting an existing viewerObject then remove the old one first;
                this.RemoveMainViewerIntersectionCurveObject(vobjInMainScene: vobjInMainScene);
            }

            // try to dynamically retrieve the ViewerObject 
            cutMesh = null;
            if (!vobjInMainScene.IsDisposedViewerObject)
            {
                // cutMesh is null at this point, so null is passed as meshToHarden; disposed
                // objects get no mesh.
                cutMesh = MeshFactoryDotNet.CreateSharedMesh(vObjToMirrorShared: vobjInMainScene, meshToHarden: cutMesh);
            }

            if (cutMesh == null)
            {
                this.OnMainSceneViewerObjectRemoved(vobj: vobjInMainScene);
                return false;
            }

            // The dictionary entry must exist before UpdateMainSceneIntersectionLine, which looks
            // the mesh up by this key.
            this._mainViewIntersectionCurveObjects[key: vobjInMainScene] = cutMesh;

            // attach new viewerObject to its parent
            vobjInMainScene.ChildObjectAdd(childObject: cutMesh, inheritAllParentProperties: true);

            // configure new visual appearance
            cutMesh.SharedMeshDoesntTransformParent = true;
            cutMesh.ColorDiffuse = this._cutColor;
            // The mesh takes no mouse hits, is not serialized, and is marked by an
            // IntersectionCurveObjectTag.
            cutMesh.IsMouseCollider = MouseColliderState.NoMouseCollider;
            cutMesh.SerializationDisabled = true;
            cutMesh.Tag = new IntersectionCurveObjectTag();
            cutMesh.IsAddedToViewer = true;

            // make sure the translucency is set correctly
            cutMesh.Opacity = vobjInMainScene.Opacity;
            cutMesh.TransparencySortingMeshTriangles = vobjInMainScene.TransparencySortingMeshTriangles; 

            this.UpdateMainSceneIntersectionLine(vobjInMainScene: vobjInMainScene);

            return true;
        }

        /// <summary>
        /// Zooms the secondary view to the box around every point where an edge of a visible,
        /// undisposed secondary object's oriented box crosses the cut plane.
        /// </summary>
        private void ZoomCutViewToFullScene()
        {
            if (this._cutView == null || this._cutView.SceneSecondary == null)
            {
                return;
            }

            var points = new List<Vec3>();

            foreach (ViewerObject obj in this._addedViewerObjectsSecondary)
            {
                if (obj == null || !obj.Visible || obj.IsDisposedViewerObject)
                {
                    continue;
                }

                List<LineSegment> objEdges = obj.BoundingBoxO.Edges;
                foreach (LineSegment edge in objEdges)
                {
                    Vec3 intersection = Vec3.Zero;

                    // With edgeExtended false, only crossings within the edge segment count.
                    if (edge.Intersect(p: this._cutView.CutPlane, res: ref intersection, edgeExtended: false))
                    {
                        points.Add(item: intersection);
                    }
                }
            }

            var box = new OBox3(points: points);
            this._cutView.SceneSecondary.ZoomToBox(box: box);
        }

        /// <summary>
        /// Zooms the secondary view to the section of the given box by the cut plane, then runs the
        /// same post-frame update used after the secondary scene draws.
        /// </summary>
        private void ZoomCutViewToBox(OBox3 box)
        {
            if (this._cutView == null || this._cutView.SceneSecondary == null)
            {
                return;
            }

            OBox3 reduced = this.BoundingBoxOfCutWithPlane(box: box, p: this._cutView.CutPlane);
            this._cutView.SceneSecondary.ZoomToBox(box: reduced);

            this.UpdateAfterSceneSecondaryFinishedFrame(cutViewScene: this._cutView.SceneSecondary, triggerRedrawSoon: true);
        }

        /// <summary>
        /// Rotates the cut in place so that its Y axis runs along the given axis while the current
        /// axis lengths are kept. The axis is first projected onto the cut plane; the rotation
        /// turns that projection onto the full axis about the rectangle's location.
        /// </summary>
        private void RotateCutViewToContainAxis(Vec3 axis)
        {
            if (this._cutView == null || this._cutRectangle == null)
            {
                return;
            }

            if (this._cutView.SceneSecondary == null)
            {
                return;
            }

            // determine the rotation required to zoom to the long axis
            Vec3 curAxis = this._cutRectangle.GetPlane()
                .projectVector(v: axis);

            Vec3 axisX = this._cutRectangle.MatrixToWorld.MultDirMatrix(v: Vec3.AxisX);
            Vec3 axisY = this._cutRectangle.MatrixToWorld.MultDirMatrix(v: Vec3.AxisY);
            Vec3 axisZ = this._cutRectangle.MatrixToWorld.MultDirMatrix(v: Vec3.AxisZ);

            // An axis perpendicular to the plane projects to zero, so the rectangle's own Y axis
            // is used as the starting direction instead.
            if (curAxis.isZeroVector)
            {
                curAxis = axisY;
            }

            // rotate the cut view
            curAxis.Normalize();
            axis.Normalize();
            Matrix4 m = Matrix4.Rotation(axisFrom: curAxis, axisTo: axis, rotationCenter: this._cutRectangle.Location);

            // The new X direction is perpendicular to the projected axis and the rectangle normal,
            // carried by the same rotation. For an axis already in the plane, m is the identity
            // and only the in-plane turn remains.
            Vec3 curDir = curAxis.Cross(vec: axisZ).GetNormalized();
            curDir = m.MultDirMatrix(v: curDir);

            this.SetCut(
                origin: this._cutRectangle.Location,
                axisX: curDir * axisX.GetLength(),
                axisY: axis * axisY.GetLength());
        }

        /// <summary>
        /// This finds the bounding box of the part of a box that cuts with a 'cutting' plane
        /// </summary>
        /// <param name="box">The box.</param>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        private OBox3 BoundingBoxOfCutWithPlane(OBox3 box, CPlane p)
        {
            // Each box edge that crosses the plane within its segment contributes one point, and
            // the result is the box around those points.
            var points = new List<Vec3>();
            List<LineSegment> edges = box.Edges;

            foreach (LineSegment edge in edges)
            {
                Vec3 intersection = Vec3.Zero;
                if (edge.Intersect(p: p, res: ref intersection, edgeExtended: false))
                {
                    points.Add(item: intersection);
                }
            }

            var reduced = new OBox3(points: points);
            return reduced;
        }

        /// <summary>
        /// Unchecks the define-by-two-points button and resyncs the slider to the interface
        /// location.
        /// </summary>
        private void CancelDefineByTowPoints()
        {
            this.defineByTwoPointsButton.IsChecked = false;
            this.UpdateSliderValue();
        }

        private void ConfigureCutRectangleAppearance()
        {
            // With the hide-in-locked-mode setting on and movement locked to clicks, both the
            // rectangle and the marker are hidden and no style is set.
            if (DentalData.Config.ApplicationSettings.ToothCutViewHideRectangleInLockedFollowMouseMode && this._moveByClickLocked)
            {
                this._cutRectangle.Visible = false;
                this._orientationMarker.Visible = false;
                return;
            }

            this._cutRectangle.Visible = true;
            this._orientationMarker.Visible = true;

            // Since && binds tighter than ||, the interior is hidden either by the general setting
            // alone, or by locked mode together with its own setting.
            if (DentalData.Config.ApplicationSettings.ToothCutViewHideRectangleInterior ||
                this._moveByClickLocked && DentalData.Config.ApplicationSettings.ToothCutViewHideRectangleInteriorInLockedFollowMouseMode)
            {
                this._cutRectangle.StippleTransparency = false;
                this._cutRectangle.DrawStyle3D = DrawStyle3D.Wireframe;
                return;
            }

            // With shader support the solid face is stippled; otherwise half opacity stands in for
            // the stipple.
            if (this._scene.HasShaderSupport == true)
            {
                this._cutRectangle.StippleTransparency = true;
                this._cutRectangle.DrawStyle3D = DrawStyle3D.WireframeAndSolid;
                return;
            }

            this._cutRectangle.Opacity = 0.5;
            this._cutRectangle.DrawStyle3D = DrawStyle3D.WireframeAndSolid;
        }

        /// <summary>
        /// Draws the secondary scene's grid in the foreground only when the setting asks for it and
        /// intersection-line mode is off. The settings object is assigned back through the property
        /// so the scene receives the change.
        /// </summary>
        private void ConfigureScale()
        {
            if (this._cutView == null || this._cutView.SceneSecondary == null)
            {
                return;
            }

            ScaleSettings ss = this._cutView.SceneSecondary.ScaleSettings;
            if (ss == null)
            {
                return;
            }

            ss.DrawInForeground = DentalData.Config.ApplicationSettings.DrawViewerGridInForeground && !this._intersectionLineDrawingEnabled;
            this._cutView.SceneSecondary.ScaleSettings = ss;
        }

        #endregion
    }
}
