/*
 * Extension methods on SmileDesignModel that cover four jobs: view geometry, first-time helper and
 * image placement, segmentation prompts, and generation of realistic preview images. The geometry
 * side derives view axes from DefaultViewMatrix and moves points along the line of sight to a
 * chosen depth; helper creation, image placement and preview placement all rely on this. Preview
 * generation runs in a fixed order: GenerateRealisticPreviewImages checks that the backend is
 * reachable and builds one hash per key. It then gets PhotoIntegrationData from
 * GeneratePhotoIntegrationData and starts GenerateRealisticPreviewImage for each stale key at the
 * same time. That method hands the returned bitmap to SetRealisticSmileImage, which puts it in the
 * scene and calls PlaceImages. All shared state lives on the model: its images, helpers,
 * DefaultViewMatrix, SmilePhotoService, and an integer mesh-data flag recording that the user
 * declined segmentation.
 */
using DentalData;
using DentalHelperLib;
using System.Linq;
using DentalData.SmileDesign;
using DentalData.SmileDesign.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;
using DentalProcessorControls.SmileDesign.Utils;
using System.Diagnostics;
using DentalData.SmileDesign.ProportionGuideLibrary;
using System.IO;
using System.Threading;
using System.Windows;
using DentalProcessorControls.SmileDesign.Exceptions;
using DentalBaseDotNet;
using welnodor.Maintenance;
using DentalData.Config;
using System.Net.Http;
using DentalConfig;
using System.Linq.Expressions;
using Solveren.Rpc.Ai.Smilephoto.V1;
using DentalServices;
using DentalConfig.MathUtils;

namespace DentalProcessorControls.SmileDesign.Models
{
    /// <summary>
    /// Holds no state of its own apart from one constant. Every method reads or changes the
    /// SmileDesignModel passed as m, or its scene, jaw and service.
    /// </summary>
    public static class SmileDesignModelExtensions
    {
        /// <summary>
        /// Chooses the dialog titles, dialog entries and statistics channel that
        /// IsSegmentationAvailableCheckWithDialog uses. It also decides the flag handed to
        /// StartSegmentationProcessor: true for SmilePhoto, false for SmileVid.
        /// </summary>
        public enum SegmentationMode
        {
            SmilePhoto,
            SmileVid,
        }

        /// <summary>
        /// Mesh-data key under which SetSegmentationDeclined writes 1 or 0 and
        /// IsSegmentationDeclined reads it back. The value is kept on a face part, so it stays with
        /// that part rather than with the session.
        /// </summary>
        public const string DataKeySegmentationDeclined = "SmileDesign.DataKeySegmentationDeclined";

        /// <summary>
        /// The three axis getters read the columns of DefaultViewMatrix: column 2 for the view
        /// direction, column 1 for up and column 0 for right. Each result is normalized, so callers
        /// can use it directly in dot products.
        /// </summary>
        public static Vec3 GetDefaultViewDirection(this SmileDesignModel m)
        {
            var defaultView = m.DefaultViewMatrix.GetColumn3(2); //normalized z-axis
            // The stored z column is negated. ProjectInViewDirection, GetDefaultViewToImageAngle
            // and the perspective projection all measure along this flipped direction.
            return -defaultView.GetNormalized();
        }

        public static Vec3 GetDefaultViewAxisUp(this SmileDesignModel m)
        {
            return m.DefaultViewMatrix.GetColumn3(1).GetNormalized();
        }

        public static Vec3 GetDefaultViewAxisRight(this SmileDesignModel m)
        {
            return m.DefaultViewMatrix.GetColumn3(0).GetNormalized();
        }

        /// <summary>
        /// A null image yields an angle of 0 instead of an error.
        /// </summary>
        public static double GetDefaultViewToImageAngle(this SmileDesignModel m, Image2DPart image)
        {
            if (image == null) { return 0; }
            return GetDefaultViewToImageAngle(m, image.MatrixToWorld);
        }

        /// <summary>
        /// Both x axes are rotated into world space first: one through the inverse default view,
        /// one through the image's own rotation. The signed angle between them is then taken about
        /// the view direction. An image whose rotation equals that of the inverse default view
        /// gives 0. A NaN or infinite matrix also returns 0.
        /// </summary>
        public static double GetDefaultViewToImageAngle(this SmileDesignModel m, Matrix4 matrix)
        {
            if (matrix.isNaN_Or_Infinity) { return 0; }
            var m2 = m.DefaultViewMatrix.Inverse();
            return (m2.GetRotationMatrix3() * Vec3.AxisX).CalculateInnerAngleRightHandedSigned(matrix.GetRotationMatrix3() * Vec3.AxisX, GetDefaultViewDirection(m));
        }

        /// <summary>
        /// Keeps only the part of the vector that lies along the unit view direction. Example: view
        /// direction (0,0,-1) and vector (3,4,5) give a dot product of -5, so the result is
        /// (0,0,5).
        /// </summary>
        public static Vec3 ProjectInViewDirection(this SmileDesignModel m, Vec3 vector)
        {
            Vec3 viewDirection = GetDefaultViewDirection(m);
            return viewDirection * vector.Dot(viewDirection);
        }

        /// <summary>
        /// Forwards to the four-argument overload, passing the model's IsOrientationLocked as the
        /// flag.
        /// </summary>
        public static Vec3 ProjectVectorToViewDepth(this SmileDesignModel m, Vec3 vector, double depth)
        {
            return ProjectVectorToViewDepth(m, vector, depth, m.IsOrientationLocked);
        }

        /// <summary>
        /// Rotates the point into view space, overwrites its view-space z with depth, and rotates
        /// it back. The point keeps its on-screen position and only slides along the view axis.
        /// Example: a view-space point (10,5,-30) with depth 40 becomes (10,5,40) before it is
        /// mapped back to world space.
        /// </summary>
        public static Vec3 ProjectVectorToViewDepth(this SmileDesignModel m, Vec3 vector, double depth, bool isOrientationLocked)
        {
            Matrix4 newViewMatrix;

            // A zero DefaultViewMatrix cannot be inverted. A fixed orientation is used instead: a
            // rotation of -π about Y multiplied by a rotation of π/2 about X.
            if (m.DefaultViewMatrix.isZero)
            {
                newViewMatrix = Matrix4.Rotation(Vec3.AxisY, -Math.PI) * Matrix4.Rotation(Vec3.AxisX, Math.PI / 2); ;
            }
            else
            {
                newViewMatrix = m.DefaultViewMatrix;
            }

            // Row 3 is cleared and the first three columns are normalized, which leaves only the
            // orientation. Depth is then measured in world units along a unit axis and is not
            // scaled by the stored matrix.
            newViewMatrix.SetRow(3, new Vec3());
            newViewMatrix.NormalizeColumns3();

            var projectedVector = newViewMatrix * vector;
            // Overwriting z after the transform is what sets the depth. The x and y view
            // coordinates pass through the round trip unchanged.
            projectedVector.z = depth;

            return newViewMatrix.Inverse() * projectedVector;
        }

        /// <summary>
        /// Perspective counterpart of ProjectVectorToViewDepth. It moves the point along the ray
        /// from the perspective camera position, not along the parallel view axis. It is used only
        /// while FovSyncTool reports a non-zero camera distance.
        /// </summary>
        public static Vec3 ProjectVectorToViewDepthPerspective(this SmileDesignModel m, Vec3 vector, double depth)
        {
            if (m.FovSyncTool.DistanceToCamera != 0)
            {
                // project the planes on camera
                var viewDirection = m.GetDefaultViewDirection();
                // Scales the view direction by the focal-point depth that FovSyncTool computes for
                // this point. That offset is removed from the point before the camera ray is
                // built.
                var lineDepthFocalPoint = viewDirection * m.FovSyncTool.CalculateDepthFocalPoint(vector, viewDirection);

                vector -= lineDepthFocalPoint;
                var direction = (vector - m.FovSyncTool.GetCameraPositionPerspectiveImageViewer(m)).GetNormalized();
                // Let d be the unit ray direction and p the shifted point. The result q = p -
                // d·(depth + p·d) satisfies q·d = -depth, so the point lands on its own camera ray
                // at the requested depth. Example: with p·d = 7 and depth 20, the point moves 27
                // units back along d.
                return vector - direction * (depth + vector.Dot(direction));
            }
            // A camera distance of 0 means there is no perspective set-up to follow, so the
            // orthographic projection is used.
            return m.ProjectVectorToViewDepth(vector, depth);
        }

        /// <summary>
        /// Builds the first set of helpers from eye and mouth landmarks. If the smile-line analysis
        /// of an image imports without error, only the horizontal and vertical planes are added.
        /// Otherwise a lower smile curve and a proportion guide are added as well. When
        /// isIgnoreEyeDetection is true, the two planes are still created but hidden.
        /// </summary>
        public static void CreateStandardHelpers(this SmileDesignModel m, bool isIgnoreEyeDetection)
        {
            // The retracted image is preferred over the smile image as the source for the
            // smile-line import.
            var image = m.RetractedImage is not null ? m.RetractedImage : m.SmileImage;

            // Called before any depth is read below; every projection in this method uses
            // m.HelperDepth.
            m.CalculateDepths();

            // When a photo exists, the landmarks detected in the image are used; otherwise the
            // face-scan landmarks are used. All three locations come from the same source.
            var eyeLeftLocation = m.HasImage() ? m.EyeLeftLocation          : m.EyeLeftLocationFaceScan;
            var eyeRightLocation = m.HasImage() ? m.EyeRightLocation        : m.EyeRightLocationFaceScan;
            var mouthLocation = m.HasImage() ? m.MouthLocation              : m.MouthLocationFaceScan;
            // A zero mouth location counts as missing. The jaw's centre of interest is used in its
            // place, so the eye fallbacks below still have an anchor.
            if (mouthLocation == default(Vec3)) // fallback - use jaw center
            {
                mouthLocation = SmileDesignUtils.GetCenterOfInterest(m.Jaw, m.Scene);
            }

            // Missing or invalid eyes are placed 30 units to either side and 70 units along z from
            // the mouth. Example: a mouth at (0,0,0) gives eyes at (-30,0,70) and (30,0,70), whose
            // midpoint is (0,0,70) before projection.
            if (eyeLeftLocation.isZeroVector || eyeLeftLocation.isNaN_Or_Infinity) { eyeLeftLocation = mouthLocation + new Vec3(-30, 0, 70); }
            if (eyeRightLocation.isZeroVector || eyeRightLocation.isNaN_Or_Infinity) { eyeRightLocation = mouthLocation + new Vec3(30, 0, 70); }

            eyeLeftLocation = m.ProjectVectorToViewDepth(eyeLeftLocation, m.HelperDepth);
            eyeRightLocation = m.ProjectVectorToViewDepth(eyeRightLocation, m.HelperDepth);

            // The midpoint is taken after both eyes are projected to HelperDepth, so it also lies
            // at that depth. It anchors the vertical plane and the plane used to centre the mouth.
            var suggestedMidDentalArchLocation = (eyeLeftLocation + eyeRightLocation) / 2;

            var smileLines = m.GetSmileLines();
            var integratedUsingSmileImageAnalysis = false;

            // The import is attempted only when smile lines exist and there is an image to
            // register them against. Otherwise the standard curve and guide are always created.
            if (smileLines is not null && image is not null)
            {
                try
                {
                    // The angle conversion is applied to the copy returned by CloneDeep, not to
                    // the object GetSmileLines returned.
                    smileLines = smileLines.CloneDeep();
                    smileLines.ConvertAnglesFromDegToRad();
                    SmileDesignPhotoIntegrationUtils.ImportSmileLines(smileLines, m, image);

                    integratedUsingSmileImageAnalysis = true;
                }
                catch (SmileDesignPhotoIntegrationUtils.SmileLinesException)
                {
                    // Only SmileLinesException is caught, and it leads to the standard-helper
                    // fallback. Any other exception from the import leaves the method.
                    integratedUsingSmileImageAnalysis = false;
                    ErrorReporting.AddSessionEvent("SmileCreator.CreateStandardHelpers.SmileLinesException");
                }
            }

            if (!integratedUsingSmileImageAnalysis)
            {
                var normalEyeLeftEyeRight = eyeRightLocation - eyeLeftLocation;
                // A plane through the eye midpoint whose normal runs along the eye line.
                // Projecting the mouth onto it centres the mouth sideways between the eyes.
                // Example: eyes at x = ±30 and a mouth at (5,-60,70) give (0,-60,70).
                var cplane = new CPlane(normalEyeLeftEyeRight.GetNormalized(), suggestedMidDentalArchLocation);
                var suggestedMouthLocation = cplane.projectPoint(mouthLocation);

                // The 4-unit downward shift is skipped when the projection produced NaN or
                // infinity. The x offset is 0, so in practice only the up axis contributes.
                if (!suggestedMouthLocation.isNaN_Or_Infinity)
                {
                    var moveStandardCurvePosition = new Vec3(0, -4, 0);
                    suggestedMouthLocation = suggestedMouthLocation
                        + m.Scene.ViewAxisRight * moveStandardCurvePosition.x
                        + m.Scene.ViewAxisUp * moveStandardCurvePosition.y;
                }                

                (var width, var height) = m.GetSmileDimensions();

                // The curve is placed at the centred mouth at helper depth. It gets the lip-curve
                // width and height from GetSmileDimensions, and the width is passed twice.
                m.Helpers.AddLowerSmileCurve(ProjectVectorToViewDepth(m, suggestedMouthLocation, m.HelperDepth), width, height, width).Editable = true;

                // Uses the first entry of the proportion guide library. The guide is editable and
                // its orientation is unlocked.
                var helper = m.Helpers.AddProportionGuide(ProjectVectorToViewDepth(m, suggestedMouthLocation, m.HelperDepth), ProportionGuideLibrary.Library.FirstOrDefault());
                helper.Editable = true;
                helper.OrientationLocked = false;
            }

            // Anchored at the left eye, with RotationControl set to the right eye.
            var helperPlaneHorizontal = m.Helpers.AddPlaneHorizontal(ProjectVectorToViewDepth(m, eyeLeftLocation, m.HelperDepth));
            helperPlaneHorizontal.Editable = true;
            helperPlaneHorizontal.RotationControl = eyeRightLocation;
            helperPlaneHorizontal.OrientationLocked = false;
            // Hiding keeps the plane in the helper set while removing it from view.
            if (isIgnoreEyeDetection) 
                helperPlaneHorizontal.Visible= false;

            // Placed at the eye midpoint, which already lies at helper depth.
            var helperPlaneVertical = m.Helpers.AddPlaneVertical(suggestedMidDentalArchLocation);
            helperPlaneVertical.OrientationLocked = false;
            helperPlaneVertical.Editable = true;
            if (isIgnoreEyeDetection)
                helperPlaneVertical.Visible = false;
        }

        /// <summary>
        /// Returns the width and height of LipCurve, or of LipCurveFaceScan if LipCurve is null. If
        /// there is no curve, or its dimensions are zero or NaN, it falls back to width 50 with
        /// height +3 for the upper side and -8 for the lower side. Example: a lower curve reporting
        /// (42,-6) returns (42,-6); one reporting (0,0,0) returns (50,-8).
        /// </summary>
        public static Tuple<double, double> GetSmileDimensions(this SmileDesignModel m, bool upper = false)
        {
            var lipCurveHelper = m.Helpers.LipCurve ?? m.Helpers.LipCurveFaceScan;

            if (lipCurveHelper is not null)
            {
                var dimensions = lipCurveHelper.GetDimensions(upper);
                if (dimensions.isZeroVector || dimensions.isNaN_Or_Infinity)
                {
                    if (upper)
                        return Tuple.Create(50d, +3d);
                    else
                        return Tuple.Create(50d, -8d);
                }

                return Tuple.Create(dimensions.x, dimensions.y);
            }

            if (upper)
                return Tuple.Create(50d, + 3d);
            else
                return Tuple.Create(50d, - 8d);
        }

        /// <summary>
        /// Re-projects each image's location to its own depth while keeping its screen position.
        /// The smile image goes to SmileImageDepth, every realistic preview to
        /// RealisticPreviewImageDepth, the retracted image to RetractedImageDepth, and the smile
        /// image's clipped parts just off the retracted depth.
        /// </summary>
        public static void PlaceImages(this SmileDesignModel m)
        {
            if (m.SmileImage is not null)
            {
                m.SmileImage.Location = m.ProjectVectorToViewDepth(m.SmileImage.Location, m.SmileImageDepth);
            }

            foreach (var realisticPreviewImage in m.RealisticPreviewImages)
            {
                realisticPreviewImage.Location = m.ProjectVectorToViewDepth(realisticPreviewImage.Location, m.RealisticPreviewImageDepth);
            }

            if (m.SmileImage?.ClippedParts?.Any() == true)
            {
                foreach (var child in m.SmileImage.ClippedParts)
                {
                    // Clipped parts use RetractedImageDepth minus one, not the depth of their
                    // parent image. Example: a retracted depth of 100 puts them at 99.
                    child.Location = m.ProjectVectorToViewDepth(child.Location, m.RetractedImageDepth - 1);
                }
            }

            if (m.RetractedImage is not null)
            {
                m.RetractedImage.Location = m.ProjectVectorToViewDepth(m.RetractedImage.Location, m.RetractedImageDepth);
            }
        }

        /// <param name="force">Useful when clippedParts are not copied but image edges wish to be retrieved.</param>
        public static Image2DPart ResetImage(this SmileDesignModel m, Image2DPart image, bool force = false)
        {
            // Without force, a null image or one with no clipped parts is returned as it is.
            if (image is null || image.ClippedParts.Count == 0)
            {
                if (!force)
                {
                    return image;
                }
            }

            // Roles are captured before RemovePart because the comparisons must be made against
            // the old part. After the replacement, each role the old part held is applied to the
            // new part.
            var isSmileImage = image == m.SmileImage;
            var isRetractedImage = image == m.RetractedImage;
            var isActivePart = m.ActiveFacePart == image;

            // Image2DManager builds the replacement part. The old part is then removed from the
            // model and the new one added as a face part.
            var newImage = Image2DManager.ResetImage(m.Scene, m.Jaw, image);

            m.RemovePart(image);
            m.AddFacePart(newImage);

            if (isSmileImage) { m.MarkAsSmilePart(newImage); }
            if (isRetractedImage) { m.MarkAsRectractedPart(newImage); }
            if (isActivePart) { m.MarkAsActivePart(newImage); }

            return newImage;
        }

        /// <summary>
        /// Runs only when a smile image with at least one clipped part exists and one of the two
        /// placement settings is on. With the "always" setting it places unconditionally; otherwise
        /// it places only if some clipped part is nearer to the smile image than the configured
        /// minimum. Example: with a minimum of 5, a part at distance 3 triggers placement.
        /// </summary>
        public static void PlaceImagesIfMouthIsTooClose(this SmileDesignModel m)
        {
            if (m.SmileImage is not null)
            {
                if (ApplicationSettings.SmileDesignAlwaysPlaceImagesOnStart || ApplicationSettings.SmileDesignAlwaysPlaceImagesOnStartIfMouthIsTooClose)
                {
                    var clippedParts = m.SmileImage?.ClippedParts;
                    if (clippedParts?.Count > 0)
                    {
                        var minimumDistance = ApplicationSettings.SmileDesignAlwaysPlaceImagesOnStartIfMouthIsTooCloseDistance;
                        if (clippedParts.Any(tp => m.SmileImage.distanceTo(tp.Location) < minimumDistance) || ApplicationSettings.SmileDesignAlwaysPlaceImagesOnStart)
                        {
                            ErrorReporting.AddSessionEvent("SmileDesignPlaceImagesOnStart");
                            m.PlaceImages();
                        }
                    }
                }
            }
        }

        public static bool HasFaceScan(this SmileDesignModel m)
        {
            return m.FaceScan != null;
        }
 
        /// <summary>
        /// Either image is enough. CreateStandardHelpers relies on this to choose image landmarks
        /// over face-scan landmarks.
        /// </summary>
        public static bool HasImage(this SmileDesignModel m)
        {
            return m.SmileImage is not null || m.RetractedImage is not null;
        }

        /// <summary>
        /// Does nothing unless a face scan exists and its mouth part is visible. Enabling sets the
        /// mouth part's render depth offset to -8 world units and turns on backface culling for the
        /// face scan; disabling sets the offset back to 0 and turns culling off.
        /// </summary>
        public static void EnableTeethRenderingInFrontOfMouthPart(this SmileDesignModel m, bool enable)
        {
            if (m.MouthPartFaceScan?.Visible == true && m.HasFaceScan())
            {
                if (enable)
                {
                    m.MouthPartFaceScan.RenderDepthOffsetInWorldUnits = -8;
                    m.FaceScan.TriangleBackfaceCulling = true;
                }
                else
                {
                    m.MouthPartFaceScan.RenderDepthOffsetInWorldUnits = 0;
                    m.FaceScan.TriangleBackfaceCulling = false;
                }
            }
        }

        /// <summary>
        /// Checks if segmentation data is available. If not, ask the user if they wish to start it.
        /// </summary>
        /// <param name="m">this</param>
        /// <returns>isSegmentationAvailable /\ startedSegmentationProcessor</returns>
        public static async Task<(bool isSegmentationAvailable, bool startedSegmentationProcessor)> IsSegmentationAvailableCheckWithDialog(this SmileDesignModel m, SegmentationMode mode, bool forceCheck = false)
        {
#nullable disable
            // Logs a session event in both modes, each prefixed with the method's name. SmileVid
            // usage also goes to SmileVidStatisticsUtil, and every other mode goes to the
            // application statistics log.
            void statisticsLogUsage(string v)
            {
                if (mode == SegmentationMode.SmileVid)
                {
                    ErrorReporting.AddSessionEvent("SmileDesignUtils.IsSegmentationAvailableCheck." + v);
                    DentalData.SmileDesign.Helpers.SmileVidStatisticsUtil.StatisticLogsUsage("SmileDesignUtils.IsSegmentationAvailableCheck." + v);
                }
                else
                {
                    ErrorReporting.AddSessionEvent("SmileDesignUtils.IsSegmentationAvailableCheck." + v);
                    SolverenAppInfo.StatisticsLogUsage("SmileDesignUtils.IsSegmentationAvailableCheck." + v);
                }
            }
#nullable restore

            // Segmentation counts as available only when both the molar and the vertical
            // segmentation are present. The missing tooth lists are used further down, in the
            // sanity check.
            SmileDesignUtils.CheckSegmentationAvailable(m.Jaw, out var jawSegmentationMolarsAvailable, out var jawSegmentationVerticalAvailable, out var missingMolarToothNumbers, out var missingToothNumbers);
            var segmentationAvailable = jawSegmentationMolarsAvailable && jawSegmentationVerticalAvailable;
            var startedSegmentationProcessor = false;

            if (!segmentationAvailable)
            {
                // A stored decline skips the dialog and returns (false, false), unless forceCheck
                // asks for the prompt anyway.
                if (!forceCheck && m.IsSegmentationDeclined())
                {
                    statisticsLogUsage("DeclinedDontAskAgain");
                    return (segmentationAvailable, false);
                }

                var body = SmileDesignUtils.GenerateUnavailableSegmentationDescription(jawSegmentationMolarsAvailable, jawSegmentationVerticalAvailable);
#nullable disable
                // An undefined mode throws here, before any dialog is built or shown.
                var title = mode switch
                {
                    SegmentationMode.SmilePhoto => ConfigBase.Translation["SmileDesign.RealisticImageGenerationNotPossible"],
                    SegmentationMode.SmileVid => ConfigBase.Translation["SmileVid.Preparation.MissingSegmentation.PopUp.Title"],
                    _ => throw new System.ComponentModel.InvalidEnumArgumentException(nameof(mode), (int)mode, typeof(SegmentationMode))
                };
#nullable restore

#nullable disable
                // Both lists have two entries. Index 0 starts segmentation and index 1 continues
                // without it or cancels. The empty default list can only be reached with a mode
                // the title switch above has already rejected.
                var datas = mode switch
                {
                    SegmentationMode.SmilePhoto => new List<MultiMessageBoxItemData>()
                        {
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.JawSegmentationMissing.JawScanSegmentation"],
                                                        ConfigBase.Translation["SmileDesign.JawSegmentationMissing.JawScanSegmentation.Description"],
                                                        ConfigBase.Icon["DentalProcessors.SmileDesignMultiToothSegmentationProcessor.MenuEntry"]),
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.JawSegmentationMissingRealisticRendering.ContinueWithout"],
                                                        ConfigBase.Translation["SmileDesign.JawSegmentationMissingRealisticRendering.ContinueWithout.Description"],
                                                        ConfigBase.Icon["Cancel.Icon"])
                        },
                    SegmentationMode.SmileVid => new List<MultiMessageBoxItemData>()
                        {
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileVid.Preparation.Segmentation.StartSegmentation.Title"],
                                                        ConfigBase.Translation["SmileVid.Preparation.Segmentation.StartSegmentation.Description"],
                                                        ConfigBase.Icon["DentalProcessors.SmileDesignMultiToothSegmentationProcessor.MenuEntry"]),
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileVid.Preparation.Segmentation.Cancel.Title"],
                                                        ConfigBase.Translation["SmileVid.Preparation.Segmentation.Cancel.Description"],
                                                        ConfigBase.Icon["Cancel.Icon"])
                        },
                    _ => new List<MultiMessageBoxItemData>()
                        {
                        }
                };
#nullable restore

                statisticsLogUsage("AskUser");
                // Only index 1 stores the decline. Any other return value from the dialog starts
                // the segmentation processor.
                if (MultiMessageBox.Show(title, body, datas) == 1)
                {
                    statisticsLogUsage("AskUserDeclinedAndDontAskAgain");
                    m.SetSegmentationDeclined(true);
                }
                else
                {
                    statisticsLogUsage("AskUserStartingSegmentation");
                    startedSegmentationProcessor = true;
                    // Awaited, so the method returns only after StartSegmentationProcessor has
                    // completed its task. The flag is true for SmilePhoto and false for SmileVid.
                    await SmileDesignUtils.StartSegmentationProcessor(m, m.MainWindow, m.Jaw, (mode == SegmentationMode.SmilePhoto) ? true : false);
                }
            }
            else // if data is available, check if there is any potential issue and provide sanity check 
            {
                // Segmentation is present here. The warning about missing teeth is offered only
                // before the first realistic preview exists.
                if (m.RealisticPreviewImages.Count == 0) // provide sanity check before smile render generation
                {
                    // Incomplete segmentation, whether of molars or of other teeth, triggers the
                    // warning. A stored decline still suppresses it unless forceCheck is set.
                    if (missingMolarToothNumbers.Any() || missingToothNumbers.Any())
                    {
                        if (!forceCheck && m.IsSegmentationDeclined())
                        {
                            statisticsLogUsage("DeclinedDontAskAgainDueToIssues");
                            return (segmentationAvailable, false);
                        }

                        string body, title;

                        // Missing molars take priority for the message. The general "possibly
                        // incomplete" text appears only when every molar is present.
                        if (missingMolarToothNumbers.Any())
                        {
                            body = SmileDesignUtils.GenerateMissingMolarSegmentationDescription(missingMolarToothNumbers);
                            title = ConfigBase.Translation["SmileDesign.JawSegmentationMolarMissing"];
                        }
                        else
                        {
                            body = ConfigBase.Translation.StringFormat("SmileDesign.JawSegmentationPossiblyIncomplete.Description", ToothList.ToothNumbersForDisplay(missingToothNumbers, true));
                            title = ConfigBase.Translation["SmileDesign.JawSegmentationPossiblyIncomplete"];
                        }

#nullable disable
                        if (mode == SegmentationMode.SmileVid)
                        {
                            // SmileVid adds its own prefix to whichever title was chosen above.
                            title = ConfigBase.Translation["SmileVid.Preparation.Segmentation.PopUp.Title"] + title;
                        }

                        // Three entries here: index 0 ignores the issue and proceeds, index 1
                        // starts segmentation, and index 2 continues without it or cancels.
                        var datas = mode switch
                        {
                            SegmentationMode.SmilePhoto => new List<MultiMessageBoxItemData>()
                            {
                                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.JawSegmentationMissingRealisticRendering.IgnoreAndProceed"],
                                                            ConfigBase.Translation["SmileDesign.JawSegmentationMissingRealisticRendering.IgnoreAndProceed.Description"],
                                                            ConfigBase.Icon["SmileDesign"]),
                                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.JawSegmentationMissing.JawScanSegmentation"],
                                                            ConfigBase.Translation["SmileDesign.JawSegmentationMissing.JawScanSegmentation.Description"],
                                                            ConfigBase.Icon["DentalProcessors.SmileDesignMultiToothSegmentationProcessor.MenuEntry"]),
                                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.JawSegmentationMissingRealisticRendering.ContinueWithout"],
                                                            ConfigBase.Translation["SmileDesign.JawSegmentationMissingRealisticRendering.ContinueWithout.Description"],
                                                            ConfigBase.Icon["Cancel.Icon"])
                            },
                            SegmentationMode.SmileVid => new List<MultiMessageBoxItemData>()
                        {
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileVid.Preparation.Segmentation.IgnoreAndProceed.Title"],
                                                        ConfigBase.Translation["SmileVid.Preparation.Segmentation.IgnoreAndProceed.Description"],
                                                        ConfigBase.Icon["SmileDesign"]),
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileVid.Preparation.Segmentation.StartSegmentation.Title"],
                                                        ConfigBase.Translation["SmileVid.Preparation.Segmentation.StartSegmentation.Description"],
                                                        ConfigBase.Icon["DentalProcessors.SmileDesignMultiToothSegmentationProcessor.MenuEntry"]),
                            new MultiMessageBoxItemData(ConfigBase.Translation["SmileVid.Preparation.Segmentation.Cancel.Title"],
                                                        ConfigBase.Translation["SmileVid.Preparation.Segmentation.Cancel.Description"],
                                                        ConfigBase.Icon["Cancel.Icon"])
                        },
                            _ => new List<MultiMessageBoxItemData>()
                            {
                            }
                        };
#nullable restore

                        statisticsLogUsage("AskUserDueToIssues");
                        var result = MultiMessageBox.Show(title, body, datas, MessageBoxImage.Warning);
                        // Index 0 stores the decline so later checks skip the dialog, and
                        // segmentationAvailable stays true. Index 2 reports segmentation as
                        // unavailable for this call only, without storing anything.
                        if (result == 0)
                        {
                            statisticsLogUsage("AskUserDueToIssuesDeclinedAndDontAskAgain");
                            m.SetSegmentationDeclined(true);
                        }
                        if (result == 1)
                        {
                            startedSegmentationProcessor = true;
                            statisticsLogUsage("AskUserDueToIssuesStartingSegmentation");
                            await SmileDesignUtils.StartSegmentationProcessor(m, m.MainWindow, m.Jaw, (mode == SegmentationMode.SmilePhoto) ? true : false);
                        }
                        else if (result == 2)
                        {
                            statisticsLogUsage("AskUserDueToIssuesDeclined");
                            segmentationAvailable = false;
                        }
                    }
                }
            }

            // The tuple is (segmentation available, segmentation processor started). When the
            // processor was started, the first value still reflects the state before it ran.
            return (segmentationAvailable, startedSegmentationProcessor);
        }

        /// <summary>
        /// The flag is read from the first part that exists, in the order SmileImage,
        /// RetractedImage, FaceScan, chosen at call time. A flag written while only the retracted
        /// image existed is not seen once a smile image is present. With no such part the answer is
        /// false.
        /// </summary>
        public static bool IsSegmentationDeclined(this SmileDesignModel m)
        {
            var facePart = m.SmileImage ?? m.RetractedImage as ToothPart ?? m.FaceScan as ToothPart;
            if (facePart == null) return false;

            return facePart.GetMeshData_Int(DataKeySegmentationDeclined) == 1;
        }

        /// <summary>
        /// Uses the same part order as IsSegmentationDeclined. With no part the call does nothing,
        /// so the decline is not remembered.
        /// </summary>
        public static void SetSegmentationDeclined(this SmileDesignModel m, bool declined)
        {
            var facePart = m.SmileImage ?? m.RetractedImage as ToothPart ?? m.FaceScan as ToothPart;
            if (facePart == null) return;

            facePart.SetMeshData_Int(DataKeySegmentationDeclined, declined ? 1 : 0);
        }

        /// <summary>
        /// Returns true only when the first entry ("Yes") is chosen.
        /// </summary>
        public static bool CheckWishToGenerateRealisticPreviewImageWithDialog(this SmileDesignModel m)
        {
            var datas = new List<MultiMessageBoxItemData>()
            {
                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.StartNew.Yes"],
                                            ConfigBase.Translation["SmileDesign.RealisticImageGeneration.StartNew.Yes.Description"],
                                            ConfigBase.Icon["Ok.Icon"]),
                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.StartNew.No"],
                                            ConfigBase.Translation["SmileDesign.RealisticImageGeneration.StartNew.No.Description"],
                                            ConfigBase.Icon["Cancel.Icon"])
            };

            return MultiMessageBox.Show(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.StartNew"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration.StartNew.Description"], datas) == 0;
        }

        /// <summary>
        /// Waits for the picture check behind an hourglass. If the check returns one or more
        /// issues, it shows a warning: a single issue appears as plain text, several issues as "- "
        /// lines ending in "\n". The issue codes are then logged joined by commas, for example
        /// "A,B". A null or empty result shows nothing.
        /// </summary>
        public static async Task AwaitCheckPictureTaskAndSpawnNotification(this SmileDesignModel m, Image2DPart image, ServiceRequestReason serviceRequestReason)
        {
#nullable disable
            SolverenAppInfo.StatisticsLogUsage("SmileCreator.CheckPictureQuery");
            ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.CheckPictureQuery", false, null, null, null, serviceRequestReason?.ToSessionEventString());
            var issues = await m.SmilePhotoService.AwaitCheckPictureTaskWithHourGlass(image, false, true, serviceRequestReason);

            if (issues?.Count > 0)
            {
                var title = issues.Count == 1 ? ConfigBase.Translation["SmileDesign.CheckPicture.IssueFound"]
                                              : ConfigBase.Translation["SmileDesign.CheckPicture.IssuesFound"];
                var text = "";

                if (issues.Count == 1)
                {
                    text += issues[0].Translate();
                }
                else
                {
                    foreach (var issue in issues)
                    {
                        text += "- " + issue.Translate() + "\n";
                    }
                }

                SmileDesignUtils.ShowNotification(text, title, MessageBoxImage.Warning);

                var issueCodes = string.Join(",", issues.Select(issue => { return issue.IssueCode.ToString(); }));
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.AwaitCheckPictureTaskAndSpawnNotification.IssuesFound(Issues={issueCodes})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
            }
#nullable restore
        }

        /// <summary>
        /// A null hash list is replaced by nulls, one per key. Otherwise hashes are paired with
        /// keys by index, so a shorter list throws. Each result is (key, hash, matches). The return
        /// value is true when every entry matches, including when there are no keys.
        /// </summary>
        public static bool IsImageRealisticPreviewHashMatching(this SmileDesignModel m, List<string> realisticPreviewKeys, List<string> realisticPreviewHashes, out List<(string, string, bool)> results)
        {
            realisticPreviewHashes ??= realisticPreviewKeys.Select(key => (string)null).ToList();

            results = realisticPreviewKeys.Select((key, i) =>
                (key, realisticPreviewHashes[i], 
                 m.SmilePhotoService.IsImageRealisticPreviewHashMatching(m.GetRealisticPreviewImage(key), key, realisticPreviewHashes[i]))
            ).ToList();

            return results.All(result => result.Item3);   
        }

        /// <summary>
        /// Returns true only when the stored previews fail the hash check and the user chooses to
        /// generate a new image. There is nothing to check when no previews exist, and a full match
        /// leaves result at -1; both return false.
        /// </summary>
        public static bool RealisticPreviewImageErrorCheck(this SmileDesignModel m, List<string> realisticPreviewKeys, List<string> realisticPreviewHashes, ServiceRequestReason serviceRequestReason)
        {
            if (m.RealisticPreviewImages.Count == 0)
            {
                return false;
            }

            var result = -1;

            var isHashMatching = IsImageRealisticPreviewHashMatching(m, realisticPreviewKeys, realisticPreviewHashes, out var results);

            if (isHashMatching)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.RealisticPreviewImageErrorCheck.ImageHashMatching.Succeeded", false, null, null, null, serviceRequestReason?.ToSessionEventString());
            }
            else
            {
                // Only the first mismatching key and hash are written to the session log.
                var (key, hash, isSucces) = results.FirstOrDefault(result => !result.Item3, ("", "", true));
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.RealisticPreviewImageErrorCheck.ImageHashMatching.Failed(Key={key},Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
            }

            if (!isHashMatching)
            {
#nullable disable
                var datas = new List<MultiMessageBoxItemData>()
                {
                    new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.GenerateNewImage"],
                                                ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.GenerateNewImage.Description"],
                                                ConfigBase.Icon["Ok.Icon"]),
                    new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.KeepImage"],
                                                ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.KeepImage.Description"],
                                                ConfigBase.Icon["Cancel.Icon"]),
                    new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.DeleteImage"],
                                                ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.DeleteImage.Description"],
                                                ConfigBase.Icon["Trashcan"])
                };
#nullable restore

                // When the dental service is unavailable, the "generate" entry is removed. Adding
                // one to the result maps the shown indices back to 0 generate, 1 keep, 2 delete.
                // Example: choosing "delete", shown at index 1, becomes 2.
                if (m.SmilePhotoService.DentalServiceAvailable == false)
                {
                    datas.RemoveAt(0);
                }

                result = MultiMessageBox.Show(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.Description"], datas);

                if (m.SmilePhotoService.DentalServiceAvailable == false)
                {
                    result++;
                }

                if (result == 0)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.RealisticPreviewImageErrorCheck.ImageHashMatching.TryAgain", null, null, serviceRequestReason?.ToSessionEventString());
                }
                else if (result == 1)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.RealisticPreviewImageErrorCheck.ImageHashMatching.KeepImage", null, null, serviceRequestReason?.ToSessionEventString());
                }
                else if (result == 2)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.RealisticPreviewImageErrorCheck.ImageHashMatching.Disposed", null, null, serviceRequestReason?.ToSessionEventString());
                    // A copy is enumerated, so changes that UnmarkRealisticPreviewPart makes to
                    // RealisticPreviewImages do not affect the loop. Each preview is unmarked
                    // before it is disposed.
                    foreach (var realisticPreviewImage in new List<Image2DPart>(m.RealisticPreviewImages))
                    {
                        m.UnmarkRealisticPreviewPart(realisticPreviewImage);
                        realisticPreviewImage.Dispose();
                    }
                }
            }

            return result == 0;
        }

        /// <summary>
        /// Returns true when there is nothing to check or every hash matches. After a mismatch it
        /// offers keep (0) or delete (1) and returns false either way; only the delete choice
        /// removes the previews.
        /// </summary>
        public static bool RealisticPreviewImageInSyncErrorCheck(this SmileDesignModel m, List<string> realisticPreviewKeys, List<string> realisticPreviewHashes)
        {
            if (m.RealisticPreviewImages.Count == 0)
            {
                return true;
            }

            var result = IsImageRealisticPreviewHashMatching(m, realisticPreviewKeys, realisticPreviewHashes, out var results);

            if (result)
            {
                return true;
            }

            var (key, hash, isSucces) = results.FirstOrDefault(result => !result.Item3, ("", "", true));
            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.RealisticPreviewImageInSyncErrorCheck.ImageHashMatching.Failed(Key={key},Hash={hash})", false);

            var datas = new List<MultiMessageBoxItemData>()
            {
                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.KeepImage"],
                                            ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.KeepImage.Description"],
                                            ConfigBase.Icon["Cancel.Icon"]),
                new MultiMessageBoxItemData(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.DeleteImage"],
                                            ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.DeleteImage.Description"],
                                            ConfigBase.Icon["Trashcan"])
            };

            // The same variable now holds whether the user chose delete, entry 1.
            result = MultiMessageBox.Show(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration.CurrentRealisticImageIsWrong.Description"], datas) == 1;

            if (result)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.RealisticPreviewImageInSyncErrorCheck.ImageHashMatching.FailedAndDisposed(Key={key},Hash={hash})", false);
                foreach (var realisticPreviewImage in new List<Image2DPart>(m.RealisticPreviewImages))
                {
                    m.UnmarkRealisticPreviewPart(realisticPreviewImage);
                    realisticPreviewImage.Dispose();
                }
            }
            else
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.RealisticPreviewImageInSyncErrorCheck.ImageHashMatching.FailedButKept(Key={key},Hash={hash})", false);
            }

            return false;
        }

        /// <summary>
        /// A null monitoring instance counts the same as an unreachable backend. In that case a
        /// connectivity check is started without waiting, an error notification is shown, and the
        /// method returns false.
        /// </summary>
        public static bool CheckGenerateRealisticPreviewImageServiceAvailable(this SmileDesignModel m, ServiceRequestReason serviceRequestReason)
        {
            // reset dentalServiceAvailable if SmilePhoto was not available before due to connectivity issues during startup
            m.SmilePhotoService.DentalServiceAvailableResetDueToRestart();

            if (DentalServiceFactory.MonitoringServiceInstance?.IsBackendReachable != true)
            {
                DentalServices.DentalServiceFactory.ForceConnectivityCheckAsyncFireAndForget(null);
                var title = ConfigBase.Translation["SmileDesignSmilePhotoService.CloudNotAvailable.Title"];
                var text = ConfigBase.Translation["SmileDesignSmilePhotoService.CloudNotAvailable"];

                ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.GenerateRealisticPreviewImage.CancelledDueToNoBackendReachable", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                SmileDesignUtils.ShowNotification(text, title, MessageBoxImage.Error, MessageType.Notification, new DentalServiceNotAvailableException("BackendIsNotReachable"));

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one flag per key, pairing each key with the hash at the same index, so the hash
        /// list must be at least as long as the key list.
        /// </summary>
        public static List<bool> IsRealisticPreviewCalculationFailed(this SmileDesignModel m, ToothPart part, List<string> realisticPreviewKeys, List<string> realisticPreviewHashes)
        {
            return realisticPreviewKeys.Select((key, i) =>
                 m.SmilePhotoService.IsRealisticPreviewCalculationFailed(part, key, realisticPreviewHashes[i])).ToList();
        }

        /// <summary>
        /// Debug helper: writes the id and a header line to the console. It then asks the service
        /// for hash strings over all current preview keys, passing true as the last argument.
        /// </summary>
        public static void WriteHashesToConsole(this SmileDesignModel m, string id)
        {
            List<string> realisticPreviewKeys = m.GetAllRealisticPreviewKeys();
            // Debug information
            Console.WriteLine(id + ": HASHES = ");
            m.SmilePhotoService.GenerateHashStrs(false, "WriteHashesToConsole", realisticPreviewKeys, true);
        }

        /// <summary>
        /// The debug tool's form: the realistic previews of the photo for the keys, stored in the scene when save is set.
        /// The derivative extensions, visibility, smile line, camera mode and free moving mode choices have no counterpart
        /// here; the hashes are generated from the keys.
        /// </summary>
        public static Task<List<(Image2DPart image, bool priorImage)>> GenerateRealisticPreviewImages(this SmileDesignModel m, Image2DPart beforeImagePart, string beforeImagePartDescriptor, List<string> imageDerivativeExtensions, List<string> realisticPreviewKeys, MessageType messageType, bool save, bool ignoreVisibility, bool smileLines, bool perspectiveMode, bool imageViewerMode, object freeMovingModes, CancellationTokenSource cts = null, System.Progress<string> progress = null)
        {
            // Forwards null hashes, so they are computed from the keys, and null for
            // isHideLowerJaw, so it is taken from existing previews. The save flag becomes
            // updateSceneImage. The start notification, hourglass and transparency mask are off,
            // and no service request reason is passed.
            return m.GenerateRealisticPreviewImages(beforeImagePart, beforeImagePartDescriptor, null, realisticPreviewKeys, messageType, false, false, null, save, false, null, cts, progress);
        }

        /// <summary>
        /// Returns one (image, failed) pair per key, in key order. An unreachable backend marks
        /// every key as failed. A missing photo, missing integration data or a fallback
        /// registration return only the previews whose hashes already match, with failed set to
        /// false.
        /// </summary>
        public static async Task<List<(Image2DPart, bool)>> GenerateRealisticPreviewImages(this SmileDesignModel m, Image2DPart beforeImagePart, string beforeImagePartDescriptor, List<string> realisticPreviewHashes, List<string> realisticPreviewKeys, MessageType messageType, bool notificationOnStart, bool withHourGlass, bool? isHideLowerJaw, bool updateSceneImage, bool setTransparencyMask, ServiceRequestReason serviceRequestReason, CancellationTokenSource cts = null, System.Progress<string> progress = null)
        {
            if (!m.CheckGenerateRealisticPreviewImageServiceAvailable(serviceRequestReason))
            {
                return realisticPreviewKeys.Select(k => ((Image2DPart)null, true)).ToList();
            }

            // When the caller leaves it open, the lower jaw is hidden if any existing preview for
            // these keys was stored with the hide flag set to 1.
            if (isHideLowerJaw == null)
            {
                isHideLowerJaw = realisticPreviewKeys.Any(key =>
                {
                    var previewImage = m.GetRealisticPreviewImage(key);
                    if (previewImage is not null)
                    {
                        return previewImage.GetMeshData_Int("SmileDesign.IsHideLowerJaw") == 1;
                    }
                    return false;
                });
            }


            // Hashes are regenerated whenever none are given or their count does not match the key
            // list, which keeps the per-index pairing below valid.
            if (realisticPreviewHashes == null || realisticPreviewHashes.Count != realisticPreviewKeys.Count)
            {
                realisticPreviewHashes = m.SmilePhotoService.GenerateHashStrs(isHideLowerJaw.Value, "GenerateRealisticPreviewImageStart", realisticPreviewKeys, false);
            }

            // now iterate over all part checks if we for every key if we have a realistic preview view with a hash matching the current hash 
            var results = realisticPreviewKeys.Select(k => ((Image2DPart)null, false)).ToList();
            // The photo to render defaults to the smile image, then the retracted image. Without
            // any of them, every key is returned as (null, false).
            var part = beforeImagePart ?? m.SmileImage ?? m.RetractedImage;

            if (part is null)
            {
                return results;
            }

            // Check if a realistic preview image is already present and contains the correct hash value. 
            for (int i = 0; i < realisticPreviewKeys.Count; ++i)
            {
                // Pre-fills results with up-to-date previews, so the early returns below still
                // hand back images that needed no work.
                var prevImage = m.GetRealisticPreviewImage(realisticPreviewKeys[i]);
                if (prevImage is not null && m.SmilePhotoService.IsImageRealisticPreviewHashMatching(prevImage, realisticPreviewKeys[i], realisticPreviewHashes[i]))
                {
                    results[i] = (prevImage, false);
                }
            }

            //generates a JPEG to be send to the server (creates the RGB part only)
            var descriptor = !string.IsNullOrWhiteSpace(beforeImagePartDescriptor) ? beforeImagePartDescriptor : m.GetImageDescriptorString(part);
            // Integration data is built once and shared by every key. The first hash, or an empty
            // string when there is none, only appears in the log text.
            var (pid, isFallbackUsed) = await GeneratePhotoIntegrationData(m, part, descriptor, realisticPreviewHashes.Count > 0 ? realisticPreviewHashes[0] : "", messageType, withHourGlass, isHideLowerJaw, serviceRequestReason, cts, progress);

            // Without integration data no key can be rendered. The user is notified and the
            // pre-filled results are returned.
            if (pid == null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError($"SmileCreator.GenerateRealisticPreviewImage.FailedDueToMissingPid(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw})", null, null, serviceRequestReason?.ToSessionEventString());
                SmileDesignUtils.ShowNotification(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.NotPossible"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration"], MessageBoxImage.Error, messageType);
                return results;
            }

            // show warning if image registration was not possible
            if (isFallbackUsed && updateSceneImage)
            {
                // If the registration fell back while the result would replace the scene image,
                // the user is warned and no images are generated.
                SmileDesignUtils.ShowNotification(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.WrongPerspectiveDueToFailedImageJawScanRegistration"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration"], MessageBoxImage.Warning, messageType);
                return results;
            }

            // now create tasks and create the image in the case we do not have a realistic preview
            var tasks = realisticPreviewKeys.Select((key, i) =>
            {
                // Each key either reuses its matching preview at once or starts its own
                // generation. Progress is reported only through the first key's task.
                var prevImage = m.GetRealisticPreviewImage(key);

                if (prevImage != null && m.SmilePhotoService.IsImageRealisticPreviewHashMatching(prevImage, key, realisticPreviewHashes[i]))
                {
                    return Task.FromResult((prevImage, false));
                }
                else
                {
                    // return the requested state
                    return m.GenerateRealisticPreviewImage(part, descriptor, pid, realisticPreviewHashes[i], key, messageType, notificationOnStart, withHourGlass, (bool)isHideLowerJaw, updateSceneImage, setTransparencyMask, ImageSelection.Unspecified, serviceRequestReason, cts, i == 0 ? progress : null);
                }
            }).ToList();

            try
            {
                // Awaiting WhenAll rethrows only the first failure. If that is a
                // SmileDesignException it is absorbed and handled per task below. Any other
                // exception, including cancellation, leaves the method.
                await Task.WhenAll(tasks);
            }
            catch (SmileDesignException)
            {
                //ignore here as we can handle it in the error cases 


            }
            catch (Exception)
            {
                throw;
            }

            var exceptions = new List<Exception>();
            // Results are rebuilt from the tasks in key order. A faulted task becomes (null, true)
            // and its exception is collected for the message below.
            results = new List<(Image2DPart, bool)>();

            foreach (var task in tasks)
            {
                if (task.IsFaulted)
                {
                    results.Add((null, true));
                    if (task.Exception != null)
                    {
                        exceptions.Add(task.Exception);
                    }
                }
                else
                {
                    // The task has already finished, so this await only unwraps its value.
                    results.Add(await task);
                }
            }

            // Duplicate messages are collapsed. More than one distinct message is shown as a "- "
            // list under a heading; exactly one is shown on its own.
            var exceptionMessages = exceptions.Select(ex => ex.Message).Distinct().ToList();

            if (exceptionMessages.Count > 1)
            {
                var text = ConfigBase.Translation["SmileDesign.FollowingProblemsOccurred"] + "\n";
                foreach (var msg in exceptionMessages)
                {
                    text += "- " + msg;
                }
                SmileDesignUtils.ShowNotification(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.NotPossible"], text, MessageBoxImage.Error, messageType, serviceRequestReason: serviceRequestReason);
            }
            else if (exceptionMessages.Count > 0)
            {
                SmileDesignUtils.ShowNotification(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.NotPossible"], exceptionMessages.FirstOrDefault(), MessageBoxImage.Error, messageType, serviceRequestReason: serviceRequestReason);
            }

            return results;
        }

        /// <param name="serviceRequestReason">Will be used to create an exetended serviceRequestReason with the hash and ImageDescriptor.</param>
        public static async Task<(PhotoIntegrationData, bool)> GeneratePhotoIntegrationData(this SmileDesignModel m, Image2DPart image, string imageDescriptor, string hash, MessageType messageType, bool withHourGlass, bool? isHideLowerJaw, ServiceRequestReason serviceRequestReason, CancellationTokenSource cts = null, System.Progress<string> progress = null)
        {
            PhotoIntegrationData pid = null;

            // True when the image is neither the smile image nor the retracted image, meaning some
            // other image. For such images only the service path is tried and no lip points are
            // merged.
            bool hasFallbackData = image != m.RetractedImage /*can rely on OR cond but be explicit*/ && image != m.SmileImage;

            if (m.RetractedImage is not null && m.SmileImage is not null || hasFallbackData)
            {
                pid = await m.SmilePhotoService.AwaitPhotoIntegrationTaskWithHourGlass(image, false, withHourGlass, serviceRequestReason);
                // The token is checked after every await in this block, so a cancellation stops
                // the method before the next service call.
                cts?.Token.ThrowIfCancellationRequested();

                // For the smile or retracted image, an empty service result falls back to the
                // stored automatic data. Data with a FarClip of 0 is discarded.
                if (pid == null && !hasFallbackData)
                {
                    pid = m.GetAutomaticPhotoIntegrationData();
                    if (pid is not null && pid.FarClip == 0) // Fallback no longer obsolete: we don't always apply the perspective
                    {
                        pid = null;
                    }
                }

                // Any data found so far triggers a new integration task whose result replaces pid
                // and is stored back as the automatic data. The next call therefore starts from
                // the refreshed values.
                if (pid is not null) // calculate in the background if we have useful fallback data
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.StartingPhotoIntegrationTask(ImageDescriptor={imageDescriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                    await m.SmilePhotoService.SpawnPhotoIntegrationTask(image, true, false, false, serviceRequestReason, cts, progress);
                    cts?.Token.ThrowIfCancellationRequested();
                    pid = await m.SmilePhotoService.AwaitPhotoIntegrationTaskWithHourGlass(image, false, withHourGlass, serviceRequestReason, MessageType.Notification);
                    cts?.Token.ThrowIfCancellationRequested();
                    ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.FinishedPhotoIntegrationTask(ImageDescriptor={imageDescriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                    m.StoreAutomaticPhotoIntegrationData(pid);
                }

                // Lip spline points from the local integration replace the service's points, but
                // only when at least one point exists.
                if (pid is not null && !hasFallbackData)
                {
                    var photoIntegrationFaceScan = SmileDesignPhotoIntegrationUtils.GeneratePhotoIntegration(m, m.Scene, image);
                    if (photoIntegrationFaceScan is not null && 
                        photoIntegrationFaceScan.LipSplinePoints is not null &&
                        photoIntegrationFaceScan.LipSplinePoints.Count > 0)
                    {
                        pid.LipSplinePoints = photoIntegrationFaceScan.LipSplinePoints;
                    }
                }
            }

            var isFallbackUsed = false;

            if (pid == null)
            {
                // The local integration needs a lip curve with at least three control points.
                // Without one the user is told and (null, true) is returned.
                if (m.Helpers is null || m.Helpers.LipCurve is null || m.Helpers.LipCurve.GetControlPoints() is null || m.Helpers.LipCurve.GetControlPoints().Count < 3)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError($"SmileCreator.GenerateRealisticPreviewImage.FailedDueToMissingLipline(ImageDescriptor={imageDescriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", null, null, serviceRequestReason?.ToSessionEventString());
                    SmileDesignUtils.ShowNotification(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.MissingLipLine"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration"], MessageBoxImage.Error, messageType);
                    return (null, true);
                }

                // Example: with only a smile image, the service block above is skipped entirely.
                // Local data is used here but the flag stays false, so the caller issues no
                // warning.
                if (m.RetractedImage is not null && m.SmileImage is not null)
                {
                    isFallbackUsed = true; // ignored in case of hasFallbackData
                }

                // generates the RGB and the D part: therefore we need the scene and therefore need to be on the FaceScan
                if (m.FaceScan != null)
                {
                    // With a face scan, the scene view is switched to DefaultViewMatrix while
                    // drawing is suppressed, so the integration is computed from the default view.
                    // The previous view matrix is set back afterwards.
                    using (var imageSuppressDrawLock = m.Scene.GetSuppressDrawLock())
                    {
                        var currentSceneViewMatrix = m.Scene.ViewMatrix;
                        m.Scene.ViewMatrix = m.DefaultViewMatrix;
                        pid = SmileDesignPhotoIntegrationUtils.GeneratePhotoIntegration(m, m.Scene, image);
                        m.Scene.ViewMatrix = currentSceneViewMatrix;
                    }
                }
                else
                {
                    // Without a face scan, the integration uses the scene's current view matrix
                    // unchanged.
                    pid = SmileDesignPhotoIntegrationUtils.GeneratePhotoIntegration(m, m.Scene, image);
                }
            }

            return (pid, isFallbackUsed);
        }

        /// <param name="force">No hash matching check needed (but updateSceneImage=false will need it and thus returns null in this case).</param>
        public static async Task<(Image2DPart, bool)> GenerateRealisticPreviewImage(this SmileDesignModel m, Image2DPart beforeImage, string beforeImageDescriptor,
            PhotoIntegrationData pid, string hash, string key, MessageType messageType,
            bool notificationOnStart, bool withHourGlass, bool isHideLowerJaw, bool updateSceneImage, bool setTransparencyMask,
            ImageSelection imageSelection,
            ServiceRequestReason serviceRequestReason,
            CancellationTokenSource cts = null, System.Progress<string> progress = null
            )
        {
            // Returns (image, failed). A missing scene or missing photo returns (null, false)
            // without any request.
            if (m.Scene is null) { return (null, false); }

            var part = beforeImage ?? m.SmileImage ?? m.RetractedImage;
            if (part is null) { return (null, false); }

            var descriptor = !string.IsNullOrWhiteSpace(beforeImageDescriptor) ? beforeImageDescriptor : m.GetImageDescriptorString(part);

            // A preview for this key whose hash still matches is returned as it is, with failed
            // set to false.
            var existingImage = m.GetRealisticPreviewImage(key); // hasRealisticPreview check based on key suffices: hash matching already done 
            if (existingImage != null && m.SmilePhotoService.IsImageRealisticPreviewHashMatching(existingImage, key, hash))
            {
                return (existingImage, false);
            }

            // reset treatment plan options shall the defaults for rendering realistic images not be applicable 
            var tpt = m.GetTreatmentPlanOptionAccordingToRealisticPreviewKey(key);

            // A default reason is created when none is given. It is then extended with the image
            // descriptor, the hash and the ortho-plan setting of the jaw's treatment plan options.
            serviceRequestReason ??= new ServiceRequestReason("SmileDesignSmilePhotoService.GenerateRealisticPreviewImage");
            serviceRequestReason = SmileDesignSmilePhotoService.ServiceRequestReasonGetExtendedByImageAndHashInformation(serviceRequestReason, descriptor, hash, m.Jaw?.TreatmentPlanOptions?.InteractiveSessionIncludeOrthoPlans);

            // The start notification is shown only when the caller asks for it and the operation
            // is reported as available.
            if (notificationOnStart && DentalServiceFactory.MonitoringServiceInstance.IsOperationAvailable(OperationIds.SmilePhotoCreateSmilePhoto))
            {
                SmileDesignUtils.ShowNotification(ConfigBase.Translation["SmileDesign.RealisticImageGeneration.Started.Description"], ConfigBase.Translation["SmileDesign.RealisticImageGeneration.Started"], MessageBoxImage.Information);
            }

            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.Starting(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());

            // Starts as true and is overwritten by the error flag returned by the service.
            var isFaield = true; // show always something 
            Image2DPart result = null;

            if (isHideLowerJaw)
            {
                // The data is copied before the lower jaw is moved, so the shared instance used
                // for the other keys keeps its transform. The jaw is moved down along the scene's
                // up axis by the configured offset. Example: an offset of 10 adds a translation of
                // -10 × up.
                pid = new PhotoIntegrationData(pid);
                var moveLowerJawFromView = ApplicationSettings.SmileDesignSmileImageOnlyUpperLowerOffset;
                pid.LowerJawTransform = pid.LowerJawTransform * Matrix4.Translation(part.Scene.ViewAxisUp * -moveLowerJawFromView);
            }

            // The hash is recomputed from the key's treatment plan options. If earlier steps
            // changed it, the change is logged and the new hash is sent with the request.
            var hashStrAfterCalculations = m.SmilePhotoService.GenerateHashStr(isHideLowerJaw, "GenerateRealisticPreviewImageChangeCheck", tpt, false);
            if (hashStrAfterCalculations != hash)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.WarningHashChangedDueToPreviousOperations(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, NewHash={hashStrAfterCalculations}, OldHash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                hash = hashStrAfterCalculations;
            }

            // Spawning and awaiting are separate calls. The await picks up the task for this part
            // and key, with the hourglass shown when requested.
            m.SmilePhotoService.SpawnGenerateRealisticPreviewImageTask(part, descriptor, m.Jaw, pid, tpt, isHideLowerJaw, hash, false, imageSelection, serviceRequestReason, cts, progress);
            var (before, isError) = await m.SmilePhotoService.AwaitGenerateRealisticPreviewImageTaskWithHourGlass(part, key, isHideLowerJaw, false, withHourGlass, serviceRequestReason, messageType);

            isFaield = isError;

            // A response for a different input image cancels the token. The check two lines below
            // then throws OperationCanceledException when a token source was supplied.
            if (before != null && before.InputImage != part)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.ReceivedImageInvalidDataWithWrongInputImage(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                cts?.Cancel();
            }

            var images = before?.OutputImages;
            // Only the first output image is used; an empty or missing list means no image.
            var image = (images != null && images.Count > 0) ? images[0] : null;
            cts?.Token.ThrowIfCancellationRequested();

            if (image is not null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.ReceivedImage(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                //provide some automatic transparency mask
                if (beforeImage != null && setTransparencyMask)
                {
                    // The mask is built only when the caller passed beforeImage explicitly, not
                    // when the part was taken from the model's own images.
                    image = SmileDesignUtils.GenerateWithTransparencyMask(IconProvider.BitmapWPFToBitmap(beforeImage.BitmapImage), image);
                }

                if (updateSceneImage)
                {
#nullable disable
                    //show on scene
                    SolverenAppInfo.StatisticsLogUsage("SmileCreator.GenerateRealisticPreviewImage.UsingImage");
                    // Places the image in the scene as the preview for this key, replacing any
                    // earlier preview for the key.
                    result = m.SetRealisticSmileImage(image, m.Scene, m.Jaw, key, beforeImage);
                    result.ForceAlphaBlending = true;
#nullable restore

                    if (result is not null)
                    {
                        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.ReceivedImageUsed(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
                    }
                    else
                    {
                        ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError($"SmileCreator.GenerateRealisticPreviewImage.SetImageRealisticPreviewHashFaileWithResult(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", null, null, serviceRequestReason?.ToSessionEventString());
                    }
                }
                else
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.ReceivedImageOnlyReturning(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
#nullable disable
                    SolverenAppInfo.StatisticsLogUsage("SmileCreator.GenerateRealisticPreviewImage.OnlyReturningImage");
                    // Builds a detached part that is not shown in the viewer, so the caller can
                    // keep or drop it while the mesh data still travels with it.
                    result = new Image2DPart(m.Scene, image, false, "image");
                    // ensure we can drop the image and store the mesh data etc
                    result.IsAddedToViewer = false;
#nullable restore
                }

                if (result is not null)
                {
                    // Copies the response metadata onto the part, so later hash checks can compare
                    // against it.
                    m.SmilePhotoService.SetImageRealisticPreviewMeshMetaData(result, before);
#nullable disable
                    // ToothShapesThatHaveBeenRenderedIntoTheImage is only set if a smile design is present
                    var nameOverrideForDisplay = "SmileCreator.RealisticPreviewImageName";
                    var fileName = ApplicationSettings.SmileDesignRealisticPreviewFileName;
                    // The display name and file name depend on the key only when tooth shapes were
                    // rendered into the image. A gingiva-design name is used when no key-specific
                    // name applies and a gingiva design or pocket shape was rendered. Otherwise
                    // the default name and file name remain.
                    if (before.ToothShapesThatHaveBeenRenderedIntoTheImage is not null)
                    {
                        if (key == "SmileDesign.RealisticPreviewImage.InitialRestorative")
                        {
                            nameOverrideForDisplay = "SmileCreator.RealisticPreviewImageNameInitialResto";
                            fileName = ApplicationSettings.SmileDesignRealisticPreviewFileNameInitialResto;
                        }
                        else if (key == "SmileDesign.RealisticPreviewImage.AlignmentRestorative")
                        {
                            nameOverrideForDisplay = "SmileCreator.RealisticPreviewImageNameOrthoResto";
                            fileName = ApplicationSettings.SmileDesignRealisticPreviewFileNameOrthoResto;
                        }
                        else if (key == "SmileDesign.RealisticPreviewImage.AlignmentOnly")
                        {
                            nameOverrideForDisplay = "SmileCreator.RealisticPreviewImageNameAlignmentOnly";
                            fileName = ApplicationSettings.SmileDesignRealisticPreviewFileNameAlignmentOnly;
                        }
                        else if (before.GingivaShapesThatHaveBeenRenderedIntoTheImage is not null && before.GingivaShapesThatHaveBeenRenderedIntoTheImage.Any(x => (x.PartType == ToothPartType.GINGIVADESIGN || x.PartType == ToothPartType.GINGIVADESIGN_POCKET)))
                        {
                            nameOverrideForDisplay = "SmileCreator.RealisticPreviewImageNameGingivaDesign";
                            fileName = ApplicationSettings.RealisticPreviewImageNameGingivaDesign;
                        }
                    }
                    result.NameOverrideForDisplay = nameOverrideForDisplay;
                    result.FileName = fileName;
#nullable restore
                }
            }

            // The outcome is logged in three ways: no image, image returned but the calculation
            // reported an error, or success. An image can therefore come back together with failed
            // set to true.
            if (result == null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.GenerateRealisticPreviewImage.FailedDueToMissingResult(ImageDescriptor=" + descriptor + ", IsHideLowerJaw=" + isHideLowerJaw + ", Hash=" + hash + ")", null, null, serviceRequestReason?.ToSessionEventString());
            }
            else if (isFaield)
            {
                ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.GenerateRealisticPreviewImage.FailedInCalculation(ImageDescriptor=" + descriptor + ", IsHideLowerJaw=" + isHideLowerJaw + ", Hash=" + hash + ")", null, null, serviceRequestReason?.ToSessionEventString());
            }
            else
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.GenerateRealisticPreviewImage.Finished(ImageDescriptor={descriptor}, IsHideLowerJaw={isHideLowerJaw}, Hash={hash})", false, null, null, null, serviceRequestReason?.ToSessionEventString());
            }

            return (result, isFaield);
        }

        /// <summary>
        /// Returns a clone of the jaw's options, adjusted for the key, so the jaw's own options are
        /// never changed. The base key, or a jaw without options, yields null. InitialRestorative
        /// keeps restorations and the initial situation without ortho plans. AlignmentRestorative
        /// keeps restorations and ortho plans. AlignmentOnly keeps only ortho plans. Any other key
        /// gets the unmodified clone.
        /// </summary>
        public static DentalData.TreatmentPlanOptions GetTreatmentPlanOptionAccordingToRealisticPreviewKey(this SmileDesignModel m, string key)
        {
            var tpt = m.Jaw?.TreatmentPlanOptions?.Clone();

            // if nothing specified, exclude rendering of treatment plan
            if (tpt == null || key == "SmileDesign.RealisticPreviewImage")
            {
                tpt = null;
            }
            else if (key == "SmileDesign.RealisticPreviewImage.InitialRestorative")
            {
                tpt.InteractiveSessionIncludeRestorations = true;
                tpt.InteractiveSessionIncludeInitialSituation = true;
                tpt.InteractiveSessionIncludeOrthoPlans = false;
            }
            else if (key == "SmileDesign.RealisticPreviewImage.AlignmentRestorative")
            {
                tpt.InteractiveSessionIncludeRestorations = true;
                tpt.InteractiveSessionIncludeInitialSituation = false;
                tpt.InteractiveSessionIncludeOrthoPlans = true;
            }
            else  if (key == "SmileDesign.RealisticPreviewImage.AlignmentOnly")
            {
                tpt.InteractiveSessionIncludeRestorations = false;
                tpt.InteractiveSessionIncludeInitialSituation = false;
                tpt.InteractiveSessionIncludeOrthoPlans = true;
            }
            return tpt;
        }

        /// <summary>
        /// Example: a part that is neither the smile nor the retracted image, with ViewerObjectID
        /// 42, gives "OtherImage42". A null part gives null.
        /// </summary>
        public static string GetImageDescriptorString(this SmileDesignModel m, Image2DPart part)
        {
            if (part is null) { return null; }
            if (part == m?.SmileImage) { return "SmileImage"; }
            if (part == m?.RetractedImage) { return "RetractedImage"; }
            return "OtherImage" + part.ViewerObjectID.ToString();
        }

        /// <summary>
        /// A null image removes the preview mark for the key and returns null. Otherwise it builds
        /// a hidden part registered with every tooth of the jaw. If a smile or retracted image
        /// exists to act as a reference, the part becomes the key's preview, aligned with that
        /// reference and placed at preview depth. The new part is returned either way.
        /// </summary>
        public static Image2DPart SetRealisticSmileImage(this SmileDesignModel m, Image image, Scene scene, Jaw jaw, string realisticPreviewKey, Image2DPart smileImage = null)
        {
            if (image == null)
            {
                m.UnmarkRealisticPreviewPart(m.GetRealisticPreviewImage(realisticPreviewKey));
                return null;
            }
            if (scene == null || jaw == null)
            {
                return null;
            }
            var imageSuppressDrawLock = scene.GetSuppressDrawLock(); //required for image2dpart.assignimage
            // Add image in non-registered mode; image manager registers the image if required
            Image2DPart im = new Image2DPart(scene, image, true, "image");
            im.Visible = false;
            if (!im.IsDisposedViewerObject)
            {
                // Mark the part as produced by the SmileDesignProcessor to ensure correct handling in scene viewer
                im.SetProcessorsUsed(typeof(StartSmileDesignProcessorControl));
                im.IsUnregistered = false;

                // register new image at all teeth
                foreach (Tooth tooth in jaw.Teeth)
                {
                    tooth.AddPart(im);
                }
            }

            // difference: get ONE smileImage/retracted only
            var reference = smileImage ?? m.SmileImage ?? m.RetractedImage;

            if (reference is not null)
            {
                // Read before marking, since marking the new part under the same key replaces it
                // as the key's preview. The old part is disposed only after that.
                var previousImage = m.GetRealisticPreviewImage(realisticPreviewKey);

                SolverenAppInfo.StatisticsLogUsage("SmileCreator.RealisticPreviewImage.Using");
                ErrorReporting.AddSessionEvent("SmileCreator.RealisticPreviewImage.Using");
                m.MarkAsRealisticPreviewPart(im, realisticPreviewKey);

                if (previousImage is not null)
                {
                    previousImage.Dispose();
                }

                // The reference image's location and its MatrixToWorld are copied, one before and
                // one after adding the part to the scene, so the preview covers the reference
                // photo.
                im.Location = reference.Location;
                
                Image2DManager.AddImage2DToScene(scene, jaw, im, false);

                im.MatrixToWorld = reference.MatrixToWorld;

                // Remember the default view matrix for the newly added retracted image together with the added dentition coordinate system
                var savedDefaultViewMatrix = m.DefaultViewMatrix;
                // Saves the current view into the new part's mesh data. DefaultViewMatrix is
                // restored afterwards, so the model keeps the default view it had before the call.
                m.SaveCurrentViewAsDefaultToMeshData(im);
                m.DefaultViewMatrix = savedDefaultViewMatrix;
                
                im.SetColorAndOpacityByType();
                im.NameOverrideForDisplay = "SmileCreator.RealisticPreviewImageName"; // not provided by web service SmilePhoto

                //ViewMode changes the direction of m.DepthWorld when changing Depth meaning that the image will move when Camera is Perspective instead of Orthogonal if Depth is adjusted 
                //Important for SmileDesignPhotoIntegrationUtils.GeneratePhotoIntegration
                ViewerCamera.ViewMode viewMode = m.Scene.Camera.GetViewMode();
                // Perspective image-viewer mode is switched off only around PlaceImages and turned
                // back on when the camera was in perspective mode.
                if (viewMode == ViewerCamera.ViewMode.Perspective)
                    m.FovSyncTool.SetPerspectiveImageViewerMode(false, true);

                PlaceImages(m);

                if (viewMode == ViewerCamera.ViewMode.Perspective)
                    m.FovSyncTool.SetPerspectiveImageViewerMode(true, true);
            }
            else
            {
                ErrorReporting.AddSessionEvent("SmileCreator.RealisticPreviewImage.IgnoringDueToMissingSmileImageOrRetractedImage");
            }

            // The draw lock is released before the brightness update, which requests its own
            // redraws.
            imageSuppressDrawLock.Dispose();

            if (reference is not null)
            {
                // The reference image's tint is reused as the brightness for every image,
                // including the new preview.
                m.ChangeImageBrightness(reference.Tint.x);
            }

            im.SetRenderEffect("Image2D");
            
            return im;
        }

        /// <summary>
        /// Clamps brightness to the range 0 to 2 and applies it as an equal grey tint. It is
        /// applied to the smile image and its clipped parts, the retracted image and every
        /// realistic preview, each followed by a redraw request. Example: 2.5 becomes (2,2,2) and
        /// -0.3 becomes (0,0,0).
        /// </summary>
        public static void ChangeImageBrightness(this SmileDesignModel m, double brightness)
        {
            brightness = brightness.Clamp(0.0, 2.0);
            Vec3 tint = new Vec3(brightness, brightness, brightness);

            if (m.SmileImage is not null)
            {
                m.SmileImage.Tint = tint;

                if (m.SmileImage.ClippedParts is not null)
                {
                    foreach (var part in m.SmileImage.ClippedParts)
                    {
                        part.Tint = tint;
                    }
                }
                m.SmileImage.Scene.EnforceDrawSoon();
            }

            if (m.RetractedImage is not null)
            {
                m.RetractedImage.Tint = tint;
                m.RetractedImage.Scene.EnforceDrawSoon();
            }

            foreach (var realisticPreviewImage in m.RealisticPreviewImages)
            {
                realisticPreviewImage.Tint = tint;
                realisticPreviewImage.Scene.EnforceDrawSoon();
            }
        }
    }
}
