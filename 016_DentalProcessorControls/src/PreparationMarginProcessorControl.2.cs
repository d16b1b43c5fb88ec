using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

using DentalBaseDotNet;
using DentalBaseDotNet.ExtensionMethods;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.Config.ProfileBased;
using DentalData.GlobalConfig;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using System.Windows.Markup;

namespace DentalProcessorControls
{
    public partial class PreparationMarginProcessorControl : IProcessorControl, IComponentConnector
    {
        public override async Task PrepareControlActionAsync()
        {
            if (bcj == null || bcj.CurrentMethod == null
                || CurrentTooth == null || (ToothPart)CurrentTooth[ToothPartType.LMPart] == null)
            {
                return;
            }
            await AsyncAwaitHelper.YIELD();
            Viewer viewer = GetScene();
            if (!ignoreEvents && viewer != null)
            {
                viewer.MouseMove -= new Viewer.MouseEventHandler(m_Viewer_MouseMove);
                viewer.MouseMove += new Viewer.MouseEventHandler(m_Viewer_MouseMove);
            }
            if (!ThreadsafeSetValues.PreparationMarginProcessorControlMouseDownMoveUpOwnerSetup)
            {
                try
                {
                    ThreadsafeSetValues.PreparationMarginProcessorControlMouseDownMoveUpOwnerSetup = true;
                    MouseDownMoveUp.RegisterOwner(this, -10 /* must be higher then Matrix4Interface priority */);
                }
                finally
                {
                    ThreadsafeSetValues.PreparationMarginProcessorControlMouseDownMoveUpOwnerSetup = false;
                }
            }
            if (DentalConfig.ConfigReader.Config.CanActivateLicense)
            {
                if (startButton == null)
                {
                    return;
                }
            }

            List<int> cuttingLinePointIds = null;
            List<Vec3> cuttingLinePoints;
            if (FeatureCurveDetector.GetCuttingLineFromUser(this, CurrentTooth, out cuttingLinePoints, out cuttingLinePointIds) != RetVal.OK)
            {
                return;
            }

            bool isInlay = false;
            {
                Vec3 sort = cdo.AxisOcclusalForSegmentation;
                double dot;
                Vec3 zSave = Viewer.ViewAxisSaveZ;
                if (zSave.isNaN_Or_Infinity)
                {
                    dot = sort.Dot(Viewer.ViewAxisBack);
                }
                else
                {
                    dot = sort.Dot(zSave);
                }
                isInlay = dot < 0.75f;
            }

            bool digitImp = false;
            switch ((ScanTypeCubeOrToothOnly)ApplicationSettings.ScanTypeCubeOrToothOnlySelected)
            {
                case ScanTypeCubeOrToothOnly.NoCube:
                    digitImp = true;
                    break;
                default:
                    digitImp = false;
                    break;
            }

            {
                DentalBaseDotNet.Matrix4 powerOfWillswhatever = GetWorldToCaliperOrZoomRectangleMarginToScreenOrTopLeftPlaneMatrix();
                DentalBaseDotNet.Matrix4 AppSettingsToScreen = powerOfWillswhatever * DentalBaseDotNet.Matrix4.ScaleUniform(1f / ApplicationSettings.ZoomRectangleSize);

                List<DentalBaseDotNet.Vec3i> HUDElementsDef = new List<DentalBaseDotNet.Vec3i>();

                m_StartButton.ResetToDefault();
                m_StartButton.UsePosition = true;
                powerOfWillswhatever.MultXY(0.455f, 0.12f, ref m_StartButton.Pos3dx, ref m_StartButton.Pos3dy);
                m_StartButton.Visible = false;
                m_StartButton.ToolTip = vmActivateLicense();

                SetDefaultView();

                if (ApplicationSettings.ShowPreparationControls == 1)
                {
                    m_StartButton.Visible = true;
                    HUDElementsDef.Add(new DentalBaseDotNet.Vec3i(HUDElement.StartButton, 0, 0));
                }

                if (ApplicationSettings.FeatureLineGPGPU == FeatureLineGPGPU.NVidiaNSightCudaPerformanceIOTest)
                    HUDElementsDef.Add(new DentalBaseDotNet.Vec3i(HUDElement.CudaTestButton, 0, 0));

                if (neighborVisualisationEdit != null)
                {
                    if (!SilentIgnoreErrorReporting.DoIt
                        (
                            () => { CheckPreparationIsConsistentWithOtherTeeth(CurrentTooth, Part); },
                            "PerpMarginViewPartButt"
                        )
                    )
                        neighborVisualisationEdit.ignoreUpdate = false;
                }

                bool takeOverStartup = bcj != null && (
                    bcj.CurrentMethod is WaxupBottomMarginProcessor ||
                    (
                        (
                            ApplicationSettings.ModelCreatorMode ||
                            digitImp
                        )
                        &&
                        !isInlay
                    )
                );
                if (takeOverStartup)
                {
                    SetMarginTabActive();
                }
                else
                {
                    SwitchMarginTabActive(PreparationMargin, DrawInterfaceFreeClosed != null, false);
                }

                if (HUDElementsDef.Count == 0)
                    HUDElementsDef.Add(new DentalBaseDotNet.Vec3i(HUDElement.None, 0, 0));

                viewer.StampHUDElements(new DentalBaseDotNet.Vec3i[0], 0, HUDElementsDef.ToArray(), AppSettingsToScreen, m_StampTokenOpenGL);
            }

            if (ignoreEvents)
            {
                return;
            }

            Part.OnMouseMoveOverObject -= part_OnMouseMoveOverObject;
            Part.OnMouseMoveOverObject += part_OnMouseMoveOverObject;

            Part.OnMouseDownObject -= PreparationMarginProcessorControl_OnMouseDownObject;
            Part.OnMouseDownObject += PreparationMarginProcessorControl_OnMouseDownObject;
            Part.PickMouseOverPartInTheRay = ApplicationSettings.FixUnencryptedFeatureLineMarkerAndRayMouseCollision;
            if (MarkerPart != null)
            {
                MarkerPart.OnMouseMoveOverObject -= part_OnMouseMoveOverObject;
                MarkerPart.OnMouseMoveOverObject += part_OnMouseMoveOverObject;

                MarkerPart.OnMouseDownObject -= PreparationMarginProcessorControl_OnMouseDownObject;
                MarkerPart.OnMouseDownObject += PreparationMarginProcessorControl_OnMouseDownObject;
                MarkerPart.PickMouseOverPartInTheRay = ApplicationSettings.FixUnencryptedFeatureLineMarkerAndRayMouseCollision;
            }
        }


        #region Wizard Mode
        public virtual bool NeedToStartupInDrawTab(Type processorType, bool isDigitalImpression, bool isInlay)
        {
            if (ApplicationSettings.PreparationMarginImportedMarginAlwaysInDetectTab
                && CurrentTooth != null && CurrentTooth[ToothPartType.PreparationMarginPoly] != null
                && !_GeneratedToothPartOrFreeDrawWasExistingBeforeInitialization)
            {
                return false;
            }

            if (processorType == typeof(WaxupBottomMarginProcessor))
            {
                return true;
            }

            if (DrawInterfaceFreeClosed != null && PreparationMargin == null)
            {
                return true;
            }

            if (ApplicationSettings.PreparationMarginRememberTab && _PreparationMarginLastUsedDetector.HasValue)
            {
                return !_PreparationMarginLastUsedDetector.Value;
            }


            if (ApplicationSettings.PreparationMarginDetectorForceShowDrawPanel.GetValueOrDefault(false))
            {
                return true;
            }

            if (ApplicationSettings.PreparationMarginDefaultTab > 0)
            {
                return ApplicationSettings.PreparationMarginDefaultTab == 2;
            }


            if (isDigitalImpression || ApplicationSettings.ModelCreatorMode)
            {
                if (!isInlay)
                {
                    return true;
                }
            }
            return false;
        }

        public int ActiveTab
        {
            get
            {
                if (tabAutoDetect.IsSelected)
                {
                    return 0;
                }
                else if (tabFreeDraw.IsSelected)
                {
                    return 1;
                }
                return -1;
            }
        }
        #endregion


        private void PreparationMarginProcessorControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_PointShouldBeReplaced
                && _LastClickedLocation2D == e.Location
                && detector != null
                && tabAutoDetect.IsSelected)
            {

                double r = 0;
                double sigma = 0;
                GetMarginDetectorMouseClickGuessParameters(out r, out sigma);

                Vertex v = Vertex.Null;

                RetVal frv = detector.AddPointByUser(_LastClickedLocation3D, r, sigma, true, ref v);
                UpdateUIAfterPreprationMarginChange(detector.AddedVertices);
                if (frv == RetVal.OK)
                {
                    startButton.IsEnabled = ReadyToStart;
                    statusTextBlock.Text = ConfigBase.Translation["PreparationMarginProcessor.pressStart"];
                }
                Button_Status();

                if (frv == RetVal.OK && startButton.IsEnabled)
                {
                    if (m_firstRun || ApplicationSettings.PreparationMarginDetectorAutoStart)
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

            if (GetScene() != null)
            {
                GetScene().AdditionalMouseOrTouchRayDisplacement = Vec3.Zero;
                _pointSnapped = null;
            }
        }

        private void PreparationMarginProcessorControl_OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (bcj == null) { return; }
            Scene scene = GetScene();

            if (argsMayBeNull == null) return;
            if (argsMayBeNull.Button == MouseButtons.Left || scene == null)
            {
                _detectorClickPointIgnoreNextLeftMouseUp = false;
                _PointRemovedOnDown = false;
                _PointShouldBeReplaced = false;
                _MarginAndTabUnchanged = false;
            }
            if (argsMayBeNull.IgnoreFurtherEvents) return;

            if (!tabAutoDetect.IsSelected)
            {
                return;
            }

            if (!addPoint.IsChecked.GetValueOrDefault(false))
            {
                return;
            }
            try
            {
                if (detector != null
                    && scene.TouchScreenFingersOnScreenCountRightNow == 1 && argsMayBeNull.Button == MouseButtons.Left)
                {
                    part_OnMouseMoveOverObject(new ViewerMouseEventArgs(argsMayBeNull.ObjectPartInfo, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.Control.MouseButtons & ~argsMayBeNull.Button, 0, argsMayBeNull.X, argsMayBeNull.Y, 0)));
                }

                {
                    if (detector != null && (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0 && argsMayBeNull.Button == MouseButtons.Left)
                    {
                        _PointRemovedOnDown = true;
                        if (_pointSnapped.HasValue)
                        {
                            RemoveDetectorPoint(_pointSnapped.Value, 0.01f);
                            UpdateUIAfterPreprationMarginChange(detector.AddedVertices);
                        }
                        _pointSnapped = null;
                    }
                    else
                    {
                        if (detector != null && argsMayBeNull.Button == MouseButtons.Left)
                        {
                            part_OnMouseMoveOverObject(argsMayBeNull);

                            if (_pointSnapped.HasValue)
                            {
                                _PointShouldBeReplaced = RemoveDetectorPoint(_pointSnapped.Value, 0.01f);

                                if (_PointShouldBeReplaced && scene.GetTouchScreenWidgetModeWorldSize(_pointSnapped.Value) > 0f)
                                {
                                    if (addPoint.IsChecked == true && (System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) != 0)
                                    {
                                        if (scene.AdditionalMouseOrTouchRayDisplacement.isZeroVector)
                                            scene.AdditionalMouseOrTouchRayDisplacement = _pointSnapped.Value - scene.MouseRay.GetNearestPoint(_pointSnapped.Value);
                                    }
                                }

                                UpdateUIAfterPreprationMarginChange(detector.AddedVertices);

                                _LastClickedLocation2D = argsMayBeNull.Location;
                                _LastClickedLocation3D = argsMayBeNull.ObjectPartInfo.LocationGlobal;

                                _PointRemovedOnDown = !_PointShouldBeReplaced;

                            }
                            _pointSnapped = null;
                        }
                        else
                        {
                            if (detector != null && _PointShouldBeReplaced && argsMayBeNull.Button == MouseButtons.Right)
                            {
                                if (!_pointSnapped.HasValue)
                                {
                                    RemoveControlPointUnderCursor();
                                }
                                else
                                {
                                    RemoveDetectorPoint(_pointSnapped.Value, 0.01f);
                                }
                                _detectorClickPointIgnoreNextLeftMouseUp = true;
                                _pointSnapped = null;

                                UpdateUIAfterPreprationMarginChange(detector.AddedVertices);

                                _PointShouldBeReplaced = false;
                                _PointRemovedOnDown = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorReporting.HandleException(exc);
                SolverenMessageBox.Show("Error: " + exc);
            }
        }

        private ObjectPartInfo GetCorrectPartIfNothingElseUnderMousePartInTheRay(ObjectPartInfo objPart)
        {
            if (bcj == null || GetScene() == null || objPart == null) return null;
            ObjectPartInfo r = objPart;
            List<ObjectPartInfo> opis = GetScene().castRay(GetScene().MouseRay, false, false, true, double.MinValue, double.MaxValue);
            if (opis != null)
            {
                foreach (ObjectPartInfo opi in opis)
                {
                    if (opi.obj != null)
                    {
                        if (object.ReferenceEquals(opi.obj, MarkerPart))
                        {
                            r = opi;
                        }
                        else if (opi.obj.IsMouseCollider == MouseColliderState.TriangleMesh)
                        {
                            r = opi;
                            break;
                        }
                    }
                }
            }
            return r;
        }

        public virtual void SetDefaultView()
        {
            if (ApplicationSettings.ViewerAnimateViewChanges)
                GetScene().AnimateFrom();

            ViewerObject vo = Part;
            ViewerObject voPrepOrFL = null;
            if (PreparationMargin != null)
            {
                voPrepOrFL = PreparationMargin;
            }
            else if (CurrentTooth[ToothPartType.PreparationMarginPoly] != null)
            {
                voPrepOrFL = CurrentTooth[ToothPartType.PreparationMarginPoly];
            }

            if (ApplicationSettings.PreparationMarginZoomToPreparation && voPrepOrFL != null)
            {
                vo = voPrepOrFL;
            }
            if (ApplicationSettings.PreparationMarginSetViewFromTop)
            {
                Vec3 insertionAxis = bcj.GetAxisInsertionForTooth(CurrentTooth);
                if (insertionAxis.isNaN_Or_Infinity || insertionAxis.isZeroVector)
                    insertionAxis = CurrentTooth.AxisOcclusalForSegmentation;

                if (!insertionAxis.isNaN_Or_Infinity && !insertionAxis.isZeroVector)
                {
                    double dot = -insertionAxis.Dot(Part.Viewer.ViewDirection);

                    if (!(_autoAcceptImportedMargin ?? ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2) || dot < 0)
                    {
                        Matrix4 t = Matrix4.RotationWithPreferredAxis(Part.Viewer.ViewDirection, -insertionAxis, Part.Viewer.ViewAxisRight);
                        GetScene().SetViewAxes(Vec3.Zero, t.MultDirMatrix(Part.Viewer.ViewAxisUp), t.MultDirMatrix(Part.Viewer.ViewDirection));

                        if (!(_autoAcceptImportedMargin ?? ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2))
                            GetScene().ZoomToScene(vo.BoundingBox);
                    }
                }
            }
            else
            {
                if (!PreparationMarginAxis.isNaN_Or_Infinity && !PreparationMarginAxis.isZeroVector)
                {
                    double dot = -PreparationMarginAxis.Dot(Part.Viewer.ViewDirection);
                    Vec3 xcross2 = PreparationMarginAxis.Cross(Part.Viewer.ViewAxisRight);
                    double x2sign = xcross2.Dot(Part.Viewer.ViewDirection);

                    if (dot < 0.2f || (dot > 0.95f && !(_autoAcceptImportedMargin ?? ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2) || x2sign < 0))
                    {
                        Matrix4 t = Matrix4.RotationWithPreferredAxis(Part.Viewer.ViewDirection, -PreparationMarginAxis, Part.Viewer.ViewAxisRight);
                        Matrix4 x = Matrix4.Rotation(Part.Viewer.ViewAxisRight, (Math.PI / 4));

                        Part.Viewer.SetViewAxes(Vec3.Zero, t.MultDirMatrix(Part.Viewer.ViewAxisUp), t.MultDirMatrix(Part.Viewer.ViewDirection));
                        Part.Viewer.SetViewAxes(Vec3.Zero, x.MultDirMatrix(Part.Viewer.ViewAxisUp), x.MultDirMatrix(Part.Viewer.ViewDirection));

                        if (!(_autoAcceptImportedMargin ?? ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2))
                            Part.Viewer.ZoomToScene(vo.BoundingBox);
                    }
                }
            }
            if ((_autoAcceptImportedMargin ?? ApplicationSettings.PreparationMarginAcceptImportedMarginsAutomaticallyInWizardMode == 2) && voPrepOrFL != null)
            {
                GetScene().SetViewCenter(voPrepOrFL.GetCenter());
            }

            if (ApplicationSettings.ViewerAnimateViewChanges)
                GetScene().AnimateTo(ApplicationSettings.AnimateViewTransitionDuration, true);
        }

        private void m_UndoRedoControlInformationForFreeDrawOpen_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
        {
            Button_Status();
        }

        private void m_UndoRedoControlInformationForFreeDrawClosed_OnUndoRedoActionSuccessEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
        {
            Button_Status();
        }

        private void m_UndoRedoControlInformationForFreeDrawOpen_OnUndoRedoActionFailedEvent(UndoRedoControlInformation sender, bool undoFailed_otherwise_redo_failed)
        {
        }



        void m_Viewer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this == null) return;
            Scene scene = GetScene();
            if (scene == null) return;

            if (scene.ObjectsUnderCursorCount == 0)
            {
                HideNeighbors_DisableCurrenctClipPlane();
            }
        }

        OBox3 CurrentPreparationBox
        {
            get
            {
                OBox3 r = OBox3.EmptyBox;
                if (PreparationMargin != null)
                {
                    r.ExtendBy(PreparationMargin.BoundingBoxO, true);
                }
                if (DrawInterfaceFreeClosed != null)
                {
                    r.ExtendBy(DrawInterfaceFreeClosed.BoundingBoxO, true);
                }
                if (m_DrawInterfaceFree != null)
                {
                    r.ExtendBy(m_DrawInterfaceFree.BoundingBoxO, true);
                }
                return r;
            }
        }

        private double GetRemovePointByUserDistanceRange(Vec3 basePos)
        {
            if (bcj == null) { return 0; }
            Scene scene = GetScene();
            if (scene == null) { return 0; }
            if (detector == null || !tabAutoDetect.IsSelected) { return 0; }
            double v = removePoint.IsChecked.GetValueOrDefault(false) ?
                ApplicationSettings.PreparationMarginControlPointRemovePointByUserDistanceRange :
                ApplicationSettings.PreparationMarginControlPointMovePointByUserDistanceRange;
            v *= ControlPointSizeFactor;

            if (scene.TouchScreenWidgetModeEnabledNow && (scene.TouchScreenWidgetMode & 1) != 0 && scene.TouchScreenWidgetModePixelSize > 0)
            {
                v = Math.Max(v, scene.GetTouchScreenWidgetModeWorldSize(basePos));
            }

            return v;
        }

        void part_OnMouseMoveOverObject(ViewerMouseEventArgs argsMayBeNull)
        {
            _pointSnapped = null;

            if (bcj == null) { return; }
            ToothPart tp = Part;
            if (argsMayBeNull == null || argsMayBeNull.ViewerObject == null || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity || tp == null || tp != argsMayBeNull.ViewerObject) { return; }
            Scene scene = GetScene();
            if (scene == null) { return; }
            if (m_AddPointSphereMarker != null)
            {
                m_AddPointSphereMarker.Dispose();
                m_AddPointSphereMarker = null;
            }

            if (tabAutoDetect.IsSelected)
            {
                if (System.Windows.Forms.Control.MouseButtons == MouseButtons.None)
                    scene.AdditionalMouseOrTouchRayDisplacement = Vec3.Zero;
                if (detector != null)
                {
                    if (_PointShouldBeReplaced || addPoint.IsChecked.GetValueOrDefault(false) == true)
                    {
                        ObjectPartInfo p = argsMayBeNull.ObjectPartInfo;

                        Vertex rp = detector.RemovePointByUser(p.LocationGlobal, GetRemovePointByUserDistanceRange(p.LocationGlobal), true);
                        if (!rp.IsNull)
                        {
                            Vec3 predictedPos = tp.MatrixToWorld * rp.Position;
                            _pointSnapped = predictedPos;
                            m_AddPointSphereMarker = GetScene().AddSphereMarker(
                                predictedPos + rp.Normal * 0.01f,
                                0.015f * ControlPointSizeFactor, System.Drawing.Color.Orange, true);
                        }
                        else
                        {
                            double r = 0;
                            double sigma = 0;
                            GetMarginDetectorMouseClickGuessParameters(out r, out sigma);

                            Vertex v = Vertex.Null;

                            RetVal frv = detector.AddPointByUser(p.LocationGlobal, r, sigma, true, ref v, true);
                            if (frv == RetVal.OK && !v.IsNull)
                            {
                                m_AddPointSphereMarker = GetScene().AddSphereMarker(
                                    tp.MatrixToWorld * v.Position,
                                    0.01f * ControlPointSizeFactor, _PointShouldBeReplaced ? System.Drawing.Color.Orange : System.Drawing.Color.LightGreen, true);
                            }
                        }

                        if (m_AddPointSphereMarker != null)
                        {
                            if ((System.Windows.Forms.Control.MouseButtons & MouseButtons.Left) != 0)
                            {
                                m_AddPointSphereMarker.IsControlPoint = 1;
                            }
                            else
                            {
                                m_AddPointSphereMarker.IsControlPoint = 0;
                            }
                            GetScene().EnforceDrawNow();
                        }

                    }
                    else if (removePoint.IsChecked.GetValueOrDefault(false))
                    {
                        ObjectPartInfo p = argsMayBeNull.ObjectPartInfo;

                        Vertex rp = detector.RemovePointByUser(p.LocationGlobal, GetRemovePointByUserDistanceRange(p.LocationGlobal), true);
                        if (!rp.IsNull)
                        {
                            m_AddPointSphereMarker = GetScene().AddSphereMarker(
                                tp.MatrixToWorld * rp.Position + rp.Normal * 0.01f,
                                0.02f * ControlPointSizeFactor, System.Drawing.Color.Red, true);
                            GetScene().EnforceDrawNow();
                        }
                    }
                }
            }
            else
            {
                scene.AdditionalMouseOrTouchRayDisplacement = Vec3.Zero;
                if (checkBoxHideNeighbors != null && checkBoxHideNeighbors.IsChecked.GetValueOrDefault(false))
                {
                    {
                        OBox3 bb = CurrentPreparationBox.GetScaled(1.2f);
                        if (bb.IsEmpty || PreparationMarginAxis.isNaN_Or_Infinity || PreparationMarginAxis.isZeroVector) return;
                        if (CurrentTooth == null || CurrentTooth[ToothPartType.NeighborData] != null) return;
                        Vec3 center = bb.Center;
                        Vec3 posmouse = argsMayBeNull.ObjectPartInfo.LocationGlobal;
                        CPlane cpl = new CPlane(PreparationMarginAxis, center);
                        Vec3 prj = cpl.projectVector(posmouse - center);

                        Vec3 review_direction = prj.GetNormalized();
                        if (review_direction.Length <= 0.0001f || review_direction.isNaN_Or_Infinity) return;
                        double maxDist = 0.5f;

                        if (argsMayBeNull.ObjectPartInfo.VertexID >= 0)
                        {
                            tp.ApplyTransformationToMeshUsingJawMatrix();
                            Vertex v = tp.GetVertexAt(argsMayBeNull.ObjectPartInfo.VertexID);
                            List<Vertex> nl = v.GetNeighborhood(7, 1f);
                            if (nl != null)
                            {
                                foreach (Vertex v2 in nl)
                                {
                                    double x = (cpl.projectVector(v2.Position - posmouse)).Dot(review_direction) + 0.5f;
                                    if (x > maxDist)
                                    {
                                        maxDist = x;
                                    }
                                }
                            }
                        }
                        if (!m_ClipPlane.isValid())
                        {
                            m_TriangleBackfaceCullingOld = tp.TriangleBackfaceCulling;
                        }
                        tp.TriangleBackfaceCulling = true;
                        Vec3 offsMouse = posmouse + review_direction * maxDist;
                        if (!bb.IsEmpty && !review_direction.isZeroVector && !review_direction.isNaN_Or_Infinity)
                        {
                            double rbmin = 0;
                            double rbmax = 0;
                            Ray r = new Ray(offsMouse, review_direction);
                            if (bb.IntersectRay(r, ref rbmin, ref rbmax))
                            {
                                offsMouse = r.GetPoint(rbmax);
                            }
                        }
                        m_ClipPlane = new CPlane(review_direction, offsMouse);
                        tp.Scene.set_ViewClipPlanes(7, m_ClipPlane);
                    }
                }
            }
        }

        #region neighbors replacement

        public static bool CheckPreparationIsConsistentWithOtherTeeth(Tooth t, ViewerObject prepMarginOrDrawInterface)
        {
            return CheckPreparationIsConsistentWithOtherTeethAsync(null, t, prepMarginOrDrawInterface).Result;
        }
        public static async Task<bool> CheckPreparationIsConsistentWithOtherTeethAsync(AsyncAwaitHelper asyncHelper, Tooth t, ViewerObject prepMarginOrDrawInterface)
        {
            if (prepMarginOrDrawInterface != null)
            {
                t.Neighbors.RemovePreparationMarginFeatureCurvesAndPlanesRepresentations();

                for (int i = 0; i < 3; i += 2)
                {
                    ViewerObject prepspacePart = t.Neighbors.PrepSpacePart[i];
                    if (prepspacePart != null && prepspacePart.UserData.FindEntriesByPrefix(Tooth.TAG_PREP_MARGIN_OTHERTEETH_REPRESENTATION).Count == 0)
                    {
                        Pair<TriangleMesh, TriangleMesh> newprepspace = null;
                        Pair<TriangleMesh, TriangleMesh> newprepspaceshrink = null;

                        if (prepspacePart is AnimatedPart && (prepspacePart as AnimatedPart).MeshRaw != (prepspacePart as AnimatedPart).MeshAnimated)
                        {
                            prepspacePart.ApplyTransformationToMeshUsingObjectMatrix();
                            int ftl = (prepspacePart as AnimatedPart).MeshRaw.TriangleCount;
                            (prepspacePart as AnimatedPart).TransformationMatrixAnimation = Matrix4.Eye;
                            (prepspacePart as AnimatedPart).MeshAnimated = (prepspacePart as AnimatedPart).MeshRaw.Clone();
                            if ((prepspacePart as AnimatedPart).MeshRaw.TriangleCount != ftl || (prepspacePart as AnimatedPart).MeshRaw.TriangleCount < 10)
                            {
                                // do not do it
                                continue;
                            }
                        }

                        Vec3[] s = new Vec3[3];
                        {
                            float wt;
                            switch (t.GetConnectionIndexInvolvingType(i == 0))
                            {
                                default:
                                case 0: wt = 1.00f; break;
                                case 2: wt = 0.97f; break;
                            }
                            Vec3 move = (-t.AxisOcclusalForSegmentation * (0.5f)).ProjectWithNormalizedVector(t.ConnectionTo(i == 0));
                            for (int j = 0; j < s.Length; j++)
                            {
                                float rangeArc;
                                if (t.Neighbors != null && (object)t.Neighbors.NeighborContacts[1] != null)
                                {
                                    rangeArc = ApplicationSettings.NeighborsPrepSpaceScaleHorizontal;
                                }
                                else
                                {
                                    rangeArc = 1;
                                }
                                bool forLeft = i == 0;
                                s[j] = new Vec3(rangeArc * (j - 1) / -2 * wt * (forLeft ? 1 : -1), 0f, -j * wt);
                                s[j] = move + s[j];
                            }
                        }
                        {
                            Pair<TriangleMesh, TriangleMesh> newftp;
                            switch (prepspacePart.UserData.GetDataIfExist(Tooth.TAG_PREP_MARGIN_NEIGHBOR_REPRESENTATION_FTP_TYPE_HINT, 0))
                            {
                                default:
                                    {
                                        newftp = new Pair<TriangleMesh, TriangleMesh>(new TriangleMesh(), new TriangleMesh());
                                        break;
                                    }
                                case Tooth.NEIGHBOR_REPRESENTATION_FTP_TYPE_HINT_REPRESENT_MARGIN_03_04:
                                    {
                                        newftp = t.Neighbors.GenerateNeighborhoodCurve(i == 0, (prepMarginOrDrawInterface as MeshCurveObjectDotNet));
                                        break;
                                    }
                                case Tooth.NEIGHBOR_REPRESENTATION_FTP_TYPE_HINT_REPRESENT_MARGIN_ALL:
                                    {
                                        if (prepMarginOrDrawInterface is MeshCurveObjectDotNet)
                                        {
                                            if ((prepMarginOrDrawInterface as MeshCurveObjectDotNet).CurveEdgeCounts[0] <= 3)
                                            {
                                                continue;
                                            }
                                            newftp = t.Neighbors.GenerateNeighborhoodCurve(i == 0, (prepMarginOrDrawInterface as MeshCurveObjectDotNet));
                                        }
                                        else
                                        {
                                            newftp = t.Neighbors.GenerateNeighborhoodCurve(i == 0,
                                                prepMarginOrDrawInterface.Mesh,
                                                -prepMarginOrDrawInterface.MatrixToWorld.MultDirMatrix(t.AxisOcclusalForSegmentationSafe).GetNormalized(),
                                                false
                                            );
                                        }
                                        break;
                                    }
                            }
                            {
                                prepspacePart.UserData.RemoveAllEntriesByPrefix(Tooth.TAG_PREP_MARGIN_OTHERTEETH_REPRESENTATION);

                                t.Neighbors.UpdatePrepSpacePartWithNewXCurve(
                                    newftp,
                                    ref newprepspace, ref newprepspaceshrink,
                                    prepspacePart as AnimatedPart, s, 1 + 2 + 4 + 0 /* do not save + remember */
                                );
                                prepspacePart.UserData.SetData("Visualization_useReplacedMesh", true);
                                prepspacePart.UserData.SetData(Tooth.TAG_PREP_MARGIN_OTHERTEETH_REPRESENTATION, true);
                                if (asyncHelper != null)
                                {
                                    await asyncHelper.MAIN_THREAD_ONLY();
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        protected virtual async Task<bool> GenerateToothPart()
        {
            if (bcj == null)
            {
                return false;
            }
            if (CurrentTooth[ToothPartType.LMPart] == null)
            {
                bcj.SetAllOtherPartsNull(CurrentTooth);
            }
            if (MarkerPart != null)
            {
                MarkerPart.OnMouseMoveOverObject -= part_OnMouseMoveOverObject;
                MarkerPart.OnMouseDownObject -= PreparationMarginProcessorControl_OnMouseDownObject;
            }

            bool isExistingMarginCurve = PreparationMargin != null;
            _GeneratedToothPartOrFreeDrawWasExistingBeforeInitialization = false;

            if (PreparationMargin == null)
            {
                DentalBaseDotNet.SplineCurveDrawingInterface drawnSctmp = DrawInterfaceFreeClosed;
                if (drawnSctmp == null)
                {
                    drawnSctmp = m_DrawInterfaceFree;
                }
                if (drawnSctmp != null)
                {
                    PreparationMargin = MeshCurveObjectDotNet.CreateFreeDrawnPart(CurrentTooth, drawnSctmp);

                    if (PreparationMargin != null)
                    {

                        Matrix4 jreverse = CurrentTooth.JawPositionProvider.GetMatrixToJawReverse();
                        Matrix4 jalign = CurrentTooth.JawPositionProvider.GetMatrixJawToJawAlign(Part.DetectionModeTransformations);

                        TriangleMesh tm = PreparationMargin.CreateCopyOfInflatedTriangleMeshDetect(
                    CurrentTooth.JawPositionProvider.MeshNavigationPlaneOverride == null
                        );
                        for (int i = 0, li = tm.VertexCount; i < li; i++)
                        {
                            Vertex v = tm.GetVertexAt(i);
                            v.Position = jalign.MultPoint(v.Position);
                        }

                        bool runOn = true;
                        CurrentTooth[ToothPartType.PreparationMargin] = PreparationMargin;
                        PreparationMargin.UserData[Tooth.TAG_MANIFOLD_FAILED_ON_DETECT] = null;
                        if (CurrentTooth.UsageType == ToothUsageType.Inlay && CurrentTooth.ToothType != EToothType.Molar && CurrentTooth.CadMode == CadMode.Attachment)
                        {
                            PreparationMargin.CurveUsageMethod = CurveUsageMethodName.FreeDraw_Projected_SemiDrape;
                        }
                        else
                        {
                            PreparationMargin.CurveUsageMethod = CurveUsageMethodName.FreeDraw_Projected;
                        }
                        {
                            ViewerObject part = Part;
                            ViewerObject vo = PreparationMargin;
                            string newLabel = ToothPart.CreateNewModelLabel(CurrentTooth.ID, ToothPartType.PreparationMarginPoly);
                            if (vo.Label != newLabel)
                            {
                                vo.Label = newLabel;
                            }
                            if (part != null)
                            {
                                double r = PreparationMargin.Radius;
                                if (r.CompareTo(part.BoundingBoxSize) > 0)
                                {
                                    ErrorReporting.ShowMessageBoxBox(ConfigBase.Translation["PreparationMarginProcessor.InflationFailed"] + ", " + ConfigBase.Translation["PreparationMarginProcessor.InflationFailed.Info"]);
                                }
                            }
                        }
                        runOn = m_launchProcessors(PreparationMargin, PreparationMargin.ManifoldMesh, CurrentTooth);
                        if (runOn)
                        {
                            Vec3[] vl;
                            TriangleMesh innmc = CurrentTooth.JawPositionProvider.GetTriangleMeshAsPerUsage(AccessToAbstractRegionOfInterest.Inner_Scanned, out vl);
                            string failedWithNegativeInflation;
                            TriangleMesh innmeshscan = DentalProcessors.AccessToAbstractRegionOfInterestOfTooth.AABestInnerMesh(tm, innmc, out failedWithNegativeInflation);
                            if (innmeshscan != null)
                            {
                                CurrentTooth.ApplyingLMConnectedDecomposition = innmeshscan;
                            }
                            else
                            {
                                ErrorReporting.ShowMessageBoxBox((failedWithNegativeInflation != null) ? failedWithNegativeInflation : (ConfigBase.Translation["PreparationMarginProcesor.DistanceTransformationPrepBase"] + ", " + ConfigBase.Translation["PreparationMarginProcessor.InflationFailed.Info"]), ErrorReporting.DialogType.TimedOK);
                            }
                        }
                        ColorPartsOfTooth(CurrentTooth);
                        return runOn;
                    }
                }
            }
            else
            {
                if (CurrentTooth[ToothPartType.PreparationMarginPoly] != null && !ignoreEvents && !ConfigBase.Translation.IgnoreLanguageAndDLLTranslation)
                {
                    string newLabel = ToothPart.CreateNewModelLabel(CurrentTooth.ID, ToothPartType.PreparationMarginPoly);
                    if ((CurrentTooth[ToothPartType.PreparationMarginPoly] as ViewerObject).Label != newLabel)
                    {
                        (CurrentTooth[ToothPartType.PreparationMarginPoly] as ViewerObject).Label = newLabel;
                    }
                }
                PreparationMargin.BeingLoaded = false;

                if (PreparationMargin != null) _GeneratedToothPartOrFreeDrawWasExistingBeforeInitialization = true;

                return true;
            }
            return false;
        }
        #endregion

        protected void CleanupDetector(bool disposeDetector)
        {
            if (detector != null)
            {
                if (disposeDetector)
                {
#if DEBUG
                    DentalConfig.ErrorReporting.CreateShortTimer("Closing detector");
#endif
                    detector.VisualizeFeatureLineDetection = false;
                    detector.OnSearchCompleted -= new RunWorkerCompletedEventHandler(featureLineWorker_RunWorkerCompleted);
                    detector.OnProgressChanged -= new OnProgressChangedEvent(Detector_OnProgressChanged);
                }

                int retries = disposeDetector ? 1 : 10;
                for (int i = 0; i < retries; i++)
                {
                    RetVal cancelDetectionStat = detector.CancelDetection();
                    if (RetVal.Timeout != cancelDetectionStat)
                        break;
                    if (i == (retries - 1))
                    {
                        try
                        {
                            detector.Dispose();
                            detector = null;
                        }
                        catch (Exception uh)
                        {
                            detector = null;
                            ErrorReporting.HandleException(new Exception("MarginDetectorCancelTimeoutThenCrash", uh), true);
                        }
                    }
                }
                if (disposeDetector && detector != null)
                {
                    try
                    {
                        detector.Dispose();   // dispose the old one (implements ViewerObject and therefore covers the used FindBoundary mesh in gpu memory)
                        detector = null;
                    }
                    catch (Exception u)
                    {
                        detector = null;
                        ErrorReporting.HandleException(new Exception("MarginDetectorDisposeCrash", u), false);
                    }
                }
            }
        }

        public virtual void OnAcceptBeforeDispose() { }

        public override async Task<bool> AcceptAsync()
        {
            List<int> cuttingLinePointIds;
            List<Vec3> cuttingLinePoints;
            if (FeatureCurveDetector.GetCuttingLineFromUser(this, CurrentTooth, out cuttingLinePoints, out cuttingLinePointIds) != RetVal.OK)
            {
                return false;
            }

            OnAcceptBeforeDispose();
            CleanupDetector(true);

            if (ignoreEvents || (DentalConfig.ConfigReader.Config.CanActivateLicense && startButton == null))
            {
                return true;
            }
            else
            {
                Viewer viewer = GetScene();

                if (viewer != null)
                {
                    viewer.MouseMove -= new Viewer.MouseEventHandler(m_Viewer_MouseMove);
                }

                if (Part != null)
                {
                    Part.OnMouseMoveOverObject -= part_OnMouseMoveOverObject;
                    Part.OnMouseDownObject -= PreparationMarginProcessorControl_OnMouseDownObject;
                }

                if (MarkerPart != null)
                {
                    MarkerPart.OnMouseMoveOverObject -= part_OnMouseMoveOverObject;
                    MarkerPart.OnMouseDownObject -= PreparationMarginProcessorControl_OnMouseDownObject;
                }

                await CurrentTooth.ManifoldMeshExtensionGenerator.MoveManifoldMeshMeshPartsIntoToothAsync(AsyncAwaitHelper.VM_ASYNC, this);

                bool isInlay;
                {
                    bool isM2toE = CurrentTooth.ToothType >= EToothType.Molar;
                    Vec3 sort = cdo.AxisOcclusalForSegmentation;
                    double dot;
                    Vec3 zSave = Viewer.ViewAxisSaveZ;
                    if (zSave.isNaN_Or_Infinity)
                    {
                        dot = sort.Dot(Viewer.ViewAxisBack);
                    }
                    else
                    {
                        dot = sort.Dot(zSave);
                    }
                    if ((isM2toE || (CurrentTooth.ToothType == EToothType.IncisorCentral && ApplicationSettings.ModelCreatorMode)) && dot > 0.45f && dot < 0.95f)
                    {
                        if (ErrorReporting.ShowMessageBoxBox(ConfigBase.Translation["PreparationMarginProcessor.SemiWrongAxisUpDef.Inlay"] + "\r\n\r\n" + ConfigBase.Translation["PreparationMarginProcessor.StartSegmentationAnyway"], ErrorReporting.DialogType.YesNo) != System.Windows.Forms.DialogResult.Yes)
                        {
                            return false;
                        }
                    }
                    isInlay = dot < 0.75f;
                }
                if (PreparationMargin != null && PreparationMargin.AxisFailedWithoutUserHint)
                {
                    Vec3 useAxis = CurrentTooth.AxisOcclusalForSegmentation.GetNormalized();
                    {
                        Vec3 camAxis = Viewer.ViewAxisSaveZ;
                        if (camAxis.isZeroVector || camAxis.isNaN_Or_Infinity)
                        {
                            camAxis = Viewer.ViewAxisBack;
                        }
                        Vec3 camRight = Vec3.AxisX;
                        Vec3 camBack;
                        {
                            camBack = Viewer.ViewAxisBack;
                            if (camBack.isZeroVector || camBack.isNaN_Or_Infinity)
                            {
                                camBack = Vec3.AxisZ;
                            }
                        }
                        Vec3 camLeft = -(Viewer.ViewAxisRight);
                        Vec3 camHorizontal = Viewer.ViewAxisRight;
                        Vec3 camFront = -camBack;
                        if (camRight.isZeroVector || camRight.isNaN_Or_Infinity)
                        {
                            camRight = Vec3.AxisX;
                        }
                        Vec3[] us = new Vec3[] { camAxis, camRight, camLeft, camHorizontal };
                        double[] usc = new double[] { 0.85f, 0.75f, 0.4f, 0.7f };

                        for (int i = 0; i < us.Length; i++)
                        {
                            if (!(useAxis.Dot(us[i]) > usc[i]))
                            {
                                us[i] = Vec3.Null;
                            }
                        }
                        Vec3 axisSel = Vec3.Null;
                        for (int i = 0; i < us.Length; i++)
                        {
                            if (!us[i].isNaN_Or_Infinity && (axisSel.isNaN_Or_Infinity || axisSel.Dot(us[i]) < 0.01f))
                            {
                                axisSel = us[i];
                            }
                        }
                        if (!axisSel.isNaN_Or_Infinity)
                        {
                            PreparationMargin.Axis = axisSel;
                        }
                        else
                        {
                            PreparationMargin.Axis = useAxis;
                        }
                    }
                }

                if (PreparationMargin != null)
                {
                    Tooth t = CurrentTooth;
                    if (t != null)
                    {
                        if (isInlay)
                        {
                            t[ToothPartType.PreparationMargin].UserData.SetData(Tooth.TAG_WAXUP_BOTTOMMARGINPROCESSOR_MARGIN_RESULT_FISHY_RANGE, 0.75f);
                        }
                        else
                        {
                            if ((_PreparationMarginLastUsedDetector != null && !_PreparationMarginLastUsedDetector.Value) && (m_DrawInterfaceFree != null || DrawInterfaceFreeClosed != null))
                            {
                                t[ToothPartType.PreparationMargin].UserData.SetData(Tooth.TAG_WAXUP_BOTTOMMARGINPROCESSOR_MARGIN_RESULT_FISHY_RANGE, 1.0f);
                            }
                            else
                            {
                                t[ToothPartType.PreparationMargin].UserData.SetData(Tooth.TAG_WAXUP_BOTTOMMARGINPROCESSOR_MARGIN_RESULT_FISHY_RANGE, 0.6f);
                            }
                        }
                        {
                            t[ToothPartType.PreparationMargin].UserData.SetDataPath(ToothJaw.UserDataFeatureCurves(CurrentTooth.UsageType == ToothUsageType.Inlay, CurrentTooth.Insertion, false), t[ToothPartType.PreparationMargin].Points, t[ToothPartType.PreparationMargin].GetNormalsArray());
                        }
                        if (isInlay)
                        {
                            if (t[ToothPartType.RestorationMarginPoly] != null)
                            {
                                PreparationMargin.InflateMargin_OutputOnlyManifoldMeshExtension(t[ToothPartType.RestorationMarginPoly].Points, (float)t[ToothPartType.RestorationMarginPoly].Radius * 1.25f, false);
                            }
                            else
                            {
                                PreparationMargin.InflateMargin_OutputOnlyManifoldMeshExtension((float)PreparationMargin.Radius * 1.25f, false);
                            }
                        }
                        else
                        {
                            PreparationMargin.InflateMargin_OutputOnlyManifoldMeshExtension((float)PreparationMargin.Radius * 0.25f, false);
                        }
                        TriangleMesh tr = PreparationMargin.ManifoldMesh.ToTriangleMesh();
                        tr.CalculateNormals();
                        PreparationMargin.UserData.SetDataPath(TriangleMesh.USERDATA_TAG_REDUCED_MANIFOLD_MESH_EXTENSION_MESH_TMP_CACHE, tr);
                    }
                }
                ConfigReader.Config.ActionLogger.AsyncSimpleEventLog("PreparationMarginProcessorControl", cdo,
                    "FreeDrawUsed", FreeDrawActivated,
                    "ClosedDrawn", DrawInterfaceFreeClosed != null,
                    "ClosedDrawnCanAccept", DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.UndoRedoControl is UndoRedoControlGroup && (DrawInterfaceFreeClosed.UndoRedoControl as UndoRedoControlGroup).CanAccept_learnato,
                    "OpenDrawn", m_DrawInterfaceFree != null,
                    "OpenDrawCanAccept", m_DrawInterfaceFree != null && m_DrawInterfaceFree.UndoRedoControl is UndoRedoControlGroup && (m_DrawInterfaceFree.UndoRedoControl as UndoRedoControlGroup).CanAccept_learnato
                );
                return bcj.InvokeFinished(true);
            }
        }

        private void buttonFreeDraw_Cancel(object sender, System.Windows.RoutedEventArgs e)
        {
            if (FreeDrawActivated)
            {
                UpdateAcceptEnabled();
                GetScene().EnforceDrawNow();
            }
        }
    }
}
