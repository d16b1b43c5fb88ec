/*
 * Keeps the space ruler's 3D helper objects in line with its current points (Start, End,
 * AngleCenter, AngleCenter2, AngleCenter3) and the selected measurement option. Each sphere or
 * arrow is created on first need, or again after it has been disposed, then added to the viewer
 * and to the secondary views. After that, every call sets its location, colour and visibility
 * again. A point that is NaN or infinite only hides its markers, so they can be reused once the
 * point becomes valid. Later sections can reconfigure arrows that earlier sections set, so the
 * order of the sections matters. The method ends by resizing markers in every view, refreshing the
 * buttons and forcing a redraw.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using Timer = System.Timers.Timer;
using ToothPartTypeCollection = DentalData.ToothPartTypeCollection;
using ToothPartType = DentalData.ToothPartType;
using Control = System.Windows.Controls.Control;
using LineSegment = DentalBaseDotNet.LineSegment;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for SpaceRuler.xaml.
    /// </summary>
    public partial class SpaceRuler : SpaceRulerBase, INotifyPropertyChanged 
    {



        /// <summary>
        /// Called whenever the points or options change. It is safe to call repeatedly, because
        /// each object is created only when its field is null or disposed and is otherwise just
        /// updated.
        /// </summary>
        public void UpdateMarkers()
        {
            // Without a viewer there is nothing to draw into. During shutdown the markers are not
            // touched, so no objects are recreated or redrawn.
            if (Viewer == null || _spaceRulerShuttingDown)
                return;

            // Start and End point
            if (Start.isNaN_Or_Infinity)
            {
                // The start marker is only hidden, never removed. The same object is reused when
                // Start becomes a valid point again.
                if (m_StartMarker != null)
                {
                    m_StartMarker.Visible = false;

                    // We also have to make the markers invisible in the secondary views by hand.
                    foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                    {
                        // GetSecondary returns null for views that have no copy of this marker, so
                        // each view is checked before its copy is hidden.
                        if (view.GetSecondary(m_StartMarker) != null)
                            view.GetSecondary(m_StartMarker).Visible = false;
                    }                    
                }
            }
            else
            {
                // A disposed marker is replaced by a new SphereObject at the current Start. The
                // new object then goes through the same setup as a first-time marker.
                if (m_StartMarker == null || m_StartMarker.IsDisposedViewerObject)
                {
                    m_StartMarker = new SphereObject(Viewer, Start, 1);
                    m_StartMarker.NameShort = ConfigBase.Translation["SpaceRulerStartPoint"];
                    m_StartMarker.SerializationDisabled = true;
                    // The ambient, diffuse and specular colours all come from the same configured
                    // colour key.
                    m_StartMarker.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerStartMarkerColor");
                    m_StartMarker.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerStartMarkerColor"));
                    Viewer.AddObject(m_StartMarker);
                    m_StartMarker.HideDistantObjects_NeverHideThis = true;
                  
                    // These flags make the marker a control point that can be moved along X, Y and
                    // Z and rotated in all directions.
                    m_StartMarker.IsControlPoint = PointControlType.OnlyX | PointControlType.OnlyY | PointControlType.OnlyZ | PointControlType.RotationAllDirections;
                    // The copies in the secondary views are made here. Only after this call can
                    // GetSecondary find them in the loop below.
                    AddMarkerToSecondaryViews(m_StartMarker);

                    // Each newly created point marker sets this flag. The active point section
                    // below then highlights the currently selected point even when the user has
                    // not clicked it.
                    _mouseDownHitPointMarker = true;
                }

                // In SurfaceAngle mode the start marker is hidden but still moved, so it appears
                // in the right place when the option changes.
                m_StartMarker.Visible = SelectedSpaceRulerOption != SpaceRulerOption.SurfaceAngle;
                m_StartMarker.Location = Start;

                foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                {
                    ViewerObject  secondaryStartMarker = view.GetSecondary(m_StartMarker);
                    if (secondaryStartMarker != null)
                    {
                        secondaryStartMarker.Visible = SelectedSpaceRulerOption != SpaceRulerOption.SurfaceAngle;
                        // Secondary views use their own coordinate system, so Start is converted
                        // for each view rather than copied.
                        secondaryStartMarker.Location = view.GetSecondaryCoordinate(Start);
                    }
                }                
            }


            // The end marker follows the same hide-or-create pattern as the start marker.
            if (End.isNaN_Or_Infinity)
            {
                if (m_EndMarker != null)
                {
                    m_EndMarker.Visible = false;

                    // We also have to make the markers invisible in the secondary views by hand.
                    foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                    {
                        if (view.GetSecondary(m_EndMarker) != null)
                            view.GetSecondary(m_EndMarker).Visible = false;
                    }
                }
            }
            else
            {
                if (m_EndMarker == null || m_EndMarker.IsDisposedViewerObject)
                {
                    m_EndMarker = new SphereObject(Viewer, End, 1);
                    m_EndMarker.NameShort = ConfigBase.Translation["SpaceRulerEndPoint"];
                    m_EndMarker.SerializationDisabled = true;
                    m_EndMarker.ColorAmbient = (SelectedSpaceRulerOption == SpaceRulerOption.NearestPoint? DistanceMarkerColor: Config.ColorParams.GetColor("SpaceRulerEndMarkerColor"));
                    m_EndMarker.SetColorDiffuseAndSpecular(SelectedSpaceRulerOption == SpaceRulerOption.NearestPoint ? DistanceMarkerColor : Config.ColorParams.GetColor("SpaceRulerEndMarkerColor"));
                    Viewer.AddObject(m_EndMarker);
                    m_EndMarker.HideDistantObjects_NeverHideThis = true;

                    m_EndMarker.IsControlPoint = PointControlType.OnlyX | PointControlType.OnlyY | PointControlType.OnlyZ | PointControlType.RotationAllDirections;
                    AddMarkerToSecondaryViews(m_EndMarker);

                    _mouseDownHitPointMarker = true;
                }

                // Applied on every call whatever the option is, so the end marker always shows the
                // distance colour after this point.
                m_EndMarker.ColorAmbient = DistanceMarkerColor;
                m_EndMarker.SetColorDiffuseAndSpecular(DistanceMarkerColor);
                // The primary end marker is hidden in ObjectSize and SurfaceAngle modes, and also
                // while snapping the endpoint to an axis.
                m_EndMarker.Visible = SelectedSpaceRulerOption != SpaceRulerOption.ObjectSize && SelectedSpaceRulerOption != SpaceRulerOption.SurfaceAngle && IsSnapEndpointToAxisChecked == false;
                m_EndMarker.Location = End;

                foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                {
                    ViewerObject secondaryEndMarker = view.GetSecondary(m_EndMarker);
                    if (secondaryEndMarker != null)
                    {
                        // The secondary copies check only the option, not the snap checkbox. With
                        // snapping on, a secondary end marker can stay visible while the primary
                        // one is hidden.
                        secondaryEndMarker.Visible = SelectedSpaceRulerOption != SpaceRulerOption.ObjectSize && SelectedSpaceRulerOption != SpaceRulerOption.SurfaceAngle;
                        secondaryEndMarker.Location = view.GetSecondaryCoordinate(End);
                    }
                }
            }            

            // Distance marker
            if (!Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity)
            {
                // The distance arrow exists only when both endpoints are valid. Otherwise the else
                // branch just hides it.
                if (m_DistanceMarker == null || m_DistanceMarker.IsDisposedViewerObject)
                {
                    // The segment passed here gives only the initial geometry. ConfigureArrow
                    // below places the arrow between the current points on every call.
                    LineSegment ls = new LineSegment(Start, End);
                    m_DistanceMarker = new ArrowObject(Viewer, ls);
                    m_DistanceMarker.SerializationDisabled = true;
                    m_DistanceMarker.DrawStyle3D = ArrowDrawStyle;
                    Viewer.AddObject(m_DistanceMarker);
                    AddMarkerToSecondaryViews(m_DistanceMarker);
                    m_DistanceMarker.HideDistantObjects_NeverHideThis = true;
                }

                // Start and End are passed in that order, so the arrow runs from the start point
                // to the end point.
                ConfigureArrow(m_DistanceMarker, Start, End);

                m_DistanceMarker.ColorAmbient = DistanceMarkerColor;
                m_DistanceMarker.SetColorDiffuseAndSpecular(DistanceMarkerColor);
                // A null (indeterminate) ShowArrows checkbox counts as checked. The arrow also
                // follows the same ObjectSize, SurfaceAngle and snap rules as the end marker.
                m_DistanceMarker.Visible = (ShowArrowsCheckBox.IsChecked ?? true) && SelectedSpaceRulerOption != SpaceRulerOption.ObjectSize && SelectedSpaceRulerOption != SpaceRulerOption.SurfaceAngle && IsSnapEndpointToAxisChecked == false;

            }
            else
            {
                if (m_DistanceMarker != null)
                    m_DistanceMarker.Visible = false;
            }

            // When this application setting is off, the milling sphere is neither created nor
            // hidden here and keeps whatever state it had.
            if (Config.ApplicationSettings.SpaceRulerAllowMillingDiameter)
            {
                // Maximum Space effector (marker) - to show valid gingiva milling diameter
                if (SelectedSpaceRulerOption == SpaceRulerOption.Angle && CheckBoxShowMillingDiameter.IsChecked.Value)
                {
                    if (m_MillingSphereMarker == null || m_MillingSphereMarker.IsDisposedViewerObject)
                    {
                        // The sphere's size and position are later set only through MatrixToWorld
                        // scaling and translation.
                        m_MillingSphereMarker = MeshFactoryDotNet.CreateSphere(Viewer, 1, 5);
                        m_MillingSphereMarker.SerializationDisabled = true;
                        m_MillingSphereMarker.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                        m_MillingSphereMarker.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        // Drawn half transparent so the surface under the sphere stays visible.
                        m_MillingSphereMarker.Opacity = .5f;
                        // RESPECT_VIEWER is passed to IsMouseCollider, so the viewer's own rule
                        // decides whether mouse picking can hit this sphere.
                        m_MillingSphereMarker.IsMouseCollider = MouseColliderState.RESPECT_VIEWER;
                        Viewer.AddObject(m_MillingSphereMarker);
                        m_MillingSphereMarker.HideDistantObjects_NeverHideThis = true;
                    }
                }

                // The milling diameter is either taken from the slider or determined by the measurement points and the angle center point
                if (SelectedSpaceRulerOption == SpaceRulerOption.Angle && CheckBoxShowMillingDiameter.IsChecked.Value && ValueSliderMillingDiameter.Value != null && !Start.isNaN_Or_Infinity)
                {
                    // Converts the slider diameter to a radius. For example, a slider value of 2.0
                    // gives 1.0.
                    double angleMillingDiameterCache = ValueSliderMillingDiameter.Value.Value * 0.5;

                    ViewerObject startInfoObj = StartInfo.obj;
                    ToothPart startInfoObjToothPart = startInfoObj as ToothPart;
                    var toothPartTypeCollectionGingival = new ToothPartTypeCollection(
                        ToothPartType.toothLabial, 
                        ToothPartType.toothLingual, 
                        ToothPartType.InlayCavity_ToothSurface,
                        ToothPartType.InlayCavity_ToothSurface_Elastic,
                        ToothPartType.Gingiva, 
                        ToothPartType.GingivaElastic);
                    // On tooth labial, lingual, inlay cavity surface and gingiva parts the radius
                    // is negated. For example, 1.0 becomes -1.0, and that sign is passed to
                    // FindBestCenterForContactSphere.
                    if (startInfoObjToothPart != null && toothPartTypeCollectionGingival.Contains(startInfoObjToothPart.PartType))
                    {
                        angleMillingDiameterCache = -angleMillingDiameterCache;
                    }

                    // The transform is reset to identity, so the previous call's scaling and
                    // translation are not in effect when the sphere is passed to the centre
                    // search.
                    m_MillingSphereMarker.MatrixToWorld = Matrix4.Identity;

                    // Finds a centre for a sphere of the signed radius that touches the picked
                    // object at Start.
                    Vec3 bestSphereCenter = MeshFactoryDotNet.FindBestCenterForContactSphere(StartInfo.obj,
                        m_MillingSphereMarker, (float)angleMillingDiameterCache, Start);

                    double sphereRadius = angleMillingDiameterCache;

                    // Math.Abs keeps the scale positive for negated radii. A radius of -1.0 is
                    // drawn with scale 1.0 around the found centre.
                    m_MillingSphereMarker.MatrixToWorld = Matrix4.Scaling(Math.Abs(sphereRadius)) * Matrix4.Translation(bestSphereCenter);
                    m_MillingSphereMarker.Visible = true;

                    // The text keeps the sign. For a 2.0 slider on a gingival start it shows
                    // -2.000, and elsewhere 2.000, with three decimals.
                    TextBlockValueMeasuredMillingDiameter.Text = $"{(sphereRadius * 2.0):0.000}";
                }
                else if (SelectedSpaceRulerOption == SpaceRulerOption.Angle && CheckBoxShowMillingDiameter.IsChecked.Value && ValueSliderMillingDiameter.Value == null && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity && !AngleCenter.isNaN_Or_Infinity)
                {
                    double sphereRadius;

                    Vec3 bestCircumCircleCenter = default(Vec3);

                    // The centre is returned through the ref argument together with the radius.
                    // For a right angle at AngleCenter, the centre is the midpoint of Start and
                    // End.
                    sphereRadius = Triangle.GetCircumcircleRadius(AngleCenter, Start, End, ref bestCircumCircleCenter);
                    
                    // Here the radius is used unsigned, as returned by GetCircumcircleRadius, with
                    // no Math.Abs.
                    m_MillingSphereMarker.MatrixToWorld = Matrix4.Scaling(sphereRadius) * Matrix4.Translation(bestCircumCircleCenter);
                    m_MillingSphereMarker.Visible = true;

                    TextBlockValueMeasuredMillingDiameter.Text = $"{(sphereRadius * 2.0):0.000}";
                }
                else
                {
                    // In any other mode or state the milling sphere is hidden if it exists. A
                    // disposed sphere is left alone.
                    if (m_MillingSphereMarker != null && !m_MillingSphereMarker.IsDisposedViewerObject)
                        m_MillingSphereMarker.Visible = false;
                }

            }

            // AngleCenter
            if (AngleCenter.isNaN_Or_Infinity)
            {
                // With no valid AngleCenter, the centre sphere and both arrows that start from it
                // are hidden in every view that has a copy.
                if (m_AngleCenterMarker != null)
                {
                    m_AngleCenterMarker.Visible = false;
                    // We also have to make the markers invisible in the secondary views by hand.
                    foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                    {
                        if (view.GetSecondary(m_AngleCenterMarker) != null)
                            view.GetSecondary(m_AngleCenterMarker).Visible = false;
                    }                     
                }
                // Only the primary arrows are hidden here. Their secondary copies keep their
                // previous visibility.
                if (m_AngleMarkerToEnd != null)
                    m_AngleMarkerToEnd.Visible = false;
                if (m_AngleMarkerToStart != null)
                    m_AngleMarkerToStart.Visible = false;
            }
            else
            {
                // The AngleCenterMarker is shared with OcculusalMeasurement
                if (m_AngleCenterMarker == null || m_AngleCenterMarker.IsDisposedViewerObject)
                {
                    m_AngleCenterMarker = new SphereObject(Viewer, AngleCenter, 1);
                    m_AngleCenterMarker.NameShort = ConfigBase.Translation["SpaceRulerCenterPoint"];
                    m_AngleCenterMarker.SerializationDisabled = true;
                    m_AngleCenterMarker.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerCenterMarkerColor");
                    m_AngleCenterMarker.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerCenterMarkerColor"));
                    Viewer.AddObject(m_AngleCenterMarker);
                    m_AngleCenterMarker.HideDistantObjects_NeverHideThis = true;
                    m_AngleCenterMarker.IsControlPoint = PointControlType.OnlyX | PointControlType.OnlyY | PointControlType.OnlyZ | PointControlType.RotationAllDirections;
                    _mouseDownHitPointMarker = true;
                    AddMarkerToSecondaryViews(m_AngleCenterMarker);
                }
                // The centre sphere shows in DistanceToCustomPlane, Angle and SurfaceAngle modes.
                // In OcclusalMeasurement mode it shows only once both Start and End are set.
                m_AngleCenterMarker.Visible = SelectedSpaceRulerOption == SpaceRulerOption.DistanceToCustomPlane || SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity);
                m_AngleCenterMarker.Location = AngleCenter;

                foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                {
                    ViewerObject secondaryAngleCenterMarker = view.GetSecondary(m_AngleCenterMarker);
                    if (secondaryAngleCenterMarker != null)
                    {
                        // The secondary copies use a different rule. They leave out
                        // DistanceToCustomPlane and show in OcclusalMeasurement mode even before
                        // Start and End are set.
                        secondaryAngleCenterMarker.Visible = SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement;
                        secondaryAngleCenterMarker.Location = view.GetSecondaryCoordinate(AngleCenter);
                    }
                }                

                // This arrow links AngleCenter and Start. It is shared with the AngleCenter3
                // section, which may reconfigure it later in the same call.
                if (!Start.isNaN_Or_Infinity)
                {
                    if (m_AngleMarkerToStart == null || m_AngleMarkerToStart.IsDisposedViewerObject)

                    {
                        LineSegment ls = new LineSegment(AngleCenter, Start);
                        m_AngleMarkerToStart = new ArrowObject(Viewer, ls);
                        m_AngleMarkerToStart.SerializationDisabled = true;
                        m_AngleMarkerToStart.DrawStyle3D = ArrowDrawStyle;
                        m_AngleMarkerToStart.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                        m_AngleMarkerToStart.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        Viewer.AddObject(m_AngleMarkerToStart);
                        AddMarkerToSecondaryViews(m_AngleMarkerToStart);
                        m_AngleMarkerToStart.HideDistantObjects_NeverHideThis = true;
                    }

                    // The colour is reset every call, because the SurfaceAngle and
                    // OcclusalMeasurement branches below may have overwritten it on an earlier
                    // call.
                    m_AngleMarkerToStart.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                    m_AngleMarkerToStart.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                    if (SelectedSpaceRulerOption != SpaceRulerOption.OcclusalMeasurement)
                    {
                        // The argument order flips with this checkbox: from Start to AngleCenter
                        // when it is checked, from AngleCenter to Start otherwise.
                        if (IsDistanceRelativeToDirectionChecked)
                        {
                            ConfigureArrow(m_AngleMarkerToStart, Start, AngleCenter);
                        }
                        else
                        {
                            ConfigureArrow(m_AngleMarkerToStart, AngleCenter, Start);
                        }

                        // The assignment sets the ambient colour and passes the same value as
                        // diffuse and specular colour, so all three match.
                        if (SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle)
                            m_AngleMarkerToStart.SetColorDiffuseAndSpecular(m_AngleMarkerToStart.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor22"));
                    }
                    else
                    {

                        // OcclusalMeasurement always uses the Start-to-centre order and passes the
                        // extra true flag to ConfigureArrow.
                        ConfigureArrow(m_AngleMarkerToStart, Start, AngleCenter, true);
                        m_AngleMarkerToStart.SetColorDiffuseAndSpecular(m_AngleMarkerToStart.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor11"));
                    }
                    // Shown in Angle and SurfaceAngle modes, whenever direction-relative distance
                    // is checked, or in OcclusalMeasurement mode with both points set. In each
                    // case the ShowArrows checkbox must not be unchecked.
                    m_AngleMarkerToStart.Visible = (SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || IsDistanceRelativeToDirectionChecked || (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity)) && (ShowArrowsCheckBox.IsChecked ?? true);
                }
                else
                {
                    if (m_AngleMarkerToStart != null)
                        m_AngleMarkerToStart.Visible = false;
                }

                if (!End.isNaN_Or_Infinity)
                {
                    if (m_AngleMarkerToEnd == null || m_AngleMarkerToEnd.IsDisposedViewerObject)
                    {
                        LineSegment ls = new LineSegment(AngleCenter, End);
                        m_AngleMarkerToEnd = new ArrowObject(Viewer, ls);
                        m_AngleMarkerToEnd.SerializationDisabled = true;
                        m_AngleMarkerToEnd.DrawStyle3D = ArrowDrawStyle;
                        m_AngleMarkerToEnd.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor");
                        m_AngleMarkerToEnd.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        Viewer.AddObject(m_AngleMarkerToEnd);
                        AddMarkerToSecondaryViews(m_AngleMarkerToEnd);
                        m_AngleMarkerToEnd.HideDistantObjects_NeverHideThis = true;
                    }

                    m_AngleMarkerToEnd.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor");
                    m_AngleMarkerToEnd.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                    // The fourth argument is true only in OcclusalMeasurement mode. In other modes
                    // the arrow runs from AngleCenter to End.
                    ConfigureArrow(m_AngleMarkerToEnd, AngleCenter, End, SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement); // only reverse order for arrow directions

                    // In OcclusalMeasurement mode the occlusal colour wins. Snapping to an axis
                    // gives the other override only outside that mode.
                    if (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                    {
                        m_AngleMarkerToEnd.SetColorDiffuseAndSpecular(m_AngleMarkerToEnd.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor12"));
                    }
                    else if (IsSnapEndpointToAxisChecked)
                    {
                        m_AngleMarkerToEnd.SetColorDiffuseAndSpecular(m_AngleMarkerToEnd.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor22"));
                    }

                    // Unlike the start arrow, this one ignores the direction-relative checkbox but
                    // also shows in DistanceToCustomPlane mode.
                    m_AngleMarkerToEnd.Visible = (SelectedSpaceRulerOption == SpaceRulerOption.DistanceToCustomPlane || SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement) && (ShowArrowsCheckBox.IsChecked ?? true);
                }
                else
                {
                    if (m_AngleMarkerToEnd != null)
                        m_AngleMarkerToEnd.Visible = false;
                }

                
            }

            // AngleCenter3
            if (AngleCenter3.isNaN_Or_Infinity || SelectedSpaceRulerOption != SpaceRulerOption.OcclusalMeasurement)
            {
                // This branch hides only the sphere. The shared start and end arrows keep the
                // state set by the AngleCenter section.
                if (m_AngleCenterMarker3 != null)
                {
                    m_AngleCenterMarker3.Visible = false;
                    // We also have to make the markers invisible in the secondary views by hand.
                    foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                    {
                        if (view.GetSecondary(m_AngleCenterMarker3) != null)
                            view.GetSecondary(m_AngleCenterMarker3).Visible = false;
                    }   
                }
            }
            else
            {
                // The AngleCenterMarker is shared with OcculusalMeasurement
                if (m_AngleCenterMarker3 == null || m_AngleCenterMarker3.IsDisposedViewerObject)
                {
                    // Unlike the first centre marker, this sphere is given no NameShort.
                    m_AngleCenterMarker3 = new SphereObject(Viewer, AngleCenter3, 1);
                    m_AngleCenterMarker3.SerializationDisabled = true;
                    m_AngleCenterMarker3.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerCenterMarkerColor");
                    m_AngleCenterMarker3.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerCenterMarkerColor"));
                    Viewer.AddObject(m_AngleCenterMarker3);
                    m_AngleCenterMarker3.HideDistantObjects_NeverHideThis = true;
                    m_AngleCenterMarker3.IsControlPoint = PointControlType.OnlyX | PointControlType.OnlyY | PointControlType.OnlyZ | PointControlType.RotationAllDirections;
                    AddMarkerToSecondaryViews(m_AngleCenterMarker3);
                    _mouseDownHitPointMarker = true;
                }

                // This branch runs only in OcclusalMeasurement mode, so the visibility reduces to
                // Start and End both being valid.
                m_AngleCenterMarker3.Visible = SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity);
                
                m_AngleCenterMarker3.Location = AngleCenter3;
                // Marker 3 replaces the first centre sphere in the primary view only. The
                // secondary copies of m_AngleCenterMarker keep the visibility set above.
                if (m_AngleCenterMarker != null)
                    m_AngleCenterMarker.Visible = false;

                
                foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                {
                    ViewerObject secondaryAngleCenterMarker = view.GetSecondary(m_AngleCenterMarker3);
                    if (secondaryAngleCenterMarker != null)
                    {
                        // Secondary copies show whenever this branch runs, even before Start and
                        // End are set.
                        secondaryAngleCenterMarker.Visible = SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement;
                        secondaryAngleCenterMarker.Location = view.GetSecondaryCoordinate(AngleCenter3);
                    }
                }

                // Because this section runs after the AngleCenter section, the shared
                // m_AngleMarkerToStart and m_AngleMarkerToEnd end up pointing at AngleCenter3
                // whenever both endpoints are set.
                if (!Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity && SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                {
                    if (m_AngleMarkerToStart == null || m_AngleMarkerToStart.IsDisposedViewerObject)
                    {
                        LineSegment ls = new LineSegment(AngleCenter3, Start);
                        m_AngleMarkerToStart = new ArrowObject(Viewer, ls);
                        m_AngleMarkerToStart.SerializationDisabled = true;
                        m_AngleMarkerToStart.DrawStyle3D = ArrowDrawStyle;
                        m_AngleMarkerToStart.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                        m_AngleMarkerToStart.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        Viewer.AddObject(m_AngleMarkerToStart);
                        AddMarkerToSecondaryViews(m_AngleMarkerToStart);
                        m_AngleMarkerToStart.HideDistantObjects_NeverHideThis = true;
                    }


                    if (SelectedSpaceRulerOption != SpaceRulerOption.OcclusalMeasurement)
                    {
                        ConfigureArrow(m_AngleMarkerToStart, AngleCenter3, Start);
                    }
                    else
                    {
                        // The true flag and the Start-to-centre order match the
                        // OcclusalMeasurement setup of the first centre.
                        ConfigureArrow(m_AngleMarkerToStart, Start, AngleCenter3, true);
                        m_AngleMarkerToStart.SetColorDiffuseAndSpecular(m_AngleMarkerToStart.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor21"));
                    }
                    // Inside this branch the option is OcclusalMeasurement, so only the ShowArrows
                    // checkbox decides visibility.
                    m_AngleMarkerToStart.Visible = (SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement) && (ShowArrowsCheckBox.IsChecked ?? true);
                }
                else
                {
                    // With either endpoint missing, the shared start arrow is hidden, overriding
                    // whatever the AngleCenter section set.
                    if (m_AngleMarkerToStart != null)
                        m_AngleMarkerToStart.Visible = false;
                } 
                
                if (!End.isNaN_Or_Infinity && !Start.isNaN_Or_Infinity && SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                {
                    if (m_AngleMarkerToEnd == null || m_AngleMarkerToEnd.IsDisposedViewerObject)
                    {
                        LineSegment ls = new LineSegment(AngleCenter3, End);
                        m_AngleMarkerToEnd = new ArrowObject(Viewer, ls);
                        m_AngleMarkerToEnd.SerializationDisabled = true;
                        m_AngleMarkerToEnd.DrawStyle3D = ArrowDrawStyle;
                        m_AngleMarkerToEnd.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                        m_AngleMarkerToEnd.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        Viewer.AddObject(m_AngleMarkerToEnd);
                        AddMarkerToSecondaryViews(m_AngleMarkerToEnd);
                        m_AngleMarkerToEnd.HideDistantObjects_NeverHideThis = true;
                    }

                    // As above, the fourth argument is true in OcclusalMeasurement mode, which is
                    // the only mode that reaches this line.
                    ConfigureArrow(m_AngleMarkerToEnd, AngleCenter3, End, SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement); // only reverse order for arrow directions

                    if (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                    {
                        m_AngleMarkerToEnd.SetColorDiffuseAndSpecular(m_AngleMarkerToEnd.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor22"));
                    }
                    
                    // As for the start arrow, only the ShowArrows checkbox decides visibility,
                    // because the option is already known here.
                    m_AngleMarkerToEnd.Visible = (SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement) && (ShowArrowsCheckBox.IsChecked ?? true);
                }
                else
                {
                    // Hides the shared end arrow when an endpoint is missing, after the
                    // AngleCenter section may have shown it.
                    if (m_AngleMarkerToEnd != null)
                        m_AngleMarkerToEnd.Visible = false;
                }

            }


            // AngleCenter 2
            if (AngleCenter2.isNaN_Or_Infinity || SelectedSpaceRulerOption != SpaceRulerOption.OcclusalMeasurement)
            {
                // The second centre is also limited to OcclusalMeasurement mode. Outside it, its
                // sphere and its own pair of arrows are hidden.
                if (m_AngleCenterMarker2 != null)
                {
                    m_AngleCenterMarker2.Visible = false;
                    // We also have to make the markers invisible in the secondary views by hand.
                    foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                    {
                        if (view.GetSecondary(m_AngleCenterMarker2) != null)
                            view.GetSecondary(m_AngleCenterMarker2).Visible = false;
                    }   
                }
                // Like the shared arrows in the AngleCenter section, these arrows are hidden only
                // in the primary view.
                if (m_AngleMarkerToEnd2 != null)
                    m_AngleMarkerToEnd2.Visible = false;
                if (m_AngleMarkerToStart2 != null)
                    m_AngleMarkerToStart2.Visible = false;
            }
            else
            {
                // The AngleCenterMarker is shared with OcculusalMeasurement
                if (m_AngleCenterMarker2 == null || m_AngleCenterMarker2.IsDisposedViewerObject)
                {
                    // This centre has its own arrow fields (m_AngleMarkerToStart2 and
                    // m_AngleMarkerToEnd2), so it does not compete with the shared arrows.
                    m_AngleCenterMarker2 = new SphereObject(Viewer, AngleCenter2, 1);
                    m_AngleCenterMarker2.SerializationDisabled = true;
                    m_AngleCenterMarker2.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerCenterMarkerColor");
                    m_AngleCenterMarker2.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerCenterMarkerColor"));
                    Viewer.AddObject(m_AngleCenterMarker2);
                    m_AngleCenterMarker2.HideDistantObjects_NeverHideThis = true;
                    m_AngleCenterMarker2.IsControlPoint = PointControlType.OnlyX | PointControlType.OnlyY | PointControlType.OnlyZ | PointControlType.RotationAllDirections;
                    AddMarkerToSecondaryViews(m_AngleCenterMarker2);
                    _mouseDownHitPointMarker = true;
                }

                // Only OcclusalMeasurement reaches this line, so the sphere shows exactly when
                // Start and End are both valid.
                m_AngleCenterMarker2.Visible = SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement && !Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity);
                m_AngleCenterMarker2.Location = AngleCenter2;
                foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
                {
                    ViewerObject secondaryAngleCenterMarker = view.GetSecondary(m_AngleCenterMarker2);
                    if (secondaryAngleCenterMarker != null)
                    {
                        secondaryAngleCenterMarker.Visible = SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.SurfaceAngle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement;
                        secondaryAngleCenterMarker.Location = view.GetSecondaryCoordinate(AngleCenter2);
                    }
                }

                // Both arrows from AngleCenter2 need both endpoints. A missing one hides the
                // arrow, not just shortens it.
                if (!Start.isNaN_Or_Infinity && !End.isNaN_Or_Infinity && SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                {
                    if (m_AngleMarkerToStart2 == null || m_AngleMarkerToStart2.IsDisposedViewerObject)
                    {
                        LineSegment ls = new LineSegment(AngleCenter2, Start);
                        m_AngleMarkerToStart2 = new ArrowObject(Viewer, ls);
                        m_AngleMarkerToStart2.SerializationDisabled = true;
                        m_AngleMarkerToStart2.DrawStyle3D = ArrowDrawStyle;
                        m_AngleMarkerToStart2.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                        m_AngleMarkerToStart2.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        Viewer.AddObject(m_AngleMarkerToStart2);
                        AddMarkerToSecondaryViews(m_AngleMarkerToStart2);
                        m_AngleMarkerToStart2.HideDistantObjects_NeverHideThis = true;
                    }


                    if (SelectedSpaceRulerOption != SpaceRulerOption.OcclusalMeasurement)
                    {
                        ConfigureArrow(m_AngleMarkerToStart2, AngleCenter2, Start);
                    }
                    else
                    {
                        // Uses the same reversed order, flag and colour key as the AngleCenter3
                        // start arrow, so both centres' start arrows look the same.
                        ConfigureArrow(m_AngleMarkerToStart2, Start, AngleCenter2, true);
                        m_AngleMarkerToStart2.SetColorDiffuseAndSpecular(m_AngleMarkerToStart2.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor21"));
                    }
                    // The option test is always true here, so only the ShowArrows checkbox
                    // decides.
                    m_AngleMarkerToStart2.Visible = (SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement) && (ShowArrowsCheckBox.IsChecked ?? true);
                }
                else
                {
                    if (m_AngleMarkerToStart2 != null)
                        m_AngleMarkerToStart2.Visible = false;
                }
                
                if (!End.isNaN_Or_Infinity && !Start.isNaN_Or_Infinity && SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                {
                    if (m_AngleMarkerToEnd2 == null || m_AngleMarkerToEnd2.IsDisposedViewerObject)
                    {
                        LineSegment ls = new LineSegment(AngleCenter2, End);
                        m_AngleMarkerToEnd2 = new ArrowObject(Viewer, ls);
                        m_AngleMarkerToEnd2.SerializationDisabled = true;
                        m_AngleMarkerToEnd2.DrawStyle3D = ArrowDrawStyle;
                        m_AngleMarkerToEnd2.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerAngleArrowColor");
                        m_AngleMarkerToEnd2.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerAngleArrowColor"));
                        Viewer.AddObject(m_AngleMarkerToEnd2);
                        AddMarkerToSecondaryViews(m_AngleMarkerToEnd2);
                        m_AngleMarkerToEnd2.HideDistantObjects_NeverHideThis = true;
                    }

                    // The reversal flag is true here, matching the AngleCenter3 end arrow.
                    ConfigureArrow(m_AngleMarkerToEnd2, AngleCenter2, End, SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement); // only reverse order for arrow directions

                    if (SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement)
                    {
                        // Same colour key as the AngleCenter3 end arrow.
                        m_AngleMarkerToEnd2.SetColorDiffuseAndSpecular(m_AngleMarkerToEnd2.ColorAmbient = Config.ColorParams.GetColor("SpaceRulerOcclusalArrowColor22"));
                    }
                    
                    m_AngleMarkerToEnd2.Visible = (SelectedSpaceRulerOption == SpaceRulerOption.Angle || SelectedSpaceRulerOption == SpaceRulerOption.OcclusalMeasurement) && (ShowArrowsCheckBox.IsChecked ?? true);
                }
                else
                {
                    if (m_AngleMarkerToEnd2 != null)
                        m_AngleMarkerToEnd2.Visible = false;
                }

            }



            // Density marker (large sphere?)
            if (SelectedSpaceRulerOption == SpaceRulerOption.DensityMeasurement && !Start.isNaN_Or_Infinity)
            {
                // The density sphere is shown only in DensityMeasurement mode with a valid Start,
                // and it is centred on Start.
                if (m_DensitySampleSphere == null || m_DensitySampleSphere.IsDisposedViewerObject)
                {
                    // The control shows a diameter, so it is halved. For example, a value of 3.0
                    // gives a radius of 1.5.
                    m_DensitySampleSphere = new SphereObject(Viewer, Start, (float)DensityMeasurementDiameter.Value * 0.5f);
                    m_DensitySampleSphere.SerializationDisabled = true;
                    m_DensitySampleSphere.HideDistantObjects_NeverHideThis = true;
                    // 0.3 opacity keeps the sampled region visible through the sphere.
                    m_DensitySampleSphere.Opacity = 0.3;
                    // Registered by setting IsAddedToViewer instead of calling Viewer.AddObject,
                    // which the other markers use.
                    m_DensitySampleSphere.IsAddedToViewer = true;
                    m_DensitySampleSphere.SetColorDiffuseAndSpecular(Config.ColorParams.GetColor("SpaceRulerStartMarkerColor"));
                    AddMarkerToSecondaryViews(m_DensitySampleSphere);
                }

                // Radius and location are set on every call, so changing the diameter control or
                // moving Start resizes and moves the existing sphere.
                m_DensitySampleSphere.Radius = (float)DensityMeasurementDiameter.Value * 0.5f;
                m_DensitySampleSphere.Location = Start;
                m_DensitySampleSphere.Visible = true;
            }
            else
            {
                // A disposed density sphere is skipped. It is only recreated the next time density
                // mode needs it.
                if (m_DensitySampleSphere != null && !m_DensitySampleSphere.IsDisposedViewerObject)
                    m_DensitySampleSphere.Visible = false;
            }

            #region Active point marker
            // Marker sizes are updated for the primary viewer here. Each secondary scene is
            // handled in the loop at the end.
            UpdateMarkerSizes(Viewer);

            // Created once at the origin. Its location, colour and radius are copied from the
            // selected point marker below.
            if (m_ActivePointMarker == null)
            {
                // The initial radius is the viewer's spherical marker radius times the grow
                // factor, so the highlight is drawn around the point marker.
                m_ActivePointMarker = new SphereObject(Viewer, Vec3.Zero, SphericalMarkerRadius(Viewer) * _activePointMarkerGrowFactor);
                m_ActivePointMarker.SerializationDisabled = true;
                m_ActivePointMarker.HideDistantObjects_NeverHideThis = true;
                m_ActivePointMarker.Opacity = 0.5;
                Viewer.AddObject(m_ActivePointMarker);
                AddMarkerToSecondaryViews(m_ActivePointMarker);
                _mouseDownHitPointMarker = true;
            }

            SphereObject selectedView = null;
            // A highlight is chosen after a marker was created or hit, or in coordinate entry
            // mode. In coordinate mode without a hit, IsAdditionalPointInfo must accept the
            // point's info.
            if (_mouseDownHitPointMarker || IsDefinePointsByCoordinatesMode)
            {
                switch (SelectedSetPointOption)
                {
                    // Highlighting needs a valid point and an existing, visible marker. A marker
                    // hidden by the current option is never highlighted.
                    case SetPointOption.Start:
                        if (!Start.isNaN_Or_Infinity && m_StartMarker != null && m_StartMarker.Visible)
                        {
                            if (_mouseDownHitPointMarker)
                            {
                                selectedView = m_StartMarker;
                            }
                            else if (IsAdditionalPointInfo(StartInfo))
                            {
                                selectedView = m_StartMarker;
                            }
                        }
                        break;

                    // End and Target both highlight the end marker.
                    case SetPointOption.End:
                    case SetPointOption.Target:
                        if (!End.isNaN_Or_Infinity && m_EndMarker != null && m_EndMarker.Visible)
                        {
                            if (_mouseDownHitPointMarker)
                            {
                                selectedView = m_EndMarker;
                            }
                            else if (IsAdditionalPointInfo(EndInfo))
                            {
                                selectedView = m_EndMarker;
                            }
                        }
                        break;

                    // Only the first centre marker can be highlighted. AngleCenter2 and
                    // AngleCenter3 have no case here.
                    case SetPointOption.AngleCenter:
                        if (!AngleCenter.isNaN_Or_Infinity && m_AngleCenterMarker != null && m_AngleCenterMarker.Visible)
                        {
                            if (_mouseDownHitPointMarker)
                            {
                                selectedView = m_AngleCenterMarker;
                            }
                            else if (IsAdditionalPointInfo(AngleCenterInfo))
                            {
                                selectedView = m_AngleCenterMarker;
                            }
                        }
                        break;

                }
            }


            // The highlight copies the selected marker's state and enlarges its radius by the grow
            // factor. For example, a factor of 1.5 turns a radius of 2 into 3.
            if (selectedView != null)
            {
                m_ActivePointMarker.Visible = selectedView.Visible;
                m_ActivePointMarker.ColorAmbient = selectedView.ColorAmbient;
                m_ActivePointMarker.SetColorDiffuseAndSpecular(selectedView.ColorDiffuse);
                m_ActivePointMarker.Location = selectedView.Location;
                m_ActivePointMarker.Radius = selectedView.Radius * _activePointMarkerGrowFactor;

            }
            else
            {
                // With no selection, for example in a SetPointOption not listed above, the
                // highlight is hidden.
                m_ActivePointMarker.Visible = false;
            }

            foreach (IMeasurableSecondarySceneView view in MeasurableSceneViews())
            {
                // GetSecondary can return null, so views that have no copy of the highlight are
                // skipped.
                ViewerObject viewSecondary = view.GetSecondary(m_ActivePointMarker);
                if (viewSecondary != null)
                {
                    if (selectedView != null)
                    {
                        viewSecondary.Visible = selectedView.Visible;
                        // The secondary radius is not copied. It is recomputed from that view's
                        // own scene, grown by the grow factor and then shrunk by the secondary
                        // decrease factor.
                        viewSecondary.Location = view.GetSecondaryCoordinate(selectedView.Location);
                        ((SphereObject)viewSecondary).Radius = SphericalMarkerRadius(view.SceneSecondary) * _activePointMarkerGrowFactor * _secondaryViewPointMarkerDecreaseFactor;
                        viewSecondary.ColorAmbient = selectedView.ColorAmbient;
                        viewSecondary.SetColorDiffuseAndSpecular(selectedView.ColorDiffuse);
                    }
                    else
                    {
                        viewSecondary.Visible = false;
                    }
                }
                // Only views that are SecondarySceneViewControl get their marker sizes updated.
                // Other measurable views keep their sizes.
                if (view is SecondarySceneViewControl secondaryView)
                {
                    UpdateMarkerSizes(secondaryView.SceneSecondary);
                }
            }
            #endregion

            // Called after all markers have been updated.
            UpdateButtonVisibility();

            // Forces an immediate redraw, so all changes made above show at once.
            Viewer.EnforceDrawNow();
        }
    }
}
