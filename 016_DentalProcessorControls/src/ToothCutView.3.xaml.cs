/*
 * Keeps the cut view's secondary scene and the main scene in step with the cutting rectangle,
 * whose plane drives the clip planes, the per-object render effects and the intersection curves.
 * Moving the cut goes through SetCutsFromPosition, which updates the bow slider, the alignment
 * edit interface, the clip planes and the views, then raises OnAlignmentEditInterfaceChanged.
 * Which of three drawing modes is active (clipped mesh, intersection line, clip cap) is read from
 * shared flags, checked in that priority order. Curves in the main scene are kept in
 * _mainViewIntersectionCurveObjects, keyed by their source object. The rest sizes the control from
 * stored settings, zooms the cut view to what the plane crosses and builds context menu entries
 * that rotate the rectangle onto anatomical axes.
 */
using DentalHelperLib;
using DentalData;
using System;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Linq;
using System.Windows.Forms;
using DentalData.Exceptions;
using MiscUtil;
using System.Collections.Generic;
using DentalData.DBT;
using DentalData.Models.Interface.DB;
using DentalData.Models.DB.Custom.AlignmentSetInfoTBL;
using DentalConfig;
using DentalConfig.Utils;
using DentalGUIHelper;
using DentalConfig.Extensions;
using DentalCommon;
using System.Collections.Concurrent;
using DentalConfig.Logging;
using DentalData.Controllers;
using Microsoft.Extensions.DependencyInjection;
using System.Drawing;
using System.Drawing.Imaging;
using WPFToothSelectionControlv2;
using DentalServices.Utils.Rendering;
using DentalData.UI.DentalPages.Complex.Implants.ImplantSelector;
using DentalProcessors.Operations.Cut.ToDrawFramePool;
using DentalProcessors.Drawhelper;
using DentalProcessors.AddOns;
using static DentalProcessorControls.ToothCutViewOverlapToolTip;
using static DentalProcessorControls.CutViewMeasurements;
using DentalData.AddOn;
using DentalData.Toolbox.MeasurementPresetsGallery;
using DentalData.Processors;
using DentalProcessors.Controls.Basic;
using DentalProcessors.AddOns.DentalProcessors.Engine;

namespace DentalProcessorControls
{
    public partial class ToothCutView : System.Windows.Controls.UserControl, IDisposable, ToothCutViewController
    {
        #region clipping planes

        /// <summary>
        /// Updates the clip planes of scene when already existing
        /// </summary>
        /// <param name="scene"></param>
        private void UpdateClipPlanes(DentalData.Scene scene)
        {
            // Without a scene or a rectangle there is no plane to apply, so nothing changes.
            if (scene == null || _cutRectangle == null)
                return;

            // Both clip planes are derived from this one plane, so they always share its normal.
            CPlane p = _cutRectangle.GetPlane();

            Color lineCol = _cutColor;

            // The first clip plane is shifted 0.05 units along the normal. For example, a point
            // (0,0,0) with normal (0,0,1) gives a plane through (0,0,0.05). It is only enabled
            // when the settings ask for a clip cap without back.
            if (_toothCutViewSettings.ClipCapWithoutBackEnabled)
            {
                scene.set_ViewClipPlanes(_clipPlaneIds.Item1, new CPlane(p.Normal, p.Point + p.Normal * 0.05));
                scene.set_ViewClipPlanesEnabled(_clipPlaneIds.Item1, true);
            }
            else
            {
                scene.set_ViewClipPlanesEnabled(_clipPlaneIds.Item1, false);
            }

            // The second clip plane lies exactly on the cut and is always enabled. The
            // intersection line options below are set on this plane only.
            scene.set_ViewClipPlanes(_clipPlaneIds.Item2, new CPlane(p.Normal, p.Point));
            scene.set_ViewClipPlanesEnabled(_clipPlaneIds.Item2, true);

            if (_intersectionLineDrawingEnabled)
            {
                // With this flag fixed to true, the plane's own line drawing is switched off in
                // this mode. The lines come from the IntersectionLine render effects set in
                // UpdateRenderEffect.
                bool supportsNewIntersectionLines = true;

                scene.set_ViewClipPlaneDrawIntersectionLine(_clipPlaneIds.Item2, !supportsNewIntersectionLines);

            }
            else
            {
                scene.set_ViewClipPlaneIntersectionLineWidth(_clipPlaneIds.Item2, 1);
                scene.set_ViewClipPlaneIntersectionLineColor(_clipPlaneIds.Item2, lineCol);
                // The plane's own line is drawn unless weighted transparency is active and at
                // least one secondary object is vertex-coloured with opacity other than 1.
                bool hasTransparentClippedMeshes = scene.TransparencyMode == TransparencyRenderMode.Weighted && _addedViewerObjectsSecondary.Any(x => x.UseVertexColoring && x.Opacity != 1);

                scene.set_ViewClipPlaneDrawIntersectionLine(_clipPlaneIds.Item2, !hasTransparentClippedMeshes);
            }

            // Requests a redraw so the new plane state becomes visible without waiting for other
            // input.
            scene.EnforceDrawSoon();
        }

        /// <summary>
        /// Applies the clip planes to the secondary scene for whichever drawing mode is active. The
        /// render effects are refreshed even when no mode is enabled, in which case
        /// UpdateRenderEffect leaves the objects unchanged.
        /// </summary>
        private void UpdateSecondaryClipPlanes()
        {
            if (_cutView == null || _cutView.SceneSecondary == null)
                return;

            if (_clippedMeshDrawingEnabled)
            {
                UpdateClipPlanes(_cutView.SceneSecondary);
            }
            else if (_intersectionLineDrawingEnabled)
            {
                UpdateClipPlanes(_cutView.SceneSecondary);
            }
            else if (_clipCapDrawingEnabled)
            {
                // In clip cap mode, every secondary object also gets shininess 1 and a black
                // specular colour.
                UpdateClipPlanes(_cutView.SceneSecondary);
                foreach (var secondaryObjPart in _addedViewerObjectsSecondary)
                {
                    secondaryObjPart.ColorShininess = 1;
                    secondaryObjPart.ColorSpecular = Color.Black;
                }
            }

            // Every primary object's secondary counterpart gets its render effect refreshed.
            // Objects whose primary has been disposed are skipped.
            foreach (ViewerObject vobj in _cutView.PrimaryViewObjects)
            {
                ViewerObject secondaryPart = _cutView.GetSecondary(vobj);
                if (!vobj.IsDisposedViewerObject)
                    UpdateRenderEffect(secondaryPart);
            }
        }

        /// <summary>
        /// Updates the curve that AddMainViewerIntersectionCurveObject created for this main scene
        /// object. If no curve was registered, the call does nothing.
        /// </summary>
        private void UpdateMainSceneIntersectionLine(ViewerObject vobjInMainScene)
        {
            if (vobjInMainScene == null || _cutRectangle == null)
                return;

            _mainViewIntersectionCurveObjects.TryGetValue(vobjInMainScene, out var curveObject);
            if (curveObject == null)
                return;

            curveObject.SetRenderEffect("IntersectionLine");
            // The curve is given the rectangle's from-world matrix combined with a 0.1 scaling,
            // the same value the secondary parts receive in UpdateRenderEffect.
            curveObject.SetRenderEffectParameter("intersector_matrix", _cutRectangle.MatrixFromWorld * Matrix4.Scaling(0.1));

            {
                curveObject.LineThickness = 2;
            }
        }

        /// <summary>
        /// Chooses the render effect of one secondary object according to the active drawing mode.
        /// If no mode is active, the effect is left as it is.
        /// </summary>
        private void UpdateRenderEffect(ViewerObject secondaryPart)
        {
            if (secondaryPart == null || _cutView == null)
                return;

            if (_clippedMeshDrawingEnabled)
            {
                ViewerObject primaryPart = _cutView.GetPrimary(secondaryPart);
                // Copies the primary's effect unless its name is blacklisted or the primary is
                // missing; in those cases the effect is cleared. The second argument is true only
                // when the effect names differ.
                if (primaryPart != null && !renderEffectNameBlacklist.Contains(primaryPart.RenderEffectName))
                {
                    secondaryPart.SetRenderEffectFrom(primaryPart, secondaryPart.RenderEffectName != primaryPart.RenderEffectName);
                }
                else
                {
                    secondaryPart.SetRenderEffect(null);
                }
            }
            else if (_intersectionLineDrawingEnabled)
            {
                // The bordered variant is chosen by an application setting, and only that variant
                // receives border colour and width.
                if(DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithBorder)
                {
                    secondaryPart.SetRenderEffect("IntersectionLineWithBorder");
                    SetIntersectionLineBorderValues(secondaryPart);
                    
                }
                else
                    secondaryPart.SetRenderEffect("IntersectionLine");
                // Passes the rectangle's from-world matrix, scaled by 0.1, so the shader can place
                // the cut line. It also allows vertex colours on the line.
                secondaryPart.SetRenderEffectParameter("intersector_matrix", _cutRectangle.MatrixFromWorld * Matrix4.Scaling(0.1));
                secondaryPart.SetRenderEffectParameter("allow_vertex_colors", true);

                {
                    secondaryPart.LineThickness = 2;
                }
            }
            else if (_clipCapDrawingEnabled)
            {
                secondaryPart.SetRenderEffect("ClipCap");
            }
        }

        /// <summary>
        /// Reacts to a change of the scene background, but only in intersection-line mode, because
        /// only then does the line colour depend on the background.
        /// </summary>
        public void _scene_BackColorChanged(object sender, EventArgs e)
        {
            if (!_intersectionLineDrawingEnabled)
                return;

            foreach (ViewerObject vobj in _cutView.PrimaryViewObjects)
            {
                ViewerObject secondaryPart = _cutView.GetSecondary(vobj);
                if (!vobj.IsDisposedViewerObject)
                {
                    // In border mode the effect is set again if needed, and the border values are
                    // recomputed, since the auto-adapted border colour depends on the new
                    // background.
                    if(DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithBorder)
                    {
                        if (secondaryPart.RenderEffectName != "IntersectionLineWithBorder")
                            secondaryPart.SetRenderEffect("IntersectionLineWithBorder");

                        SetIntersectionLineBorderValues(secondaryPart);
                    }
                    else
                    { 
                        // Otherwise the primary's material is taken, its diffuse colour is shifted
                        // to contrast with the background, and the result is assigned to the
                        // secondary part.
                        RenderMaterial rm = vobj.RenderMaterial;
                        AdjustIntersectionLineColorToBackground(ref rm);
                        secondaryPart.RenderMaterial = rm;
                    }
                }
            }
        }

        /// <summary>
        /// When a visibility group name changes, the sender is offered to the cut view if the
        /// setting for additional objects is on. A sender that is not a ViewerObject is passed as
        /// null.
        /// </summary>
        private void _scene_OnVisibilityGroupNameChanged(object sender, EventArgs e)
        {
            if (!DentalData.Config.ApplicationSettings.ToothCutViewAddAdditionalViewerObjects)
                return;

            TryAddViewerObjectToCutview(sender as ViewerObject);

        }

        /// <summary>
        /// Sets the border colour and width for the bordered intersection line effect. It does
        /// nothing when the border setting is off.
        /// </summary>
        private void SetIntersectionLineBorderValues(ViewerObject vobj)
        {
            if (!DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithBorder) return;
            Color color = DentalData.Config.ColorParams.GetColorFromXamlOrConfig("ViewerForeground", "ViewerForeground");

            if (DentalData.Config.ApplicationSettings.ToothCutViewRenderIntersectionLinesWithAutoAdaptBorder)
            {
                // With auto-adapt on, the configured foreground colour is replaced: black on a
                // high-luminance background, light gray otherwise.
                color = ColorUtil.IsHighLuminanceColor(ColorUtil.ToWPFColor(_scene.BackColor))
                    ? Color.Black
                    : Color.LightGray;
            }
            // Converts the 0–255 channels to 0–1 floats for the shader. For example, R = 204 gives
            // 0.8.
            vobj.SetRenderEffectParameter("borderColor", new Vec3(color.R / 255f, color.G / 255f, color.B / 255f));
            vobj.SetRenderEffectParameter("borderWidth", DentalData.Config.ApplicationSettings.ToothCutViewIntersectionLineBorderWidth);
        }

        /// <summary>
        /// Works through ref, so the caller's material receives the adjusted diffuse colour. The
        /// contrast strength comes from the cut view settings.
        /// </summary>
        private void AdjustIntersectionLineColorToBackground(ref RenderMaterial mat)
        {
            var contrastValue = _toothCutViewSettings.GetContrastValue();
            Color adjustedColor = ColorUtil.CalculateContrastingColor(mat.ColorDiffuse, _scene.BackColor, contrastValue);
            mat.ColorDiffuse = adjustedColor;
        }
        #endregion

        /// <summary>
        /// it sets the clip plane for the scene pool, syncing the clip planes with the current position of the cut
        /// </summary>
        private void UpdateClipPlanes()
        {
            // Order: the secondary scene first, then every registered main scene curve. The ruler
            // markers are only flagged here and are updated later.
            UpdateSecondaryClipPlanes();
            foreach (var vobj in _mainViewIntersectionCurveObjects.Keys)
            {
                UpdateMainSceneIntersectionLine(vobj);
            }
            _spaceRulerMarkerUpdateNeeded = true;
        }


        /// <summary>
        /// Order matters: the slider and the alignment interface take the new location first, then
        /// the clip planes and the views follow. Listeners are notified with the interface's
        /// to-world matrix last, and only when an interface exists.
        /// </summary>
        private void SetCutsFromPosition(Vec3 location)
        {
            UpdateSliderValue(location);

            if (_alignmentEditInterface != null)
            {
                _alignmentEditInterface.Location = location;
                _alignmentEditInterface.UpdateRotationCenter();
            }

            UpdateClipPlanes();
            UpdateViews(true);

            if (_alignmentEditInterface != null)
                OnAlignmentEditInterfaceChanged?.Invoke(this, _alignmentEditInterface.MatrixToWorld);
        }

        public void SetCutsFromPositionFromOutside(Vec3 location)
        {
            //We need to deactivate 'Follow Mouse Mode' when the axis are changed from outside
            MoveByClickButton.IsChecked = false;
            SetCutsFromPosition(location);
        }

        /// <summary>
        /// Re-syncs the slider with the alignment interface's current location. It does nothing
        /// without an interface.
        /// </summary>
        private void UpdateSliderValue()
        {
            if (_alignmentEditInterface == null)
                return;

            UpdateSliderValue(_alignmentEditInterface.Location);
        }

        private void UpdateSliderValue(Vec3 location)
        {
            int t1 = 0;
            int t2 = 0;
            if (_toothBow != null)
            {
                // Finds the bow render point nearest to the location as the index pair t1/t2. That
                // pair is then turned into a bow parameter, which is stored in _lastBowParam and
                // shown on the slider.
                _toothBow.GetNearestRenderPoint(location, ref t1, ref t2);
                var param = _toothBow.GetPointParameterBetween0And1(t1, t2);
                _lastBowParam = param;
                toothBowSlider.Value = (double)param;
            }

            // A snap is requested from the quick measure helper even when there is no bow.
            if (_quickMeasureHelper != null)
                _quickMeasureHelper.RequireSnap();
        }

        #region Tools

        /// <summary>
        /// Stores the current rendered size, so that SetCutViewDimensionsFromApplicationSetting can
        /// restore it later.
        /// </summary>
        private void StoreCutViewDimensionsToApplicationSettings()
        {
            DentalData.Config.ApplicationSettings.ToothCutViewWidth = this.ActualWidth;
            DentalData.Config.ApplicationSettings.ToothCutViewHeight = this.ActualHeight;
        }

        public static void SetCutViewDimensionsFromApplicationSetting(ToothCutView cutView)
        {
            cutView.SetCutViewDimensions(DentalData.Config.ApplicationSettings.ToothCutViewWidth, DentalData.Config.ApplicationSettings.ToothCutViewHeight);
        }

        private void SetCutViewDimensions(double width, double height)
        {
            if (cutViewControl == null || _ownerWindow == null || ToolWindowHost == null) return;

            // Caps the size at the owner window size minus 300, then raises it to the minimum size
            // and rounds it; the minimum wins if the two conflict. For example, an owner width of
            // 1200, a requested width of 1000 and MinWidth 400 give min(1000, 900) = 900.
            this.Width = Math.Round(Math.Max(Math.Min(width, _ownerWindow.Width - 300), this.MinWidth));
            this.Height = Math.Round(Math.Max(Math.Min(height, _ownerWindow.Height - 300), this.MinHeight));

            // After resizing, the tool window anchor is updated and the rectangle is rescaled to
            // the new view height.
            ToolWindowHost.UpdateAnchorFromWindowPosition(false);
            UpdateCutRectangleFromCutView();
        }
        #endregion



        #region CuttingRectangle

        /// <summary>
        /// Rescales the rectangle along its y axis by ViewHeight * 0.5 divided by the current y
        /// axis length of its oriented box. For example, a view height of 40 and a y length of 10
        /// give a factor of 2. The orientation marker, the views and the rotation center are then
        /// refreshed.
        /// </summary>
        protected void UpdateCutRectangleFromCutView()
        {
            if (_cutRectangle == null || _cutView == null || _cutView.SceneSecondary == null || _alignmentEditInterface == null) return;

            Vec3 boxSizes = _cutRectangle.BoundingBoxO.AxisLengths;
            _cutRectangle.MatrixToWorld
                = Matrix4.Scaling(new Vec3(1,
                    _cutView.SceneSecondary.ViewHeight * 0.5 / boxSizes.y, 1)) * _cutRectangle.MatrixToWorld;


            UpdateOrientationMarker();
            UpdateViews(true);

            _alignmentEditInterface.UpdateRotationCenter();
        }


        /// <summary>
        /// Calculates the intersection curve, using
        /// main viewer to calculate it
        /// </summary>
        private bool AddMainViewerIntersectionCurveObject(ViewerObject vobjInMainScene)
        {
            if (!DentalData.Config.ApplicationSettings.ToothCutViewShowIntersectionLineInMainViewer)
                return true;
            if (vobjInMainScene == null || !vobjInMainScene.IsMeshObject)
                return true;

            _mainViewIntersectionCurveObjects.TryGetValue(vobjInMainScene, out var intersectionCurveVobj);
            // An existing curve is removed first, so each main scene object has at most one curve.
            if (intersectionCurveVobj != null)
                RemoveMainViewerIntersectionCurveObject(vobjInMainScene);

            intersectionCurveVobj = null;
            // Disposed objects get no curve and fall into the failure path below, which treats the
            // object as removed from the main scene.
            if (!vobjInMainScene.IsDisposedViewerObject)
                intersectionCurveVobj = MeshFactoryDotNet.CreateSharedMesh(vobjInMainScene, intersectionCurveVobj, true);
            if (intersectionCurveVobj == null)
            {
                OnMainSceneViewerObjectRemoved(vobjInMainScene);
                return false;
            }

            // The curve is registered before it is configured, so that
            // UpdateMainSceneIntersectionLine at the end can find it.
            _mainViewIntersectionCurveObjects[vobjInMainScene] = intersectionCurveVobj;

            vobjInMainScene.ChildObjectAdd(intersectionCurveVobj, true);
            intersectionCurveVobj.ColorDiffuse = _cutColor;

            // we annotate this surface to know which surface we created manually
            intersectionCurveVobj.IsMouseCollider = MouseColliderState.Null;
            intersectionCurveVobj.SerializationDisabled = true;


            // The tag marks the object as an intersection curve, so other code can tell it apart
            // from user meshes.
            intersectionCurveVobj.Tag = new IntersectionCurveObjectTag();

            intersectionCurveVobj.IsAddedToViewer = true;
            // Opacity and transparency sorting are copied from the source object, so the curve is
            // rendered in the same transparency pass.
            intersectionCurveVobj.Opacity = vobjInMainScene.Opacity;
            intersectionCurveVobj.TransparencySortingMeshTriangles = vobjInMainScene.TransparencySortingMeshTriangles;
            UpdateMainSceneIntersectionLine(vobjInMainScene);

            return true;
        }

        /// <summary>
        /// Makes the cut view show the full render view
        /// </summary>
        public void ZoomCutViewToFullScene()
        {
            // Collects the points where the edges of each visible, undisposed secondary object's
            // oriented box cross the cut plane. It then zooms the secondary scene to one box
            // around all those points.
            if (_cutView == null || _cutView.SceneSecondary == null) return;

            List<Vec3> boxEdgeIntersections = new List<Vec3>();
            foreach (ViewerObject vobj in _addedViewerObjectsSecondary)
            {
                if (vobj != null && vobj.Visible && !vobj.IsDisposedViewerObject)
                {
                    OBox3 secBox = vobj.BoundingBoxO;
                    foreach (LineSegment edge in secBox.Edges)
                    {
                        Vec3 intersect = Vec3.Zero;
                        if (edge.Intersect(_cutView.CutPlane, ref intersect, false))
                            boxEdgeIntersections.Add(intersect);
                    }
                }
            }
            OBox3 box = new OBox3(boxEdgeIntersections);

            _cutView.SceneSecondary.ZoomToBox(box);
        }

        /// <summary>
        /// Zooms the secondary scene to the part of the box that lies in the cut plane. The
        /// finished-frame update is then run at once, with its flag set to true.
        /// </summary>
        private void ZoomCutViewToBox(OBox3 box)
        {
            if (_cutView == null || _cutView.SceneSecondary == null) return;

            OBox3 cutBox = BoundingBoxOfCutWithPlane(box, _cutView.CutPlane);
            _cutView.SceneSecondary.ZoomToBox(cutBox);
            UpdateAfterSceneSecondaryFinishedFrame(_cutView.SceneSecondary, true);
        }


        /// <summary>
        /// Turns the rectangle within its location so that its y direction becomes the given axis.
        /// The rectangle's current x and y lengths are kept.
        /// </summary>
        private void RotateCutViewToContainAxis(Vec3 axis)
        {
            if (_cutView == null || _cutRectangle == null) return;
            if (_cutView.SceneSecondary == null) return;
            var pAxis =
                _cutRectangle.GetPlane().projectVector(axis);
            Vec3 axisX =
                _cutRectangle.MatrixToWorld.MultDirMatrix(
                    Vec3.AxisX);
            Vec3 axisY =
                _cutRectangle.MatrixToWorld.MultDirMatrix(
                    Vec3.AxisY);
            Vec3 axisZ =
                _cutRectangle.MatrixToWorld.MultDirMatrix(
                    Vec3.AxisZ);


            // An axis perpendicular to the plane projects to zero. In that case the rectangle's
            // current y axis is used, and the rotation then goes from that axis to the target.
            if (pAxis.isZeroVector)
                pAxis = axisY;

            pAxis.Normalize();
            axis.Normalize();


            // The rotation carries the projected axis onto the target axis about the rectangle
            // location. The new right direction is projected axis × z axis, turned by the same
            // rotation.
            Matrix4 rot = Matrix4.Rotation(pAxis, axis, _cutRectangle.Location);
            Vec3 upAxis = (pAxis).Cross(axisZ).GetNormalized();

            upAxis = rot.MultDirMatrix(upAxis);

            SetCut(_cutRectangle.Location,
                upAxis * axisX.GetLength(),
                axis * axisY.GetLength(), true, false);
        }

        /// <summary>
        /// Builds an oriented box from the points where the given box's edges cross the plane. This
        /// gives the extent of the box's cross-section.
        /// </summary>
        private OBox3 BoundingBoxOfCutWithPlane(OBox3 box, CPlane p)
        {
            List<Vec3> boxEdgeIntersections = new List<Vec3>();
            foreach (LineSegment edge in box.Edges)
            {
                Vec3 intersect = Vec3.Zero;
                if (edge.Intersect(p, ref intersect, false))
                    boxEdgeIntersections.Add(intersect);
            }
            OBox3 cutBox = new OBox3(boxEdgeIntersections);
            return cutBox;
        }

        /// <summary>
        /// Unchecks the two-points button and puts the slider back to the alignment interface's
        /// location.
        /// </summary>
        private void CancelDefineByTowPoints()
        {
            defineByTwoPointsButton.IsChecked = false;
            UpdateSliderValue();
        }

        #endregion


        /// <summary>
        /// In locked follow-mouse mode with the hide setting on, the rectangle and marker are
        /// hidden. Otherwise they are shown as an outline only when the interior is hidden,
        /// stippled when shader support is reported, or at half opacity when it is not.
        /// </summary>
        private void ConfigureCutRectangleAppearance()
        {
            if (DentalData.Config.ApplicationSettings.ToothCutViewHideRectangleInLockedFollowMouseMode   // if everything should be hidden
                && _moveByClickLocked)
            {
                _cutRectangle.Visible = false;
                _orientationMarker.Visible = false;
            }
            else //  in any other case
            {
                _cutRectangle.Visible = true;
                _orientationMarker.Visible = true;

                if (
                    DentalData.Config.ApplicationSettings.ToothCutViewHideRectangleInterior
                ||
                (
                _moveByClickLocked && DentalData.Config.ApplicationSettings.ToothCutViewHideRectangleInteriorInLockedFollowMouseMode))
                {
                    _cutRectangle.StippleTransparency = false;
                    _cutRectangle.DrawStyle3D = DrawStyle3D.LineList;
                }
                else if (_scene.HasShaderSupport ?? false)
                {
                    _cutRectangle.StippleTransparency = true;
                    _cutRectangle.DrawStyle3D = DrawStyle3D.MeshAndFrontLineList;
                }
                else
                {
                    _cutRectangle.Opacity = 0.5;
                    _cutRectangle.DrawStyle3D = DrawStyle3D.MeshAndFrontLineList;
                }
            }
        }

        private void ConfigureScale()
        {
            var scene = _cutView?.SceneSecondary;
            if (scene == null) return;

            var ss = scene.ScaleSettings;
            if (ss == null) return;

            // The grid is drawn in the foreground only when the setting asks for it and
            // intersection-line mode is off.
            ss.DrawInForeground = DentalData.Config.ApplicationSettings.DrawViewerGridInForeground && !_intersectionLineDrawingEnabled;

            // The edited settings are assigned back to the scene so the change is applied.
            scene.ScaleSettings = ss;
        }

        #region Angle Calculations for the slider values

        /// <summary>
        /// The entry is enabled unless the rectangle's y axis already matches the target direction
        /// within single precision tolerance.
        /// </summary>
        private bool EnableGroupSelectorRotitonControl(Vec3 axisToRotateTo)
        {
            Vec3 v1 = axisToRotateTo.GetNormalized();
            Vec3 v2 = _cutRectangle.BoundingBoxO.GetAxis(1).GetNormalized();
            return !v1.isAlmostEqual_SinglePrecision(v2);
        }
        /// <summary>
        /// The entry is disabled only when both the x axis matches right and the y axis matches up.
        /// A match on x alone keeps it enabled.
        /// </summary>
        private bool EnableGroupSelectorRotitonControl(Vec3 right, Vec3 up)
        {
            Vec3 axisX = _cutRectangle.BoundingBoxO.GetAxis(0).GetNormalized();
            Vec3 axisY = _cutRectangle.BoundingBoxO.GetAxis(1).GetNormalized();
            if (right.GetNormalized().isAlmostEqual_SinglePrecision(axisX))
            {
                return !up.GetNormalized().isAlmostEqual_SinglePrecision(axisY);
            }
            return true;
        }

        /// <summary>
        /// Builds rotation menu entries from up to four axes. An axis is used only when it is
        /// nonzero and finite, and it is normalized first. Occlusal and insertion also define
        /// planes through the origin, into which buccal and mesial are projected.
        /// </summary>
        private void CreateGroupSelectorRotationContextMenuEntriesFromAxis(ToolStripMenuItem submenu,
            Vec3 axisOcclusal, Vec3 axisInsertion, Vec3 axisMesial, Vec3 axisBuccal,
            bool addMainViewRotDescription)
        {
            if (_cutRectangle == null) return;
            bool hasOcclusal = false, hasInsertion = false, hasMesial = false, hasBuccal = false;
            CPlane occlusalPlane = new CPlane(), insertionPlane = new CPlane();
            if (!axisOcclusal.isZeroVector && !axisOcclusal.isNaN_Or_Infinity)
            {
                axisOcclusal.Normalize();
                occlusalPlane = new CPlane(axisOcclusal, 0);
                hasOcclusal = true;
            }
            if (!axisInsertion.isZeroVector && !axisInsertion.isNaN_Or_Infinity)
            {
                axisInsertion.Normalize();
                insertionPlane = new CPlane(axisInsertion, 0);
                hasInsertion = true;
            }
            if (!axisMesial.isZeroVector && !axisMesial.isNaN_Or_Infinity)
            {
                axisMesial.Normalize();
                hasMesial = true;
            }
            if (!axisBuccal.isZeroVector && !axisBuccal.isNaN_Or_Infinity)
            {
                axisBuccal.Normalize();
                hasBuccal = true;
            }

            // set the rotation of cutview to occlusal
            if (hasOcclusal)
            {
                ToolStripMenuItem rotToOcclusalDirectionItem = new ToolStripMenuItem
                    (ConfigBase.Translation["RotateViewToOcclusalDirection"], null,
                    delegate (object sender, EventArgs args)
                    {
                        using (new IgnoreAutoRotationLock())
                        {
                            RotateCutViewToContainAxis(axisOcclusal);
                            RotateToMakeFrontSideVisible(axisOcclusal);

                        }
                    });
                rotToOcclusalDirectionItem.Enabled = EnableGroupSelectorRotitonControl(axisOcclusal);
                rotToOcclusalDirectionItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];

                submenu.DropDownItems.Add(rotToOcclusalDirectionItem);
            }
            // set the rotation of cutview to insertion
            if (hasInsertion)
            {
                ToolStripMenuItem rotToInsertionDirectionItem = new ToolStripMenuItem
                    (ConfigBase.Translation["RotateViewToInsertionDirection"], null,
                    delegate (object sender, EventArgs args)
                    {
                        using (new IgnoreAutoRotationLock())
                        {
                            RotateCutViewToContainAxis(axisInsertion);
                            RotateToMakeFrontSideVisible(axisInsertion);
                        }
                    });
                rotToInsertionDirectionItem.Enabled = EnableGroupSelectorRotitonControl(axisInsertion);
                rotToInsertionDirectionItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
                submenu.DropDownItems.Add(rotToInsertionDirectionItem);
            }
            // rotate to buccal in occlusal plane
            if (hasOcclusal && hasBuccal)
            {
                // Buccal projected into the occlusal plane becomes the rectangle's right
                // direction, with occlusal as up. A buccal axis parallel to occlusal projects to
                // zero and produces no entry.
                Vec3 pVec = occlusalPlane.projectVector(axisBuccal);
                if (!pVec.isZeroVector && !pVec.isNaN_Or_Infinity)
                {
                    pVec.Normalize();
                    ToolStripMenuItem rotateToBuccalInOcclusalPlaneItem = new ToolStripMenuItem
                    (ConfigBase.Translation["RotateViewToBuccalDirectionInOcclusalPlane"], null,
                    delegate (object sender, EventArgs args)
                    {
                        using (new IgnoreAutoRotationLock())
                        {
                            SetCut(_cutRectangle.Location, pVec, axisOcclusal, true, false);
                            RotateToMakeFrontSideVisible(axisOcclusal);
                        }
                    });
                    rotateToBuccalInOcclusalPlaneItem.Enabled = EnableGroupSelectorRotitonControl(pVec, axisOcclusal);
                    rotateToBuccalInOcclusalPlaneItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
                    submenu.DropDownItems.Add(rotateToBuccalInOcclusalPlaneItem);

                }

            }
            // rotate to buccal in insertion plane
            if (hasInsertion && hasBuccal)
            {
                // Same as above, but buccal is projected into the insertion plane, and insertion
                // is used as up.
                Vec3 pVec = insertionPlane.projectVector(axisBuccal);
                if (!pVec.isZeroVector && !pVec.isNaN_Or_Infinity)
                {
                    pVec.Normalize();
                    ToolStripMenuItem rotateToBuccalInInsertionPlaneItem = new System.Windows.Forms.ToolStripMenuItem
                    (ConfigBase.Translation["RotateViewToBuccalDirectionInInsertionPlane"], null,
                    delegate (object sender, EventArgs args)
                    {
                        using (new IgnoreAutoRotationLock())
                        {
                            SetCut(_cutRectangle.Location, pVec, axisInsertion, true, false);
                            RotateToMakeFrontSideVisible(axisInsertion);
                        }
                    });
                    rotateToBuccalInInsertionPlaneItem.Enabled = EnableGroupSelectorRotitonControl(pVec, axisInsertion);
                    rotateToBuccalInInsertionPlaneItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
                    submenu.DropDownItems.Add(rotateToBuccalInInsertionPlaneItem);

                }
            }
            // rotate to mesial in occlusal plane
            if (hasOcclusal && hasMesial)
            {
                // Mesial is projected into the occlusal plane and used as right, with occlusal as
                // up. A zero projection skips the entry.
                Vec3 pVec = occlusalPlane.projectVector(axisMesial);
                if (!pVec.isZeroVector && !pVec.isNaN_Or_Infinity)
                {
                    pVec.Normalize();
                    ToolStripMenuItem rotateToMesialInOcclusalPlaneItem = new ToolStripMenuItem
                    (ConfigBase.Translation["RotateViewToMesialDirectionInOcclusalPlane"], null,
                    delegate (object sender, EventArgs args)
                    {
                        using (new IgnoreAutoRotationLock())
                        {
                            SetCut(_cutRectangle.Location, pVec, axisOcclusal, true, false);
                            RotateToMakeFrontSideVisible(axisOcclusal);
                        }
                    });
                    rotateToMesialInOcclusalPlaneItem.Enabled = EnableGroupSelectorRotitonControl(pVec, axisOcclusal);
                    rotateToMesialInOcclusalPlaneItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
                    submenu.DropDownItems.Add(rotateToMesialInOcclusalPlaneItem);

                }
            }
            // rotate to mesial in insertion plane
            if (hasInsertion && hasMesial)
            {
                // Mesial is projected into the insertion plane and used as right, with insertion
                // as up.
                Vec3 pVec = insertionPlane.projectVector(axisMesial);
                if (!pVec.isZeroVector && !pVec.isNaN_Or_Infinity)
                {
                    pVec.Normalize();
                    ToolStripMenuItem rotateToMesialInInsertionPlaneItem = new ToolStripMenuItem
                    (ConfigBase.Translation["RotateViewToMesialDirectionInInsertionPlane"], null,
                    delegate (object sender, EventArgs args)
                    {
                        using (new IgnoreAutoRotationLock())
                        {
                            SetCut(_cutRectangle.Location, pVec, axisInsertion, true, false);
                            RotateToMakeFrontSideVisible(axisInsertion);
                        }
                    });
                    rotateToMesialInInsertionPlaneItem.Enabled = EnableGroupSelectorRotitonControl(pVec, axisInsertion);
                    rotateToMesialInInsertionPlaneItem.ToolTipText = ConfigBase.Translation["CutViewRotateToToolTip2"];
                    submenu.DropDownItems.Add(rotateToMesialInInsertionPlaneItem);

                }
            }

            // Optionally adds a separator, then the entries that rotate to match the main view.
            if (addMainViewRotDescription)
            {
                submenu.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());
                CreateRotateToMainViewEntries(submenu, "RotateToMainView");
            }
        }
        #endregion
    }
}
