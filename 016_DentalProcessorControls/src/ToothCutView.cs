/*
 * Builds a tooth cut view user control in code and offers a context menu that rotates the cut to
 * axes derived from the selected tooth parts. It can also flip the cut's alignment interface by
 * 180 degrees so its front faces the viewer. A nested measuring helper holds two measurement
 * points whose markers, arrows and text appear both in the secondary cut scene and in the primary
 * scene. Scene mouse, frame and key events are attached only while the helper is enabled. It snaps
 * points to where visible mesh objects cross the cut plane, and everything it creates is disposed
 * through one shared list.
 */
using AForge.Video;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfigControl;
using DentalConfigControl.ConfigControls;
using DentalData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
namespace DentalProcessorControls
{
    public partial class ToothCutView : System.Windows.Controls.UserControl, IDisposable, ToothCutViewController
    {
        /// <summary>
        /// Scene whose view direction decides, in RotateToMakeFrontSideVisible, whether the cut
        /// rectangle faces away from the viewer.
        /// </summary>
        protected DentalData.Scene _scene { get; set; }

        /// <summary>
        /// Flips the alignment interface by 180 degrees about rotationAxis, through its own
        /// location, when the cut rectangle's local Z axis, taken to world space, does not point
        /// against the view direction. For example, dot 0.7 or exactly 0 rotates, and dot -0.3
        /// returns without change. After a flip, clip planes and views are refreshed and the new
        /// world matrix is raised through OnAlignmentEditInterfaceChanged.
        /// </summary>
        private void RotateToMakeFrontSideVisible(Vec3 rotationAxis)
        {
            // Fields are copied to locals once, so the null check and the later uses all see the
            // same references.
            var scene = this._scene;
            var alignmentEditInterface = this._alignmentEditInterface;
            var cutRectangle = this._cutRectangle;
            if (scene == null || alignmentEditInterface == null || cutRectangle == null)
                return;
            var cutRectUpVector = cutRectangle.MatrixToWorld.MultDirMatrix(Vec3.AxisZ);
            double dot = cutRectUpVector.Dot(scene.ViewDirection);
            if (dot < 0)
                return;
            alignmentEditInterface.Transform(Matrix4.Rotation(rotationAxis, Math.PI, alignmentEditInterface.Location));
            UpdateClipPlanes();
            UpdateViews(true);
            OnAlignmentEditInterfaceChanged?.Invoke(this, alignmentEditInterface.MatrixToWorld);
        }

        /// <summary>
        /// Adds a "RotateCutViewTo" submenu to the given collection, built from occlusal,
        /// insertion, mesial and facial axes of the selected parts. Nothing is added when the
        /// collection or parts is null, or when the entry builder yields no items. A null
        /// restriction list is treated as empty. teethInPart gathers each tooth of the parts once,
        /// and teethToUse keeps those teeth that are also restricted.
        /// </summary>
        public void CreateGroupSelectorRotationContextMenu(System.Windows.Forms.ToolStripItemCollection toolStripItemCollection, List<ToothPart> parts, List<Tooth> toothRestrictions)
        {
            if (toolStripItemCollection == null || parts == null) return;
            var rotationRoot = new System.Windows.Forms.ToolStripMenuItem(DentalConfig.ConfigBase.Translation["RotateCutViewTo"], null, null, "RotateCutViewTo");
            List<Tooth> teethInPart = new List<Tooth>();
            List<Tooth> teethToUse = new List<Tooth>();
            if (toothRestrictions == null)
            {
                toothRestrictions = new List<Tooth>();
            }
            foreach (ToothPart part in parts)
            {
                foreach (Tooth t in part.Teeth)
                {
                    if (!teethInPart.Contains(t))
                    {
                        teethInPart.Add(t);
                    }
                    if (toothRestrictions.Contains(t))
                    {
                        if (!teethToUse.Contains(t))
                            teethToUse.Add(t);
                    }
                }
            }
            // Besides the case without restrictions, this fallback also applies when restrictions
            // exist but none of them lies in the selected parts, because teethToUse then stays
            // empty.
            List<Tooth> axisTeeth = teethToUse;
            // Non-empty restrictions limit the axes to the restricted teeth within the selected
            // parts. With no restrictions, all teeth of the parts are used.
            if (axisTeeth.Count == 0)
                axisTeeth = new List<Tooth>(teethInPart);
            // All axes start at zero and stay zero if the same-jaw check below fails; they are
            // passed on to the menu builder as they are.
            Vec3 occlAxis = Vec3.Zero, facialAxis = Vec3.Zero, insertionAxis = Vec3.Zero, mesialAxis = Vec3.Zero;
            ToothPart singlePartOrNull = null;
            // A single part is used as a whole when it has no restrictions or all its teeth are
            // restricted. Example: a part with teeth A and B and restrictions {A, B} uses the
            // part's own axes; with restrictions {A} it falls through and axisTeeth stays [A].
            if (parts.Count == 1)
            {
                if (toothRestrictions.Count == 0 || parts[0].Teeth.All(t => toothRestrictions.Contains(t)))
                {
                    singlePartOrNull = parts[0];
                    axisTeeth = parts[0].Teeth;
                }
            }
            // Axes are computed only when every axis tooth is in the same jaw as the first one. A
            // selection mixing upper and lower teeth leaves all four axes zero.
            if (axisTeeth.Count > 0 && axisTeeth.All(a => a.IsLower == axisTeeth[0].IsLower))
            {
                insertionAxis = Tooth.AxisInsertionForBridge(axisTeeth);
                // The part's own occlusal and mesial axes are preferred when its occlusal axis is
                // finite and nonzero. Otherwise per-tooth axes are summed, skipping NaN or
                // infinite ones, and the sums are passed on without normalising.
                if (singlePartOrNull != null && !singlePartOrNull.AxisOcclusal.isNaN_Or_Infinity && !singlePartOrNull.AxisOcclusal.isZeroVector)
                {
                    occlAxis = singlePartOrNull.AxisOcclusal;
                    mesialAxis = singlePartOrNull.AxisMesial;
                }
                else
                    foreach (Tooth t in axisTeeth)
                    {
                        Vec3 axis = t.AxisOcclusal;
                        if (!axis.isNaN_Or_Infinity)
                            occlAxis += axis;
                        axis = t.AxisMesial;
                        if (!axis.isNaN_Or_Infinity)
                            mesialAxis += axis;
                    }
                // The facial axis is always summed from the single teeth, even when the occlusal
                // and mesial axes came from the part.
                foreach (Tooth t in axisTeeth)
                {
                    Vec3 axis = t.AxisBuccal;
                    if (!axis.isNaN_Or_Infinity)
                        facialAxis += axis;
                }
            }
            CreateGroupSelectorRotationContextMenuEntriesFromAxis(rotationRoot, occlAxis, insertionAxis, mesialAxis, facialAxis, true);
            if (rotationRoot.DropDownItems.Count > 0)
            {
                toolStripItemCollection.Add(rotationRoot);
            }
        }

        /// <summary>
        /// Builds the visual tree by hand; the _contentLoaded flag makes every later call a no-op.
        /// The top grid overlays the dock panel, a 4 pixel resize strip on the left edge, and a
        /// canvas that ignores hit testing so mouse input passes through to the views. In the dock
        /// panel the toolbar and hint text dock to the top and the slider to the bottom.
        /// viewBackground is added last so it fills the rest, with a half-transparent gray
        /// rectangle, collapsed at start, over the viewer. Several toggle buttons route Checked and
        /// Unchecked to one handler that must read the button state.
        /// </summary>
        public void InitializeComponent()
        {
            if (this._contentLoaded)
                return;
            this._contentLoaded = true;

            this.TopLevelGrid = new Grid();
            this.Content = this.TopLevelGrid;

            this.MainDockPanel = new DockPanel();
            this.TopLevelGrid.Children.Add(this.MainDockPanel);

            this.ResizeButton = new System.Windows.Shapes.Rectangle
            {
                Width = 4.0,
                HorizontalAlignment = HorizontalAlignment.Left,
                Fill = Brushes.Transparent,
                Cursor = Cursors.SizeWE
            };
            this.ResizeButton.MouseLeftButtonDown += OnResizeButtonMouseLeftButtonDown;
            this.ResizeButton.MouseLeftButtonUp += OnResizeButtonMouseLeftButtonUp;
            this.ResizeButton.MouseMove += OnResizeButtonMouseMove;
            this.TopLevelGrid.Children.Add(this.ResizeButton);

            var toolBar = new WrapPanel();
            DockPanel.SetDock(toolBar, Dock.Top);
            this.MainDockPanel.Children.Add(toolBar);

            this.KeepViewsSyncronizedButton = new DentalGUIHelper.IconAndTextToggleButton();
            this.KeepViewsSyncronizedButton.Checked += OnKeepViewsSyncronizedButtonChecked;
            this.KeepViewsSyncronizedButton.Unchecked += OnKeepViewsSyncronizedButtonChecked;
            toolBar.Children.Add(this.KeepViewsSyncronizedButton);

            this.SettingsButton = new DentalGUIHelper.IconAndTextToggleButton();
            this.SettingsButton.Checked += OnSettingsButtonChecked;
            this.SettingsButton.Unchecked += OnSettingsButtonChecked;
            toolBar.Children.Add(this.SettingsButton);

            this.ScreenshotButton = new System.Windows.Controls.Button();
            this.ScreenshotButton.Click += OnScreenshotButtonClicked;
            toolBar.Children.Add(this.ScreenshotButton);

            this.MoveByClickButton = new DentalGUIHelper.IconAndTextToggleButton();
            this.MoveByClickButton.Checked += OnMoveByClickButtonChecked;
            this.MoveByClickButton.Unchecked += OnMoveByClickButtonUnChecked;
            this.MoveByClickButton.MouseUp += OnMoveByClickButtonMouseUp;
            toolBar.Children.Add(this.MoveByClickButton);

            this.defineByTwoPointsButton = new DentalGUIHelper.IconAndTextToggleButton();
            this.defineByTwoPointsButton.Checked += OnDefineByTwoPointsButtonChecked;
            this.defineByTwoPointsButton.Unchecked += defineByTwoPointsButton_UnChecked;
            toolBar.Children.Add(this.defineByTwoPointsButton);

            this.imageCenter = new System.Windows.Controls.Image();
            this.SetMainViewToCutButton = new System.Windows.Controls.Button { Content = this.imageCenter };
            this.SetMainViewToCutButton.Click += OnSetMainViewToCutButtonClicked;
            toolBar.Children.Add(this.SetMainViewToCutButton);

            this.AllowExternalCutManipulationsButton = new DentalGUIHelper.IconAndTextToggleButton();
            this.AllowExternalCutManipulationsButton.Checked += OnAllowExternalCutManipulationsButtonChecked;
            this.AllowExternalCutManipulationsButton.Unchecked += OnAllowExternalCutManipulationsButtonChecked;
            toolBar.Children.Add(this.AllowExternalCutManipulationsButton);

            this.ClearIcon = new System.Windows.Controls.Image();
            this.ResetCutbutton = new System.Windows.Controls.Button { Content = this.ClearIcon };
            this.ResetCutbutton.Click += OnResetViewButtonClicked;
            toolBar.Children.Add(this.ResetCutbutton);

            this.toothBowSlider = new DentalGUIHelper.ValueSlider();
            this.toothBowSlider.ValueChanged += OnCutSliderValueChanged;
            DockPanel.SetDock(this.toothBowSlider, Dock.Bottom);
            this.MainDockPanel.Children.Add(this.toothBowSlider);

            this.canvasHelper = new Canvas { IsHitTestVisible = false };
            this.TopLevelGrid.Children.Add(this.canvasHelper);

            this.HintTextBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
            DockPanel.SetDock(this.HintTextBlock, Dock.Top);
            this.MainDockPanel.Children.Add(this.HintTextBlock);

            this.viewBackground = new Grid();
            this.viewerContentControl = new ContentControl();
            this.viewBackground.Children.Add(this.viewerContentControl);
            this.disabledGrayOutRect = new System.Windows.Shapes.Rectangle
            {
                Fill = Brushes.Gray,
                Opacity = 0.5,
                Visibility = Visibility.Collapsed
            };
            this.viewBackground.Children.Add(this.disabledGrayOutRect);
            this.MainDockPanel.Children.Add(this.viewBackground);
        }

        private partial class QuickMeasureHelper : IDisposable
        {
            private Nullable<double> lastPointDist;
            /// <summary>
            /// Radius for every sphere marker created in the constructor, in both scenes.
            /// </summary>
            private const double _ballMarkerSize = 0.01;
            private GetPartsOfInterestDelegate _getPartsOfInterest;
            private bool snapRequired;
            /// <summary>
            /// Colors are read from configuration once per helper instance, at construction.
            /// </summary>
            private System.Drawing.Color _arrowColor = Config.ColorParams.GetColor("ToothCutView.MeasurmentArrowColor");
            private System.Drawing.Color _arrowColorSnapped = Config.ColorParams.GetColor("ToothCutView.MeasurementArrowSnappedColor");
            private System.Drawing.Color _arrowColorUnSnapped = Config.ColorParams.GetColor("ToothCutView.MeasurementArrowUnSnappedColor");
            private System.Drawing.Color _textColor = Config.ColorParams.GetColor("ToothCutView.MeasurmentTextColor");
            private const double _arrowBodyRadiusMax = 1.0;
            private const double _arrowBodyRadiusZoomFactor = 1.0 / 100.0;
            private const double _arrowBodyRadiusToArrowHeadRadius = 2.5;
            private CutViewControl _cutView;
            private CutViewRectangleObject _cutRectangle;
            private bool _enabled;
            private NearestPointToMouseVisualizer _nearestToMouse;
            /// <summary>
            /// Exactly two measurement points; every loop over the points uses this array's length.
            /// </summary>
            private MeasurementPoint[] _measurementPoints = new MeasurementPoint[2];
            private MeasurementPoint _selectedMarker;
            private CylinderObject _selectedCylinder;
            private ArrowObject _arrow;
            private ArrowObject _arrowInMainScene;
            private TextObject _text;
            /// <summary>
            /// Every scene object the helper creates is added here so Dispose can release all of
            /// them, even after the named fields are set to null.
            /// </summary>
            private List<IDisposable> _theDisposables = new List<IDisposable>();

            /// <summary>
            /// For each measurement point, creates a hidden, unserialized, unclipped sphere marker
            /// in the secondary scene and a matching one in the primary scene in the cut
            /// rectangle's color. It then sets up the arrow, text and cylinder markers. The snap
            /// preview exists only when the application setting enables it, so _nearestToMouse may
            /// stay null. No events are attached here; that happens once Enabled becomes true.
            /// </summary>
            public QuickMeasureHelper(CutViewControl cutView, CutViewRectangleObject cutRect, GetPartsOfInterestDelegate getPartsOfInterest)
            {
                double axisDistance = 2.0;

                this._getPartsOfInterest = getPartsOfInterest;
                this._cutView = cutView;
                this._cutRectangle = cutRect;
                for (int k = 0; k < _measurementPoints.Count(); k++)
                {
                    _measurementPoints[k] = new MeasurementPoint();
                    _theDisposables.Add(_measurementPoints[k]);
                    _measurementPoints[k].marker = this._cutView.SceneSecondary.AddSphereMarker(Vec3.Zero, _ballMarkerSize, System.Drawing.Color.Gray);
                    _measurementPoints[k].marker.Visible = false;
                    _measurementPoints[k].marker.SerializationDisabled = true;
                    _measurementPoints[k].marker.AlwaysDrawUnclipped = true;

                    _measurementPoints[k].markerInMainScene = this._cutView.ScenePrimary.AddSphereMarker(Vec3.Zero, _ballMarkerSize, System.Drawing.Color.Gray);
                    _measurementPoints[k].markerInMainScene.Visible = false;
                    _measurementPoints[k].markerInMainScene.SerializationDisabled = true;
                    _measurementPoints[k].markerInMainScene.AlwaysDrawUnclipped = true;
                    _measurementPoints[k].markerInMainScene.ColorDiffuse = cutRect.ColorDiffuse;
                }

                if (Config.ApplicationSettings.ToothCutViewShowMouseSnapPreview)
                {
                    this._nearestToMouse = new NearestPointToMouseVisualizer(cutView);
                    this._theDisposables.Add(this._nearestToMouse);
                }
                this._arrow = cutView.SceneSecondary.AddArrowMarker(Vec3.Zero, Vec3.Zero, this._arrowColor);
                this._theDisposables.Add(this._arrow);
                this._arrow.DrawStyle3D = DrawStyle3D.Plain;
                this._arrow.Lighting = false;
                this._arrow.BodyHeadLengthRatio = 0.2;
                this._arrow.BodyRadiusToLengthRatio = -0.1;
                this._arrow.HeadRadiusToBodyRadiusRatio = 2.0;
                this._arrow.Bidirectional = true;
                this._arrow.SerializationDisabled = true;
                this._arrow.AlwaysDrawUnclipped = true;

                // The primary-scene arrow copies the cut rectangle's color and, unlike the
                // secondary arrow, leaves Lighting and AlwaysDrawUnclipped at their defaults.
                this._arrowInMainScene = cutView.ScenePrimary.AddArrowMarker(Vec3.Zero, Vec3.Zero, cutRect.ColorDiffuse);
                this._theDisposables.Add(this._arrowInMainScene);
                this._arrowInMainScene.DrawStyle3D = DrawStyle3D.Plain;
                this._arrowInMainScene.BodyHeadLengthRatio = 0.2;
                this._arrowInMainScene.BodyRadiusToLengthRatio = -0.1;
                this._arrowInMainScene.HeadRadiusToBodyRadiusRatio = 2.0;
                this._arrowInMainScene.Bidirectional = true;
                this._arrowInMainScene.SerializationDisabled = true;

                this._text = cutView.SceneSecondary.AddTextMarker(Vec3.Zero, "", axisDistance, _textColor);
                this._theDisposables.Add(this._text);
                this._text.SerializationDisabled = true;
                this._text.VerticalAlignment = 0.5;
                this._text.AlwaysDrawUnclipped = true;
                this._text.CastShadow = true;

                this._selectedCylinder = cutView.SceneSecondary.AddCylinderMarker(Vec3.Zero, 0.02, Vec3.Zero, 0.0, Config.ColorParams.GetColor("ToothCutView.MeasurmentArrowColor"));
                this._theDisposables.Add(this._selectedCylinder);
                this._selectedCylinder.LineThickness = 2.0;
                this._selectedCylinder.SerializationDisabled = true;
                this._selectedCylinder.DrawStyle3D = DrawStyle3D.Outline;
                this._selectedCylinder.AlwaysDrawUnclipped = true;
            }


            /// <summary>
            /// UnRegisterEvents has to run before _cutView is cleared, since it returns early once
            /// _cutView is null. The objects are then disposed through _theDisposables. Clearing
            /// the list makes a second Dispose call do nothing.
            /// </summary>
            public void Dispose()
            {
                this._getPartsOfInterest = null;
                this.UnRegisterEvents();
                this._cutView = null;
                this._cutRectangle = null;
                for (int i = 0; i < _measurementPoints.Length; i++)
                {
                    this._measurementPoints[i] = null;
                }
                this._arrow = null;
                this._arrowInMainScene = null;
                this._text = null;
                this._selectedCylinder = null;
                foreach (IDisposable disposable in this._theDisposables)
                {
                    disposable.Dispose();
                }
                this._theDisposables.Clear();
            }

            /// <summary>
            /// Unsubscribing first keeps a repeated call from attaching every handler twice.
            /// </summary>
            private void RegisterEvents()
            {
                UnRegisterEvents();

                this._cutView.SceneSecondary.OnMouseDownObject += this.OnMouseDownObject;
                this._cutView.SceneSecondary.OnMouseMoveOverObject += this.OnMouseMoveOverObject;
                this._cutView.SceneSecondary.MouseUp += OnMouseUp;
                this._cutView.SceneSecondary.OnMouseUpObject += OnMouseUpObject;
                this._cutView.SceneSecondary.OnBeginFrame += OnBeginFrame;
                this._cutView.SceneSecondary.OnViewerKeyDown += SceneSecondary_KeyDown;
            }

            /// <summary>
            /// Returns quietly after Dispose or before the cut view has a secondary scene.
            /// </summary>
            private void UnRegisterEvents()
            {
                if (this._cutView == null || this._cutView.SceneSecondary == null)
                    return;

                this._cutView.SceneSecondary.OnMouseDownObject -= this.OnMouseDownObject;
                this._cutView.SceneSecondary.OnMouseMoveOverObject -= this.OnMouseMoveOverObject;
                this._cutView.SceneSecondary.MouseUp -= OnMouseUp;
                this._cutView.SceneSecondary.OnMouseUpObject -= OnMouseUpObject;
                this._cutView.SceneSecondary.OnBeginFrame -= OnBeginFrame;
                this._cutView.SceneSecondary.OnViewerKeyDown -= SceneSecondary_KeyDown;
            }

            /// <summary>
            /// Setting the current value does nothing. Turning it off detaches events and clears
            /// the measurement; turning it on attaches the secondary-scene handlers. It starts as
            /// false.
            /// </summary>
            public bool Enabled
            {
                get { return this._enabled; }
                set
                {
                    if (value == this._enabled)
                        return;

                    this._enabled = value;
                    if (!this._enabled)
                    {
                        this.UnRegisterEvents();
                        this.ClearMeasurment();
                        return;
                    }
                    this.RegisterEvents();
                }
            }

            /// <summary>
            /// Points are only marked inactive, not removed, so their scene objects can be reused;
            /// the null check keeps this working after Dispose.
            /// </summary>
            public void ClearMeasurment()
            {
                for (int i = 0; i < _measurementPoints.Count(); i++)
                {
                    if (this._measurementPoints[i] != null)
                        this._measurementPoints[i].active = false;
                }

                this.UpdateUI();
            }

            /// <summary>
            /// Priority: an active selected marker's info first, then the snap preview's part, else
            /// null, which also covers a helper built with the preview setting off.
            /// </summary>
            public ObjectPartInfo NearestSnapPointToMouse
            {
                get
                {
                    if (this._selectedMarker != null && this._selectedMarker.active)
                        return this._selectedMarker.info;
                    if (this._nearestToMouse != null)
                        return this._nearestToMouse.PartInfo;
                    return null;
                }
            }

            /// <summary>
            /// Casts a ray from the screen mouse position and stores, for each point, its distance
            /// to the segment from the ray origin to origin plus direction. Inactive points get
            /// double.MaxValue so they never win. With an invalid ray the previous distances
            /// remain.
            /// </summary>
            private void UpdateMarkerMouseDistances()
            {
                if (this._cutView == null || this._cutView.SceneSecondary == null)
                    return;
                var mousePos = System.Windows.Forms.Control.MousePosition;
                Ray r = this._cutView.SceneSecondary.MouseRayAtMousePositionOnScreen(mousePos.X, mousePos.Y);
                if (!r.isValid)
                    return;
                DentalBaseDotNet.LineSegment numRay = new DentalBaseDotNet.LineSegment(r.Origin, r.Origin + r.Direction);
                for (int i = 0; i < _measurementPoints.Count(); i++)
                {
                    if (this._measurementPoints[i] == null)
                        continue;
                    if (!this._measurementPoints[i].active)
                        this._measurementPoints[i].lastDistToMouse = double.MaxValue;
                    else
                        this._measurementPoints[i].lastDistToMouse = numRay.distanceTo(this._measurementPoints[i].marker.Location);
                }
            }

            /// <summary>
            /// Picks the active point with the smallest lastDistToMouse, so
            /// UpdateMarkerMouseDistances must have run first. On equal distances the earlier index
            /// wins, and with no active point it returns null.
            /// </summary>
            private MeasurementPoint FindNearestMarker(Ray r)
            {
                MeasurementPoint nearestMarker = null;
                for (int i = 0; i < _measurementPoints.Count(); i++)
                {
                    if (this._measurementPoints[i] == null)
                        continue;
                    if (!this._measurementPoints[i].active)
                        continue;

                    if (nearestMarker == null || this._measurementPoints[i].lastDistToMouse < nearestMarker.lastDistToMouse)
                        nearestMarker = this._measurementPoints[i];
                }
                return nearestMarker;
            }

            /// <summary>
            /// Moves a point onto the cut plane by projection; a point without a location is left
            /// as it is.
            /// </summary>
            private void SnapToCutRectangle(MeasurementPoint point)
            {
                if (this._cutRectangle == null || this._cutView.SceneSecondary == null || point == null || !point.location.HasValue)
                    return;
                CPlane plane = this._cutRectangle.GetPlane();
                point.location = plane.projectPoint(point.location.Value);
            }

            /// <summary>
            /// Runs cheap rejections before the costly plane search: render-lock bit 2 set, no or
            /// empty bounding box, object location farther from the plane than half the box
            /// diagonal, or box farther than maxSnapDistance from startPoint. Example: diagonal 20
            /// and location 12 from the plane gives 12 &gt; 10, so null. Any exception also yields
            /// null.
            /// </summary>
            private ObjectPartInfo TryFindNearestPointOnIntersectionLine(ViewerObject primaryObject, Vec3 startPoint, CPlane plane, double maxSnapDistance)
            {
                try
                {
                    if (((int)primaryObject.IsRenderLockActive & 2) != 0)
                    {
                        return null;
                    }
                    OBox3? bi = primaryObject.TryGetBoundingBoxOSwallowingAllExceptions();
                    if (!bi.HasValue)
                    {
                        return null;
                    }
                    OBox3 value = bi.Value;
                    if (value.IsEmpty)
                    {
                        return null;
                    }
                    Vec3 location = primaryObject.Location;
                    if (plane.GetDistance(location) > value.DiagonalLength * 0.5)
                    {
                        return null;
                    }
                    Vec3 nearestPoints = value.GetNearestPoint(startPoint, false);
                    if (nearestPoints.distanceTo(startPoint) > maxSnapDistance)
                    {
                        return null;
                    }
                    return primaryObject.findNearestPointInPlane(startPoint, plane, maxSnapDistance, true);
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Finds the nearest mesh-plane intersection point over the given secondary objects.
            /// Each is mapped to its primary object before testing. The ref argument carries the
            /// previously kept point in and returns the point kept for that same object this time.
            /// Both outputs are null for a null list.
            /// </summary>
            private void TryFindNearestPointOnIntersectionLine(List<ViewerObject> secondaryObjectsToTest, Vec3 startPoint, CPlane plane, double maxSnapDistance, out ObjectPartInfo nearestPart, ref ObjectPartInfo nearestPointOnSpecificPartThatIsKeptIfVeryClose)
            {
                nearestPart = null;
                ObjectPartInfo lastInfoOnSpecificObject = nearestPointOnSpecificPartThatIsKeptIfVeryClose;
                nearestPointOnSpecificPartThatIsKeptIfVeryClose = null;
                if (secondaryObjectsToTest == null)
                {
                    return;
                }
                double closestDistance = double.MaxValue;
                foreach (ViewerObject secondaryObject in secondaryObjectsToTest)
                {
                    // Invisible, non-mesh and disposed objects are skipped, and so is every object
                    // while freeforming runs in the primary viewer.
                    if (!secondaryObject.IsMeshObject || !secondaryObject.Visible || secondaryObject.IsDisposedViewerObject || ((Viewer)this._cutView.ScenePrimary).IsFreeformingGoingOnRightNow(true))
                    {
                        continue;
                    }
                    ViewerObject correctedObject = this._cutView.GetPrimary(secondaryObject);
                    if (correctedObject == null || correctedObject.IsDisposedViewerObject)
                    {
                        continue;
                    }
                    var newPart = TryFindNearestPointOnIntersectionLine(correctedObject, startPoint, plane, maxSnapDistance);
                    // Written as a negated "less than" so a NaN distance is rejected as well as
                    // one of 0.00001 or more.
                    if (newPart == null || !(plane.distanceTo(newPart.LocationGlobal) < 0.00001))
                    {
                        continue;
                    }
                    // On the same object as before, a result within 0.00001 of the previous point
                    // reuses the earlier info object, so the snap target stays stable while the
                    // mouse barely moves.
                    if (lastInfoOnSpecificObject != null && lastInfoOnSpecificObject.obj == correctedObject)
                    {
                        if (newPart.LocationGlobal.distanceTo(lastInfoOnSpecificObject.LocationGlobal) < 0.00001)
                        {
                            nearestPointOnSpecificPartThatIsKeptIfVeryClose = lastInfoOnSpecificObject;
                            newPart = lastInfoOnSpecificObject;
                        }
                        else
                        {
                            nearestPointOnSpecificPartThatIsKeptIfVeryClose = newPart;
                        }
                    }
                    double distance = newPart.LocationGlobal.distanceTo(startPoint);
                    if (distance >= closestDistance)
                        continue;
                    nearestPart = newPart;
                    closestDistance = distance;
                    // The search radius shrinks to the best distance so far. Example: a first hit
                    // 0.8 away limits all later objects to 0.8.
                    maxSnapDistance = closestDistance;
                }
            }
        }

        /// <summary>
        /// Populates the rotation entries of the cut view context menu.
        /// </summary>
        public void CreateGroupSelectorRotationContextMenu()
        {
            // Uses the most recent dialog-based cut view control and returns when it, its dialog
            // or its data is missing. Visible parts are taken, ignored ones included. A missing
            // cut view or context menu yields a null collection, which the overload treats as
            // nothing to do.
            var dlgLast = CutViewViaDialogControl.GetLast() as CutViewViaDialogControl;
            if (dlgLast == null || dlgLast.Dialog == null || dlgLast.Dialog.Data == null)
                return;
            List<ToothPart> parts = dlgLast.Dialog.Data.GetSelectedParts(onlyNonIgnoredParts: false, onlyUseVisibleParts: true).ToList();
            List<Tooth> restrictedToTeeth = dlgLast?.GetCutViewController()?.RestrictedTeeth;

            this.CreateGroupSelectorRotationContextMenu(this._cutView?.CustomContextMenu?.Items, parts, restrictedToTeeth);
        }
    }
}
