using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.ImplantPlanning;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class SpaceRuler : SpaceRulerBase, IDisposable, System.ComponentModel.INotifyPropertyChanged, DentalConfig.IUserControlRegistrationObserver, ISelfTest, IConfigurableSpaceRuler
    {
        #region IClickFilter

        public bool IsValidClickPart(ViewerObject vo)
        {
            if (vo == null || vo.IsDisposedViewerObject) return false;

            // A rectangle is a click target only by its exact short name.
            bool isClickTarget = (vo is RectangleObject) && vo.NameShort == "SpaceRulerClickTarget";
            // Candidates are tooth parts, DICOM scans, the click target, and any object with
            // points whose collider state allows clicks.
            if (vo is ToothPart || vo is DicomScan || isClickTarget || (vo.PointCount > 0 && vo.IsMouseCollider != MouseColliderState.NoClicksAndNoOthers))
            {
                // Objects without triangles are filtered further; the click target is exempt.
                if (vo.TriangleCount == 0 && !isClickTarget)
                {
                    string s = vo.NameShort;
                    if (!string.IsNullOrEmpty(s))
                    {
                        if (s == "CutViewAlignmentEditInterface") return false;
                        if (s.StartsWith("ProductionBlankEditInterface")) return false;
                    }

                    if (Config.ApplicationSettings.SpaceRulerOnlyOnObjectsWithTriangles && vo.TriangleCount == 0)
                    {
                        // Without triangles, only DICOM scans pass, and only when the DICOM
                        // setting allows them.
                        if (!Config.ApplicationSettings.SpaceRulerOnlyOnObjectsWithTriangles_AllowDicom || !(vo is DicomScan)) return false;
                    }
                }

                // In implant planning mode the main viewer rejects unnamed objects, spheres,
                // arrows and spline interfaces.
                if (vo.Viewer == Viewer && ImplantPlanningMode)
                {
                    if (string.IsNullOrEmpty(vo.NameShort) || (vo is SphereObject) || (vo is ArrowObject) || (vo is SplineCurveDrawingInterface))
                        return false;
                }
                else if (vo.Viewer != Viewer && ImplantPlanningMode && !MeasurementsManager.IsSingleMeasurementMode)
                {
                    // filter out measurements for Panoramic views.
                    if (MeasurableSceneViews().SingleOrDefault(view => view.SceneSecondary == vo.Viewer) is ImplantPlanningViewControl)
                    {
                        // Cut texture objects of a planning view stay clickable whatever their
                        // type; other objects are filtered below.
                        if (string.IsNullOrEmpty(vo.NameShort) || !vo.NameShort.Contains("CutTextureObject_ImplantPlaningView_"))
                        {
                            if (string.IsNullOrEmpty(vo.NameShort) || (vo is SphereObject) || (vo is SplineCurveDrawingInterface) || (vo is DentalData.ImplantPlanning.PlanningImplant) || (vo is DentalData.ImplantPlanning.AnchorPin))
                                return false;
                        }
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first valid entry, preferring its surface projection when one exists.
        /// Entries for which the projection reports true are skipped. A null or empty list, or no
        /// match, gives null.
        /// </summary>
        private ObjectPartInfo GetFirstClickPartInList(List<ObjectPartInfo> voList)
        {
            if (voList == null || voList.Count == 0) return null;

            for (int i = 0; i < voList.Count; i++)
            {
                ViewerObject vo = voList[i].ViewerObject;
                if (vo != null && IsValidClickPart(vo))
                {
                    bool b;
                    ObjectPartInfo opi = ProjectClickOnSurfaceIfRequired(voList[i], out b);
                    if (!b)
                    {
                        if (opi != null) return opi;
                        return voList[i];
                    }
                }
            }

            return null;
        }
        #endregion

        #region Secondary panels like Implant Planning
        public void RegisterOrUnregisterSpaceRulerInCurrentlyOpenSecondaryViews(bool registerSpaceRuler)
        {
            bool wasAnyRegistered = false;
            foreach (IMeasurableSecondarySceneView msv in MeasurableSceneViews())
            {
                RegisterOrUnregisterSpaceRulerInSecondaryView(msv, registerSpaceRuler);
                // Also set for panoramic views, which the called method ignores.
                wasAnyRegistered = true;
            }

            if (registerSpaceRuler && wasAnyRegistered)
            {
                // We need to initialize the accelerators of SceneSecondary (Empty2D and Empty3D) because otherwise the spaceruler is too slow when 
                // moving the lines from the main viewer: RecalculatePointForCutPlaneSnapping shoots a ray at the main viewer's accelerator and at
                // the Empty2D's accelerator. If one of those accelerators is not initialized then the settings initiate a CPU consuming refresh. 
                // This makes the viewer completely unusable when moving the spaceruler line from the main viewer at my workstation.
                ForceInitAcceleratorsForCutViewSnapping();
            }
        }

        void OnMarkerUpdateRequested(object o, EventArgs e)
        {
            UpdateAll();
        }

        /// <summary>
        ///  If ipv==null the call silently returns without doing anything.
        /// </summary>
        public void RegisterOrUnregisterSpaceRulerInSecondaryView(IMeasurableSecondarySceneView ipv, bool registerSpaceRuler)
        {
            if (ipv == null)
            {
                return;
            }

            ImplantPlanningViewControl implantPlanningViewControl = ipv as ImplantPlanningViewControl;

            // Panoramic views do not support space ruler measurements.
            if (implantPlanningViewControl != null)
            {
                // A control without a planning view is always unregistered, even when registration
                // was requested.
                if (implantPlanningViewControl.ImplantPlanningView == null)
                {
                    registerSpaceRuler = false;
                }
                else if (ImplantPlanningViewTypeCollection.Panoramics.Contains(implantPlanningViewControl.ImplantPlanningView.ImplantPlanningViewType))
                {
                    // Panoramic views are left as they are: neither registered nor unregistered.
                    return;
                }
            }

            RegisterOrUnregisterSpaceRulerInViewer(ipv.SceneSecondary, registerSpaceRuler);

            // Reset the event handler.
            ipv.SpaceRulerMarkerUpdateNeeded -= OnMarkerUpdateRequested;

            if (registerSpaceRuler)
            {
                // Removed just above, so repeated registration keeps a single subscription.
                ipv.SpaceRulerMarkerUpdateNeeded += OnMarkerUpdateRequested;
                // Markers are copied after the handler is attached, so the copy and later marker
                // updates both reach this view.
                CreateMarkersInSecondaryViewFromMarkersInPrimaryView(ipv);
            }
        }

        /// <summary>
        /// Make sure to set the enabled flags in the SpaceRuler first! Call UpdateEnabledButtons and RefreshVisibility.
        /// If viewer belongs to a panoramic view then the call will silently ignore the request.
        /// </summary>
        void RegisterOrUnregisterSpaceRulerInViewer(Viewer viewer, bool registerSpaceRuler)
        {
            IMeasurableSecondarySceneView msv = MeasurableSceneViews().FirstOrDefault((IMeasurableSecondarySceneView v) =>
            {
                ImplantPlanningViewControl ipvc = v as ImplantPlanningViewControl;
                return ipvc != null && ipvc.ImplantPlanningView != null && ImplantPlanningViewTypeCollection.Panoramics.Contains(ipvc.ImplantPlanningView.ImplantPlanningViewType);
            }
            );

            // The viewer of a panoramic view is never hooked or unhooked.
            if (viewer == null || (msv != null && msv.SceneSecondary == viewer)) return;

            // The main viewer is hooked through its before-processing and override events; every
            // other viewer uses the plain object events.
            if (viewer == Viewer)
            {
                m_Viewer.OnMouseDownObjectBeforeProcessingObjects -= Viewer_OnMouseDownObject;
                m_Viewer.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents -= Viewer_OnMouseMoveOverObject;
                m_Viewer.OnMouseUpObjectBeforeProcessingObjects -= Viewer_MouseUpOrMoveObjectBeforeProcessing;
                m_Viewer.OnMouseMoveOverObjectBeforeProcessingObjects -= Viewer_MouseUpOrMoveObjectBeforeProcessing;
                m_Viewer.TemporaryExternal3DMouseEventBlockedChecker -= TemporaryExternal3DMouseEventBlockedChecker;
            }
            else
            {
                viewer.OnMouseDownObject -= Viewer_OnMouseDownObject;
                viewer.OnMouseMoveOverObject -= Viewer_OnMouseMoveOverObject;
            }

            // All handlers are removed unconditionally first. Removing an unsubscribed handler has
            // no effect, so registering twice never doubles a subscription, and unregistering uses
            // the same path.
            viewer.MouseUp -= Viewer_MouseUp;
            viewer.MouseMove -= m_Viewer_MouseMove;
            viewer.OnMouseLeaveObject -= Viewer_OnMouseLeaveObject;
            viewer.MouseDown -= Viewer_MouseDown;
            viewer.OnFinishedFrame -= ViewerFinishedFrame;

            if (registerSpaceRuler)
            {
                if (viewer == Viewer)
                {
                    m_Viewer.OnMouseDownObjectBeforeProcessingObjects += Viewer_OnMouseDownObject;
                    m_Viewer.OnMouseMoveOverObjectOverrideListenersAndIgnoreFurtherEvents += Viewer_OnMouseMoveOverObject;
                    m_Viewer.OnMouseUpObjectBeforeProcessingObjects += Viewer_MouseUpOrMoveObjectBeforeProcessing;
                    m_Viewer.OnMouseMoveOverObjectBeforeProcessingObjects += Viewer_MouseUpOrMoveObjectBeforeProcessing;
                    m_Viewer.TemporaryExternal3DMouseEventBlockedChecker += TemporaryExternal3DMouseEventBlockedChecker;
                }
                else
                {
                    viewer.OnMouseDownObject += Viewer_OnMouseDownObject;
                    viewer.OnMouseMoveOverObject += Viewer_OnMouseMoveOverObject;
                }

                viewer.MouseUp += Viewer_MouseUp;
                viewer.MouseMove += m_Viewer_MouseMove;
                viewer.OnMouseLeaveObject += Viewer_OnMouseLeaveObject;
                viewer.MouseDown += Viewer_MouseDown;
                viewer.OnFinishedFrame += ViewerFinishedFrame;
            }
        }

        /// <summary>
        /// Make sure to set the enabled flags in the SpaceRuler first! Make sure to call RefreshVisibility after calling this method.
        /// </summary>
        void RegisterOrUnregisterSpaceRulerInAllViewers(bool registerSpaceRuler)
        {
            foreach (Viewer v in AllViewers)
            {
                RegisterOrUnregisterSpaceRulerInViewer(v, registerSpaceRuler);
            }
        }

        void CreateMarkersInSecondaryViewFromMarkersInPrimaryView(IMeasurableSecondarySceneView msv)
        {
            if (msv == null) return;

            foreach (ViewerObject vo in GetMarkerParts(true, true))
            {
                AddMarkerToSecondaryViews(vo);
            }

            msv.PostMarkerUpdate(GetMarkerParts(true, true));
        }
        #endregion

        #region Misc

        /// <summary>
        /// Initializes the mesh accelerators of every object in the main viewer behind an
        /// hourglass. The using block releases the hourglass even if an initialization throws.
        /// </summary>
        public void ForceInitAcceleratorsForCutViewSnapping()
        {
            if (Viewer == null) return;
            using (var h = new HourGlassHolder())
            {
                foreach (ViewerObject vo in Viewer.ViewerObjects)
                {
                    vo.InitMeshAccelerators(true, true);
                }
            }
        }

        #endregion

        #region Touch Screen Code

        /// <summary>
        /// Returns true iff accurate or based on settings
        /// </summary>
        public bool CheckTouchScreenEvent(Viewer Viewer)
        {
            // The parameter shadows the Viewer property; every use in this method refers to the
            // argument. With the filter setting on, every event in widget mode counts as touch.
            // Otherwise touch must be enabled and the current mouse move must come from the touch
            // screen.
            if (Viewer == null || !Viewer.TouchScreenWidgetModeEnabledNow) return false;

            if (!Config.ApplicationSettings.SpaceRulerTouchScreenBehaviorFilterMouseEvents)
            {
                if (Viewer.TouchScreenEnabled <= 0) return false;
                if (!Viewer.TouchScreenWM_MOUSEMOVE_IS_TOUCHSCREEN_EVENT()) return false;
            }

            return true;
        }

        /// <summary>
        /// sphere object ray intersection using a radius that fits better with the visual appearance in touch screen mode
        /// </summary>
        private bool RayIntersectsSphereObject(SphereObject so, Ray ray)
        {
            if (so == null || !ray.isValid) return false;

            double r = so.Radius;

            // Only control points get an enlarged radius: the largest of Radius, the last drawn
            // radius and, for touch events, the widget size at the sphere.
            if (so.IsControlPoint != ControlPointTypeEnum.NoControlPoint)
            {
                if (so.LastDrawRadius > r) r = so.LastDrawRadius;

                if (CheckTouchScreenEvent(so.Viewer))
                {
                    double tr = so.Viewer.GetTouchScreenWidgetModeWorldSize(so.Location);
                    if (tr > r)
                    {
                        r = tr;
                    }
                }
            }

            Vec3 v = so.Location - ray.Origin;
            Vec3 uv = ray.Direction.GetNormalized();
            // With u the unit ray direction and v the vector from the ray origin to the sphere
            // center, the line meets the sphere iff (u·v)² − |v|² + r² ≥ 0. Example: u=(1,0,0),
            // v=(10,3,0) gives 100 − 109 + r², so r=3 just touches and r=2 misses. The whole line
            // is tested, so a sphere behind the origin also counts.
            if (uv.Dot(v) * uv.Dot(v) - v.Dot(v) + r * r < 0F) return false;

            return true;
        }

        /// <summary>
        /// Also sets the setpoint option correctly. In lock mode it also sets the 
        /// returned item, which means we do not have to worry about locked mode when
        /// moving the mouse over the view, which makes the mouse move part of this class
        /// cleaner. This method encapsulates the knowledge required to work in touch screen 
        /// mode and to work with the normal mode (non-touch screen).
        /// 
        /// In touch screen mode we can always give a bigger radius to all spheres to make it easier
        /// </summary>
        private SphereObject FindMarkerAndSetCorrectOption(Viewer viewer, ViewerObject voStart, ViewerObject voEnd, ViewerObject voCenter, Ray ray)
        {
            // Priority: a sphere touched in touch mode, then the already selected sphere outside
            // lock mode, then start, end and center in that order. The matching toggle button is
            // checked as a side effect.
            SphereObject so = null;

            bool lockMode = SelectedSetPointOption == SetPointOption.Lock;
            SphereObject selectedSphere = GetControlSphereByType(SelectedSetPointOption);
            if (selectedSphere != null)
            {
                // A hidden or disposed selected sphere is treated as no selection.
                if (!selectedSphere.Visible || selectedSphere.IsDisposedViewerObject) selectedSphere = null;
            }

            bool tsWidgetCheckDone = false;

            // check single intersection in touch screen mode
            if (CheckTouchScreenEvent(viewer))
            {
                // List order gives start priority over end and center when several touched spheres
                // overlap.
                List<ViewerObject> list = new List<ViewerObject>() { voStart, voEnd, voCenter };
                foreach (ViewerObject vo in list)
                {
                    SphereObject sov = vo as SphereObject;
                    if (sov != null && sov.Visible && !sov.IsDisposedViewerObject && (selectedSphere == null || selectedSphere == sov))
                    {
                        // The touch pass tests the viewer's own mouse ray, not the ray argument.
                        if (sov != null && sov.IsControlPoint != ControlPointTypeEnum.NoControlPoint && sov.Visible && sov.IsAddedToViewer && sov.Radius > 0 && viewer.GetTouchScreenWidgetModeWorldSize(sov.Location) > 0F && RayIntersectsSphereObject(sov, viewer.MouseRay))
                        {
                            // With a sphere already selected only that sphere can match, and it is
                            // returned without touching the toggles or the lock flag.
                            if (selectedSphere != null)
                            {
                                // no need for further processing or changing the selection because we are only in touch mode
                                return sov;
                            }
                            else
                            {
                                // there can not be multiple matches in single touch mode unless it is a control point of a line.
                                // in this case the selectedSphere will best be found in the next search which takes into account
                                // the visible radius of all markers and not just the control points
                                tsWidgetCheckDone = true;

                                // Remembered so the checks below accept this sphere even if the
                                // ray argument misses it.
                                selectedSphere = sov;
                                break;
                            }
                        }
                    }
                }
            }

            // In lock mode this shortcut is skipped and the start, end and center order below
            // decides.
            if (!lockMode && selectedSphere != null && RayIntersectsSphereObject(selectedSphere, ray))
            {
                if (selectedSphere == voStart || selectedSphere == voEnd || selectedSphere == voCenter)
                {
                    if (so != null && _pointsWereLockedAtMouseClick == null) _pointsWereLockedAtMouseClick = lockMode;
                    return selectedSphere;
                }
            }

            if (voStart != null && voStart.Visible && !voStart.IsDisposedViewerObject && (RayIntersectsSphereObject(voStart as SphereObject, ray) || (tsWidgetCheckDone && selectedSphere == voStart)))
            {
                if (SetStartToggleButton != null)
                {
                    SetStartToggleButton.IsChecked = true;
                }

                so = voStart as SphereObject;
            }
            else if (voEnd != null && voEnd.Visible && !voEnd.IsDisposedViewerObject && (RayIntersectsSphereObject(voEnd as SphereObject, ray) || (tsWidgetCheckDone && selectedSphere == voEnd)))
            {
                if (SetEndToggleButton != null && SetTargetToggleButton != null)
                {
                    // we do not change the selection on the current radio button if we are in one of the modes where it does not do anything. I've
                    // notives this semms to confuse some users because it switches the radio button even though nothing happens. Keeping it means that
                    // it would switch the radio button to Set End and it would in the next step then start a new measurement because you still have
                    // set start selected. This requires you to click on the Set Start button first. Maybe the best solution would be to check the radio buttons
                    // only in a few of these cases, but I think it is better to test if the method changes for Thickness and NearestPoint and OrthogonalPoint first
                    if (SelectedSpaceRulerOption != SpaceRulerOption.Thickness
                        && SelectedSpaceRulerOption != SpaceRulerOption.NearestPoint &&
                        SelectedSpaceRulerOption != SpaceRulerOption.OrthogonalPoint)
                    {
                        SetEndToggleButton.IsChecked = true;
                    }
                }

                so = voEnd as SphereObject;
            }
            else if (voCenter != null && SelectedSpaceRulerOption != SpaceRulerOption.OcclusalMeasurement &&
                       voCenter.Visible && !voCenter.IsDisposedViewerObject && (RayIntersectsSphereObject(voCenter as SphereObject, ray) || (tsWidgetCheckDone && selectedSphere == voCenter)))
            {
                // Reached only outside OcclusalMeasurement mode; in that mode the center marker is
                // never picked.
                if (SetCenterToggleButton != null)
                {
                    SetCenterToggleButton.IsChecked = true;
                }

                so = voCenter as SphereObject;
            }

            // Records the lock state only at the first hit while the flag is still null.
            if (so != null && _pointsWereLockedAtMouseClick == null) _pointsWereLockedAtMouseClick = lockMode;
            return so;
        }
        #endregion

        #region SUPPORT
        /// <summary>
        /// Based on the data in StartInfo, creates a box which is aligned to the axes of StartInfo
        /// </summary>
        void UpdateAlignedBox()
        {
            if (Viewer == null) return;

            // Created once and never serialized. Later calls only move it and toggle its
            // visibility.
            if ((_alignedBoxObject == null))
            {
                _alignedBoxObject = new BoxObject(Viewer);
                _alignedBoxObject.SerializationDisabled = true;
                _alignedBoxObject.SetColorDiffuseAndSpecular(System.Drawing.Color.Magenta);
                _alignedBoxObject.Wireframe = true;
                _alignedBoxObject.LineThickness = 2;
                _alignedBoxObject.DrawStyle3D = DrawStyle3D.BackAndFrontFaceDifferentlyLightedDiffuseMaterial;
                Viewer.AddObject(_alignedBoxObject);
            }

            bool visible = false;

            if (StartInfo != null && !StartInfo.LocationGlobal.isNaN && !End.isNaN_Or_Infinity)
            {
                Vec3 s = StartInfo.LocationGlobal;
                Vec3 d = End - s;
                double r = _arrowBodyRadiusZoomFactor;

                // Every extent must reach _arrowBodyRadiusZoomFactor, so a drag that is flat along
                // any axis hides the box and its volume text.
                if (Math.Abs(d.x) >= r && Math.Abs(d.y) >= r && Math.Abs(d.z) >= r)
                {
                    // Centered at the midpoint of start and end with half extents from d.
                    // Components of d may be negative; the volume below uses absolute values.
                    OBox3 b = new OBox3(s + d * 0.5, new Vec3(d.x * 0.5, 0, 0), new Vec3(0, d.y * 0.5, 0), new Vec3(0, 0, d.z * 0.5));
                    _alignedBoxObject.Box = b;

                    // Converts mm³ to cm³: a drag of (20, 10, 5) mm gives 1000 mm³, shown as 1
                    // cm³.
                    const double volumeFactorCm3FromMmaxbmac = 1d / (10d * 10d * 10d);
                    double bv = Math.Abs(d.x) * Math.Abs(d.y) * Math.Abs(d.z) * volumeFactorCm3FromMmaxbmac;

                    UpdateTextObject(ref _boxVolumeTextObject, "Volume: " + UserInputFloat.ToString(bv, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " cm³", this.End);

                    visible = true;
                }
            }

            // Hidden when there is no start, the end is NaN or infinite, or an extent is too
            // small.
            _alignedBoxObject.Visible = visible;
            if (_boxVolumeTextObject != null) _boxVolumeTextObject.Visible = visible;
            Viewer.EnforceDrawNow();
        }

        /// <summary>
        /// Measurement in the insertion direction, for the mesial distal direction and for the buccal lingual direction
        /// for use in the gui. tp==null is allowed and results in measurements being NaN.
        /// </summary>
        void CalculateConstructionSize(ViewerObject tp)
        {
            // while the visibility is hidden don't bother calculating anything
            if (ConstructionHeight == null || ConstructionHeight.Visibility != Visibility.Visible) return;

            // optimization: don't recalculate the mesh size if we previously calculated the same mesh
            bool check = false;
            ViewerObjectChangeNumbers chl = new ViewerObjectChangeNumbers();
            if (tp != null && tp.TriangleCount > 0 && !tp.IsDisposedViewerObject && !IsAdditionalPointViewerObject(tp))
            {
                check = true;
                chl = tp.ViewerObjectChangeNumbers;
            }
            // Recalculation is skipped only for the same live mesh with unchanged change numbers
            // and a previous non-NaN height. A NaN result is always recomputed.
            if (check && !double.IsNaN(_constructionHeight) && chl == _constructionHeightViewerObjectChangeNumbers)
            {
                return;
            }

            // Cleared before measuring so that an early exit or exception leaves the height
            // unknown.
            _constructionHeight = double.NaN;

            Vec3 axis1;
            Vec3 axis2;
            Vec3 axis3;

            double h1 = double.NaN;
            double h2 = double.NaN;
            double h3 = double.NaN;

            // Stamped even when nothing is measured; a successful tooth measurement stamps it
            // again.
            _constructionHeightLastMeasurementTime = DateTime.Now;

            if (check)
            {
                // The tooth branch is used only for a tooth part with a tooth when the tool is not
                // allowed on plain viewer objects. Everything else is measured without tooth
                // knowledge.
                if (!AllowToolForViewObjectsInsteadOfToothParts && tp is ToothPart && (tp as ToothPart).Tooth != null)
                {
                    try
                    {
                        // to ensure that mouse hover does not affect anything related to planning
                        _UpdateObjectSizeObjectWithoutChangingTargetObjectOrInstance();

                        // measurement in the insertion direction
                        _constructionHeight = EstimatePartHeightInInsertionDirectionForBridge(tp as ToothPart);

                        // measurements for the GUI
                        CalculateVisualisationAxes(tp as ToothPart, out axis1, out axis2, out axis3);
                        _ObjectSizeInDirection.Initialize(tp, axis1, axis2, axis3);
                        double s1 = _ObjectSizeInDirection.GetSizeInDirection(ObjectSizeInDirection.Direction.Mesial);
                        double s2 = _ObjectSizeInDirection.GetSizeInDirection(ObjectSizeInDirection.Direction.Buccal);
                        double s3 = _ObjectSizeInDirection.GetSizeInDirection(ObjectSizeInDirection.Direction.Occlusal);

                        if (!(axis1.isNaN))
                        {
                            h1 = (!double.IsNaN(s1)) ? s1 : (tp as ToothPart).EstimateHeight(axis1);
                        }
                        if (!axis3.isNaN)
                        {
                            h2 = (!double.IsNaN(s2)) ? s2 : (tp as ToothPart).EstimateHeight(axis3);
                        }
                        if (!(axis2.isNaN))
                        {
                            h3 = (!double.IsNaN(s3)) ? s3 : (tp as ToothPart).EstimateHeight(axis2);
                        }

                        _constructionHeightViewerObjectChangeNumbers = chl;
                        _constructionHeightLastMeasurementTime = DateTime.Now;
                    }
                    catch (Exception ex)
                    {
                        // On failure the start info is dropped and the labels below fall back to
                        // the unknown text.
                        StartInfo = null;
                        _constructionHeight = double.NaN;
                        ErrorReporting.HandleException(ex);
                    }
                }
                else // measurements without any tooth knowledge
                {
                    // measurements for the GUI
                    CalculateVisualisationAxes(tp, out axis1, out axis2, out axis3);
                    // check is true only for a non-null, live, meshed part, so tp is non-null in
                    // this branch.
                    _ObjectSizeInDirection.Initialize(tp, axis1, axis2, axis3);
                    double s1 = _ObjectSizeInDirection.GetSizeInDirection(ObjectSizeInDirection.Direction.Mesial);
                    double s2 = _ObjectSizeInDirection.GetSizeInDirection(ObjectSizeInDirection.Direction.Buccal);
                    double s3 = _ObjectSizeInDirection.GetSizeInDirection(ObjectSizeInDirection.Direction.Occlusal);

                    // The bounding box axis lengths are doubled, so they are taken as half
                    // extents: a z of 4 gives a height of 8 mm. Height uses z, length uses x and
                    // width uses y.
                    _constructionHeight = (!double.IsNaN(s3)) ? s3 : tp.BoundingBoxO.AxisLengths.z * 2;
                    h2 = (!double.IsNaN(s2)) ? s2 : tp.BoundingBoxO.AxisLengths.x * 2;
                    h1 = (!double.IsNaN(s1)) ? s1 : tp.BoundingBoxO.AxisLengths.y * 2;

                    _constructionHeightViewerObjectChangeNumbers = chl;
                }
            }

            if (double.IsNaN(_constructionHeight))
            {
                ConstructionHeight.Text = ConfigBase.Translation["ConstructionHeightUnknownText"];
                ConstructionHeight.ToolTip = null;
            }
            else
            {
                ConstructionHeight.Text = UserInputFloat.ToString(_constructionHeight, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " mm";
                // A non-NaN height can only come from the branch where check was true, so tp is
                // non-null here.
                ConstructionHeight.ToolTip = tp.Name;
            }

            if (double.IsNaN(h3))
            {
                ConstructionOcclusalHeight.Text = ConfigBase.Translation["ConstructionHeightUnknownText"];
                ConstructionOcclusalHeight.ToolTip = null;
                ConstructionOcclusalHeightLabel.Visibility = Visibility.Collapsed;
                ConstructionOcclusalHeight.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The occlusal row is shown only when it differs from the construction height by
                // more than one display unit. With 2 decimals the limit is 0.01, so 5.234 against
                // 5.238 stays hidden.
                if (double.IsNaN(_constructionHeight) || Math.Abs(Math.Abs(_constructionHeight) - Math.Abs(h3)) > Math.Pow(10d, -Config.ApplicationSettings.SpaceRulerDisplayDecimals2D))
                {
                    ConstructionOcclusalHeightLabel.Visibility = Visibility.Visible;
                    ConstructionOcclusalHeight.Visibility = Visibility.Visible;
                }
                else
                {
                    ConstructionOcclusalHeightLabel.Visibility = Visibility.Collapsed;
                    ConstructionOcclusalHeight.Visibility = Visibility.Collapsed;
                }

                ConstructionOcclusalHeight.Text = UserInputFloat.ToString(h3, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " mm";
                ConstructionOcclusalHeight.ToolTip = tp.Name;
            }

            // mesial distal axis
            if (double.IsNaN(h1))
            {
                ConstructionWidth.Text = ConfigBase.Translation["ConstructionHeightUnknownText"];
                ConstructionWidth.ToolTip = null;
            }
            else
            {
                ConstructionWidth.Text = UserInputFloat.ToString(h1, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " mm";
                ConstructionWidth.ToolTip = tp.Name;
            }

            // buccal lingual axis
            if (double.IsNaN(h2))
            {
                ConstructionLength.Text = ConfigBase.Translation["ConstructionHeightUnknownText"];
                ConstructionLength.ToolTip = null;
            }
            else
            {
                ConstructionLength.Text = UserInputFloat.ToString(h2, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " mm";
                ConstructionLength.ToolTip = tp.Name;
            }
        }

        /// <summary>
        /// Estimates a value for the GetPartMeasurementHeight method using the insertion direction. Returns double.NaN if a partial calculation lead to Nan being returned.
        /// </summary>
        public double EstimatePartHeightInInsertionDirectionForBridge(ToothPart p)
        {
            // NaN for a null, empty or disposed part, or one without a tooth.
            if (p == null || p.TriangleCount == 0 || p.IsDisposedViewerObject || p.Tooth == null) return double.NaN;
            Vec3 a = Tooth.AxisInsertionForBridge(p);
            // Falls back to the construction info axis when the bridge insertion axis is NaN,
            // infinite or zero.
            if (a.isNaN_Or_Infinity || a.isZeroVector)
            {
                a = ConstructionInfoFileWriter.GetEstimatePartMeasurementHeightAxis(p);
            }
            if (a.isNaN_Or_Infinity) return double.NaN;
            return p.EstimateHeight(a);
        }
        #endregion
    }
}
