/*
 * Loads meshes of the selected part type into the current scene and attaches them to the jaw. The
 * meshes come from a given file name, a file dialog, or a list of parts already loaded by drag and
 * drop. After the guard checks and a replace confirmation, treatment image sets take their own
 * early-returning path. Every other part first goes through a positioning pass that picks a matrix
 * and decides whether to apply it. That matrix is the jaw tilt matrix, or one derived from
 * construction info by partial framework data, implant point registration or the file's Z
 * rotation. A second pass then optionally merges the parts and hands each one to a type-specific
 * Add method, raising _UpdateCorrectionIgnore so that only the last part runs with the original
 * value.
 */
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DentalProcessors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using DentalHelperLib;
using System.Collections.Concurrent;
using DentalBaseDotNet;
using System.Windows.Input;

namespace DentalProcessorControls
{
   public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected
   {
		/// <summary>
		/// A non-empty in_filenameOrNull skips the dialog and also replaces each part's file name
		/// for the construction info lookup and the "_cad" check. A non-null alreadyLoadedParts
		/// skips both the dialog and file loading, and switches the replace prompt to the
		/// drag-and-drop wording.
		/// </summary>
		public async Task AddRemoveMeshLoadClick(string in_filenameOrNull, List<ToothPart> alreadyLoadedParts = null)
		{
			// Later steps read ApplicableTeeth[0] for the jaw tilt matrix and for the upper/lower
			// fallback, so this guard keeps those index accesses valid.
			if (m_processor == null || m_processor.ApplicableTeeth.Count == 0)
				return;

			var scene = GetScene();
			if (scene == null)
				return;

			var partType = SelectedPartType;
			// Antagonist, situ scan and gingiva contour reach the lookup only when they already
			// exist, while inspection curves always do. The prompt appears only when
			// GetExistingPartOfType actually returns a part.
			if ((
					(partType == ToothPartType.CHANGE_JAW_ANTAGONIST      && AntagonistExists) || 
					(partType == ToothPartType.CHANGE_JAW_SITU_SCAN       && SituScanExists  ) ||
					(partType == ToothPartType.CHANGE_JAW_GINGIVA_CONTOUR && GingivaExists  ) ||
					(partType == ToothPartType.INSPECTIONCURVE_INSIDE     || partType == ToothPartType.INSPECTIONCURVE_OUTSIDE)
				) && 
				 GetExistingPartOfType(partType) is var existingPart 
				
				&& existingPart != null
				)
			{
				// Yes is the default, so a non-null but empty alreadyLoadedParts list shows no
				// prompt and loading continues.
				var bRet = MessageBoxResult.Yes;
				if (alreadyLoadedParts == null)
				{
					// A separate warning text is used when situ scans exist in both jaws.
					bRet = SituScanExists && SituScanExistsInBothJaws ? SolverenMessageBox.Show(ConfigBase.Translation["AddRemoveMesh.MeshAlreadyExistsInBothJaws"], ConfigBase.Translation["Warning"], MessageBoxButton.YesNo, MessageBoxImage.Warning) :
																		SolverenMessageBox.Show(ConfigBase.Translation["AddRemoveMesh.MeshAlreadyExists"],         ConfigBase.Translation["Warning"], MessageBoxButton.YesNo, MessageBoxImage.Warning);
				}
				else if(alreadyLoadedParts.Count > 0)
				{
					// The drag-and-drop text inserts the translated part type, the existing part's
					// name and the first dropped part's display name. The both-jaws wording is
					// chosen only when SituScanExists and SituScanExistsInBothJaws are both true.
					bRet = !SituScanExists || !SituScanExistsInBothJaws ? SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("AddRemoveMesh.MeshAlreadyExistsBeDragAndDrop",              ConfigBase.Translation[partType.ToString() ], ConfigBase.Translation[(existingPart).Name], ConfigBase.Translation[alreadyLoadedParts[0].NameOverrideForDisplay]), ConfigBase.Translation["Warning"], MessageBoxButton.YesNo, MessageBoxImage.Warning) :
				                                                          SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("AddRemoveMesh.MeshAlreadyExistsInBothJawsDragAndDrop", ConfigBase.Translation[partType.ToString() ], ConfigBase.Translation[(existingPart).Name], ConfigBase.Translation[alreadyLoadedParts[0].NameOverrideForDisplay]), ConfigBase.Translation["Warning"], MessageBoxButton.YesNo, MessageBoxImage.Warning);

				}
				// Any answer other than Yes leaves before anything is loaded or changed.
				if (System.Windows.MessageBoxResult.Yes != bRet)
					return;
			}


			
		
			// The original counter is kept so it can be restored after the per-part increments and
			// in the catch block.
			var orgCorr = _UpdateCorrectionIgnore;
			try
			{
				// Treatment image sets bypass mesh loading and matrix handling. The return at the
				// end of this block also skips the button and metadata steps after the try block.
				if (partType == ToothPartType.TREATMENTIMAGES)
				{
					SolverenNotification.Show("TreatmentImagesExplanation", "TreatmentImagesExplanationHeader");
					// Custom places are seeded from the scene's last known directories, plus the
					// project directory when it exists on disk.
					System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
					foreach (var i in Scene.LastKnownCustomPlaceDirs)
						ofd.CustomPlaces.Add(i);

					ofd.Multiselect = false;
					ofd.Filter      = $"{ConfigBase.Translation["TreatmentImageSet"]}|*.treatmentImages";
					if (GetJaw() != null && Directory.Exists(GetJaw().ProjectDir))
					{
						ofd.InitialDirectory = GetJaw().ProjectDir;
						ofd.CustomPlaces.Add(GetJaw().ProjectDir);
					}



					string filename = in_filenameOrNull;
					// The dialog is shown only when no file name was passed. Cancelling leaves
					// filename null, so nothing is processed.
					if (filename == null && ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						filename = ofd.FileName;

					// The extension is compared after lower-casing, so "Case.TreatmentImages" is
					// accepted. A file with any other extension is silently ignored.
					if (filename != null && filename.ToLowerInvariant() is var filenameLower && filenameLower != null && filenameLower.EndsWith(".treatmentimages"))
					{
						if(m_processor != null)
							ProcessTreatmentImagesFile(scene, filename, m_processor.ApplicableTeeth, this);
					}
					return;
				}
				



				List<string> filenames = new List<string>();

				// The same hint text serves as the dialog prompt and is passed to the async
				// loader.
				var strHint = ConfigBase.Translation.StringFormat("AddRemoveMeshLoadMesh", (ConfigBase.Translation[partType.ToString()]));

				// There are three sources: an explicit name, the dialog when no preloaded parts
				// exist, or otherwise an empty list with the preloaded parts used instead.
				if (!string.IsNullOrEmpty(in_filenameOrNull))
				{
					filenames.Add(in_filenameOrNull);
				}
				else if (alreadyLoadedParts == null)
				{
					var    selectedFilenames = Scene.GetMeshFilenamesFromDialog(strHint, true, true, GetJaw() != null ? GetJaw().ProjectDir : null, null);
					// Null means the dialog was cancelled and an empty result means nothing was
					// chosen; both end the call.
					if (selectedFilenames == null) return;
					filenames.AddRange(selectedFilenames);
					if (filenames.Count == 0) return;
				}



				// Preloaded parts are used as they are, without being read from disk again.
				List<ToothPart> partsFromFileLoad = alreadyLoadedParts != null ? alreadyLoadedParts : await scene.LoadToothPartsByFileNamesAsync(strHint, partType, filenames.ToArray(), true, AsyncAwaitHelper);
				if (partsFromFileLoad == null || partsFromFileLoad.Count == 0)
					return;

				// A concrete jaw choice decides directly, for example UPPER gives true. For BOTH
				// or the restriction value the first applicable tooth decides, and a null IsUpper
				// counts as lower. The result is only used for the partial framework matrix.
				JawType jaw = (JawType)cbJawSelection.SelectedItem;
				bool bUpper = false;
				if (jaw == JawType.BOTH || jaw == JawTypeApplicableTeethRestriction)
				{
					if (m_processor.ApplicableTeeth.Count > 0)
						bUpper = m_processor.ApplicableTeeth[0].IsUpper ?? false;
				}
				else
				{
					bUpper = jaw == JawType.UPPER;
				}
				var isCAMSoftware = IsCAMSoftware;
				// This holds the user's answer to the matrix question across all parts of this
				// call, so the question is asked at most once per call.
				bool? applyMatrixInScan = default;

				foreach (var part in partsFromFileLoad)
				{
					string filename = part.FileName;

					// With an explicit file name, every part uses that same name for the
					// construction info lookup and the "_cad" suffix check.
					if (string.IsNullOrEmpty(in_filenameOrNull))
						filename = part.FileName;
					else
						filename = in_filenameOrNull;

					part.SetProcessorsUsed(typeof(AddRemoveMeshProcessor));

					// This is called before the tilt matrix is combined below, and again after it
					// has been multiplied in.
					part.ApplyTransformationToMesh();

					// The jaw's tilt project matrix is the starting candidate. Construction info
					// may replace it or be combined with it.
					Matrix4 matrix = m_processor.ApplicableTeeth[0].Jaw.TiltProjectMatrix;

					// The setting is nullable. Null leaves the decision to file-name detection or
					// to the user question below.
					bool? applyMatrixInScene = DentalData.Config.ApplicationSettings.AddRemoveMeshApplySceneMatrix;

					bool didApplyInformationFromConstructionInfo = false;
					// This is set only when the user accepts the implant registration, and it then
					// blocks the Z rotation fallback for this part.
					bool dontAskAnythingElse = false;

					string piConstructionInfoApplied = null;
					ConstructionInfoFileXML.ConstuctionInfo pi           = null;
					ConstructionInfoFileXML.ConstructionFile piFile       = null;
					// Face scans skip the construction info lookup entirely and get the
					// landmark-based position fix later instead.
					if(part.PartType != ToothPartType.STL_IMAGES)
					{
						var isPartialFramework       = false;

						try
						{
							// In CAM software no lookup runs, so pi stays null and the "pi !=
							// null" file-name detection cannot fire.
							if (!isCAMSoftware)
							{
								if (part.PartType == ToothPartType.PARTIALFRAMEWORK)
								{
									// For partial frameworks, matching by caries removal file name
									// is tried first. The strategies below follow in order, each
									// only while no construction file entries have been found.
									// piConstructionInfoApplied is passed by ref and carried into
									// the part metadata.
									if((pi == null || pi.ConstructionFileCount == 0))
										pi = ConstructionInfoFileWriter.FindConstructionInfoFileForSavedFile(filename, ref piConstructionInfoApplied, ConstructionInfoFileWriter.InfoType.TRY_MATCH_WITH_CARIES_REMOVAL_FILE_NAME, true);
									isPartialFramework = true;
								}

								if(pi == null || pi.ConstructionFileCount == 0) pi = ConstructionInfoFileWriter.FindConstructionInfoFileForSavedFile(filename, ref piConstructionInfoApplied, ConstructionInfoFileWriter.InfoType.WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_MATCH_WITH_CONSTRUCTION_FILE_NAME, true);
								if(pi == null || pi.ConstructionFileCount == 0) pi = ConstructionInfoFileWriter.FindConstructionInfoFileForSavedFile(filename, ref piConstructionInfoApplied, ConstructionInfoFileWriter.InfoType.WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_READ_PARTIAL_FRAMEWORK_INFORMATION_FROM_XML_FILE_AS_TEXT, true);
								if(pi == null || pi.ConstructionFileCount == 0) pi = ConstructionInfoFileWriter.FindConstructionInfoFileForSavedFile(filename, ref piConstructionInfoApplied, ConstructionInfoFileWriter.InfoType.WHEN_LOADING_FILES_SYSTEM_TRIES__TRY_OBTAIN_FRAMEWORK_INFORMATION_FROM_NESTING_FILE, true);
								if(pi == null || pi.ConstructionFileCount == 0) pi = ConstructionInfoFileWriter.FindConstructionInfoFileForSavedFile(filename, ref piConstructionInfoApplied, ConstructionInfoFileWriter.InfoType.WHEN_LOADING_FILES_SYSTEM_TRIES__ALL_AVAILABLE_INFO_WITH_LESS_PRIO_ON_NOT_MATCHING_NAMES, false);
							}

							if (pi != null && pi.ConstructionFileCount > 0)
							{
								// Partial frameworks use this entry for metadata and a matrix.
								// Other parts need it to list at least one tooth number.
								piFile = pi.FindConstructionFileListEntry(filename);
								if (isPartialFramework)
								{
									if (piFile != null)
									{
										ImportPartialFrameworkInfoApplyMetaDataFromConstuctionInfo(part, pi, piFile);

										if (Config.ApplicationSettings.AddRemoveMeshApplySceneMatrixFromPartialInfo)
										{
											var piMatrix = ImportPartialWithPartialInfoCalculateMatrix(this.GetDentalCADWindow(), this.jaw, bUpper, pi, piFile, part);
											// A NaN, infinite or zero result is discarded, and the
											// jaw tilt matrix stays.
											if (!piMatrix.isNaN_Or_Infinity && !piMatrix.isZero)
											{
												matrix = piMatrix;
												SolverenNotification.Show("AddRemoveMeshImportedFromConstructionInfoHint", this.Title, MessageBoxImage.Asterisk, true);
												part.SetMeshData_String("AddRemoveMeshConstructionInfoApplied", piConstructionInfoApplied);
												applyMatrixInScene = true;
												didApplyInformationFromConstructionInfo = true;
											}
										}	
									}
								}
								else if(piFile != null && piFile.ToothNumbers is List<int> piFileToothNumbersForProcessing && piFileToothNumbersForProcessing.Count > 0)
								{
									// For each jaw tooth listed in the construction file that has
									// an implant config, an IMPLANT part, a stored library matrix
									// and construction data with an implant descriptor and
									// geometry, a pair is built. It maps the construction point
									// (rotated by pMatrix) onto the scene implant point.
									if(Config.ApplicationSettings.AddRemoveMeshApplyAllowMatchingByImplants)
									{
										var realTooth2InfoItem                        = new Dictionary<Tooth, ConstructionInfoFileXML.Tooth>();
										var teethTargetOriginIncludingAxis            = new List<KeyValuePair<Vec3, Vec3>>(); // Abutment inner side
										var teethTargetOriginIncludingAbutmentAxis    = new List<KeyValuePair<Vec3, Vec3>>(); // Abutment inner side
										var teethTargetOriginIncludingAbutmentAxisAsy = new List<KeyValuePair<Vec3, Vec3>>(); // Abutment inner side
										var teethTargetAxis                           = new List<KeyValuePair<Vec3, Vec3>>(); // Abutment inner side
										var matchesBuild                              = new List<Tooth>();
										foreach (var t in GetJaw().Teeth)
										{
											if (!piFileToothNumbersForProcessing.Contains(t.ToothNumber)) continue;

											var piXML        = pi         .Teeth.FirstOrDefault(q => q.Number == t.ToothNumber);
											if (piXML      != null && 
		                                        t.ImplantConfig               != null && 
		                                        t[ToothPartType.IMPLANT]       is ToothPart tpImplant && 
		                                        piXML.ImplantLibraryEntryDescriptorSpecified && piXML.MatrixImplantGeometrySpecified &&
		                                        tpImplant.GetMeshData_Matrix4("ImplantMatrixLibrary") is Matrix4 pMatrix1
												)
											{
												// The target position comes from the matrix stored
												// at file load when present, otherwise from the
												// library matrix. The target directions always come
												// from the library matrix.
												var pMatrix2          = tpImplant.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? pMatrix1;

												realTooth2InfoItem[t] = piXML;

						                        var matrix1           = pMatrix1 * tpImplant.MatrixToWorld;
						                        var matrix2           = pMatrix2 * tpImplant.MatrixToWorld;

						                        var p1d1              = matrix1.MultDirMatrix(Vec3.AxisZ);
						                        var p1d2              = matrix1.MultDirMatrix(Vec3.AxisY);
						                        var p1p1              = matrix2 * Vec3.Zero;

						                        var pMatrix           = Matrix4.Identity;
						                        // pMatrix is built as follows. If an abutment Z
						                        // rotation is given and differs from the file's, it
						                        // is inverse(abutment) times the file rotation, and
						                        // if the two are equal it stays identity. Without an
						                        // abutment rotation it is the file rotation when
						                        // specified, otherwise identity.
						                        if (piXML.ZRotationMatrixAbutmentSpecified)
						                        {
													if (!object.Equals(piXML.ZRotationMatrixAbutment, piFile.ZRotationMatrix))
														pMatrix = piXML.ZRotationMatrixAbutment.Inverse() * piFile.ZRotationMatrix;
						                        }
						                        else
						                        {
													if (piFile.ZRotationMatrixSpecified)
														pMatrix = piFile.ZRotationMatrix;
						                        }
						                        var p2p1            = pMatrix * (piXML.MatrixImplantGeometry.Value * Vec3.Zero); 
						                        var p2d1            = pMatrix.MultDirMatrix(piXML.AxisImplant);
						                        var p2d2            = pMatrix.MultDirMatrix(piXML.AxisImplantAsymetric);

						                        // Use Build without screack as reference point, if available
						                        var implantReferencePointP1 = t.ImplantConfig.CalculateReferencePointForAbutmentLimits(tpImplant);
						                        // Both origins switch to the abutment-limit
						                        // reference point only when the scene value is
						                        // finite and the construction data specifies its
						                        // counterpart.
						                        if (!implantReferencePointP1.isNaN_Or_Infinity && piXML.ImplantReferencePointForAbutmentLimitsSpecified)
						                        {
													p1p1 = implantReferencePointP1;
													p2p1 = pMatrix * piXML.ImplantReferencePointForAbutmentLimits;
						                        }

												// A positive weight adds pairs offset along the
												// axes. For example, weight 5, origin (0,0,0) and
												// axis (0,0,1) give a pair point at (0,0,5). Each
												// matched tooth then contributes two origin pairs
												// and one asymmetric pair, instead of one origin
												// pair.
												var axisWeight = Config.ApplicationSettings.AddRemoveMeshApplyAllowMatchingByImplantsAxisWeight;

												teethTargetOriginIncludingAbutmentAxis   .Add(new KeyValuePair<Vec3, Vec3>(p2p1, p1p1));
												teethTargetOriginIncludingAxis           .Add(new KeyValuePair<Vec3, Vec3>(p2p1, p1p1));
												matchesBuild                             .Add(t);
						                        if(axisWeight > 0)
						                        {
                                                    teethTargetAxis                          .Add(new KeyValuePair<Vec3, Vec3>(p2d1, p1d1));
                                                    teethTargetOriginIncludingAxis           .Add(new KeyValuePair<Vec3, Vec3>(p2p1 + p2d1 * axisWeight, p1p1 + p1d1 * axisWeight));
                                                    teethTargetOriginIncludingAbutmentAxisAsy.Add(new KeyValuePair<Vec3, Vec3>(p2p1 + p2d2 * axisWeight, p1p1 + p1d2 * axisWeight));
                                                }
											}
										}

										// For example, one implant with a positive weight gives
										// two pairs, and adding its asymmetric pair reaches the
										// three needed. With weight 0 the asymmetric list is
										// empty, so three implants are required.
										if (teethTargetOriginIncludingAxis.Count < 3 && teethTargetOriginIncludingAbutmentAxisAsy.Count > 0) // Use axis-asymetric/antirotational information to increase number of reference points
											teethTargetOriginIncludingAxis.AddRange(teethTargetOriginIncludingAbutmentAxisAsy);

										if (teethTargetOriginIncludingAxis.Count >= 3)
										{
											// The registration writes its result into m by ref.
											// The returned value is tested as a residual: NaN or
											// 1000 and above rejects the result.
											var m  = Matrix4.Zero;
											var rd = Registration3D.PointToPointRegistration(teethTargetOriginIncludingAxis, ref m, false);
											if (!double.IsNaN(rd) && rd < 1000)
											{
												// For each matched tooth the report shows the
												// distance in mm after mapping the construction
												// origin. It also shows the angle in degrees between
												// the mapped and target axes, or "-" when there is
												// no axis pair.
												var strCalculated = "";
												// teethTargetAxis is indexed by the tooth index only
												// when axisWeight > 0, so the axis list has one
												// entry per matched tooth.
												for (int teethIdx = 0; teethIdx < matchesBuild.Count; teethIdx++)
												{
													var t        = matchesBuild[teethIdx];
													var piTooth  = pi.Teeth.FirstOrDefault(q => q.Number == t.ToothNumber);

													// When the scene and construction descriptors
													// differ, both are shown as "scene/construction".
													var cad = t.ImplantConfig.CAMDescriptorForSelected;
													if (!string.Equals(piTooth.ImplantLibraryEntryDescriptor, cad))
														cad = $"{cad}/{piTooth.ImplantLibraryEntryDescriptor}";

													strCalculated += $"{ConfigBase.Translation.StringFormat("AddRemoveMeshImportedFromConstructionInfoHintFromImplantErrorInformation", teethIdx + 1, t.ToothNumberForDisplay, UserInputFloat.ToString((m * teethTargetOriginIncludingAbutmentAxis[teethIdx].Key).distanceTo(teethTargetOriginIncludingAbutmentAxis[teethIdx].Value), 3, false) + "mm", teethIdx < teethTargetAxis.Count ? UserInputFloat.ToString(m.MultDirMatrix(teethTargetAxis[teethIdx].Key).CalculateInnerAngle(teethTargetAxis[teethIdx].Value) * 180 / Math.PI, 2, false) + "°" : "-", cad)}{Environment.NewLine}";
													
												}

												// Yes adopts m as the matrix. Any other answer
												// leaves the matrix unchanged and allows the Z
												// rotation fallback below.
												var dlgResult = SolverenMessageBox.Show($"{ConfigBase.Translation.StringFormat("AddRemoveMeshImportedFromConstructionInfoHintFromImplant", ToothList.ToothNumbersForDisplay(matchesBuild))}{Environment.NewLine}{Environment.NewLine}{strCalculated}{Environment.NewLine}", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
												if (dlgResult == MessageBoxResult.Yes)
												{
													part.SetMeshData_String("AddRemoveMeshConstructionInfoApplied", piConstructionInfoApplied);
													part.SetMeshData_String("AddRemoveMeshConstructionInfoAppliedByImplants", ToothList.ToothNumbersForFileNames(realTooth2InfoItem.Keys));
													applyMatrixInScene    = true;
													didApplyInformationFromConstructionInfo = true;
													matrix                = m;
													dontAskAnythingElse   = true;
												}
											}
										}
									}

									// This is only reached when the construction entry lists tooth
									// numbers. The scan data matrix is taken from the file entry,
									// then from the whole info, then identity. It is combined with
									// the Z rotation, inverted and put in front of the current
									// matrix.
									if (Config.ApplicationSettings.AddRemoveMeshApplySceneMatrixFromConstructionInfo && // enabled in configuration
										!dontAskAnythingElse && // No Implant-CI2-Relation mathching has been performed, or user rejected this result
										!piFile.ZRotationMatrix.isNaN_Or_Infinity && !piFile.ZRotationMatrix.isZero) // Construction Info available
									{
										if (matrix.isNaN_Or_Infinity || matrix.isZero)
											matrix = Matrix4.Identity;
										var piM = piFile.MatrixToScanDataFiles;
										if (piM.isNaN_Or_Infinity || piM.isZero)
											piM = pi.MatrixToScanDataFiles;
										if (piM.isNaN_Or_Infinity || piM.isZero)
											piM = Matrix4.Identity;

										matrix = (piM * piFile.ZRotationMatrix).Inverse() * matrix;

										SolverenNotification.Show("AddRemoveMeshImportedFromConstructionInfoHint", this.Title, MessageBoxImage.Asterisk, true);
										part.SetMeshData_String("AddRemoveMeshConstructionInfoApplied", piConstructionInfoApplied);

										didApplyInformationFromConstructionInfo = true;
										applyMatrixInScene = true;
									}
								}
							}
						}
						catch (Exception e)
						{
							// A failure here is reported, and loading goes on with whatever matrix
							// and flags were set before the exception.
							ErrorReporting.HandleException(new Exception("AddRemoveMeshConstructionInfoImportException", e), true);
						}
					}



					// The flag starts at 0 and becomes 1 only where the matrix is actually
					// multiplied into the part.
					part.SetMeshData_Int("AddRemoveMeshTiltProjectMatrixApplied", 0);
					bool dontPerformFaceMatrixImprovementViaRegPointLandmarks = false;


					// An invalid or identity matrix has nothing to apply, so the question and the
					// auto-detection are skipped.
					if (!matrix.isNaN_Or_Infinity && !matrix.isZero  && !matrix.isIdentity)
					{
						// Detection and the user question run only when construction info did not
						// already decide.
						if (!didApplyInformationFromConstructionInfo)
						{
							// Version 1: Determine by file name
							if (DentalData.Config.ApplicationSettings.AddRemoveMeshApplySceneMatrixAutoDetectByFileNames)
							{
								try
								{
									// A) AutodeviceToothAnalysis output files
									if(Path.GetFileNameWithoutExtension(filename).ToLowerInvariant().EndsWith("_cad"))
										applyMatrixInScene = true;
									// Or B) Construction Images are being loaded, de Construction Info File must exists)
									else if (pi != null)
										applyMatrixInScene = true;
								} catch(Exception) {}
							}

							// This is reached only when the setting is null and the file-name
							// detection found nothing.
							if(!applyMatrixInScene.HasValue)
							{
								if (applyMatrixInScan.HasValue)
								{
									applyMatrixInScene = applyMatrixInScan.Value;
								}
								else
								{
									// ShowInViewer is very important here! There may be helper parts (from the sample folder) with very large distance from the Jaw.
									// We still need to see them, in order to correctly answer this matrix question
									part.Scene.EnforceDrawNow();

									// Answer 1 keeps the part in scan coordinates. Any other
									// answer applies the matrix and suppresses the face scan
									// landmark fix. The answer is then reused for the remaining
									// parts.
									var result = MultiMessageBox.Show("AddRemoveMeshApplySceneMatrixQuestion", "AddRemoveMeshApplySceneMatrixQuestion.InScanData", "AddRemoveMeshApplySceneMatrixQuestion.InSceneData");
									if (result == 1)
									{
										applyMatrixInScene = false;
									}
									else
									{
										applyMatrixInScene = true;
										dontPerformFaceMatrixImprovementViaRegPointLandmarks = true;
									}

									applyMatrixInScan = applyMatrixInScene;
								}
							}
						}

						// A null value here counts as applying the matrix.
						if (applyMatrixInScene ?? true)
						{
							// The matrix is multiplied onto the part's existing world matrix
							// rather than replacing it.
							part.MatrixToWorld *= matrix;
						
							part.ApplyTransformationToMesh();

							part.SetMeshData_Int("AddRemoveMeshTiltProjectMatrixApplied", 1);
						}
					}



					// Perform after TiltProjectMatrix application, because in this case the part is already there.
					// Also as soon as face scan is added to viewer, it has some kind of offset due to RayCast rendering issues.
					if (part.PartType == ToothPartType.STL_IMAGES && !dontPerformFaceMatrixImprovementViaRegPointLandmarks)
						FixFaceScanPositionIfRequested(GetJaw(), part);


					// The matrix is stored even when it was not applied; the
					// TiltProjectMatrixApplied flag tells which case happened.
					part.SetMeshData_Matrix4("AddRemoveMeshTiltProjectMatrixAfterLoad", matrix); // Write AFTER ToothPart application. THis way we do not have duplicate factors from Matrix transformations

					part.IsUnregistered  = false;
					// The display name becomes the bare file name, for example "scan.stl".
					part.NameOverrideForDisplay = Path.GetFileName(part.FileName);

					if (part.PartType == ToothPartType.STL_IMAGES)
						SolverenNotification.Show("AddFaceScanCheckAlignmentHint", this.Title, MessageBoxImage.Asterisk, true);
				}

				if (partsFromFileLoad.Count > 0)
				{
					// Antagonists, jaw scans, aligner templates, collision objects and aesthetic
					// plates are merged without asking (result 0). For other types the user is
					// asked, and a result of 0 or below merges.
					if (partsFromFileLoad.Count > 1 && partType != ToothPartType.TREATMENTIMAGES)
					{
						ToothPartTypeCollection mergePartTypeCollection = new ToothPartTypeCollection(ToothPartType.JAWSCAN, ToothPartType.ALIGNERTEMPLATE, ToothPartType.IMPLANT_PLANING_GENERIC_COLLISIONOBJECT, ToothPartType.AESTHETIC_PLATE, ToothPartType.CHANGE_JAW_ANTAGONIST);
						var mergeQuestionResult = !mergePartTypeCollection.Contains(partType) ? MultiMessageBox.Show("AddRemoveMeshLoadMeshCombineQuestion", Window.GetWindow(this), "AddRemoveMeshLoadMeshCombineQuestion.Yes", "AddRemoveMeshLoadMeshCombineQuestion.No") : 0;
						if (mergeQuestionResult <= 0)
							Merge(partsFromFileLoad, partType);
					}

					if (partsFromFileLoad.Count > 1)
						ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(partsFromFileLoad);

					bool isFirstUpdate = true;
					var remaining      = partsFromFileLoad.Count;

					// With 3 parts and an original value of 0, the counter is 2, then 1, then 0.
					// Only the last part therefore runs its update with the original value.
					foreach (var part in partsFromFileLoad)
					{
						remaining--;
						if (remaining > 0)
							_UpdateCorrectionIgnore = orgCorr + remaining;
						else
							_UpdateCorrectionIgnore = orgCorr;

						var filename = part.FileName;


						// The jaw is read from the combo box again for each part. isFirstUpdate is
						// true only for the first part dispatched.
						switch (partType)
						{
							case ToothPartType.CHANGE_JAW_ANTAGONIST:
								AddAntagonist(part);
								break;

							case ToothPartType.CHANGE_JAW_SITU_SCAN:
							case ToothPartType.CHANGE_JAW_GINGIVA_CONTOUR:
							case ToothPartType.INSPECTIONCURVE_INSIDE:
							case ToothPartType.INSPECTIONCURVE_OUTSIDE:
							case ToothPartType.GINGIVA_MASK:
							case ToothPartType.CHANGE_JAW_PREPARATION_SCAN:
							case ToothPartType.INSPECTIONCURVE_MARGIN:
								AddSituOrGingiva(part, (JawType)cbJawSelection.SelectedItem, isFirstUpdate);
								break;

							case ToothPartType.PARTIALFRAMEWORK:
								AddPartialFramework(part, (JawType)cbJawSelection.SelectedItem, isFirstUpdate);
								break;

							case ToothPartType.TREATMENTIMAGES:
								if (m_processor != null)
									AddImage2D(part, GetScene(), m_processor.ApplicableTeeth, this);

								Position2DImageByTwoPoints(part, DentalData.Config.ApplicationSettings.Image2DTopLeftDefault, DentalData.Config.ApplicationSettings.Image2DTopRightDefault, true);


								if (filename != null)
									part.NameOverrideForDisplay = Path.GetFileName(filename);

								OnAddPart(part);
								break;

							case ToothPartType.GENERIC_VISUALIZATION_PART:
							case ToothPartType.STL_IMAGES:
							case ToothPartType.REFERENCEMODELSCANDATA:
								AddGenericVisualization(part);
								break;

							case ToothPartType.UPPERJAWSCAN:
							case ToothPartType.LOWERJAWSCAN:
							case ToothPartType.OPPONENTMODEL:
								AddExtraJawScan(part, (JawType)cbJawSelection.SelectedItem, isFirstUpdate);
								break;

							case ToothPartType.JAWSCAN:
								AddJawScan(part);
								break;

							case ToothPartType.ALIGNERTEMPLATE:
								AddDicomRegistration(part, (JawType)cbJawSelection.SelectedItem);
								break;

							case ToothPartType.IMPLANT_PLANING_GENERIC_COLLISIONOBJECT:
								AddImplantPlanningGenericCollisionObject(part);
								// The part is handed to the collision object handler and then
								// removed from the scene as a visible object.
								scene.RemoveObject(part, true);
								break;

							case ToothPartType.AESTHETIC_PLATE:
								AddAestheticPlate(part, (JawType)cbJawSelection.SelectedItem);
								break;

							default:
								break;
						}




						// In remove mode, a loaded part of the selected type gets a selectable
						// entry. That entry is cached and added to the removal window.
						if (IsInRemoveMode && SelectedPartType != ToothPartType.UNSPECIFIED && SelectedPartType == part.PartType)
						{
							SelectableToothPart selectableItem = new SelectableToothPart(part);
			
							_cache.Add(part, selectableItem);
			
							// Change notifications are disabled while the item is unchecked, so
							// that no checked-changed event fires, and are then restored.
							var triggerChecked = selectableItem.TriggerCheckedChanged;
							selectableItem.TriggerCheckedChanged = false;
							selectableItem.IsChecked = false;
							selectableItem.TriggerCheckedChanged = triggerChecked;
			
							selectableItem.ToothPartSelected += new ToothPartSelectedHandler(stp_ToothPartSelected);
							(rmsw.ControlContent as RemoveMeshesSelectionWindow).AddSelectableToothPart(selectableItem);
						}

						// The edit combo box selects the new part, or -1 when the part is not in
						// the list to modify.
						buttonRemove.IsEnabled = PartsToModifyCurrentlySelected.Count > 0;

						cbChooseMeshToEdit.SelectedIndex = PartsToModifyCurrentlySelected.IndexOf(part);

						isFirstUpdate = false;
					}

					// The counter is reset after the loop so that later updates use the original
					// value.
					_UpdateCorrectionIgnore = orgCorr;
				}
			}
			catch (Exception e)
			{
				// This restores the counter when an exception escapes mid-loop, which would
				// otherwise leave it raised.
				_UpdateCorrectionIgnore = orgCorr;
				ErrorReporting.HandleException(new Exception("AddRemoveMeshLoadButtonCrash", e), false);
			}


			// These steps run after success or a caught exception, but not after the early returns
			// above.
			if (partType == ToothPartType.CHANGE_JAW_ANTAGONIST)
				buttonCorrectAntagonistOC.IsChecked = true;
			else
				buttonCorrectAntagonistFree.IsChecked = true;

			PartsToModifyCurrentlySelectedSaveOrigialInfoToMetadata();

		}

   }
}
