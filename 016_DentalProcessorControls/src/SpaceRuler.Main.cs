using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// The space ruler's constructor, points, markers, mode and point selection, and the handlers InitializeLayout wires.
    /// </summary>
    public partial class SpaceRuler
    {
        /// <summary>
        /// All points live in the measurement; the point properties below only forward to it.
        /// </summary>
        private readonly SpaceRulerMeasurement _measurement = new SpaceRulerMeasurement();

        private Viewer m_Viewer;

        private SphereObject m_StartMarker;
        private SphereObject m_EndMarker;
        private SphereObject m_AngleCenterMarker;
        private SphereObject m_AngleCenterMarker2;
        private SphereObject m_AngleCenterMarker3;
        private ArrowObject m_AngleMarkerToStart;
        private ArrowObject m_AngleMarkerToEnd;
        private ArrowObject m_AngleMarkerToStart2;
        private ArrowObject m_AngleMarkerToEnd2;
        private ArrowObject m_DistanceMarker;
        private SphereObject m_ActivePointMarker;
        private ViewerObject m_MillingSphereMarker;
        private SphereObject m_DensitySampleSphere;
        private ViewerObject _PlaneDistanceVizualizer;
        private ViewerObject _SurfaceAngleNormalRadiusVizualizer;
        private BoxObject _alignedBoxObject;
        private TextObject _boxVolumeTextObject;
        private TextObject _annotationTextObject;

        /// <summary>
        /// True when the last press hit a point marker (or a marker was just made): the marker of the point being set is
        /// highlighted.
        /// </summary>
        private bool _mouseDownHitPointMarker;

        /// <summary>
        /// The lock state at the press that hit a marker (null until a press hits one): a marker grabbed in lock mode is
        /// dragged, and the lock comes back when it is released.
        /// </summary>
        private bool? _pointsWereLockedAtMouseClick;

        /// <summary>
        /// The marker dragged with the mouse, null while none is.
        /// </summary>
        private SphereObject _draggedMarker;

        private bool _actionRadioButtonWasCheckedBeforeClick;
        private bool _spaceRulerShuttingDown;

        /// <summary>
        /// NaN until a height is measured; the self test counts NaN as a failure.
        /// </summary>
        private double _constructionHeight = double.NaN;
        private ViewerObjectChangeNumbers _constructionHeightViewerObjectChangeNumbers;
        private DateTime _constructionHeightLastMeasurementTime;
        private readonly ObjectSizeInDirection _ObjectSizeInDirection = new ObjectSizeInDirection();

        /// <summary>
        /// The object whose size the ruler shows.
        /// </summary>
        private ViewerObject _objectSizeObject;

        private float _averageDensity = float.NaN;
        /// <summary>
        /// These are the coordinate sliders' small step values before coordinate mode first changed
        /// them. They are stored once and restored when the mode is left.
        /// </summary>
        private readonly double[] _initialvsPlacementSliderSmallStepVals = new double[3];
        private bool _initialvsPlacementSliderSmallStepValsStored;

        /// <summary>
        /// The end of the surface normal at the surface angle's center (NaN until a surface point is set).
        /// </summary>
        private Vec3 _SmoothedSurfaceNormalAsEndPoint = Vec3.NaN;

        /// <summary>
        /// This is kept per viewer, so each viewer's markers are resized only when that viewer's
        /// own zoom or view changed.
        /// </summary>
        private readonly Dictionary<Viewer, FrameData> _frameData = new Dictionary<Viewer, FrameData>();
        /// <summary>
        /// These are the opacities objects had before the opacity check box changed them. They are
        /// restored when the box changes again and on Dispose.
        /// </summary>
        private readonly Dictionary<ViewerObject, double> _opacityBackup = new Dictionary<ViewerObject, double>();

        /// <summary>
        /// This is the marker radius at zoom factor 1; at zoom factor 3 a marker gets radius 0.6.
        /// </summary>
        private const double _sphericalMarkerRadius = 0.2;
        private const double _activePointMarkerGrowFactor = 1.5;
        /// <summary>
        /// Copies in secondary views are half size: radius 0.1 at zoom factor 1.
        /// </summary>
        private const double _secondaryViewPointMarkerDecreaseFactor = 0.5;
        /// <summary>
        /// The arrow body is 0.3 of the marker radius and the head twice that: 0.06 and 0.12 at
        /// zoom factor 1.
        /// </summary>
        private const double _arrowBodyRadiusZoomFactor = 0.3;
        private const double _surfaceAngleArrowLength = 5;
        private const double _changedOpacity = 0.5;
        private const double _changedOpacityIndeterminate = 0.25;

        /// <summary>
        /// InitializeLayout comes first: checking the buttons below runs their handlers, and the
        /// mode handler already measures.
        /// </summary>
        public SpaceRuler(Viewer viewer)
        {
            m_Viewer = viewer;
            Viewer = viewer;

            InitializeLayout();

            ShowArrowsCheckBox.IsChecked = true;
            DensityMeasurementDiameter.ConfigureSlider(0.5, 10, 2, false);
            DistanceIconToggleButton.IsChecked = true;
            SetStartToggleButton.IsChecked = true;
            // This runs last so the visibility matches the mode and point chosen just above.
            UpdateButtonVisibility();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        #region Points

        public ObjectPartInfo StartInfo { get => _measurement.StartInfo; set => _measurement.StartInfo = value; }
        public ObjectPartInfo EndInfo { get => _measurement.EndInfo; set => _measurement.EndInfo = value; }
        public ObjectPartInfo AngleCenterInfo { get => _measurement.AngleCenterInfo; set => _measurement.AngleCenterInfo = value; }

        public Vec3 Start => _measurement.Start;
        public Vec3 End => _measurement.End;
        public Vec3 AngleCenter => _measurement.AngleCenter;
        public Vec3 AngleCenter2 => _measurement.AngleCenter2;
        public Vec3 AngleCenter3 => _measurement.AngleCenter3;

        /// <summary>
        /// A point typed in by coordinates: it lies on no object, or on one of the ruler's own markers.
        /// </summary>
        private bool IsAdditionalPointInfo(ObjectPartInfo info) => info != null && (info.ViewerObject == null || IsAdditionalPointViewerObject(info.ViewerObject));

        /// <summary>
        /// Hidden markers and the active point highlight count too, so a click on any of the
        /// ruler's own objects is never taken as a point on a measured object.
        /// </summary>
        private bool IsAdditionalPointViewerObject(ViewerObject vo) => vo != null && GetMarkerParts(true, true).Contains(vo);

        private ObjectPartInfo GetPointInfo(SetPointOption option)
        {
            // End and Target share the end point; Lock has no point, so null is returned.
            switch (option)
            {
                case SetPointOption.Start: return StartInfo;
                case SetPointOption.End:
                case SetPointOption.Target: return EndInfo;
                case SetPointOption.AngleCenter: return AngleCenterInfo;
                default: return null;
            }
        }

        private void SetPointInfo(SetPointOption option, ObjectPartInfo info)
        {
            // Lock sets nothing.
            switch (option)
            {
                case SetPointOption.Start: StartInfo = info; break;
                case SetPointOption.End:
                case SetPointOption.Target: EndInfo = info; break;
                case SetPointOption.AngleCenter: AngleCenterInfo = info; break;
            }
        }

        /// <summary>
        /// Sets the point of the selected point button from a click and moves on to the next point to set.
        /// </summary>
        private void SetPointFromClick(ObjectPartInfo opi)
        {
            SetPointOption option = SelectedSetPointOption;
            // In lock mode clicks set no point; markers can still be dragged.
            if (option == SetPointOption.Lock) return;

            // In surface angle mode a click only sets the center; UpdateAll derives the start and
            // end from it.
            if (SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle)
            {
                option = SetPointOption.AngleCenter;
            }
            else if (option == SetPointOption.Target && SelectedSpaceRulerOption == SpaceRulerOption.NearestPoint && opi.ViewerObject != null && StartInfo?.ViewerObject != null)
            {
                // The target is the point of the clicked object nearest to the start's object.
                opi = opi.ViewerObject.findNearestPoint(StartInfo.ViewerObject, StartInfo) ?? opi;
            }

            SetPointInfo(option, opi);

            // The next point to set depends on whether the mode needs a center and on which points
            // are already set.
            SelectedSetPointOption = SpaceRulerMeasurement.NextSetPointOption(option, SelectedSpaceRulerOption,
                SpaceRulerMeasurement.NeedsCenter(SelectedSpaceRulerOption, IsDistanceRelativeToDirectionChecked), !AngleCenter.isNaN_Or_Infinity, !End.isNaN_Or_Infinity);
            UpdateAll();
        }

        #endregion

        #region Mode and point selection

        /// <summary>
        /// This array is built on each read. Its order decides the result when more than one button
        /// reads as checked.
        /// </summary>
        private IEnumerable<(SpaceRulerOption, IconAndTextRadioButton)> ModeButtons => new[]
        {
            (SpaceRulerOption.Distance, DistanceIconToggleButton),
            (SpaceRulerOption.DistanceToCustomPlane, DistanceToCustomPlaneIconToggleButton),
            (SpaceRulerOption.Angle, AngleIconToggleButton),
            (SpaceRulerOption.Thickness, ThicknessIconToggleButton),
            (SpaceRulerOption.NearestPoint, NearestIconToggleButton),
            (SpaceRulerOption.OrthogonalPoint, OrthoIconToggleButton),
            (SpaceRulerOption.ObjectSize, ObjectSizeIconToggleButton),
            (SpaceRulerOption.SurfaceAngle, SurfaceAngleIconToggleButton),
            (SpaceRulerOption.OcclusalMeasurement, OcclusalMeasurementIconToggleButton),
            (SpaceRulerOption.DensityMeasurement, DensityMeasurementIconToggleButton),
        };

        /// <summary>
        /// The mode whose button is checked (Distance while none is).
        /// </summary>
        public SpaceRulerOption SelectedSpaceRulerOption
        {
            get
            {
                foreach ((SpaceRulerOption option, IconAndTextRadioButton button) in ModeButtons)
                {
                    // Buttons that do not exist yet, before InitializeLayout, are skipped.
                    if (button?.IsChecked == true) return option;
                }
                return SpaceRulerOption.Distance;
            }
            set
            {
                // This throws for an option that has no button. Checking the button runs its
                // Checked handler, so setting the mode also updates it.
                ModeButtons.First(b => b.Item1 == value).Item2.IsChecked = true;
            }
        }

        private IEnumerable<(SetPointOption, System.Windows.Controls.Primitives.ToggleButton)> PointButtons => new (SetPointOption, System.Windows.Controls.Primitives.ToggleButton)[]
        {
            (SetPointOption.Start, SetStartToggleButton),
            (SetPointOption.End, SetEndToggleButton),
            (SetPointOption.AngleCenter, SetCenterToggleButton),
            (SetPointOption.Target, SetTargetToggleButton),
            (SetPointOption.Lock, LockToggleButton),
        };

        /// <summary>
        /// The point whose button is checked (Start while none is).
        /// </summary>
        public SetPointOption SelectedSetPointOption
        {
            get
            {
                foreach ((SetPointOption option, System.Windows.Controls.Primitives.ToggleButton button) in PointButtons)
                {
                    if (button?.IsChecked == true) return option;
                }
                return SetPointOption.Start;
            }
            set
            {
                PointButtons.First(b => b.Item1 == value).Item2.IsChecked = true;
            }
        }

        /// <summary>
        /// A hidden option counts as unchecked, so a box left checked in another mode does not
        /// apply.
        /// </summary>
        private bool IsSnapEndpointToAxisChecked => SnapEndpointToAxis != null && SnapEndpointToAxis.IsChecked == true && SnapEndpointToAxis.IsVisible;

        private bool IsDistanceRelativeToDirectionChecked => DistanceRelativeToDirection != null && DistanceRelativeToDirection.IsChecked == true && DistanceRelativeToDirection.IsVisible;

        /// <summary>
        /// Unlike the two options above, this one ignores visibility.
        /// </summary>
        private bool IsDefinePointsByCoordinatesMode => DefinePointsByCoordinates != null && DefinePointsByCoordinates.IsChecked == true;

        /// <summary>
        /// When set, every object is measured as a plain viewer object, also tooth parts.
        /// </summary>
        public bool AllowToolForViewObjectsInsteadOfToothParts { get; set; }

        /// <summary>
        /// False while the freeforming lock button is checked; the freeform control then locks freeforming.
        /// </summary>
        public bool AllowFreeformingInScene => LockFreeformingToggleButton?.IsChecked != true;

        public bool IsLockFreeformingToggleButtonVisible
        {
            get => LockFreeformingToggleButton.Visibility == Visibility.Visible;
            set => LockFreeformingToggleButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// This is null when the viewer is not a scene or has no jaw.
        /// </summary>
        private Jaw CurrentJaw => (Viewer as Scene)?.Jaw;

        #endregion

        #region Markers

        private System.Drawing.Color DistanceMarkerColor => Config.ColorParams.GetColor("SpaceRulerDistanceArrowColor");

        private DrawStyle3D ArrowDrawStyle => DrawStyle3D.Filled;

        /// <summary>
        /// The radius of the point markers in the viewer: the same size on the screen at any zoom.
        /// </summary>
        private double SphericalMarkerRadius(Viewer viewer) => viewer == null ? _sphericalMarkerRadius : _sphericalMarkerRadius * viewer.ZoomFactor;

        /// <summary>
        /// The order is fixed: start, end, center, second and third center. Entries are null until
        /// their marker is made.
        /// </summary>
        private IEnumerable<SphereObject> PointMarkers => new[] { m_StartMarker, m_EndMarker, m_AngleCenterMarker, m_AngleCenterMarker2, m_AngleCenterMarker3 };

        private IEnumerable<ArrowObject> ArrowMarkers => new[] { m_DistanceMarker, m_AngleMarkerToStart, m_AngleMarkerToEnd, m_AngleMarkerToStart2, m_AngleMarkerToEnd2 };

        /// <summary>
        /// The ruler's marker objects that exist and are not disposed; hidden ones only with includeHidden, the active point
        /// highlight only with includeActivePointMarker.
        /// </summary>
        private List<ViewerObject> GetMarkerParts(bool includeHidden, bool includeActivePointMarker)
        {
            // The density sample sphere counts as a marker, so clicks on it are skipped as well.
            IEnumerable<ViewerObject> markers = PointMarkers.Cast<ViewerObject>().Concat(ArrowMarkers).Concat(new ViewerObject[] { m_DensitySampleSphere });
            if (includeActivePointMarker) markers = markers.Concat(new ViewerObject[] { m_ActivePointMarker });
            // Disposed markers are left out, so callers never touch a disposed object.
            return markers.Where(m => m != null && !m.IsDisposedViewerObject && (includeHidden || m.Visible)).ToList();
        }

        private SphereObject GetControlSphereByType(SetPointOption option)
        {
            switch (option)
            {
                case SetPointOption.Start: return m_StartMarker;
                case SetPointOption.End:
                case SetPointOption.Target: return m_EndMarker;
                case SetPointOption.AngleCenter: return m_AngleCenterMarker;
                default: return null;
            }
        }

        private SetPointOption SetPointOptionOfMarker(SphereObject marker)
        {
            // The end marker stands for both End and Target; the checked point button decides
            // which.
            if (marker == m_EndMarker) return SelectedSetPointOption == SetPointOption.Target ? SetPointOption.Target : SetPointOption.End;
            if (marker == m_AngleCenterMarker) return SetPointOption.AngleCenter;
            // Any other marker is taken as the start.
            return SetPointOption.Start;
        }

        /// <summary>
        /// Shows a copy of the marker in every open secondary view that has none yet.
        /// </summary>
        private void AddMarkerToSecondaryViews(ViewerObject marker)
        {
            if (marker == null) return;
            foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
            {
                // A view that already has a copy gets none, so calling this again adds no
                // duplicates.
                if (view.GetSecondary(marker) == null)
                    view.AddObject(marker);
            }
        }

        /// <summary>
        /// Points the arrow from 'from' to 'to', or from 'to' to 'from' with reverse.
        /// </summary>
        private void ConfigureArrow(ArrowObject arrow, Vec3 from, Vec3 to, bool reverse = false)
        {
            if (arrow == null) return;
            arrow.Start = reverse ? to : from;
            arrow.End = reverse ? from : to;
            // The line is built from the already swapped ends, so it follows reverse too.
            arrow.Line = new LineSegment(arrow.Start, arrow.End);
        }

        /// <summary>
        /// Sizes the point markers and arrows shown in the viewer to its zoom; copies in secondary views are smaller.
        /// </summary>
        private void UpdateMarkerSizes(Viewer viewer)
        {
            if (viewer == null) return;
            double r = SphericalMarkerRadius(viewer);

            // In the main viewer the marker itself is sized; for any other viewer, only its copies
            // in the secondary views showing that viewer are.
            foreach (SphereObject marker in PointMarkers.Where(m => m != null && !m.IsDisposedViewerObject))
            {
                if (viewer == Viewer)
                {
                    marker.Radius = r;
                }
                else
                {
                    foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews().Where(v => v.SceneSecondary == viewer))
                    {
                        if (view.GetSecondary(marker) is SphereObject secondary)
                            secondary.Radius = r * _secondaryViewPointMarkerDecreaseFactor;
                    }
                }
            }

            // Arrows are sized only in the main viewer.
            if (viewer == Viewer)
            {
                foreach (ArrowObject arrow in ArrowMarkers.Where(a => a != null && !a.IsDisposedViewerObject))
                {
                    arrow.UseFixedRadiuses = true;
                    arrow.FixedBodyRadius = r * _arrowBodyRadiusZoomFactor;
                    arrow.FixedHeadRadius = r * 2 * _arrowBodyRadiusZoomFactor;
                }
            }
        }

        private void UpdateTextObject(ref TextObject textObject, string text, Vec3 location)
        {
            if (Viewer == null) return;
            // The text is made on first use, and made again after it was disposed.
            if (textObject == null || textObject.IsDisposedViewerObject)
            {
                textObject = new TextObject(Viewer, text, 12);
                // The ruler's texts are not saved with the scene; an annotation turns this back
                // on.
                textObject.SerializationDisabled = true;
                textObject.HideDistantObjects_NeverHideThis = true;
                Viewer.AddObject(textObject);
            }
            textObject.Text = text;
            textObject.Location = location;
        }

        /// <summary>
        /// A click on one of the ruler's own markers is no measurement point: it is skipped. Other clicks are used as they
        /// are (no projection).
        /// </summary>
        private ObjectPartInfo ProjectClickOnSurfaceIfRequired(ObjectPartInfo opi, out bool skip)
        {
            skip = opi != null && IsAdditionalPointViewerObject(opi.ViewerObject);
            return null;
        }

        private void SetMarkersVisible(bool visible)
        {
            foreach (ViewerObject marker in GetMarkerParts(true, true))
            {
                marker.Visible = visible;
            }
        }

        #endregion

        #region Measurement

        /// <summary>
        /// The axis the occlusal measurement splits along: the view direction, or the jaw's vertical axis.
        /// </summary>
        private Vec3 OcclusalAxis => OcclusalMeasurementAxisType?.IsChecked == true && Viewer != null ? Viewer.ViewDirection : Vec3.AxisZ;

        /// <summary>
        /// Empty sliders default to 0, 0 and 1, so with none set the reference is the Z axis.
        /// </summary>
        private Vec3 SurfaceAngleReferenceDirection => new Vec3(vsPlacementXSurfaceAngle.Value ?? 0d, vsPlacementYSurfaceAngle.Value ?? 0d, vsPlacementZSurfaceAngle.Value ?? 1d);

        /// <summary>
        /// NaN shows the translated unknown text instead of a number.
        /// </summary>
        private static string FormatLength(double value)
            => double.IsNaN(value) ? ConfigBase.Translation["ConstructionHeightUnknownText"] : UserInputFloat.ToString(value, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " mm";

        private static string FormatAngle(double value)
            => double.IsNaN(value) ? ConfigBase.Translation["ConstructionHeightUnknownText"] : UserInputFloat.ToString(value, Config.ApplicationSettings.SpaceRulerDisplayDecimals2D, true, false) + " °";

        /// <summary>
        /// Works out the points the mode derives, shows the measured values and refreshes the markers.
        /// </summary>
        private void UpdateAll()
        {
            // After Dispose nothing is measured or recreated.
            if (_spaceRulerShuttingDown) return;

            SpaceRulerOption option = SelectedSpaceRulerOption;

            if (option == SpaceRulerOption.OcclusalMeasurement)
            {
                _measurement.SetOcclusalCorners(OcclusalAxis);
            }
            else
            {
                // Outside the occlusal measurement the second center is cleared, so no stale
                // corner is left from that mode.
                _measurement.AngleCenter2 = Vec3.NaN;
            }

            if (option == SpaceRulerOption.SurfaceAngle && AngleCenterInfo != null && !AngleCenter.isNaN_Or_Infinity)
            {
                // The angle between the surface normal at the center and the reference direction of the sliders.
                Vec3 normal = AngleCenterInfo.NormalGlobal;
                // The end lies 5 along the normal: center (0,0,0) with normal (0,0,2) gives
                // (0,0,5). A zero or invalid normal gives no end.
                _SmoothedSurfaceNormalAsEndPoint = normal.isNaN_Or_Infinity || normal.isZeroVector ? Vec3.NaN : AngleCenter + normal.GetNormalized() * _surfaceAngleArrowLength;
                Vec3 reference = SurfaceAngleReferenceDirection;
                // Start and end both lie 5 from the center, so the angle at the center between
                // them is the surface angle. A zero reference direction leaves no start.
                StartInfo = reference.isZeroVector ? null : SpaceRulerMeasurement.PointAt(AngleCenter + reference.GetNormalized() * _surfaceAngleArrowLength);
                EndInfo = _SmoothedSurfaceNormalAsEndPoint.isNaN_Or_Infinity ? null : SpaceRulerMeasurement.PointAt(_SmoothedSurfaceNormalAsEndPoint);
                CreateSurfaceAngleNormalRadiusVizualizer();
            }

            double distance = IsDistanceRelativeToDirectionChecked ? _measurement.DistanceAlongDirection : _measurement.Distance;
            DistanceLabel.Text = FormatLength(distance);

            switch (option)
            {
                case SpaceRulerOption.OcclusalMeasurement:
                    // In occlusal mode the angle is taken at the second center, the corner
                    // SetOcclusalCorners computed.
                    AngleLabel.Text = FormatAngle(SpaceRulerMeasurement.AngleAt(Start, End, AngleCenter2));
                    OrthogonalDistanceToCustomPlaneLabel.Text = FormatLength(_measurement.OcclusalHeight(OcclusalAxis));
                    // In occlusal mode this label shows a length, the horizontal distance, not an
                    // angle.
                    AnglePlaneLabel.Text = FormatLength(_measurement.OcclusalHorizontalDistance(OcclusalAxis));
                    break;
                default:
                    AngleLabel.Text = FormatAngle(_measurement.Angle);
                    OrthogonalDistanceToCustomPlaneLabel.Text = FormatLength(_measurement.DistanceToCustomPlane);
                    AnglePlaneLabel.Text = FormatAngle(_measurement.AngleToCustomPlane);
                    break;
            }

            // The view values are taken from End − Start whatever the mode.
            Vec3 d = End - Start;
            Vec3 viewDirection = Viewer != null ? Viewer.ViewDirection : Vec3.NaN;
            ViewPlaneOutputDepthZLabel.Text = FormatLength(SpaceRulerMeasurement.DepthInView(d, viewDirection));
            ViewPlaneOutputLengthXYLabel.Text = FormatLength(SpaceRulerMeasurement.LengthInViewPlane(d, viewDirection));
            AngleXYPlaneLabel.Text = FormatAngle(SpaceRulerMeasurement.AngleToXYPlane(d));

            StartToothPartLabel.Text = StartInfo?.ViewerObject?.Name ?? string.Empty;
            TargetToothPartLabel.Text = EndInfo?.ViewerObject?.Name ?? string.Empty;

            if (option == SpaceRulerOption.ObjectSize)
            {
                // In object size mode the object of the start point is the one measured.
                _objectSizeObject = StartInfo?.ViewerObject;
                CalculateConstructionSize(_objectSizeObject);
            }

            CalculateDensityAroundMeasurePoint();
            UpdateDensityValue();

            if (ShowAreaAndVolumeIn3DViewCheckBox.IsChecked == true)
            {
                UpdateAlignedBox();
            }
            else
            {
                // Turning the option off only hides the box and its text; they are kept for the
                // next time.
                if (_alignedBoxObject != null) _alignedBoxObject.Visible = false;
                if (_boxVolumeTextObject != null) _boxVolumeTextObject.Visible = false;
            }

            UpdatePlaneDistanceVizualizer();
            UpdateMarkers();
            // Only Start is announced, once per update, even when other values changed and Start
            // did not.
            OnPropertyChanged(nameof(Start));
        }

        /// <summary>
        /// The object size is measured for the object the start point lies on; the target (end) is left as it is.
        /// </summary>
        private void _UpdateObjectSizeObjectWithoutChangingTargetObjectOrInstance()
        {
            _objectSizeObject = StartInfo?.ViewerObject;
        }

        /// <summary>
        /// The axes the object size is measured along: for a tooth part the mesial-distal axis, the insertion (occlusal)
        /// axis and the buccal-lingual axis across both; for any other object the world's Y, Z and X axes.
        /// </summary>
        private void CalculateVisualisationAxes(ViewerObject vo, out Vec3 axis1, out Vec3 axis2, out Vec3 axis3)
        {
            // Tooth axes are used only for parts of a tooth, and not while the tool treats
            // everything as a plain viewer object.
            if (vo is ToothPart tp && tp.Tooth != null && !AllowToolForViewObjectsInsteadOfToothParts)
            {
                axis2 = Tooth.AxisInsertionForBridge(tp);
                if (axis2.isNaN_Or_Infinity || axis2.isZeroVector)
                {
                    // Without an insertion axis all three axes are NaN, so every size shows as
                    // unknown.
                    axis1 = axis2 = axis3 = Vec3.NaN;
                    return;
                }
                // The third axis is the cross product of the insertion axis and the first, so the
                // three axes are perpendicular.
                axis1 = axis2.GetOrthogonalVector();
                axis3 = axis2.Cross(axis1).GetNormalized();
                return;
            }

            // For other objects: mesial along Y, occlusal along Z, buccal along X.
            axis1 = Vec3.AxisY;
            axis2 = Vec3.AxisZ;
            axis3 = Vec3.AxisX;
        }

        /// <summary>
        /// The size of an object along the three axes of CalculateVisualisationAxes, from its bounding box corners.
        /// </summary>
        private partial class ObjectSizeInDirection
        {
            public enum Direction
            {
                Mesial,
                Occlusal,
                Buccal,
            }

            private Vec3 _mesial = Vec3.NaN;
            private Vec3 _occlusal = Vec3.NaN;
            private Vec3 _buccal = Vec3.NaN;

            public void Initialize(ViewerObject vo, Vec3 mesial, Vec3 occlusal, Vec3 buccal)
            {
                // A weak reference is used so the ruler does not keep a removed object alive; a
                // null object gives NaN sizes.
                _ToothPartRef = vo == null ? null : new WeakReference<ViewerObject>(vo);
                _mesial = mesial;
                _occlusal = occlusal;
                _buccal = buccal;
            }

            /// <summary>
            /// NaN when the axis is unknown or the object is gone.
            /// </summary>
            public double GetSizeInDirection(Direction direction)
            {
                Vec3 axis = direction == Direction.Mesial ? _mesial : direction == Direction.Occlusal ? _occlusal : _buccal;
                if (_ToothPartRef == null || !_ToothPartRef.TryGetTarget(out ViewerObject vo) || vo.IsDisposedViewerObject) return double.NaN;
                if (axis.isNaN_Or_Infinity || axis.isZeroVector) return double.NaN;

                Vec3 a = axis.GetNormalized();
                List<double> d = vo.BoundingBoxO.Corners.Select(c => c.Dot(a)).ToList();
                // The size is the spread of the box corners projected on the axis. For a box from
                // (0,0,0) to (2,3,4), the Z axis gives 4 − 0 = 4. With no corners the size is NaN.
                return d.Count == 0 ? double.NaN : d.Max() - d.Min();
            }
        }

        /// <summary>
        /// Shows or hides the buttons, options and output rows the mode and the set points call for.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            SpaceRulerOption option = SelectedSpaceRulerOption;
            // Object size, density and surface angle are measured from a single point.
            bool twoPoints = option != SpaceRulerOption.ObjectSize && option != SpaceRulerOption.DensityMeasurement && option != SpaceRulerOption.SurfaceAngle;
            // In these modes the Target button replaces End; both set the end point.
            bool target = option == SpaceRulerOption.Thickness || option == SpaceRulerOption.NearestPoint || option == SpaceRulerOption.OrthogonalPoint;
            bool center = SpaceRulerMeasurement.NeedsCenter(option, IsDistanceRelativeToDirectionChecked);

            SetVisible(SetStartToggleButton, option != SpaceRulerOption.SurfaceAngle);
            SetVisible(SetEndToggleButton, twoPoints && !target);
            SetVisible(SetTargetToggleButton, target);
            SetVisible(SetCenterToggleButton, center);
            // Start and end can be swapped only while both are set.
            SetVisible(btnSwitchStartEnd, twoPoints && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity);
            btnNearestPointPair_UpdateVisibility();

            SetVisible(SnapEndpointToAxis, option == SpaceRulerOption.Distance || option == SpaceRulerOption.Angle);
            SetVisible(DistanceRelativeToDirection, option == SpaceRulerOption.Distance);
            SetVisible(ObjectSizeShow3DMarkerCheckBox, option == SpaceRulerOption.ObjectSize);
            SetVisible(ShowMesialCheckBox, option == SpaceRulerOption.ObjectSize);
            SetVisible(ShowOcclusalCheckBox, option == SpaceRulerOption.ObjectSize);
            SetVisible(ShowBuccalCheckBox, option == SpaceRulerOption.ObjectSize);
            SetVisible(cbObjectSizeMode, option == SpaceRulerOption.ObjectSize);
            SetVisible(OcclusalMeasurementAxisType, option == SpaceRulerOption.OcclusalMeasurement);
            SetVisible(DensityMeasurementDiameter, option == SpaceRulerOption.DensityMeasurement);

            SetVisible(DistanceStaticLabel, twoPoints);
            SetVisible(DistanceLabel, twoPoints);
            bool angle = option == SpaceRulerOption.Angle || option == SpaceRulerOption.SurfaceAngle || option == SpaceRulerOption.OcclusalMeasurement;
            SetVisible(AngleStaticLabel, angle);
            SetVisible(AngleLabel, angle);
            bool plane = option == SpaceRulerOption.DistanceToCustomPlane || option == SpaceRulerOption.OcclusalMeasurement;
            SetVisible(OrthogonalDistanceToCustomPlaneStaticLabel, plane);
            SetVisible(OrthogonalDistanceToCustomPlaneLabel, plane);
            SetVisible(AnglePlaneStaticLabel, plane);
            SetVisible(AnglePlaneLabel, plane);

            bool size = option == SpaceRulerOption.ObjectSize;
            // "!= false" lets an indeterminate box count as shown; area and volume need a true
            // check.
            SetVisible(ConstructionHeightLabel, size && ShowOcclusalCheckBox.IsChecked != false);
            SetVisible(ConstructionHeight, size && ShowOcclusalCheckBox.IsChecked != false);
            SetVisible(ConstructionWidthLabel, size && ShowMesialCheckBox.IsChecked != false);
            SetVisible(ConstructionWidth, size && ShowMesialCheckBox.IsChecked != false);
            SetVisible(ConstructionLengthLabel, size && ShowBuccalCheckBox.IsChecked != false);
            SetVisible(ConstructionLength, size && ShowBuccalCheckBox.IsChecked != false);
            SetVisible(ConstructionSurfaceAreaLabel, size && ShowAreaAndVolumeIn3DViewCheckBox.IsChecked == true);
            SetVisible(ConstructionSurfaceArea, size && ShowAreaAndVolumeIn3DViewCheckBox.IsChecked == true);
            SetVisible(ConstructionSurfaceVolumeLabel, size && ShowAreaAndVolumeIn3DViewCheckBox.IsChecked == true);
            SetVisible(ConstructionSurfaceVolume, size && ShowAreaAndVolumeIn3DViewCheckBox.IsChecked == true);
            // In object size mode the occlusal height rows are left as they are.
            if (!size)
            {
                SetVisible(ConstructionOcclusalHeightLabel, false);
                SetVisible(ConstructionOcclusalHeight, false);
            }

            bool density = option == SpaceRulerOption.DensityMeasurement;
            SetVisible(DensityMeasurementDiameterStaticLabel, density);
            SetVisible(DensityLabel, density);

            SetVisible(gbSurfaceAngle, option == SpaceRulerOption.SurfaceAngle);
            SetVisible(grdDefinePointsByCoordinates, IsDefinePointsByCoordinatesMode);

            // The milling diameter needs both the application setting and angle mode.
            bool milling = Config.ApplicationSettings.SpaceRulerAllowMillingDiameter && option == SpaceRulerOption.Angle;
            SetVisible(CheckBoxShowMillingDiameter, milling);
            SetVisible(ValueSliderMillingDiameter, milling && CheckBoxShowMillingDiameter.IsChecked == true);
            SetVisible(TextBlockLabelMeasuredMillingRadius, milling && CheckBoxShowMillingDiameter.IsChecked == true);
            SetVisible(TextBlockValueMeasuredMillingDiameter, milling && CheckBoxShowMillingDiameter.IsChecked == true);
        }

        private static void SetVisible(UIElement element, bool visible)
        {
            if (element != null) element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ResetOcclusalCombobox()
        {
            cbOcclusalParts.SelectedItem = null;
        }

        #endregion

        #region Viewer events

        /// <summary>
        /// The ray comes from the hit part first, then from the mouse ray of the hit viewer, then
        /// from the main viewer.
        /// </summary>
        private Ray MouseRayOf(ViewerMouseEventArgs args) => args.ObjectPartInfo?.RayGlobal ?? (args.ObjectPartInfo?.Viewer ?? Viewer)?.MouseRay ?? default;

        private void Viewer_OnMouseDownObject(ViewerMouseEventArgs args)
        {
            // A hidden ruler and buttons other than the left one are ignored.
            if (!IsVisible || args == null || args.Button != System.Windows.Forms.MouseButtons.Left) return;

            Viewer viewer = args.ObjectPartInfo?.Viewer ?? Viewer;
            Ray ray = MouseRayOf(args);
            if (ray != null)
            {
                // A hit marker takes priority over setting a point, and it can be grabbed even in
                // lock mode.
                SphereObject marker = FindMarkerAndSetCorrectOption(viewer, m_StartMarker, m_EndMarker, m_AngleCenterMarker, ray);
                if (marker != null)
                {
                    // A marker is grabbed: it follows the mouse until the button is released.
                    _draggedMarker = marker;
                    _mouseDownHitPointMarker = true;
                    // The viewer passes this press to nothing else, so the view does not turn
                    // while dragging.
                    args.IgnoreFurtherEvents = true;
                    UpdateMarkers();
                    return;
                }
            }

            _mouseDownHitPointMarker = false;
            // In lock mode a press that misses the markers sets nothing and is left to the viewer,
            // for example to turn the view.
            if (SelectedSetPointOption == SetPointOption.Lock) return;

            ObjectPartInfo opi = GetFirstClickPartInList(new List<ObjectPartInfo> { args.ObjectPartInfo });
            // A press that gives no usable point sets nothing.
            if (opi == null) return;

            args.IgnoreFurtherEvents = true;
            SetPointFromClick(opi);
        }

        private void Viewer_OnMouseMoveOverObject(ViewerMouseEventArgs args)
        {
            if (_draggedMarker == null || args == null) return;

            ObjectPartInfo opi = GetFirstClickPartInList(new List<ObjectPartInfo> { args.ObjectPartInfo });
            // Moving over empty space leaves the dragged point where it was.
            if (opi == null) return;

            args.IgnoreFurtherEvents = true;
            SetPointInfo(SetPointOptionOfMarker(_draggedMarker), opi);
            UpdateAll();
        }

        /// <summary>
        /// While a marker is dragged the viewer passes the mouse on to nothing else (no rotation, no other tool).
        /// </summary>
        private void Viewer_MouseUpOrMoveObjectBeforeProcessing(ViewerMouseEventArgs args)
        {
            if (_draggedMarker != null && args != null) args.IgnoreFurtherEvents = true;
        }

        private void Viewer_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            EndMarkerDrag();
        }

        private void EndMarkerDrag()
        {
            _draggedMarker = null;
            // A drag that began in lock mode puts the lock back on release.
            if (_pointsWereLockedAtMouseClick == true) SelectedSetPointOption = SetPointOption.Lock;
            _pointsWereLockedAtMouseClick = null;
        }

        private void m_Viewer_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A release outside the viewer ends a drag as well.
            if (_draggedMarker != null && e.Button == System.Windows.Forms.MouseButtons.None) EndMarkerDrag();
        }

        private void Viewer_OnMouseLeaveObject(ViewerMouseEventArgs args)
        {
            if (_draggedMarker != null && args != null) args.IgnoreFurtherEvents = true;
        }

        /// <summary>
        /// Another button pressed during a drag ends it.
        /// </summary>
        private void Viewer_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (_draggedMarker != null && e.Button != System.Windows.Forms.MouseButtons.Left) EndMarkerDrag();
        }

        private void ViewerFinishedFrame(Viewer viewer)
        {
            if (viewer == null || _spaceRulerShuttingDown) return;

            // Each viewer gets its frame data on its first finished frame.
            if (!_frameData.TryGetValue(viewer, out FrameData frame))
            {
                frame = new FrameData();
                _frameData[viewer] = frame;
            }

            bool changed = frame._ViewerFinishedFrameLastZoomFactor != viewer.ZoomFactor || !frame._ViewerFinishedFrameLastViewMatrix.Equals(viewer.ViewMatrix);
            frame._ViewerFinishedFrameLastZoomFactor = viewer.ZoomFactor;
            frame._ViewerFinishedFrameLastViewMatrix = viewer.ViewMatrix;
            frame._ViewerFinishedFrameLastMouseRay = viewer.MouseRay;
            frame._ViewerFinishedFrameLastFrameUpdated = changed;

            // Markers keep their size on the screen when the view is zoomed.
            if (changed) UpdateMarkerSizes(viewer);
        }

        /// <summary>
        /// Mouse events from outside (3D mouse) are blocked while a marker is dragged.
        /// </summary>
        private bool TemporaryExternal3DMouseEventBlockedChecker() => _draggedMarker != null;

        #endregion

        #region Control handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateButtonVisibility();
        }

        /// <summary>
        /// The ruler measures while it is shown: it listens to the viewers and shows its markers; hidden, it does neither.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_spaceRulerShuttingDown) return;

            bool visible = IsVisible;
            // The ruler listens to the main viewers and the open secondary views only while it is
            // shown.
            RegisterOrUnregisterSpaceRulerInAllViewers(visible);
            RegisterOrUnregisterSpaceRulerInCurrentlyOpenSecondaryViews(visible);
            if (visible)
            {
                UpdateAll();
            }
            else
            {
                // Markers are only hidden; the next UpdateAll shows them again.
                SetMarkersVisible(false);
                // The hidden markers disappear at once instead of on the next redraw.
                Viewer?.EnforceDrawNow();
            }
        }

        private void ActionRadioButton_ClickPreview(object sender, MouseButtonEventArgs e)
        {
            // The preview runs before the click changes IsChecked, so this records the state from
            // before the click.
            _actionRadioButtonWasCheckedBeforeClick = (sender as RadioButton)?.IsChecked == true;
        }

        /// <summary>
        /// A click on a point button that was already checked raises no Checked: its marker is highlighted here.
        /// </summary>
        private void ActionRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (_actionRadioButtonWasCheckedBeforeClick)
            {
                _mouseDownHitPointMarker = true;
                UpdateMarkers();
            }
        }

        private void OnModeChanged()
        {
            UpdateButtonVisibility();
            UpdateAll();
        }

        private void DistanceOrAngleIconToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            OnModeChanged();
        }

        private void DistanceOrAngleIconToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // The measurement stays; the next mode shows its own values.
            _mouseDownHitPointMarker = false;
        }

        private void DistanceToCustomPlaneIconToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            OnModeChanged();
        }

        private void DistanceToCustomPlaneIconToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdatePlaneDistanceVizualizer();
        }

        private void ObjectSizeIconToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // This runs only when the mode button ended up checked.
            if (ObjectSizeIconToggleButton.IsChecked == true)
            {
                // Object size uses only the start point.
                SelectedSetPointOption = SetPointOption.Start;
                OnModeChanged();
            }
        }

        private void SurfaceAngleIconToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            Jaw jaw = CurrentJaw;
            // Only parts of a tooth are offered as reference; without a jaw the list is cleared.
            cbOcclusalParts.ItemsSource = jaw == null ? null : ToothPartAxesHolder.ToothPartsToToothPartAxesHolders(jaw.AllParts.Where(p => p.Tooth != null).ToList(), true);
            // The sliders get the Z axis only when all are empty, so a direction chosen earlier
            // survives leaving and coming back.
            if (vsPlacementXSurfaceAngle.Value == null && vsPlacementYSurfaceAngle.Value == null && vsPlacementZSurfaceAngle.Value == null)
            {
                InitSlidersWithVector(Vec3.AxisZ);
                InitTextBoxXYZ(Vec3.AxisZ);
            }
            // The center is selected before OnModeChanged, so the buttons and the next click
            // already see it.
            SelectedSetPointOption = SetPointOption.AngleCenter;
            OnModeChanged();
        }

        private void SurfaceAngleIconToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveSurfaceAngleNormalRadiusVizualizer();
            // The points the surface angle derived are dropped with it.
            _measurement.Clear();
            // The normal end point is derived too, so it is cleared with the points.
            _SmoothedSurfaceNormalAsEndPoint = Vec3.NaN;
        }

        private void SetPointSelectionChanged(object sender, RoutedEventArgs e)
        {
            _mouseDownHitPointMarker = false;
            // The coordinate sliders follow the point now selected.
            if (IsDefinePointsByCoordinatesMode) InitPlacementSlidersFromPoint();
            UpdateButtonVisibility();
            UpdateMarkers();
        }

        /// <summary>
        /// A double click on a point button turns the view around that point.
        /// </summary>
        private void FocusPoint(Vec3 point)
        {
            if (Viewer == null || point.isNaN_Or_Infinity) return;
            Viewer.SetRotationCenter(point);
            Viewer.EnforceDrawNow();
        }

        private void SetStartToggleButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FocusPoint(Start);
        }

        private void SetEndOrTargetToggleButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FocusPoint(End);
        }

        private void SetCenterToggleButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FocusPoint(AngleCenter);
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            _measurement.Clear();
            _SmoothedSurfaceNormalAsEndPoint = Vec3.NaN;
            _mouseDownHitPointMarker = false;
            // Surface angle starts again at its center, every other mode at the start.
            SelectedSetPointOption = SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle ? SetPointOption.AngleCenter : SetPointOption.Start;
            UpdateAll();
        }

        private void btnSwitchStartEnd_Click(object sender, RoutedEventArgs e)
        {
            _measurement.SwitchStartAndEnd();
            UpdateAll();
        }

        private void StartToothPartGroupBox_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            UpdateButtonVisibility();
        }

        private void gbSurfaceAngle_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            UpdateButtonVisibility();
        }

        private void SnapEndpointToAxis_Checked(object sender, RoutedEventArgs e) => UpdateAll();

        private void SnapEndpointToAxis_Unchecked(object sender, RoutedEventArgs e) => UpdateAll();

        private void SnapEndpointToAxis_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hidden, the option no longer applies (IsSnapEndpointToAxisChecked reads the visibility).
            if (SnapEndpointToAxis.IsChecked == true) UpdateAll();
        }

        /// <summary>
        /// Measuring along the direction changes whether a center is needed, so the buttons change
        /// too.
        /// </summary>
        private void DistanceRelativeToDirection_Checked(object sender, RoutedEventArgs e) => OnModeChanged();

        private void DistanceRelativeToDirection_Unchecked(object sender, RoutedEventArgs e) => OnModeChanged();

        private void DistanceRelativeToDirection_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DistanceRelativeToDirection.IsChecked == true) UpdateAll();
        }

        private void DefinePointsByCoordinates_Checked(object sender, RoutedEventArgs e)
        {
            if (IsDefinePointsByCoordinatesMode)
            {
                // The steps are stored only once, so coming back to this mode does not overwrite
                // the originals with changed values.
                if (!_initialvsPlacementSliderSmallStepValsStored)
                {
                    StoreInitialvsPlacementSliderSmallStepValues();
                    _initialvsPlacementSliderSmallStepValsStored = true;
                }
                InitPlacementSlidersFromPoint();
            }
            else if (_initialvsPlacementSliderSmallStepValsStored)
            {
                SetvsPlacementSliderSmallStepValues(new Vec3(_initialvsPlacementSliderSmallStepVals[0], _initialvsPlacementSliderSmallStepVals[1], _initialvsPlacementSliderSmallStepVals[2]));
            }
            UpdateButtonVisibility();
            UpdateMarkers();
        }

        /// <summary>
        /// The coordinate sliders show the point being set (nothing while it is not set).
        /// </summary>
        private void InitPlacementSlidersFromPoint()
        {
            Vec3 p = SpaceRulerMeasurement.PointOf(GetPointInfo(SelectedSetPointOption));
            // A point that is not set leaves the sliders as they are.
            if (p.isNaN_Or_Infinity) return;

            // Events are held while the three values change; otherwise the first change would set
            // the point from a new X with the old Y and Z.
            using (vsPlacementX.ValueChangedEventTemporaryLock())
            using (vsPlacementY.ValueChangedEventTemporaryLock())
            using (vsPlacementZ.ValueChangedEventTemporaryLock())
            {
                vsPlacementX.Value = p.x;
                vsPlacementY.Value = p.y;
                vsPlacementZ.Value = p.z;
            }
        }

        private void ShowArrowsCheckBox_Changed(object sender, RoutedEventArgs e) => UpdateMarkers();

        /// <summary>
        /// Checked, every other object of the viewer is shown half transparent; indeterminate, more transparent still;
        /// unchecked, the objects get their opacity back.
        /// </summary>
        private void ChangeOpacityCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (Viewer == null) return;

            // The old opacities are restored first, so going from checked to indeterminate backs
            // up the real opacities, not the changed ones.
            foreach (KeyValuePair<ViewerObject, double> backup in _opacityBackup)
            {
                if (!backup.Key.IsDisposedViewerObject) backup.Key.Opacity = backup.Value;
            }
            _opacityBackup.Clear();

            // Only unchecked stops here; indeterminate (null) goes on with the lower opacity.
            if (ChangeOpacityCheckBox.IsChecked == false) return;

            double opacity = ChangeOpacityCheckBox.IsChecked == true ? _changedOpacity : _changedOpacityIndeterminate;
            List<ViewerObject> markers = GetMarkerParts(true, true);
            // The ruler's own markers and objects without triangles keep their opacity. The list
            // is copied before the objects are changed.
            foreach (ViewerObject vo in Viewer.ViewerObjects.Where(v => !markers.Contains(v) && v.TriangleCount > 0).ToList())
            {
                _opacityBackup[vo] = vo.Opacity;
                vo.Opacity = opacity;
            }
            Viewer.EnforceDrawNow();
        }

        private void ObjectSizeShow3DMarkerCheckBox_CheckedChanged(object sender, RoutedEventArgs e) => UpdateAll();

        private void ShowAreaAndVolumeIn3DViewCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            UpdateButtonVisibility();
            UpdateAll();
        }

        private void ShowMesialCheckBox_Changed(object sender, RoutedEventArgs e) => UpdateButtonVisibility();

        private void ShowOcclusalCheckBox_Changed(object sender, RoutedEventArgs e) => UpdateButtonVisibility();

        private void ShowBuccalCheckBox_Changed(object sender, RoutedEventArgs e) => UpdateButtonVisibility();

        private void OcclusalMeasurementAxisType_CheckedChanged(object sender, RoutedEventArgs e) => UpdateAll();

        private void DensityDiameterSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            CalculateDensityAroundMeasurePoint();
            UpdateDensityValue();
            UpdateMarkers();
        }

        private void CheckBoxShowMillingDiameter_Checked(object sender, RoutedEventArgs e)
        {
            UpdateButtonVisibility();
            UpdateMarkers();
        }

        /// <summary>
        /// The X, Y and Z sliders place the point being set at their coordinates; the surface angle sliders and the normal
        /// radius change the surface angle's reference direction and disk.
        /// </summary>
        private void vsPlacementXYZ_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (sender == vsPlacementX || sender == vsPlacementY || sender == vsPlacementZ)
            {
                SetPointOption option = SelectedSetPointOption;
                if (option == SetPointOption.Lock) return;
                // While any coordinate is empty, no point is set.
                if (vsPlacementX.Value == null || vsPlacementY.Value == null || vsPlacementZ.Value == null) return;

                SetPointInfo(option, SpaceRulerMeasurement.PointAt(new Vec3(vsPlacementX.Value.Value, vsPlacementY.Value.Value, vsPlacementZ.Value.Value)));
                UpdateAll();
                return;
            }

            // The normal radius changes only the disk, so the direction text boxes are not
            // refreshed for it.
            if (sender != vsNormalRadius) InitTextBoxXYZ(SurfaceAngleReferenceDirection);
            UpdateAll();
        }

        /// <summary>
        /// Entering a coordinate slider highlights the point it places.
        /// </summary>
        private void vsPlacementXYZ_MouseEnter(object sender, MouseEventArgs e)
        {
            _mouseDownHitPointMarker = false;
            UpdateMarkers();
        }

        private void vsPlacementXYZ_GotFocus(object sender, RoutedEventArgs e)
        {
            _mouseDownHitPointMarker = false;
            UpdateMarkers();
        }

        private void vsPlacementXYZ_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _mouseDownHitPointMarker = false;
            UpdateMarkers();
        }

        /// <summary>
        /// The coordinate sliders always give world coordinates; the option only refreshes them from the point.
        /// </summary>
        private void checkBoxUseTiltMatrix_Checked(object sender, RoutedEventArgs e)
        {
            InitPlacementSlidersFromPoint();
        }

        /// <summary>
        /// Choosing a part takes its insertion axis as the surface angle's reference direction (inverted when the invert
        /// box is checked).
        /// </summary>
        private void cbOcclusalParts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(cbOcclusalParts.SelectedItem is ToothPartAxesHolder holder) || holder.ToothPart == null) return;

            Vec3 dir = Tooth.AxisInsertionForBridge(holder.ToothPart);
            if (dir.isNaN_Or_Infinity || dir.isZeroVector) return;
            // The invert box flips the insertion axis.
            if (chbOcclusalParts.IsChecked == true) dir = -dir;

            InitSlidersWithVector(dir);
            InitTextBoxXYZ(dir);
        }

        private void cbObjectSizeMode_SelectionChanged(object sender, SelectionChangedEventArgs e) => UpdateAll();

        /// <summary>
        /// Leaves the measured value as a text in the scene, in the middle of the measurement (at the start for one-point
        /// modes).
        /// </summary>
        private void CreateAnnotation_Click(object sender, RoutedEventArgs e)
        {
            // An annotation needs at least the start point.
            if (Viewer == null || Start.isNaN_Or_Infinity) return;

            SpaceRulerOption option = SelectedSpaceRulerOption;
            string text = option == SpaceRulerOption.Angle || option == SpaceRulerOption.SurfaceAngle ? AngleLabel.Text
                : option == SpaceRulerOption.DensityMeasurement ? DensityLabel.Text
                : option == SpaceRulerOption.ObjectSize ? ConstructionHeight.Text
                : DistanceLabel.Text;
            // For two points the text goes to the midpoint: (0,0,0) and (4,2,0) give (2,1,0).
            Vec3 location = End.isNaN_Or_Infinity ? Start : (Start + End) * 0.5;

            // Dropping the reference makes a new text for each click, so earlier annotations stay
            // in the scene.
            _annotationTextObject = null;
            UpdateTextObject(ref _annotationTextObject, text, location);
            // Unlike the ruler's own texts, an annotation is saved with the scene.
            _annotationTextObject.SerializationDisabled = false;
            Viewer.EnforceDrawNow();
        }

        #endregion

        #region Host interfaces

        Task<bool> IUserControlRegistrationObserver.AcceptAsync() => Task.FromResult(true);

        /// <summary>
        /// Measures the size of every part of the types under test in the current jaw; true when each part gives a height.
        /// </summary>
        public Task<bool> SelfTestRunScenario(SelfTestDataToken s)
        {
            Jaw jaw = CurrentJaw;
            SelfTestDataTokenSpaceRuler token = s as SelfTestDataTokenSpaceRuler;
            // Without a jaw or a list of part types the test fails at once.
            if (jaw == null || token?.ToothPartTypesToTest == null) return Task.FromResult(false);

            bool success = true;
            // Setting the mode runs its Checked handler, which selects the start point.
            SelectedSpaceRulerOption = SpaceRulerOption.ObjectSize;
            foreach (ToothPart part in jaw.AllPartsOfTypes(token.ToothPartTypesToTest))
            {
                // The start is put on the part's center so UpdateAll measures that part.
                StartInfo = new ObjectPartInfo(part, true, part.GetCenter());
                UpdateAll();
                token.Writer?.WriteLine(part.Name + ": " + ConstructionHeight.Text);
                // One part without a height fails the whole test; a jaw with no such parts passes.
                success &= !double.IsNaN(_constructionHeight);
            }
            return Task.FromResult(success);
        }

        /// <summary>
        /// Stops listening to the viewers and removes the ruler's objects from them.
        /// </summary>
        public void Dispose()
        {
            if (_spaceRulerShuttingDown) return;
            // The flag is set first, so UpdateAll and the frame handler stop while the ruler is
            // taken down; a second Dispose does nothing.
            _spaceRulerShuttingDown = true;

            RegisterOrUnregisterSpaceRulerInAllViewers(false);
            foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
            {
                view.SpaceRulerMarkerUpdateNeeded -= OnMarkerUpdateRequested;
            }

            // Objects get back the opacity they had before the check box changed it.
            foreach (KeyValuePair<ViewerObject, double> backup in _opacityBackup)
            {
                if (!backup.Key.IsDisposedViewerObject) backup.Key.Opacity = backup.Value;
            }
            _opacityBackup.Clear();

            // The milling sphere, the box and its text are not marker parts, so they are added
            // here.
            foreach (ViewerObject vo in GetMarkerParts(true, true).Concat(new ViewerObject[] { m_MillingSphereMarker, _alignedBoxObject, _boxVolumeTextObject }))
            {
                if (vo != null && !vo.IsDisposedViewerObject) vo.Dispose();
            }
            RemovePlaneDistanceVizualizer();
            RemoveSurfaceAngleNormalRadiusVizualizer();
            Viewer?.EnforceDrawNow();
        }

        #endregion
    }
}
