/*
 * Registers a smile or retracted 2D photo onto the 3D jaw scene from two point pairs, and opens a
 * side-by-side preview of an image. BeginPointsRegistration first tries feature detection, which
 * aligns one photo to the other and places mouth-corner markers; when detection is off, forced
 * manual, or fails, it falls back to a side-by-side view where the user clicks two space markers
 * on the model. FinishPointsRegistration then rotates, scales and shifts the image in screen XY so
 * its two image markers land on the two space markers. The lists _registrationMarkersImage and
 * _registrationMarkersSpace are shared state that the transform helpers index at 0 and 1, and
 * CleanUpRegistrationPoints disposes them. The preview side view keeps its camera tied to the main
 * scene through resize handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using DentalData;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using DentalData.SmileDesign.FeatureDetection;
using static DentalHelperLib.SmileDesignInterface;
using DentalBaseDotNet;
using System.Drawing;
using System.Windows.Markup;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DentalConfig;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.SmileDesign.Utils;
using System.Windows.Controls.Primitives;
using DentalProcessorControls.SecondaryViews;
using System.Diagnostics.Eventing.Reader;
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;

namespace DentalProcessorControls.SmileDesign
{
    /// <summary>
    /// Interaction logic for SmileDesignView.xaml
    /// </summary>
    public partial class SmileDesignView : UserControl, IDisposable, ICanDropFilesToMainWindow, IHotkeyHandler, DentalHelperLib.SmileDesignInterface, INotifyPropertyChanged
    {
        private void BeginPointsRegistration(Image2DPart image)
        {
            // Aligning one photo to the other needs both photos, and at least one must be aligned
            // to geometry; a null AlignedToGeometry counts as aligned.
            bool registrationWithAligningImagesPossible = _smileImage != null && _retractedImage != null && ((_smileImage.AlignedToGeometry ?? true) || (_retractedImage.AlignedToGeometry ?? true));
            _registrationImage = ResetImageIfClipped(image);

            if ((_imageRegistationMode & RegistrationModes.ViewAligned) != 0)
            {
                UnlockViewRotation();
            }

            _usingAutoDetection = false;
            // Setting _forceManualRegistration (see ButtonStartManualAlignmentClick) turns
            // detection off for a restart, even when it is possible and enabled in settings.
            bool useFeatureDetector = registrationWithAligningImagesPossible && DentalData.Config.ApplicationSettings.SmileDesignUseFeatureDetector && !_forceManualRegistration;
            bool registerWithFeatureDetectorFailed = false;

            if (useFeatureDetector)
            {
                try
                {
                    _usingAutoDetection = true;
                    // Shown so the user can leave automatic alignment for manual point picking.
                    StartManualImageAlignmentButton.Visibility = Visibility.Visible;
                    if (_registrationImage == null) _registrationImage = _smileImage;
                    // imagePreReg is the reference photo whose placement the registration image
                    // will follow.
                    Image2DPart imagePreReg = _registrationImage == _smileImage ? _retractedImage : _smileImage;

                    // If the chosen image is already aligned and the other is not, the roles swap
                    // so that the unaligned photo is the one that gets moved.
                    if ((_registrationImage.AlignedToGeometry ?? true) && !(imagePreReg.AlignedToGeometry ?? true))
                    {
                        Image2DPart swap = imagePreReg;
                        imagePreReg = _registrationImage;
                        _registrationImage = swap;
                    }

                    // The registration image starts from the reference photo's world placement,
                    // and the detected alignment is applied relative to it.
                    _registrationImage.MatrixToWorld = imagePreReg.MatrixToWorld;

                    Matrix4 transform = Matrix4.Identity;
                    // Up to four attempts, rotating the image 90 degrees after each failure, so
                    // each of the four orientations is tried once; the fourth failure rethrows to
                    // the outer catch, which switches to manual registration.
                    for (int i = 0; i < 4; i++)
                    {
                        try
                        {
                            transform = DetectionContext.GetAlignmentMatrix();
                            break;
                        }
                        catch (ImageFeatureException)
                        {
                            RotateImageByType(_registrationImage, RotateFlipType.Rotate90FlipNone);
                            DetectionContext.NotifyRotationChanged(_registrationImage == _smileImage);
                            if (i == 3)
                                throw;
                        }
                    }

                    // The detector's _30/_31 offsets are in texture pixels; they are rescaled to
                    // local bounding-box units, e.g. extent 200 with width 4000 gives factor 0.05,
                    // so 100 pixels become 5 units.
                    transform._30 *= _registrationImage.BoundingBoxLocal.Extends.x / _registrationImage.GetTexture(0).Width;
                    transform._31 *= _registrationImage.BoundingBoxLocal.Extends.y / _registrationImage.GetTexture(0).Height;
                    // The inverse is used when the retracted image is registered, so the same
                    // detected transform works in both directions.
                    transform = _registrationImage == _smileImage ? transform : transform.Inverse();

                    // Corrects for differing texture resolutions: a 2000 px wide registration
                    // image against a 4000 px reference gives 0.5.
                    float scaleFactorImageRegistrationImage = (float)_registrationImage.GetTexture(0).Width / (float)imagePreReg.GetTexture(0).Width;
                    Matrix4 scaleMatrix = Matrix4.Scaling(new Vec3(scaleFactorImageRegistrationImage, scaleFactorImageRegistrationImage, 1));

                    // The transform is applied in the image's local frame: out of world space,
                    // aligned and scaled, then back to world space.
                    transform = _registrationImage.MatrixFromWorld * transform * scaleMatrix * _registrationImage.MatrixToWorld;

                    _registrationImage.Transform(transform);

                    DetectionContext.Mouth mouth = DetectionContext.GetMouth();

                    // The left mouth corner gets the Feature1 color and the right the Feature0
                    // color; each corner gets an image marker and a hidden space marker at the
                    // same point.
                    Color col = Config.ColorParams.GetColorDefinition("SmileDesign.Registration.Feature1").TypeColor;
                    _registrationMarkersImage.Add(new SphereMarker(_scene, mouth.LeftMouthCorner, col));
                    _registrationMarkersSpace.Add(new SphereMarker(_scene, mouth.LeftMouthCorner, col));
                    _registrationMarkersSpace[_registrationMarkersSpace.Count - 1].Visible = false;
                    col = Config.ColorParams.GetColorDefinition("SmileDesign.Registration.Feature0").TypeColor;
                    _registrationMarkersImage.Add(new SphereMarker(_scene, mouth.RightMouthCorner, col));
                    _registrationMarkersSpace.Add(new SphereMarker(_scene, mouth.RightMouthCorner, col));
                    _registrationMarkersSpace[_registrationMarkersSpace.Count - 1].Visible = false;
                    _registrationImage.AlignedToGeometry = true;

                    //Assume we're done after this
                    ContinueRegistration(_imageRegistationMode & ~RegistrationModes.Points);
                    RotateImageButtons.Visibility = Visibility.Visible;
                }
                catch (ImageFeatureException)
                {
                    // Not rethrown: the flag makes the manual branch below run on the same image.
                    registerWithFeatureDetectorFailed = true;
                }
                finally
                {
                    // Reset on success, on failure and on any other exception, so the flag is set
                    // only while detection runs.
                    _usingAutoDetection = false;
                }
            }

            if (!useFeatureDetector || registerWithFeatureDetectorFailed)
            {
                // Manual path: the image is fully transparent and its markers are hidden while the
                // user picks points.
                EnterRegistrationSideBySideView(_registrationImage);

                _registrationImage.SetOpacity(0, true);
                foreach (Marker m in _registrationMarkersImage)
                    m.Visible = false;
                UpdateRegistrationControls();
            }


            // The visual setup is chosen by which photo is being moved onto which, with a generic
            // setup when photo-to-photo alignment is not possible.
            if (_registrationImage == _smileImage && registrationWithAligningImagesPossible)
            {
                _visualSetupLibrary.CommitSetupIfExists("SmileDesign.PointsRegistration.Begin.SmileToRetracted", _scene, _jaw, VisualSetupMetaInterpreter);
            }
            else if (_registrationImage == _retractedImage && registrationWithAligningImagesPossible)
            {
                _visualSetupLibrary.CommitSetupIfExists("SmileDesign.PointsRegistration.Begin.RetractedToSmile", _scene, _jaw, VisualSetupMetaInterpreter);
            }
            else
            {
                _visualSetupLibrary.CommitSetupIfExists("SmileDesign.PointsRegistration.Begin", _scene, _jaw, VisualSetupMetaInterpreter);
            }
        }

        /// <summary>
        /// Restarts registration in manual mode with the mode it began with; the detected markers
        /// are disposed first so that the manual pick starts with empty marker lists.
        /// </summary>
        private void ButtonStartManualAlignmentClick(object sender, RoutedEventArgs e)
        {
            _forceManualRegistration = true;
            StartManualImageAlignmentButton.Visibility = Visibility.Collapsed;
            CleanUpRegistrationPoints();
            CancelRegistration(false);
            BeginRegistration(_registrationImage, _initialImageRegistationMode);
        }

        /// <summary>
        /// Returns, in view coordinates, the center and size of a box around all objects, measured
        /// in the viewer's screen plane; vos must hold at least one object.
        /// </summary>
        private void getViewBox(Viewer viewer, List<ViewerObject> vos, out Vec3 vcenter, out Vec3 vsize)
        {
            Vec3 vpY = viewer.ViewAxisUp;
            Vec3 vpX = viewer.ViewAxisRight;
            Vec3 vpZ = viewer.ViewAxisZ;

            Vec3 poim = vos[0].GetBoundingBoxO_XY(vpZ, vpX).Center;

            OBox3 box = vos[0].GetBoundingBoxO_XY(vpZ, vpX);

            //extend by all other objects
            for (int i = 1; i < vos.Count; i++)
            {
                box.ExtendBy(vos[i].GetBoundingBoxO_XY(vpZ, vpX), false);
            }


            // The min/max start at the box center, so the corners then widen the range along each
            // view axis.
            Vec3 pocenter = viewer.ViewMatrix * box.Center;
            double xmin = pocenter.x;
            double xmax = pocenter.x;
            double ymin = pocenter.y;
            double ymax = pocenter.y;
            double zmin = pocenter.z;
            double zmax = pocenter.z;

            for (int i = 0; i < box.Corners.Count; i++)
            {
                Vec3 p = viewer.ViewMatrix * box.Corners[i];

                xmin = Math.Min(xmin, p.x);
                ymin = Math.Min(ymin, p.y);

                xmax = Math.Max(xmax, p.x);
                ymax = Math.Max(ymax, p.y);

                zmin = Math.Min(zmin, p.z);
                zmax = Math.Max(zmax, p.z);
            }

            vsize.x = xmax - xmin;
            vsize.y = ymax - ymin;
            vsize.z = zmax - zmin;

            vcenter.x = (xmin + xmax) / 2.0;
            vcenter.y = (ymin + ymax) / 2.0;
            vcenter.z = (zmin + zmax) / 2.0;
        }

        /// <summary>
        /// Box of interest around every jaw part, centered on their center of interest.
        /// </summary>
        private OBox3 GetPartsBox()
        {
            return GetBoxOfInterest(GetCenterOfInterest(_jaw.AllParts), _jaw.AllParts);
        }

        private double GetPartsViewMinZ()
        {
            return GetPartsViewMinZ(GetPartsBox());
        }

        /// <summary>
        /// Returns the smallest view-space z over the box's eight corners; the variable holds the
        /// minimum despite its name, and i == 0 seeds it with the first corner.
        /// </summary>
        private double GetPartsViewMinZ(OBox3 box)
        {
            double maxZ = 0;
            for (int i = 0; i < 8; i++)
            {
                var t = _scene.ViewMatrix * box.Corners[i];
                if (i == 0 || t.z < maxZ)
                {
                    maxZ = t.z;
                }
            }

            return maxZ;
        }

        private double GetPartsViewMaxZ()
        {
            return GetPartsViewMaxZ(GetPartsBox());
        }

        /// <summary>
        /// Returns the largest view-space z over the box's eight corners.
        /// </summary>
        private double GetPartsViewMaxZ(OBox3 box)
        {
            double maxZ = 0;
            for (int i = 0; i < 8; i++)
            {
                var t = _scene.ViewMatrix * box.Corners[i];
                if (i == 0 || t.z > maxZ)
                {
                    maxZ = t.z;
                }
            }

            return maxZ;
        }

        /// <summary>
        /// Moves v along the view depth to at least the largest view-space z of the parts box,
        /// keeping its x and y in view space.
        /// </summary>
        private Vec3 MapToViewFront(Vec3 v)
        {
            return MapToViewFront(v, GetPartsViewMaxZ());
        }

        private Vec3 MapToViewFront(Vec3 v, double z)
        {
            Vec3 vmapped = _scene.ViewMatrix * v;
            // Only z is clamped; a point whose z already meets the limit comes back unchanged.
            vmapped.z = Math.Max(vmapped.z, z);
            return _scene.ViewMatrix.Inverse() * vmapped;
        }


        /// <summary>
        /// Moves fromMarker to toMarker's screen x and y while keeping fromMarker's own screen
        /// depth.
        /// </summary>
        void mapMarkerInPlane(Viewer viewer, Marker fromMarker, Marker toMarker)
        {
            Matrix4 toScreen = viewer.ScreenMatrix;
            Matrix4 toWorld = toScreen.Inverse();

            Vec3 pto = toScreen * toMarker.Location;
            Vec3 pfrom = toScreen * fromMarker.Location;

            //assume we have x & y aligned already
            pto.z = pfrom.z;

            //reproject z to pfrom.z
            fromMarker.Location = toWorld * pto;
        }

        /// <summary>
        /// Only the first two pairs are mapped, so both lists must hold at least two markers.
        /// </summary>
        void mapMarkersInPlane(Viewer viewer, List<Marker> fromMarkers, List<Marker> toMarkers)
        {
            mapMarkerInPlane(viewer, fromMarkers[0], toMarkers[0]);
            mapMarkerInPlane(viewer, fromMarkers[1], toMarkers[1]);
        }



        //Right now only works for 2 points 
        void RotateScaleSpaceMarkersToPlaneMarkers(Viewer viewer, Image2DPart image, List<Marker> spaceMarkers,
            List<Marker> planeMarkers)
        {
            Matrix4 toScreen = viewer.ScreenMatrix;
            Matrix4 toWorld = toScreen.Inverse();
            // Scaling z by 0 flattens points onto the screen plane, so only x and y count toward
            // angle and length.
            Matrix4 toScreenXY = toScreen * Matrix4.Scaling(new Vec3(1, 1, 0));

            Vec3 v0_0 = toScreenXY * spaceMarkers[0].Location;
            Vec3 v1_0 = (toScreenXY * spaceMarkers[1].Location) - v0_0;
            Vec3 v0_1 = toScreenXY * planeMarkers[0].Location;
            Vec3 v1_1 = (toScreenXY * planeMarkers[1].Location) - v0_1;

            //1.rotate
            double angle_0 = Math.Atan2(v1_0.y, v1_0.x);
            double angle_1 = Math.Atan2(v1_1.y, v1_1.x);
            // Example: a space segment (100,0) and a plane segment (0,50) give angles 0 and pi/2,
            // so angle is -pi/2, and the scale below is 100/50 = 2.
            double angle = angle_0 - angle_1;

            Matrix4 M_rotate = Matrix4.Rotation(Vec3.AxisZ, angle);

            //2.scale
            double scaleFactor = v1_0.Length / v1_1.Length;

            Matrix4 M_scale = Matrix4.Scaling(scaleFactor);

            // M translates the plane anchor to the origin, scales, rotates, moves to the space
            // anchor, and returns to world coordinates.
            Matrix4 M = toScreenXY * Matrix4.Translation(-v0_1) * M_scale * M_rotate * Matrix4.Translation(v0_0) *
                        toWorld;

            image.MatrixToWorld = image.MatrixToWorld * M.Inverse();

            mapMarkersInPlane(viewer, spaceMarkers, planeMarkers);

        }


        //RIGHT NOW THIS FUNCTION IS 2D ONLY
        void TransformImageToMatchSpaceMarkers2D(Viewer viewer, Image2DPart image, List<Marker> imageMarkers,
            List<Marker> spaceMarkers, bool keepImageCentered = true, bool keepImageOrientation = true,
            bool keepImageScale = true, bool allowPrueZoom = true)

        {
            Matrix4 toScreen = viewer.ScreenMatrix;
            Matrix4 toWorld = toScreen.Inverse();
            Matrix4 toScreenXY = toScreen * Matrix4.Scaling(new Vec3(1, 1, 0));

            Vec3 v0_0 = toScreenXY * spaceMarkers[0].Location;
            Vec3 v1_0 = toScreenXY * spaceMarkers[1].Location;
            Vec3 d_0 = v1_0 - v0_0;
            Vec3 v0_1 = toScreenXY * imageMarkers[0].Location;
            Vec3 v1_1 = toScreenXY * imageMarkers[1].Location;
            Vec3 d_1 = v1_1 - v0_1;

            //1.rotate
            double angle_0 = Math.Atan2(d_0.y, d_0.x);
            double angle_1 = Math.Atan2(d_1.y, d_1.x);
            double angle = angle_0 - angle_1;

            Matrix4 M_rotate = Matrix4.Rotation(Vec3.AxisZ, angle);


            //2.scale
            double scaleFactor = d_0.Length / d_1.Length;

            Matrix4 M_scale = Matrix4.Scaling(scaleFactor);

            Matrix4 M = toScreenXY * Matrix4.Translation(-v0_1) * M_scale * M_rotate * Matrix4.Translation(v0_0) *
                        toWorld;

            // Row 3 is zeroed so that only the matrix's direction part acts on the view axis;
            // viewimage0 is the view's right axis in image-local terms before the change.
            Matrix4 im = image.MatrixFromWorld;
            im.SetRow(3, Vec3.Zero);
            Vec3 viewimage0 = im * viewer.ViewAxisRight;

            // The change is applied to _registrationImage; FinishPointsRegistration passes that
            // same image as image.
            _registrationImage.MatrixToWorld = _registrationImage.MatrixToWorld * M;

            mapMarkersInPlane(viewer, imageMarkers, spaceMarkers);

            Matrix4 im2 = image.MatrixToWorld;
            im2.SetRow(3, Vec3.Zero);
            // Mapping the stored direction through the new matrix shows how the image turned and
            // scaled: its length sc is the scale, e.g. 2 when the image grew twice as large.
            Vec3 viewimage = im2 * viewimage0;

            double sc = viewimage.Length;
            viewimage.Normalize();

            // The image turned: the view can rotate with it, center on the midpoint of the image
            // markers, and zoom by 1/sc so the image keeps its on-screen size.
            if ((viewer.ViewAxisRight - viewimage).Length > 1e-5)
            {
                if (keepImageOrientation)
                {
                    viewer.ViewAxisRight = viewimage;
                }

                if (keepImageCentered)
                {
                    viewer.ViewCenter = (imageMarkers[1].Location + imageMarkers[0].Location) * 0.5;
                }


                if (keepImageScale)
                {
                    viewer.ZoomFactor /= sc;
                }
            }
            else if (Math.Abs(sc - 1) > 0.05)
            {
                if (keepImageCentered)
                {
                    viewer.ViewCenter = (imageMarkers[1].Location + imageMarkers[0].Location) * 0.5;
                }

                if (keepImageScale && !allowPrueZoom)
                {
                    viewer.ZoomFactor /= sc;
                }
            }

        }

        private void FinishPointsRegistration()
        {
            // Markers placed in the secondary scene are kept in image-local coordinates, the image
            // is remapped so it sits at the same screen place in the main scene, and the markers
            // are put back relative to the moved image.
            if (_sideBySideViewRegistration != null)
            {
                Vec3 pos0 = _registrationImage.MatrixFromWorld * _registrationMarkersImage[0].Location;
                Vec3 pos1 = _registrationImage.MatrixFromWorld * _registrationMarkersImage[1].Location;
                Matrix4 secMatrix = _registrationImage.MatrixToWorld * _sideBySideViewRegistration.SceneSecondary.ScreenMatrix;
                _registrationImage.MatrixToWorld = secMatrix * _scene.ScreenMatrix.Inverse();
                _registrationMarkersImage[0].Location = _registrationImage.MatrixToWorld * pos0;
                _registrationMarkersImage[1].Location = _registrationImage.MatrixToWorld * pos1;
            }

            //this has to be done now so that the SmileToRetracted matrix is set for the smile in the comparison view
            LeaveSideBySideViewRegistration();

            // Both marker lists must hold two entries here, since the transform reads indices 0
            // and 1.
            TransformImageToMatchSpaceMarkers2D(_scene, _registrationImage, _registrationMarkersImage, _registrationMarkersSpace);

            _registrationImage.UpdateAlignImageToViewMatrix();
            StoreRegisteredOrientation();
            LockViewRotation(true);

            CalculateBoundaries();

            // The image and its markers are moved to their registration depths after alignment is
            // done.
            SetImageDepth(_registrationImage, RegistrationImageDepth, false);
            SetMarkerObjectDepth(_registrationMarkersImage[0], HelperDepth, false);
            SetMarkerObjectDepth(_registrationMarkersImage[1], HelperDepth, false);

            _registrationImage.AlignedToGeometry = true;
        }

        private void CleanUpRegistrationPoints()
        {
            // Each marker is disposed before the lists are cleared.
            _registrationMarkersSpace.ForEach(marker => { marker.Dispose(); });
            _registrationMarkersSpace.Clear();

            _registrationMarkersImage.ForEach(marker => { marker.Dispose(); });
            _registrationMarkersImage.Clear();
        }

        /// <summary>
        /// Does nothing if no image is being registered; otherwise restores the image's full
        /// opacity and clears the Points mode bit.
        /// </summary>
        private void CleanUpPointsRegistration()
        {
            if (_registrationImage == null)
            {
                return;
            }

            _registrationImage.SetOpacity(1, true);

            _imageRegistationMode &= ~RegistrationModes.Points;
        }

        /// <summary>
        /// While a marker is dragged, the mouse ray is cast and the marker jumps to the first hit
        /// object that is not the marker itself; with no such hit it stays put, and movement is not
        /// used.
        /// </summary>
        private void RegistrationMarkerMoved(Marker marker, Matrix4 movement)
        {
            if (marker == null)
            {
                return;
            }

            Viewer viewer = marker.MarkerObject.Viewer;
            if (viewer == null)
            {
                return;
            }

            DentalBaseDotNet.Ray r = viewer.MouseRay;

            //Check whether any ray would do it!
            List<ObjectPartInfo> found = viewer.castRay(r, false, true);

            foreach (ObjectPartInfo o in found)
            {
                if (o.obj != marker.MarkerObject)
                {
                    marker.Location = o.LocationGlobal;
                    return;
                }
            }
        }

        /// <summary>
        /// Adds a space marker where the user left-clicks on the model while in Points mode, up to
        /// two markers.
        /// </summary>
        private void OnMouseDownObjectRegistration(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null)
            {
                return;
            }

            // Ignored unless the left button alone is pressed; any other button held at the same
            // time cancels the click.
            if (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left || (System.Windows.Forms.Control.MouseButtons & ~System.Windows.Forms.MouseButtons.Left) != 0)
            {

                //Throw off nudged clicks
                return;
            }

            ViewerObject o = argsMayBeNull.ViewerObject;
            Image2DPart image = argsMayBeNull.ViewerObject as Image2DPart;

            //Check whether this mouse down happened in a scene
            if (_scene == null || _scene.IsMouseViewIsActivated)
            {
                return;
            }

            if ((_imageRegistationMode & RegistrationModes.Points) == RegistrationModes.Points)
            {
                Vec3 worldPos = argsMayBeNull.ObjectPartInfo.LocationGlobal;

                // Clicks on the image being registered, or on an image whose parent it is, do not
                // count as space points.
                if (_registrationImage == image || (image != null && _registrationImage == image.ParentImage))
                    return;


                for (int i = 0; i < _registrationMarkersSpace.Count; i++)
                {
                    if (o == _registrationMarkersSpace[i].MarkerObject)
                    {
                        //already selected
                        return;
                    }
                }

                // At most two space markers; further clicks are ignored.
                if (2 <= _registrationMarkersSpace.Count) return;

                // The first marker gets the Feature0 color and the second Feature1.
                string componentName = _registrationMarkersSpace.Count > 0 ? "SmileDesign.Registration.Feature1" : "SmileDesign.Registration.Feature0";
                Color markerColor = Config.ColorParams.GetColorDefinition(componentName).TypeColor;

                Marker marker = new SphereMarker(_scene, worldPos, markerColor);

                marker.SetMarkerHover(HighlightAdjustMarker);
                marker.SetMarkerMoved(RegistrationMarkerMoved);

                _registrationMarkersSpace.Add(marker);


                // The controls are updated once both lists hold two markers, the state
                // FinishPointsRegistration needs.
                if (_registrationMarkersImage.Count == 2 && _registrationMarkersSpace.Count == 2)
                {
                    UpdateRegistrationControls();
                }

                // Consumes the click so that no further handlers act on it.
                argsMayBeNull.IgnoreFurtherEvents = true;
            }
        }

        /// <summary>
        /// Opens a side view with a clone of a mesh image that has triangles; images that are not
        /// meshes and null images are ignored.
        /// </summary>
        private void EnterPreviewSideBySideView(Image2DPart image)
        {
            if (image == null)
                return;

            if (!image.IsMeshObject || image.TriangleCount == 0)
            {
                return;
            }
            // Before the control is in a window, the call is put off to the Loaded event; the
            // stored handler is removed when a later call succeeds, so it runs only once.
            var window = Window.GetWindow(this);
            if (window == null)
            {
                this.delayPreviewInitAction = (s, e) => EnterPreviewSideBySideView(image);
                this.Loaded += delayPreviewInitAction;
                return;
            }
            else
            {
                if (this.delayPreviewInitAction != null)
                {
                    this.Loaded -= this.delayPreviewInitAction;
                    this.delayPreviewInitAction = null;
                }
            }

            // The secondary view gets this control's width plus half of the remaining window
            // width. Example: window 1600, control 400: remaining 1200, half 600, secondary 1000,
            // ratio 0.625, main 0.375; the DPI factor cancels in the ratio.
            var transform = VisualTreeHelper.GetDpi(Application.Current.MainWindow);
            var secondaryMargin = this.ActualWidth * transform.DpiScaleX;
            var mainWindowActual = _mainwindow.ActualWidth * transform.DpiScaleX;
            var secondaryWidth = mainWindowActual - secondaryMargin;
            secondaryWidth /= 2;
            secondaryWidth += secondaryMargin;

            var secondaryWidthRatio = secondaryWidth / (_mainwindow.ActualWidth * transform.DpiScaleX);
            var mainWidthRatio = 1 - secondaryWidthRatio;

            var sideBySideView = _sideBySideViewPreview = ViewManager.EnterSideBySideView(_mainwindow, _scene, _jaw, "SmileImage", "SecondaryViewBorder", 1,
                secondaryWidthRatio, mainWidthRatio);

            if (sideBySideView == null)
                return;

            sideBySideView.SetDisplayTitle(ConfigBase.Translation["SmileDesign.PreviewSmileImage"]);                //Clone smile image part

            // The clone's matrix is rebased so it carries the source image's Image2DMatrix instead
            // of its own, keeping its placement.
            var matrixFromWorld = image.Image2DMatrix;
            Image2DPart cloned = new Image2DPart(sideBySideView.SceneSecondary, image);
            // Hidden while its matrix and mesh data are copied, and shown after.
            cloned.Visible = false;
            cloned.MatrixToWorld = cloned.MatrixToWorld * cloned.Image2DMatrix.Inverse() * matrixFromWorld;
            cloned.NameOverrideForDisplay = image.GetPartDescription(false);
            // A missing deformation matrix is stored as identity; the registered orientation is
            // copied only if the source image has one.
            cloned.SetMeshData_Matrix4("DeformationMatrix", image.GetMeshData_Matrix4("DeformationMatrix") ?? Matrix4.Identity);
            cloned.IlluminationEnabled = false;
            var registeredOrientation = image.GetMeshData_Matrix4("SmileDesign.RegisteredOrientation");
            if (registeredOrientation.HasValue)
                cloned.SetMeshData_Matrix4("SmileDesign.RegisteredOrientation", registeredOrientation);
            cloned.Visible = true;

            cloned.Tint = image.Tint;

            if (this._smileImage != null)
            {
                this._smileImage.ZoomToImage(true);
            }
            else
            {
                _scene.ZoomOutUntilFullyVisible(new OBox3(_scene.SceneBox));
            }

            // The main view is shifted by a quarter of the difference between the two frustum
            // widths.
            float diffWidth = Math.Abs(_scene.GetViewFrustumWidth() - _sideBySideViewPreview.SceneSecondary.GetViewFrustumWidth());

            var translation = Matrix4.Translation(new Vec3(diffWidth / 4, 0, 0));

            _scene.ViewMatrix = _scene.ViewMatrix * translation;
            _scene.OnViewerCameraChangedByUserInput += _scene_OnViewerCameraChangedByUserInput;

            sideBySideView.SceneSecondary.OnViewerCameraChangedByUserInput += SceneSecondary_OnViewerCameraChangedByUserInput;
            // The secondary view cannot be rotated, and 3D mouse and touchpad input are turned off
            // in it.
            sideBySideView.SceneSecondary.Input3DMouseEnabled = 0;
            sideBySideView.SceneSecondary.TouchPadEnabled = 0;
            sideBySideView.SceneSecondary.ViewRotationByUserDisabled = true;

            // Both scenes share the resize handler, so a resize of either view resyncs the
            // secondary camera.
            _scene.Resize += SceneSecondary_ClientSizeChanged;
            sideBySideView.SceneSecondary.Resize += SceneSecondary_ClientSizeChanged;

            sideBySideView.SceneSecondary.OnMouseDownObject += OnMouseDownObjectPreview;
            sideBySideView.SceneSecondary.OnMouseMoveOverObject += OnMouseMoveOverObjectPreview;
            sideBySideView.SceneSecondary.OnMouseUpObject += OnMouseUpObject;

            UpdateSecondaryViewsViewerGridSettings(sideBySideView.ScenePrimary.ScaleSettings);
        }

        /// <summary>
        /// Copies the main zoom to the secondary scene and gives it the main view matrix shifted
        /// left by half the frustum width difference; it does nothing when there is no scene or
        /// preview.
        /// </summary>
        private void SceneSecondary_ClientSizeChanged(object sender, EventArgs e)
        {
            if (_scene == null || _sideBySideViewPreview == null)
                return;

            _sideBySideViewPreview.SceneSecondary.ZoomFactor = _scene.ZoomFactor;

            float diffWidth = Math.Abs(_scene.GetViewFrustumWidth() - _sideBySideViewPreview.SceneSecondary.GetViewFrustumWidth());

            var translation = Matrix4.Translation(new Vec3(-(diffWidth / 2), 0, 0));
            var view = _scene.ViewMatrix;
            view = view * translation;
            _sideBySideViewPreview.SceneSecondary.ViewMatrix = view;
        }
    }
}
