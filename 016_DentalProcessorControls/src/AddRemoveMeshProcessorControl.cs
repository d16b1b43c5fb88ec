/*
 * Imports a treatment-images XML file into a scene. It deserializes the file and, depending on
 * settings, copies smile design colors, field-of-view and mouth shading settings onto the jaw. It
 * loads each listed 2D image as an Image2DPart, moves its geometry by the jaw's tilt matrix and
 * tags it with smile design mesh data according to its image type. Later passes clip images along
 * their boundary curves and move the resulting cutouts in depth. They then shift images by
 * configured offsets and build helper objects into the caller's parts list. The view saved on
 * entry is restored in the finally block on every exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalData.SmileDesign.Helpers;
using DentalGUIHelper;
using DentalHelperLib;
using welnodor.Maintenance;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected, IOnPartAddedOrRemoved, ISelfTest
    {
        /// <summary>
        /// Returns partsCreatedInternal, which holds every loaded image plus each clip cutout not
        /// already in it. Helpers go into the ref parts list instead and are not returned. If the
        /// scene fails to load an image file that exists, it returns null, and images added before
        /// that stay in the scene. Other exceptions are logged and shown to the user rather than
        /// rethrown, so the caller then gets whatever was created so far. updateThisControl is only
        /// passed on to AddImage2D.
        /// </summary>
        public static List<ToothPart> ProcessTreatmentImagesFile(Scene s, Jaw jaw, string tifilename, List<Tooth> teeth, ref List<ToothPart> parts, AddRemoveMeshProcessorControl updateThisControl)
        {
            List<ToothPart> partsCreatedInternal = new List<ToothPart>();
			// The clipping pass and the helper pass both reassign s.ViewDefinition to line it up
			// with an image, so the original view is kept here and put back in finally.
			ViewDefinition saveVD = s.ViewDefinition;
            try
            {
				ErrorReporting.AddSessionEvent("ProcessTreatmentImagesFile(FileName=\"" + tifilename + "\")");
				welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImages");
				// Relative image names in the file are resolved against this directory by
				// GetFullImage2DFileNamePathIfExistsOrNull.
				tifilename = Path.GetFullPath(tifilename);
                string dir = Path.GetDirectoryName(tifilename);
                XmlSerializer treatmentImagesSerializer = ConfigBase.GetXmlSerializer(typeof(ProjectFileXML.TreatmentImages));
                using (FileStream fs = new FileStream(tifilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {

	                ProjectFileXML.TreatmentImages ti = (ProjectFileXML.TreatmentImages)treatmentImagesSerializer.Deserialize(fs);

	                // Stays identity unless the jaw has a finite, non-identity tilt matrix. Every
	                // point, direction and boundary curve read from the file is then multiplied by
	                // it, so the data lands in the tilted project frame.
	                Matrix4 worldTransformationMatrixCurrent = Matrix4.Identity;
	                if (jaw != null && jaw.TiltProjectMatrix is { isNaN_Or_Infinity: false, isIdentity: false } tiltProjectMatrix)
	                {
		                worldTransformationMatrixCurrent = tiltProjectMatrix;
	                }

	                // One hint value shared by every image; it is handed to SetPositionOfImage for
	                // each of them.
	                double yHint = ApplicationSettings.Image2DTopLeftDefault.y;
					// Keyed by the filename exactly as written in the file, not the resolved path;
					// the lip curve helper later looks its image up here.
					var filename2dImageDict = new Dictionary<string, Image2DPart>(); //original file name to welnodor part

	                Jaw thejaw = jaw;
	                // Colors are imported only when a jaw is given, the setting is on and the file
	                // marks ToothColorSmileDesign as specified.
	                if (thejaw != null && ApplicationSettings.LoadTreatmentImages_LoadSmileDesignColorDefinition && (ti.ToothColorSmileDesignSpecified))
	                {
		                var userSolverenDesignLib = ti.ToothColorSmileDesign.SmileDesignColors;
		                if (userSolverenDesignLib != null && userSolverenDesignLib.Count > 0)
		                {
			                // Becomes true only when the jaw already has colors and the settings
			                // ask to import colors just when none are defined yet; then nothing
			                // from the file is taken.
			                bool IgnoreImportedColors = false;

			                if (thejaw.smileDesignSettings == null)
			                {
				                thejaw.smileDesignSettings = new Jaw.SmileDesignSettings();
			                }
			                
			                if (thejaw.smileDesignSettings.colors == null)
			                {
				                thejaw.smileDesignSettings.colors = new Dictionary<string, Color>();
			                }
			                else if (thejaw.smileDesignSettings.colors.Count > 0)
			                {
				                if(ApplicationSettings.LoadTreatmentImages_LoadSmileDesignColorDefinitionOnlyIfNoColorsDefinedYet) {
					                IgnoreImportedColors = true;
				                }
			                }
			                
			                if (!IgnoreImportedColors) {
				                var thecolors = thejaw.smileDesignSettings.colors;
				                foreach (ProjectFileXML.ColorWithKeyword cwk in userSolverenDesignLib)
				                {
					                if (!string.IsNullOrWhiteSpace(cwk.Keyword) && !string.IsNullOrWhiteSpace(cwk.Color))
					                {
						                try {
							                //if not present so local files for unknown config can override
							                if (!thecolors.ContainsKey(cwk.Keyword))
							                {
								                thecolors[cwk.Keyword] = ColorTranslator.FromHtml(cwk.Color);
							                }
						                }
						                catch (Exception ex)
						                {
							                // A color string that FromHtml cannot parse only adds
							                // a session event; the loop goes on with the next
							                // entry.
							                ErrorReporting.AddSessionEvent("SmileDesignColorParsingFailedWaring(Keyword=" + cwk.Keyword + "\", Color=" + cwk.Color + "\", Exception=" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) + " )");
						                }
					                }
				                }
			                }
		                }
	                }
	                if (thejaw != null && ApplicationSettings.LoadTreatmentImages_LoadSmileDesignFOVParameters)
	                {
		                // The FOV settings are replaced only when at least one FOV field is
		                // present in the file; otherwise the jaw's existing fovSettings stay. A
		                // missing focal point or rotation center stays null, and a present one is
		                // moved by the tilt matrix.
		                if (ti.FovReferenceValue.HasValue
		                    || ti.DistanceToCamera.HasValue
		                    || ti.FovFrontDepth.HasValue
		                    || ti.FovReferenceWidth.HasValue
		                    || ti.FovFocalPoint.HasValue
		                    || ti.RotationCenter.HasValue)
		                {
			                if (thejaw.smileDesignSettings == null)
			                {
				                thejaw.smileDesignSettings = new Jaw.SmileDesignSettings();
			                }
			                thejaw.smileDesignSettings.fovSettings = new Jaw.SmileDesignSettings.FovSettings(ti.DistanceToCamera, ti.FovFrontDepth, ti.FovReferenceValue, ti.FovReferenceWidth,
				                !ti.FovFocalPoint.HasValue ? (Vec3?)null : worldTransformationMatrixCurrent * ti.FovFocalPoint.Value,
				                !ti.RotationCenter.HasValue ? (Vec3?)null : worldTransformationMatrixCurrent * ti.RotationCenter.Value);
		                }
	                }

	                // Unlike the FOV block, mouth shading settings are rebuilt whenever this
	                // setting is on. Each value missing from the file falls back to its
	                // ApplicationSettings default, and the ambient color name does the same when
	                // empty.
	                if (thejaw != null && ApplicationSettings.LoadTreatmentImages_LoadMouthShadingSettings)
	                {
		                if (thejaw.smileDesignSettings == null)
		                {
			                thejaw.smileDesignSettings = new Jaw.SmileDesignSettings();
		                }
		                var ambientcolor = StringExtension.IsNotNullNorEmpty(ti.MouthShadingAmbientColorName) ? ti.MouthShadingAmbientColorName : ApplicationSettings.SmileDesignMouthShadingAmbientColorNameDefaultValue;
		                thejaw.smileDesignSettings.mouthShadingSettings = new Jaw.SmileDesignSettings.MouthShadingSettings() {
			                FalloffDistance = ti.MouthShadingFalloffDistance.GetValueOrDefault(ApplicationSettings.SmileDesignMouthShadingFalloffDistanceDefaultValue),
			                StartOffset = ti.MouthShadingStartOffset.GetValueOrDefault(ApplicationSettings.SmileDesignMouthShadingStartOffsetDefaultValue),
			                MaxDarkening = ti.MouthShadingMaxDarkening.GetValueOrDefault(ApplicationSettings.SmileDesignMouthShadingMaxDarkeningDefaultValue),
			                GingivaSpecular = ti.MouthShadingGingivaSpecular.GetValueOrDefault(ApplicationSettings.SmileDesignGingivaSpecularDefault),
			                CompensateFovOffset = ti.MouthShadingCompensateFovOffset,
		                };
		                thejaw.smileDesignSettings.Shininess = ti.Shininess;
		                // An unparsable ambient color name is logged, and AmbientColor is left as
		                // the freshly built settings object has it.
		                try
		                {
			                
			                Color madecolor = ColorTranslator.FromHtml(ambientcolor);
			                thejaw.smileDesignSettings.mouthShadingSettings.AmbientColor = madecolor;
		                }
		                catch (Exception ex)
		                {
			                ErrorReporting.AddSessionEvent("LoadTreatmentImageCouldNotParseAmbientColorWarning(Exception=" + ex.Message + ")");
		                }
	                }

					// Holds one entry per image that loaded successfully. The clipping pass and
					// the articulator pass both walk it after all images are in the scene.
					var imageToWelnodorImage = new Dictionary<ProjectFileXML.Image, Image2DPart>();

					// Set by the first SmileImageRetracted, but any SmileImage overwrites it, so
					// the last plain smile image wins if one exists. The helper pass lines the
					// view up with this image.
					Image2DPart imageThatIsReferencedByPerspectiveImagesForCentering = null;
					// First retracted smile image; mouth cutouts can be projected onto its plane.
					Image2DPart retractedSmileImage = null;

					// Images for which SetPositionOfImage reported shouldSetPosition; they are
					// later shifted together along Y.
					var smileDesignCenterPointImagePositionMarkerParents = new List<Image2DPart>();
					// Realistic preview images and images of unrecognized type. They are hidden
					// later when a smile image is present and the setting allows it.
					var unusedImagesSolelyUsedForComputingtheCenterpoint = new List<Image2DPart>();

					foreach (var i in ti.Images)
					{
						// Entries with an empty or whitespace filename are skipped without any
						// message.
						if (!string.IsNullOrWhiteSpace(i.Filename))
						{
							string filename2dImage = TreatmentImagesFileWriter.GetFullImage2DFileNamePathIfExistsOrNull(i.Filename, dir);
							// A missing file gives a consolidated notification and is skipped;
							// loading goes on with the other images.
							if (string.IsNullOrWhiteSpace(filename2dImage) || !File.Exists(filename2dImage)) {
								ErrorReporting.AddSessionEvent("LoadImage2DByFilenameMissing(FileName=" + i.Filename + ")");
								SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("ErrorLoadingImageFileFileNotFound", i.Filename), ConfigBase.Translation["ErrorLoadingFile"], MessageBoxImage.Error, "ErrorLoadingImageFile", SolverenNotification.ConsolidationMode.UserRequest);
								continue;
							}
							Image2DPart image = s.LoadImage2DByFilename(filename2dImage, ToothPartType.Image);
							if (image == null) {
								ErrorReporting.AddSessionEvent("LoadImage2DByFilenameCrashWarning(FileName=" + i.Filename + ")");
								SolverenNotification.ShowOrConsolidate(ConfigBase.Translation.StringFormat("ErrorLoadingImageFile", i.Filename), ConfigBase.Translation["ErrorLoadingFile"], MessageBoxImage.Error, "ErrorLoadingImageFile", SolverenNotification.ConsolidationMode.UserRequest);
								// A load failure ends the whole import with null. The finally
								// block still restores the view.
								return null;
							}
							else
							{
								ErrorReporting.AddSessionEvent($"ProcessTreatmentImagesFile_ImportImage(FileName=\"{i.Filename}\", ImageType=\"{i.ImageType}\", ImageDisplayName=\"{i.DisplayName}\")");
								
								image.AlignedToGeometry = i.IsRegisteredToJawScanData;
								image.NameOverrideForDisplay = i.DisplayName;
							
								filename2dImageDict[i.Filename] = image;
								
								//For debugging purposes in PPC logs
								image.SetMeshData_String("TreatmentImageImporterImageType", i.ImageType);
								
								welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithImageType_" + i.ImageType);

								// Only runs for a real tilt. Points are multiplied directly and
								// directions go through MultDirMatrix, which leaves translation
								// out. Corners that are NaN or infinite are left untouched.
								if (!worldTransformationMatrixCurrent.isIdentity) {
									
									image.MatrixToWorld *= worldTransformationMatrixCurrent;
									
									if (!i.TopLeft.isNaN_Or_Infinity) { i.TopLeft = worldTransformationMatrixCurrent * i.TopLeft; }
									if (!i.TopRight.isNaN_Or_Infinity) { i.TopRight = worldTransformationMatrixCurrent * i.TopRight; }
									if (!i.BottomLeft.isNaN_Or_Infinity) { i.BottomLeft = worldTransformationMatrixCurrent * i.BottomLeft; }
									if (!i.BottomRight.isNaN_Or_Infinity) { i.BottomRight = worldTransformationMatrixCurrent * i.BottomRight; }
						
									i.ViewDirection = worldTransformationMatrixCurrent.MultDirMatrix(i.ViewDirection);
									i.ViewAxisX = worldTransformationMatrixCurrent.MultDirMatrix(i.ViewAxisX);
									i.ViewAxisY = worldTransformationMatrixCurrent.MultDirMatrix(i.ViewAxisY);
									i.EyeRightLocation = !i.EyeRightLocation.HasValue ? (Vec3?) null : (Vec3?) (worldTransformationMatrixCurrent * i.EyeRightLocation.Value);
									i.EyeLeftLocation = !i.EyeLeftLocation.HasValue ? (Vec3?) null : (Vec3?) (worldTransformationMatrixCurrent * i.EyeLeftLocation.Value);
									i.FovFocalPoint = !i.FovFocalPoint.HasValue ? (Vec3?) null : (Vec3?) (worldTransformationMatrixCurrent * i.FovFocalPoint.Value);

									if (i.BoundaryCurves != null && i.BoundaryCurves.Count > 0) {
										foreach(var bc in i.BoundaryCurves) {
											if(bc.DisplacementVectorSpecified) {
												bc.DisplacementVector = worldTransformationMatrixCurrent.MultDirMatrix(bc.DisplacementVector.Value);
											}
											if(bc.BoundaryCurve != null && bc.BoundaryCurve.Count > 0) {
												worldTransformationMatrixCurrent.TransformPoints(bc.BoundaryCurve);
											}
										}
									}
								}
								// Any ImageType starting with "SmileImage" counts as a smile
								// image, including variants that reach the default case. For
								// example, "SmileImageSide" is treated as a smile image and is
								// also a candidate for hiding.
								bool shouldBeSmileImage = false;
								if (!string.IsNullOrWhiteSpace(i.ImageType)) {
									if (i.ImageType.StartsWith("SmileImage")) {
										shouldBeSmileImage = true;
									}
									switch (i.ImageType) {
										case "SmileImageRetracted":
											// Marks the retracted image; the retracted reference
											// takes only the first one, while the centering
											// reference is only set here if nothing set it before.
											image.SetMeshData_Int("SmileDesign.RetractedImage", 1); //never changes.Should be the retracted image
											shouldBeSmileImage = true;
											if (retractedSmileImage == null)
												retractedSmileImage = image;
											if (imageThatIsReferencedByPerspectiveImagesForCentering == null) {
												imageThatIsReferencedByPerspectiveImagesForCentering = image;
											}
											SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithSmileImageRetracted");
											break;
										case "SmileImage":
											// A plain smile image always becomes the centering
											// reference, even if a retracted image set it earlier.
											image.SetMeshData_Int("SmileDesign.SmileImage", 1); //this turns to 0 if we alter it (moving it to the articulator or changing the depth like getting closer to the mouth)
											shouldBeSmileImage = true;
											imageThatIsReferencedByPerspectiveImagesForCentering = image;
											SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithSmileImage");
											break;
										case "RealisticPreviewImage":
										case "RealisticPreviewImage.InitialRestorative":
										case "RealisticPreviewImage.AlignmentRestorative":
										case "RealisticPreviewImage.AlignmentOnly":
											// Preview variants get both the generic flag and a
											// flag named after their exact type, plus the hash
											// from the file.
											image.SetMeshData_Int("SmileDesign.RealisticPreviewImage", 1);
											image.SetMeshData_Int("SmileDesign." + i.ImageType, 1);
											image.SetMeshData_String("SmileDesign.RealisticPreviewImage.Hash", i.RealisticPreviewImageHash);
											shouldBeSmileImage = true;
											SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithRealisticPreviewImage");
											unusedImagesSolelyUsedForComputingtheCenterpoint.Add(image);
											break;
										default:
											SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithImageTypeUnexpected_" + i.ImageType);
											unusedImagesSolelyUsedForComputingtheCenterpoint.Add(image);
											break;
									}
								}
								

								// Smile images and images registered to the jaw scan data are
								// pinned. Depth autodetection and the articulator shift are
								// switched off on the XML entry itself, and the articulator pass
								// later reads that same flag.
								if (shouldBeSmileImage)
								{
									i.AutodetectDepth = false;
									i.ApplyImage2DToArticulatorCoordinateSystem = false;
								}
								else if (i.IsRegisteredToJawScanData.GetValueOrDefault(false))
								{
									i.AutodetectDepth = false;
									i.ApplyImage2DToArticulatorCoordinateSystem = false;
								}

								// The image is added to the scene before SetPositionOfImage places
								// it.
								AddImage2D(image, s, teeth, updateThisControl, taskIsDropImageFile: false);
								partsCreatedInternal.Add(image);

								imageToWelnodorImage[i] = image;
								
								bool shouldSetPosition = false;
								SetPositionOfImage(yHint, i, image, out shouldSetPosition);

								if (shouldBeSmileImage) {
									image.SetMeshData_Direction("SmileDesign.ViewDirection", i.ViewDirection);
									image.SetMeshData_Direction("SmileDesign.ViewAxisX", i.ViewAxisX);
									image.SetMeshData_Direction("SmileDesign.ViewAxisY", i.ViewAxisY);
									if(i.FovFocalPoint!=null)
										image.SetMeshData_Point("SmileDesign.FovFocalPoint", i.FovFocalPoint.Value);
									image.SetMeshData_Double("SmileDesign.DistanceToCamera", i.DistanceToCamera);
									// The orientation matrix is stored only when all three view
									// axes are finite and non-zero.
									if (!i.ViewDirection.isNaN_Or_Infinity && !i.ViewDirection.isZeroVector
									    && !i.ViewAxisX.isNaN_Or_Infinity && !i.ViewAxisX.isZeroVector
									    && !i.ViewAxisY.isNaN_Or_Infinity && !i.ViewAxisY.isZeroVector) {
										// Columns X, Y and the negated view direction form the
										// orientation. GetNearestOrthogonalMatrix3 repairs input
										// that is slightly non-orthogonal, and the result is
										// stored only if it is finite, non-zero and has a non-zero
										// determinant.
										Matrix4 registeredOrientationMatrix = Matrix4.Identity;
										registeredOrientationMatrix.SetColumn(0, i.ViewAxisX);
										registeredOrientationMatrix.SetColumn(1, i.ViewAxisY);
										registeredOrientationMatrix.SetColumn(2, -i.ViewDirection); //Viewdirection is from object to viewer, but it the z-axis however looks away from the scene 
										registeredOrientationMatrix = registeredOrientationMatrix.GetNearestOrthogonalMatrix3();
										if (!registeredOrientationMatrix.isNaN_Or_Infinity && !registeredOrientationMatrix.isZero && registeredOrientationMatrix.Det3 != 0d) {
											// Only when CustomerID is 0 is the scene asked to
											// recover the axes from this matrix. Each recovered
											// axis is then checked against the file's axis within
											// 0.01.
											if (Viewer.CustomerID == 0) {
												//this check is rather to compute the 3 data to verify it will be compatible with the scene when loading the data afterwards automatically
												//but the check is pointless if we will just compute this data from this info afterwards (when loading the data from the rendering projection file) so we don't execute it in production code.
												Vec3[] testaxes = s.GetViewAxesForViewMatrix(registeredOrientationMatrix);
												Trace.Assert(testaxes[0].isEqual(i.ViewAxisX, 0.01), ("testaxes[0].isEqual(i.ViewAxisX, 0.01)"));
												Trace.Assert(testaxes[1].isEqual(i.ViewAxisY, 0.01), ("testaxes[1].isEqual(i.ViewAxisY, 0.01)"));
												Trace.Assert(testaxes[2].isEqual(i.ViewDirection, 0.01), ("testaxes[2].isEqual(i.ViewDirection, 0.01)"));
											}
											image.SetMeshData_Matrix4("SmileDesign.RegisteredOrientation", registeredOrientationMatrix);
										}
									}
									if (i.EyeLeftLocation.HasValue)
										image.SetMeshData_Point("SmileDesign.EyeLeftLocation", i.EyeLeftLocation.Value);
									if (i.EyeRightLocation.HasValue)
										image.SetMeshData_Point("SmileDesign.EyeRightLocation", i.EyeRightLocation.Value);
								}
								if (shouldSetPosition)
								{
									smileDesignCenterPointImagePositionMarkerParents.Add(image);
								}
							}
						}
					}

					// Preview and unknown-type images are hidden only when a smile or retracted
					// image exists to take their place.
					if (imageThatIsReferencedByPerspectiveImagesForCentering != null || retractedSmileImage != null)
					{
						if (ApplicationSettings.Image2DAllowLoadingTreatmentImagesHideAllButSmileImages && unusedImagesSolelyUsedForComputingtheCenterpoint.Count > 0)
						{
							foreach (var unused in unusedImagesSolelyUsedForComputingtheCenterpoint)
							{
								unused.Visible = false;
							}
						}
					}

					// Clipping runs only after every image is loaded, so the retracted image is
					// known for every mouth cutout.
					foreach (var k in imageToWelnodorImage.Keys)
					{
						//Clipping
						if (k.BoundaryCurves != null && k.BoundaryCurves.Count > 0) {
							Image2DPart part = imageToWelnodorImage[k];
							// The view is set to look straight at the image with parallel axes.
							// Stopping and finishing the animation makes the new view take effect
							// before the spline and polygon selection use it.
							ViewDefinition imageViewInViewer = part.GetViewDefinitionToAlignThisImage2DPerfectlyToTheScreenWithParallelImageAxes();
							if (imageViewInViewer != null) {
								s.AnimateStop();
								s.ViewDefinition = imageViewInViewer;
								s.AnimateFinishNow();
							}

							//we need the cut view from the scanning bed(real camera) normal to reconstruct the 2D outline
							var cutViewDirectionFor3DCuts = part.ImageAxesInWorldCoordinateSystem[2];
							// The polygon selection depends on the scene looking exactly along the
							// image normal; this checks it within 1e-3.
							Trace.Assert(cutViewDirectionFor3DCuts.isEqual(s.ViewDirection, 1e-3),
								"Scene must be perfectly aligned with GetViewDefinitionToAlignThisImage2DPerfectlyToTheScreenWithParallelImageAxes to the ImageAxesInWorldCoordinateSystem");
							foreach (var boundarycurves in k.BoundaryCurves)
							{
								try
								{
									// The outer image boundary is never used as a clip curve.
									if (boundarycurves.BoundaryType != null && boundarycurves.BoundaryType == "OuterImageBoundary")
									{
										continue;
									}
									// When only pixel coordinates are stored, each point (x, y)
									// becomes (x, y, 0) and goes through the inverse of the
									// world-to-pixel matrix. If that inverse is NaN or zero, the
									// curve stays empty and this boundary is not clipped.
									if (boundarycurves.BoundaryCurve2D != null && boundarycurves.BoundaryCurve2D.Count > 0)
									{
										//Some older versions stored these points in pixel image coordinates only
										if ((boundarycurves.BoundaryCurve == null || boundarycurves.BoundaryCurve.Count == 0))
										{
											var inverseImage2dMatrix = part.Image2DMatrixFromWorldToPixelCoordinates.Inverse();

											if (!inverseImage2dMatrix.isNaN_Or_Infinity && !inverseImage2dMatrix.isZero)
											{
												boundarycurves.BoundaryCurve = new List<Vec3>();
												foreach (var bc2d in boundarycurves.BoundaryCurve2D)
												{
													var bc = new Vec3(bc2d.X, bc2d.Y, 0);
													var wbc = inverseImage2dMatrix * bc;
													boundarycurves.BoundaryCurve.Add(wbc);
												}
											}
										}
									}
									// A closed clip outline needs at least three points.
									if (boundarycurves.BoundaryCurve != null && boundarycurves.BoundaryCurve.Count > 2)
									{
								        // The boundary becomes a closed spline with control points
								        // set along the image normal. It is then turned into
								        // polygon selection clicks, and more than two clicks are
								        // needed to clip.
								        using(var spline = new SplineCurveDrawingInterface(s, true, false, 4)) {
									        ErrorReporting.AddSessionEvent($"ProcessTreatmentImagesFile_ImportImageClippingBoundary(FileName=\"{k.Filename}\", ImageType=\"{k.ImageType}\", ImageDisplayName=\"{k.DisplayName}\", BoundaryType=\"{boundarycurves.BoundaryType}\")");
							
									        spline.ClosedSpline = true;

									        boundarycurves.BoundaryCurve.ForEach(bcp => {
										        spline.AddControlPoint(bcp, cutViewDirectionFor3DCuts);
									        });
																	
									        List<PolygonSelectionClick> obbccss = Image2DManager.PolygonSelectionClickFromSpline(s, spline);

									        if (obbccss != null && obbccss.Count > 2)
									        {
										        // The spline is removed from the scene right after
										        // clipping, before the result is checked.
										        var cutouts = ClipSelectedPartFromImageWhenLoading(s, jaw, part, obbccss);
										        s.RemoveObject(spline, dispose: true);
										        
										        if (cutouts != null && cutouts.Count > 0) {
											        SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithClipBoundaryType_" + boundarycurves.BoundaryType);
											        SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithImageType_" + k.ImageType + "_WithClipBoundaryType_" + boundarycurves.BoundaryType);

											        foreach (var cutout in cutouts) {
												        // A cutout can already be in the list, and it is
												        // added only once.
												        if (!partsCreatedInternal.Contains(cutout)) {
													        partsCreatedInternal.Add(cutout);
												        }

												        bool displaced = false;
												        // The normal comes from the file's view direction,
												        // or from the image's z axis when that is zero or
												        // invalid. With the force-onto-axis setting, only
												        // the part of the displacement along the normal is
												        // kept; for example, displacement (1,0,2) with
												        // normal (0,0,1) becomes (0,0,2).
												        if (ApplicationSettings.LoadTreatmentImages_LoadDisplacementVectors)
												        {
													        var normal = k.ViewDirection.GetNormalized();
													        if (normal.isNaN_Or_Infinity || normal.isZeroVector)
													        {
														        normal = part.ImageAxesInWorldCoordinateSystem[2].GetNormalized();
													        }

													        var displacement = Vec3.Zero;
													        if (boundarycurves.DisplacementVectorSpecified)
													        {

														        displacement = boundarycurves.DisplacementVector.Value;
													        }
													        if (ApplicationSettings.LoadTreatmentImages_LoadDisplacementVectorsForceOntoImageAxis)
													        {
														        displacement = normal * normal.Dot(displacement);
													        }

													        // The move is applied and recorded only if it is
													        // finite and longer than the minimum threshold.
													        if (!displacement.isNaN_Or_Infinity && displacement.Length > ApplicationSettings.LoadTreatmentImages_LoadDisplacementVectorsMinThreshold)
													        {
														        cutout.Location += displacement;
														        cutout.SetMeshData_Direction("TreatmentImageImporterClipBoundaryDisplacementVector", displacement);
														        displaced = true;
													        }

												        }

												        cutout.SetMeshData_String("TreatmentImageImporterClipBoundaryName", boundarycurves.BoundaryType);
												        cutout.SetMeshData_Int("TreatmentImageImporterClipped", 1);
												        // A mouth cutout drops the smile image flag
												        // inherited from the whole image and is marked as a
												        // cutout that is not yet positioned.
												        if (boundarycurves.BoundaryType == "MouthCutOut") {
													        cutout.SetMeshData_Int("SmileDesign.SmileImage", 0); //no longer relevant as this only applies to the not clipped image
													        cutout.SetMeshData_Int("SmileDesign.CutoutImage.NotPositioned", 1);
													        cutout.SetMeshData_Int("SmileDesign.CutoutImage", 1);
													        SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithMouthCutOut");

													        // AutoDisplace true always moves the cutout, null
													        // moves it only if no file displacement was applied,
													        // and false never moves it.
													        if (ApplicationSettings.LoadTreatmentImages_AutoDisplaceMouthCutOut == true || ApplicationSettings.LoadTreatmentImages_AutoDisplaceMouthCutOut == null) {
														        if (ApplicationSettings.LoadTreatmentImages_AutoDisplaceMouthCutOut == true || !displaced) //displace only if this gave priority over the mouth cutoutplane to gain similar results as previously
														        {
															        //FOR USER EXPERIENCE, we position the MouthCutouts at a distance similar to the retracted smile image so the previous cutted away depth importer code works well
															        Vec3 ppoint;
															        CPlane moutcutoutimageCPlane = cutout.Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out ppoint);
															        if (retractedSmileImage != null && ApplicationSettings.LoadTreatmentImages_AutoDisplaceMouthCutOutProjectOnRetracted) {
																        Vec3 pf;
																        retractedSmileImage.Get2DImageAxesOrientedPlaneInWorldCoordinateSystem(out pf);
																        // Moves the cutout along its normal onto the
																        // retracted image's plane. For example, normal
																        // (0,0,1), pf (0,0,-5) and ppoint (0,0,0) give
																        // (0,0,-5), plus the optional further offset when it
																        // is not NaN.
																        Vec3 displacement = moutcutoutimageCPlane.Normal * moutcutoutimageCPlane.Normal.Dot(pf - ppoint);
																        if (!double.IsNaN(ApplicationSettings.LoadTreatmentImages_AutoDisplaceMouthCutOutProjectOnRetracted_FurtherDisplacement)) {
																	        displacement += moutcutoutimageCPlane.Normal * ApplicationSettings.LoadTreatmentImages_AutoDisplaceMouthCutOutProjectOnRetracted_FurtherDisplacement;
																        }
																        cutout.Location += displacement;
																        cutout.SetMeshData_Direction("TreatmentImageImporterClipBoundaryDisplacementVector", displacement);
																        displaced = true;
																        ErrorReporting.AddSessionEvent($"ProcessTreatmentImagesFile_ImportImageClippingBoundaryDisplaceMouthCutOutToRetracted(FileName=\"{k.Filename}\", ImageType=\"{k.ImageType}\", ImageDisplayName=\"{k.DisplayName}\")");
															        }
															        else {
																        // Without a retracted image, the cutout's box in its
																        // own image frame is grown by every scan data and
																        // reconstruction part of the jaw.
																        var csobb = cutout.ImageAxesInWorldCoordinateSystem;
																        var bounds = cutout.GetBoundingBoxO_XY(csobb[2], csobb[0]);
																        var allToothParts = jaw.AllPartsOfTypes(ToothPartTypeCollection.ScanDataAll.Join(ToothPartTypeCollection.Reconstructions));
																        if (allToothParts.Count > 0) {
																	        foreach (ToothPart tooltPart in allToothParts) {
																		        var partBounds = tooltPart.GetBoundingBoxO_XY(csobb[2], csobb[0]);
																		        if (!partBounds.IsEmpty) {
																			        bounds.ExtendBy(partBounds);
																		        }
																	        }
																	        // The cutout is then moved along the normal to the
																	        // plane through the centre of that combined box,
																	        // plus the configured depth when it is not NaN. If
																	        // the jaw has no such parts, nothing moves.
																	        CPlane bplane = bounds.GetPlane(csobb[2]);
																	        Vec3 pointonbplane = bplane.projectPoint(bounds.Center);

																	        Vec3 displacement = bplane.Normal * bplane.Normal.Dot(pointonbplane - ppoint);
																	        if (!double.IsNaN(ApplicationSettings.SmileDesignRetractedImageDepthRelativeToBackDepth)) {
																		        displacement += moutcutoutimageCPlane.Normal * ApplicationSettings.SmileDesignRetractedImageDepthRelativeToBackDepth;
																	        }
																	        cutout.Location += displacement;
																	        cutout.SetMeshData_Direction("TreatmentImageImporterClipBoundaryDisplacementVector", displacement);
																	        displaced = true;
																	        ErrorReporting.AddSessionEvent($"ProcessTreatmentImagesFile_ImportImageClippingBoundaryDisplaceMouthCutOutToScene(FileName=\"{k.Filename}\", ImageType=\"{k.ImageType}\", ImageDisplayName=\"{k.DisplayName}\")");
																        }
															        }
														        }
													        }
												        }
											        }
										        }
										        else {
											        // Both throws are caught below for this boundary
											        // only; the other boundaries of the image are still
											        // processed.
											        throw new Exception("ClipSelectedPartFromImageWhenLoading failed");
										        }
									        }
									        else {
										        throw new Exception("PolygonSelectionClickFromSpline did not generate enough clicks");
									        }
								        }
									}
								}
								catch (Exception ex2)
								{
									// A failing boundary is logged and reported, but the import
									// goes on.
									ErrorReporting.AddSessionEvent($"ErrorImage2DImportClipSelectedPartFromImageWhenLoadingFailed(ImageFileName=\"{part.FileName}\", BoundaryType=\"{boundarycurves.BoundaryType}\")");
									ErrorReporting.HandleException(new Exception("ClipSelectedPartFromImageWhenLoading crash", ex2));
									
								}
							
							}
						}
					}

					// Runs only when the offset is a number greater than zero. Each flagged image
					// moves by +offset along Y, and so do its clipped parts that have no
					// ChildObjectParent.
					if (smileDesignCenterPointImagePositionMarkerParents.Count > 0 && !double.IsNaN(ApplicationSettings.Image2DOffsetForMultipleTreatmentImagesWithUnknownYCoordinate) && ApplicationSettings.Image2DOffsetForMultipleTreatmentImagesWithUnknownYCoordinate > 0)
					{
						double dsy = ApplicationSettings.Image2DOffsetForMultipleTreatmentImagesWithUnknownYCoordinate;
						foreach(var unused in smileDesignCenterPointImagePositionMarkerParents)
						{
							Matrix4 m = Matrix4.Translation(Vec3.AxisY * dsy);
							unused.MatrixToWorld *= m;
							unused.ApplyTransformationToMesh();
							
							if(unused.ClippedParts != null && unused.ClippedParts.Count > 0)
							{
								foreach(var c in unused.ClippedParts)
								{
									if(c.ChildObjectParent == null)
									{
										c.MatrixToWorld *= m;
										c.ApplyTransformationToMesh();
									}
								}
							}
						}
					}

					//FINALLY
					foreach (var k in imageToWelnodorImage.Keys)
					{
						Image2DPart part = imageToWelnodorImage[k];
						if (k.ApplyImage2DToArticulatorCoordinateSystem.GetValueOrDefault(ApplicationSettings.Image2DToArticulatorCoordinateSystemApplyInTreatmentImageDefault)
							&& !ApplicationSettings.Image2DToArticulatorCoordinateSystem.isNaN_Or_Infinity
							&& !ApplicationSettings.Image2DToArticulatorCoordinateSystem.isZeroVector)
						{
							var m = Matrix4.Translation(ApplicationSettings.Image2DToArticulatorCoordinateSystem);
							part.MatrixToWorld *= m;
							part.ApplyTransformationToMesh();
							if (part.ClippedParts != null && part.ClippedParts.Count > 0)
							{
								foreach (var c in part.ClippedParts)
								{
									if (c.ChildObjectParent == null)
									{
										c.MatrixToWorld *= m;
										c.ApplyTransformationToMesh();
									}
								}
							}
						}
					}

					if (ti.Helpers != null && ti.Helpers.Count > 0)
					{
						welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithHelpers");
						// The view is lined up with the reference image before helpers are built,
						// because the lip curve takes its rotation from s.ViewMatrix and adds
						// points along the viewer's z axis.
						if (imageThatIsReferencedByPerspectiveImagesForCentering != null)
						{
							ViewDefinition alignImage2dWithHelperLocation = imageThatIsReferencedByPerspectiveImagesForCentering.GetViewDefinitionToAlignThisImage2DPerfectlyToTheScreenWithParallelImageAxes();
							if (alignImage2dWithHelperLocation != null)
							{
								s.AnimateStop();
								s.ViewDefinition = alignImage2dWithHelperLocation;
								s.AnimateFinishNow();
							}
						}

						foreach (ProjectFileXML.Helper i in ti.Helpers)
						{
							ErrorReporting.AddSessionEvent("ProcessTreatmentImagesFileCreateHelper(HelperType=" + i.HelperType  + ")");
							welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ImportTreatmentImagesWithHelperType_" + i.HelperType);
							// Helper geometry follows the same tilt as the images. ViewOrientation
							// is instead multiplied by the rotation part of the inverse tilt.
							if(!worldTransformationMatrixCurrent.isIdentity) {
								if(i.ControlPoints!=null && i.ControlPoints.Count>0)
									worldTransformationMatrixCurrent.TransformPoints(i.ControlPoints);
								i.Center = worldTransformationMatrixCurrent * i.Center;
								i.ViewOrientation = worldTransformationMatrixCurrent.Inverse().GetRotationMatrix3() * i.ViewOrientation;
								i.RotationControlDirection = worldTransformationMatrixCurrent.MultDirMatrix(i.RotationControlDirection);
								i.RotationControl2Direction = worldTransformationMatrixCurrent.MultDirMatrix(i.RotationControl2Direction);
								i.RotationControl = worldTransformationMatrixCurrent * i.RotationControl;
							}
							switch (i.HelperType)
							{
								case "HelperLipCurve":
									Image2DPart imgt = null;
									// The image is found by exact filename or by matching names
									// without extension. If none matches, this helper is skipped.
									foreach (var fi2d in filename2dImageDict)
									{
										if (fi2d.Key == i.ImageFilename || System.IO.Path.GetFileNameWithoutExtension(fi2d.Key) == System.IO.Path.GetFileNameWithoutExtension(i.ImageFilename))
										{
											imgt = fi2d.Value;
											break;
										}
									}
									if (imgt == null)
									{
										continue;
									}
									var cps = i.ControlPoints;
									var lipCurve = new HelperLipCurve(s, imgt, i.Center, i.Orientation, i.Width, s.ViewMatrix.GetRotationMatrix3(), null, new List<Vec3>());
									var spline = lipCurve.GetSpline();
									foreach (var cp in cps)
									{
										spline.AddControlPoint(cp, spline.Viewer.ViewAxisZ);
									}
									// Render points are recomputed once after all control points
									// are added, and only then is the spline closed.
									spline.RecomputeRenderPoints();
									spline.ClosedSpline = true;
									parts.Add(lipCurve);
									break;
								case "HelperPlaneHorizontal":
									var h1 = new HelperPlaneHorizontal(s, i.Center, i.Orientation, i.ViewOrientation);
									h1.SetScale(i.Scale);
									parts.Add(h1);
									break;
								case "HelperPlaneVertical":
									var h2 = new HelperPlaneVertical(s, i.Center, i.Orientation, i.ViewOrientation);
									h2.SetScale(i.Scale);
									parts.Add(h2);
									break;
								case "HelperProportionGuide":
									var h3 = new HelperProportionGuide(i.ProportionGuide, s, i.Center, i.Orientation, i.ViewOrientation);
									h3.SetScale(i.Scale);
									parts.Add(h3);
									break;
								case "HelperCurve":
									// A missing WidthMax falls back to Width.
									var h4 = new HelperCurve(s, i.Center, i.Orientation, i.Width, i.Height, i.WidthMax ?? i.Width, i.ViewOrientation, i.SplineScaling);
									if (i.isUpperHelperCurve != null)
									{
										// The flag is set to 1 when true and cleared to null when
										// false; it is not touched when the file leaves it
										// unspecified.
										h4.SetMeshData_Int("SmileDesign.UpperHelperCurve", i.isUpperHelperCurve == true ? (int?)1 : null);
									}
									if (i.isLowerHelperCurve != null)
									{
										h4.SetMeshData_Int("SmileDesign.LowerHelperCurve", i.isLowerHelperCurve == true ? (int?)1 : null);
									}
									parts.Add(h4);
									break;
								case "HelperPlaneFree":
									var h5 = new HelperPlaneFree(s, i.Center, i.Orientation, i.ViewOrientation);
									parts.Add(h5);
									break;
								default:
									// Unknown helper types are logged and skipped; the other
									// helpers are still created.
									ErrorReporting.AddSessionEvent("ProcessTreatmentImagesFileUnknownHelperTypeWarning(HelperType=" + i.HelperType + ")");
									break;
							}
						}
					}
                }
            }
            catch (UserBreakException)
            {
                // Cancellation is only logged, with no message shown to the user.
                ErrorReporting.AddSessionEvent("ProcessTreatmentImagesFileCancelled(FileName=\"" + tifilename + "\"\")");
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its inner messages, handed to error reporting
                // and shown to the user. Parts created before it stay in the scene.
                ErrorReporting.AddSessionEvent("ProcessTreatmentImagesFileException(FileName=\"" + tifilename + "\", Error=\"" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) + "\")");
                ErrorReporting.HandleException(ex, true);
                SolverenMessageBox.Show(ex.Message, ConfigBase.Translation["ErrorLoadingTreatmentImages"]);
            }
            finally 
            {
				//reset viewDefinition in case it is changed
				s.AnimateStop();
				// Runs on every exit, including the early null return, so a view changed for
				// clipping or helpers never leaks out.
				s.ViewDefinition = saveVD;
				s.AnimateFinishNow();
			}

			// Reached after success or a caught exception; contains only parts created in this
			// call.
			return partsCreatedInternal;
        }

    }
}
