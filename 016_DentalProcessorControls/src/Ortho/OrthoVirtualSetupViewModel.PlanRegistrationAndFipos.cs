/*
 * Registers a tooth's moveable ortho part onto a mesh part that the user picks, and applies the
 * solved transforms. It also applies per-tooth matrices from FIPOS results, turns align-control
 * rotations into updates of the stored tooth coordinate systems, and backs patient-id copying,
 * restorative part selection, FIPOS commands and the accept button state. RegisterOrthoPlanToMesh
 * works in stages on the UI side: it checks the step, collects parts, asks for targets, and only
 * then runs the registration off the UI thread. Every registration result is applied after that
 * run has returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using System.Drawing;

using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DentalBaseDotNet;

using DentalConfig;
using DentalConfig.Extensions;

using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;

using DentalProcessors.Views;


using DentalServices;
using DentalServices.Application;

namespace DentalProcessorControls.Ortho
{
	internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
	{
		/// <summary>
		/// Flow: pick the moveable parts, check each tooth's move mode, and choose one target part
		/// per tooth (asking, or reusing earlier choices). Then run registrationAction for every
		/// chosen part inside AsyncAwaitHelper.callFuncAsync, gather (error, matrix) pairs, and
		/// finally apply the successful matrices to MatrixToWorld.
		/// </summary>
		private async Task RegisterOrthoPlanToMesh()
		{
			// Registration needs a selected step that is not the initial setup, and at least one
			// intermediate step to write into.
			if (_currentStep == null
			    || _currentStep.IsInitialSetup == true
			    || IntermediateSteps.Count == 0)
			{
				SolverenNotification.Show("OrthoSetupTargetSelectionRequiredNotfication", this.Title, MessageBoxImage.Error, true);
				return;
			}
			// A read-only step cannot take new tooth positions, so it gets a separate error.
			if (_currentStep.IsReadOnly == true)
			{
				SolverenNotification.Show("OrthoSetupTargetSelectionRequiredForReadOnlyNotfication", this.Title, MessageBoxImage.Error, true);
				return;
			}

			List<ToothPart> selectedTeethToMove;
			// With nothing selected, every moveable part is used, and the user confirms only when
			// there is more than one.
			if (_selectedObjects == null || _selectedObjects.Count == 0)
			{
				selectedTeethToMove = m_processor.GetAllPartsToModify(true)
					.Where(tp => tp.PartType == ToothPartType.OrthoMoveablePart).ToList();
				if (selectedTeethToMove.Count > 1)
				{
					var doProcessAll = SolverenMessageBox.Show(ConfigBase.Translation["OrthoRegisterToMeshButtonAllQuestion"]
						, Title, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
					if (doProcessAll == MessageBoxResult.Cancel)
						return;
				}
			}
			else
			{
				// The selection is filtered to moveable parts. If nothing is left, the loop adds
				// no targets and the "no movable parts" message follows.
				selectedTeethToMove = _selectedObjects.Where(tp => tp.PartType == ToothPartType.OrthoMoveablePart).ToList();
			}
			// Sorting along the jaw fixes the order of the target dialogs, and so decides which
			// earlier choice a later tooth can reuse.
			ToothSorter.SortTeethAlongJaw(selectedTeethToMove);

			var objsToMoveWithTargets = new Dictionary<ToothPart, ToothPart>();
			bool skipDialogsWithDoTheRemainingTeeth = false;
			foreach (var tpMove in selectedTeethToMove)
			{
				var toothToMove = tpMove.Tooth;
				
				// check tooth move restrictions
				var ortho_move_mode = DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(toothToMove);
				// This branch handles the negative move modes. Default lets the user unlock the
				// tooth, and any other negative mode skips the tooth with an error.
				if (ortho_move_mode < 0)
				{
					// A tooth that has already moved despite being marked non-movable is only
					// reported and logged. That alone does not block or skip it.
					var is_moved = DataManager.HasOrthoToothBeenMoved(tpMove);
					if (is_moved == true)
					{
						if (Config.ApplicationSettings
						    .OrthoVirtualToothSetupShowMovedTeethNotificationsIfMismatchToParameter)
						{
							SolverenNotification.Show(
								ConfigBase.Translation.StringFormat(
									"OrthoToothHasBeenMovedButDefinedAsNonMovableWarning",
									toothToMove.ToothNumberForDisplay), Title, MessageBoxImage.Warning, true);
						}

						ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMovedButDefinedAsNonMovableWarning(Tooth={toothToMove.ToothNumber})");
					}

					if (ortho_move_mode == OrthoMoveableToothMode.Default)
					{
						var res = SolverenMessageBox.Show(
							ConfigBase.Translation.StringFormat("OrthoToothHasBeenMarkedAsNotMovableAskToMakeMovable", toothToMove.ToothNumberForDisplay),
							Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Error);
						// Cancel ends the whole command. No skips only this tooth. Yes stores
						// AllowMoving in the tooth parameters and goes on to target selection.
						if (res == MessageBoxResult.Cancel)
							return;
						if (res != MessageBoxResult.Yes)
							continue;
						ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMarkedByUserAsMovable(Tooth={toothToMove.ToothNumber})");
						toothToMove.SetConstructionParamAsEnum(ConstructionParam.ORTHO_MOVEABLE_TOOTH_MODE,  OrthoMoveableToothMode.AllowMoving);	// confirm ToothMove 
					}
					else
					{
						SolverenNotification.Show(
							ConfigBase.Translation.StringFormat("OrthoToothHasBeenMarkedAsNotMovableError", toothToMove.ToothNumberForDisplay),
							Title, MessageBoxImage.Error, true);
						continue;
					}
				}
				
				
				// select target
				var teethParts = toothToMove.Parts;
				// Removing the moving part means it is never offered as its own registration
				// target.
				teethParts.Remove(tpMove); // remove move partType to exclude ortho part move
				
				// use same target for all teeth that have a target with the same part type as another tooth already has
				if (skipDialogsWithDoTheRemainingTeeth)
				{
					bool found_match = false;
					foreach (var toothWithChosenTarget in objsToMoveWithTargets.Keys)
					{
						var target = objsToMoveWithTargets[toothWithChosenTarget];
						// Entries with no target, or whose target is this same part, cannot serve
						// as a template.
						if(target == null || target == tpMove) continue;
						var query = toothToMove.GetAllPartsByType(target.PartType);
						const bool if_more_than_one__use_same_file = true;
						
						if (query != null && query.Count > 0)
						{
							var part = query[0];
							if (query.Count > 1 && if_more_than_one__use_same_file)
							{
								part = null;
								int found_count = 0;
								foreach (var tmp in query)
								{
									if(tmp.Name != target.Name || tmp.FileName != target.FileName) continue;
									part = tmp;
									found_count++;
								}
								if (found_count > 1) part = null;
								if (part == null) // second chance, only consider name (for cases where path-to-file has changed)
								{
									found_count = 0;
									foreach (var tmp in query)
									{
										if(tmp.Name != target.Name) continue;
										part = tmp;
										found_count++;
									}
									if (found_count > 1) part = null;
								}
							}
							
							if (part != null)
							{
								objsToMoveWithTargets[tpMove] = part;
								found_match = true;
								break;
							}
						}
					}
					if (found_match)
						continue;
				}
				
				// The choices are the remaining part names plus a final Cancel entry, so the index
				// teethParts.Count means Cancel.
				var options = new MultiMessageBox.AdditionalOptions();
				List<string> otherPartNames = new List<string>();
				foreach (var tp in teethParts)
				{
					otherPartNames.Add(tp.Name);
				}
				otherPartNames.Add(ConfigBase.Translation["Cancel"]);
				options.DoItForAllCheckBoxDisplayStringOrNulForDefault = ConfigBase.Translation["OrthoRegisterToMeshButtonSelectTargetForToothSamePartTypeForAll"];
				options.DoItForAllCheckBox = true;
				
				var start_selected_idx = MultiMessageBox.Show(
						    ConfigBase.Translation["OrthoRegisterToMeshButton"],
						    ConfigBase.Translation.StringFormat("OrthoRegisterToMeshButtonSelectTargetForTooth", toothToMove.ToothNumberForDisplay), (Window)_cadWindow,
						    otherPartNames, MessageBoxImage.Question, options);

				// Any index outside the part list, Cancel included, aborts the whole command
				// rather than skipping just this tooth.
				if (start_selected_idx < 0 || start_selected_idx >= teethParts.Count)
					return; // canceled by user
				
				// Once the dialog returns a checkbox result, later teeth try the reuse lookup
				// above before any dialog is shown.
				if (options.DoItForAllCheckBoxResult.HasValue)
					skipDialogsWithDoTheRemainingTeeth = true;
				objsToMoveWithTargets[tpMove] = teethParts[start_selected_idx];
			}

			// Reached when every tooth was skipped or refused.
			if (objsToMoveWithTargets.Count == 0)
			{
				SolverenMessageBox.Show(ConfigBase.Translation["OrthoRegisterToMeshButtonNoMovablePartsFound"], Title,
					MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			try
			{
				// Maps each moving part to (registration error, matrix). A failure is stored as
				// (NaN, Matrix4.Zero) so the apply loop can tell it apart.
				var registrationResultErrors = new Dictionary<ToothPart, KeyValuePair<double, Matrix4>>();
				// One watchdog is shared by all per-part actions, and it is checked again after
				// they finish, so a cancel applies nothing.
				var wd = AsyncAwaitHelper.WatchDog;
				Action<ToothPart> registrationAction = (ToothPart tpMove) =>
				{
					// vo holds the chosen mesh component, if any. It is disposed in the outer
					// finally after registration has used it.
					ViewerObject vo = null;
					ViewerObject target = objsToMoveWithTargets[tpMove];
					try
					{
						if (wd.CancellationPending) throw new UserBreakException();
						
						// Optionally narrows the target to one connected mesh component, taken
						// under the target's modification lock. Only the chosen component
						// survives, and every other component is disposed in the inner finally.
						if (DentalData.Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesUseNearestMeshComponent)
						{
							using (target.GetMultiThreadModificationLock())
							{
								if (wd.CancellationPending) throw new UserBreakException();
								var meshCompos = target.GetMeshComponents(false);
								if (meshCompos != null)
								{
									try
									{
										if (wd.CancellationPending) throw new UserBreakException();
										// The nearest component wins: its oriented box centre is
										// closest to the moving part's Location. Components with
										// fewer than 100 triangles or a box diagonal shorter than
										// 3 are ignored.
										if (meshCompos.Count > 1)
										{
											var tp = tpMove.Location;
											int min_idx = -1;
											double min_dist = double.MaxValue;
											for(int i = 0; i < meshCompos.Count; ++i)
											{
												var meshObj = meshCompos[i];
												if (meshObj.TriangleCount < 100)
													continue;
												var extend_obox3d = meshObj.BoundingBoxO.Diagonal;
												if (extend_obox3d.Length < 3)
													continue;
												var curr_dist = meshObj.BoundingBoxO.Center.distanceTo(tp);
												if (curr_dist < min_dist)
												{
													min_idx = i;
													min_dist = curr_dist;
												}
											}

											if (min_idx >= 0)
											{
												// The chosen component is made visible in magenta at
												// 0.7 opacity and replaces the target for
												// registration.
												vo = meshCompos[min_idx];
												vo.IsAddedToViewer = true;
												vo.ColorDiffuse = Color.Magenta;
												vo.Opacity = 0.7;
												target = vo;
											}
										}
									}
									finally
									{
										foreach (var meshObj in meshCompos)
										{
											if(meshObj == target || meshObj == vo)
												continue;
											meshObj.Dispose();
										}
									}
								}
							}
						}

						// The pontic bottom is marked with a temporary Gaps label. If the mark
						// reports no result (<= 0), registration runs without a marker label and
						// with overlap factor 0.3 instead of the configured one.
						var registration_marker_type = FeatureLabel.Gaps;
						double overlap_factor = Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesOverlapFactor;
						
						if (ToothLibrary.MarkPonticBottomUntilCervicalBorderWithTemporaryFeatureLabel(
							    tpMove, registration_marker_type) <= 0)
						{
							registration_marker_type = FeatureLabel.NONE;
							overlap_factor = 0.3;
						}
						
						// The tooth part's own occlusal axis is preferred. When it is NaN,
						// infinite or zero, the tooth's segmentation axis is used instead.
						var ap = tpMove.AxisOcclusal; // occlusal direction of tooth
						if (ap.isNaN_Or_Infinity || ap.isZeroVector)
							ap = tpMove.Tooth.AxisOcclusalForSegmentation; // occlusion occlusal direction  
						var settings = new Registration3DSettings(
							null,
							Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesIterations,
							Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesStopError,
							OBox3.EmptyBox, 0, ap, false,
							Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesIterationRotPhi,
							Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesIterationRotTheta,
							Config.ApplicationSettings.OrthoVirtualToothSetupAutoRegisterUnknownPlanFilesVisualizationType,
							registration_marker_type,
							FeatureLabel.NONE, FeatureLabel.NONE, FeatureLabel.NONE,
							100, overlap_factor);
						
						// Registration starts from identity. BestFitRegistration refines m4
						// through the ref argument and returns the remaining error.
						var m4 = Matrix4.Identity;
						var err = Registration3D.BestFitRegistration(target, tpMove, ref m4, settings, wd);
						// A result is rejected when the error is NaN or at least float.MaxValue,
						// or when the matrix is non-finite or all zero.
						if (!(double.IsNaN(err) || err >= float.MaxValue || m4.isNaN_Or_Infinity || m4.isZero))
						{
							// The lock guards the shared dictionary, because the action writes
							// into it for each part.
							lock (registrationResultErrors)
							{
								registrationResultErrors[tpMove] = new KeyValuePair<double, Matrix4>(err, m4);
							}
						}
						else
						{
							lock (registrationResultErrors)
							{
								registrationResultErrors[tpMove] = new KeyValuePair<double, Matrix4>(double.NaN, Matrix4.Zero);
							}
						}
					}
					catch (UserBreakException) { }
					finally
					{
						if (vo != null)
							vo.Dispose();
					}
				};

				// Registration runs through callFuncAsync with an hourglass shown, and the method
				// resumes here only after all parts are done.
				await AsyncAwaitHelper.callFuncAsync(() =>
				{
					using (new HourGlassHolder())
					{
						IProcessor.RunActionOnObjects(objsToMoveWithTargets.Keys.ToList(), registrationAction);
					}
				});

				if (wd.CancellationPending)
					throw new UserBreakException();
				
				// Failures are merged into one warning notification, which is replaced each time.
				// Successes are logged with the error rounded to 3 decimals and multiplied into
				// the part's MatrixToWorld.
				foreach (var tpMove in registrationResultErrors.Keys)
				{
					var registrationResult = registrationResultErrors[tpMove];
					double err = registrationResult.Key;
					var m4 = registrationResult.Value;
					var tooth = tpMove.Tooth;
					if (double.IsNaN(err) || m4.isZero)
					{
						SolverenNotification.ShowOrConsolidate(
							ConfigBase.Translation.StringFormat("OrthoRegisterToMeshFailedForTooth", tooth.ToothNumberForDisplay),
							Title, MessageBoxImage.Warning, "OrthoRegisterToMeshFailedForToothWarning", SolverenNotification.ConsolidationMode.ReplaceExistingNotification);
					}
					else
					{
						ErrorReporting.AddSessionEvent($"OrthoRegisterToMeshAppliedForTooth(ToothNumber={tooth.ToothNumber}, TargetPart=\"{objsToMoveWithTargets[tpMove].Name}\", RegistrationError={Math.Round(err, 3)})");
						tpMove.MatrixToWorld *= m4;
						SolverenNotification.ShowOrConsolidate(
							ConfigBase.Translation.StringFormat("OrthoRegisterToMeshAppliedForTooth", tooth.ToothNumberForDisplay),
							Title, MessageBoxImage.Information, "OrthoRegisterToMeshAppliedForToothInformation", SolverenNotification.ConsolidationMode.ReplaceExistingNotification);
					}
				}
				
				// Forces a redraw so the moved parts appear at once.
				GetScene().EnforceDrawNow();
			}
			catch (UserBreakException) { }//ignore
			catch (Exception stupid)
			{
				ErrorReporting.HandleException(
					new Exception("OrthoRegisterToMeshButton crash", stupid), false);
			}
		}

		/// <summary>
		/// The align control's arrows are hidden when the edit object leaves and shown again on
		/// enter (below). Both handlers do nothing while there is no align control.
		/// </summary>
		private void OnAlignmentObjectLeave(BasicEditInterface sender)
		{
			if (_alignControl == null)
				return;
			_alignControl.RotationArrowsVisible = false;
			_alignControl.TranslationArrowsVisible = false;
		}

		private void OnAlignmentObjectEnter(BasicEditInterface sender)
		{
			if (_alignControl == null)
				return;
			_alignControl.RotationArrowsVisible = true;
			_alignControl.TranslationArrowsVisible = true;
		}

		/// <summary>
		/// Align-control matrix from the previous update. It is null until the first call, which
		/// only records this baseline.
		/// </summary>
		private Matrix4? _alignControl_matrix_at_begin;
		/// <summary>
		/// The rotation change is old rotation transposed times the control's current rotation. It
		/// rotates each selected part's stored coordinate system, and newMatrix becomes the
		/// baseline for the next call.
		/// </summary>
		private void updateAlignControlMatrixAndApplyDeltaRotation(Matrix4 newMatrix)
		{
			if (_alignControl_matrix_at_begin != null && _alignControl != null)
			{
				var delta_rotation_matrix = _alignControl_matrix_at_begin.Value.GetRotationMatrix3().Transposed *
				                            _alignControl.MatrixToWorld.GetRotationMatrix3();
				foreach (var selectedTp in _selectedObjects)
				{
					var coord = selectedTp.GetMeshData_Matrix4("OrthoSegmentedToothCoordinateSystem");
					if (coord != null)
					{
						// Transforming the zero vector gives the frame's origin. Rotating the
						// direction part and then translating back to that origin turns the frame
						// about its own origin, not the world origin.
						var coord_origin_world_pos = coord.Value * Vec3.Zero;
						var new_coord_mat = coord.Value.GetDirMatrix() * delta_rotation_matrix * Matrix4.Translation(coord_origin_world_pos);
						selectedTp.SetMeshData_Matrix4("OrthoSegmentedToothCoordinateSystem", new_coord_mat);
					}
				}
			}
			_alignControl_matrix_at_begin = newMatrix;
		}

		private async void bAddStepFromFiposGenerator_Click(object sender, RoutedEventArgs e) {
			await AddStepFromFiposGenerator();
		}

		/// <summary>
		/// moveList is keyed by tooth number. Teeth with no entry, a NaN, infinite or zero matrix,
		/// or no moveable part are skipped. The result holds only the parts that were changed.
		/// </summary>
		private List<ToothPart> ApplyFiposResults(IReadOnlyDictionary<int, Matrix4> moveList) {
			var resultList = new List<ToothPart>();
			foreach (var tooth in m_processor.Teeth) {
				var toothNumber = tooth.ToothNumber;
				if (!moveList.ContainsKey(toothNumber)) {
					continue;
				}
				var mtx = moveList[toothNumber];
				if (mtx.isNaN_Or_Infinity || mtx.isZero) {
					continue;
				}

				var tooth_ortho_mov_setup = tooth[ToothPartType.OrthoMoveablePart];
				if (tooth_ortho_mov_setup == null)
					continue;

				// The movement state is synchronised through DataManager before MatrixToWorld is
				// overwritten with the absolute FIPOS matrix.
				DataManager.MakeMatrixToWorldEqualToTheOrthoMovement(tooth_ortho_mov_setup);
				tooth_ortho_mov_setup.MatrixToWorld = mtx;
				resultList.Add(tooth_ortho_mov_setup);
			}
			return resultList;
		}
		
		
		public RelayCommandAsync CopyPatientIdToClipboardCommand
		{
			get
			{
				// The command can execute only when the jaw has a non-empty backend patient id.
				return new RelayCommandAsync(
					(obj) => CopyPatientIdToClipboard(),
					obj =>
					{
						var jaw = GetJaw();
						if (jaw != null && jaw.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty())
							return true;
						return false;
					});
			}
		}
		
		public string CopyPatientIdButtonTooltip
		{
			get
			{
				var jaw = GetJaw();
				if (jaw == null || !jaw.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty())
					return string.Empty;
				
				// The tooltip shows only the first 10 characters of the id.
				return ConfigBase.Translation.StringFormat("Ortho.PatientId.Tooltip", jaw.PatientIdForSolverenOrthoBackend.Substring(0, 10));
			}
		}
		
		private string _copyPatientIdButtonText;
		public string CopyPatientIdButtonText
		{
			get => _copyPatientIdButtonText;
			set
			{
				if (_copyPatientIdButtonText != value)
				{
					_copyPatientIdButtonText = value;
					RaisePropertyChanged("CopyPatientIdButtonText");
				}
			}
		}

		/// <summary>
		/// The button text shows success or failure for 2 seconds, then goes back to the Copy
		/// label. Each click starts its own reset.
		/// </summary>
		private async Task CopyPatientIdToClipboard()
		{
			var jaw = GetJaw();
			if (jaw != null && jaw.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty())
			{
				ClipboardHelper.SetClipboardText(jaw.PatientIdForSolverenOrthoBackend, false);
				CopyPatientIdButtonText = ConfigBase.Translation["Ortho.PatientId.Copied"];
			}
			else
			{
				CopyPatientIdButtonText = ConfigBase.Translation["Ortho.PatientId.CopyFailed"];
			}

			await Task.Delay(TimeSpan.FromSeconds(2));
			
			CopyPatientIdButtonText = ConfigBase.Translation["Ortho.PatientId.Copy"];
		}

		/// <summary>
		/// Missing tooth lists are left out of the message, and a note is added when any part used
		/// the extraction processor. Returns true only when skipping is allowed in settings and the
		/// user did not cancel, so without that setting it is always false.
		/// </summary>
		private bool ShowSegmentationInconsistencyMessageBox(string faultyMoveListToothNumbersCsv, string faultySegmentedToothNumbersCsv)
		{
			bool hasExtractedTeeth = GetJaw().AllParts
				.Any(part => part.GetProcessorsUsed(typeof(VirtualToothExtractionProcessor)));

			string message = string.Empty;
			message += faultyMoveListToothNumbersCsv.Length > 0
				? ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.ToothMismatch.Midas", faultyMoveListToothNumbersCsv) + "\n"
				: string.Empty;
			message += faultySegmentedToothNumbersCsv.Length > 0
				? ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.ToothMismatch.DentalCad", faultySegmentedToothNumbersCsv) + "\n"
				: string.Empty;
			message += ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.ToothMismatch.Advice"];
			if (hasExtractedTeeth)
				message += "\n\n" + ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.ToothMismatch.ExtractedTeeth"];

			bool allowSkip = Config.ApplicationSettings.SolverenOrthoAllowSkipToothNumberMismatchSolving;
			var result = SolverenMessageBoxMoveable.Show(message,
				ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.ToothMismatch.Title"],
				allowSkip ? MessageBoxButton.OKCancel : MessageBoxButton.OK, MessageBoxImage.Warning);

			return allowSkip && result != MessageBoxResult.Cancel;
		}
		
		/// <summary>
		/// Returns null when no jaw is chosen. A segmented type widens the search to all segmented
		/// part types, so any segmented part of a tooth qualifies.
		/// </summary>
		private IEnumerable<ToothPart> GetTeethToSendAsRestoratives(ToothPartType typeToReturn)
		{
			if (CurrentJawToChange == JawType.NONE)
				return null;

			ToothPartTypeCollection teethPartTypes = ToothPartTypeCollection.SegmentedToothPartTypes.Contains(typeToReturn) 
				? ToothPartTypeCollection.SegmentedToothPartTypes 
				: new ToothPartTypeCollection(typeToReturn);
			
			var teethOfJaw = this.GetJaw().TeethOfSameJaw(CurrentJawToChange);
			return GetFirstPartByTypeForEachTooth(teethOfJaw, teethPartTypes);
		}
		
		public IEnumerable<ToothPart> GetFirstPartByTypeForEachTooth(IEnumerable<Tooth> teeth, ToothPartTypeCollection typesToReturn)
		{
			// The query is lazy and is evaluated when enumerated. Each tooth gives at most one
			// part, and teeth without a matching type are dropped.
			return teeth.Select(t => t.GetPartByType(typesToReturn)).Where(tp => tp != null);
		}

		private ToothPartType _toothPartTypesToSendAsRestoratives;

		public ToothPartType ToothPartTypesToSendAsRestoratives
		{
			get { return _toothPartTypesToSendAsRestoratives; }
			set { _toothPartTypesToSendAsRestoratives = value; }
		}

		private FiposEngineSelectionViewModel _fiposEngineSelection;

		public FiposEngineSelectionViewModel FiposEngineSelection
		{
			get { return _fiposEngineSelection; }

			set
			{
				if (_fiposEngineSelection == value)
					return;

				_fiposEngineSelection = value;
				RaisePropertyChanged("FiposEngineSelection");
			}
		}
		
		/// <summary>
		/// The two FIPOS commands differ only in the flag passed on, true being the
		/// ignore-restoratives variant. Both can always execute.
		/// </summary>
		public RelayCommandAsync AddStepFromFiposGeneratorCommand
		{
			get
			{
				return new RelayCommandAsync(
					async _ =>
					{
						await ExecuteGenerateOrthoFiposNowButton(false);
					},
					_ => true);
			}
		}
		
		public RelayCommandAsync AddStepFromFiposGeneratorIgnoringRestorativesCommand
		{
			get
			{
				return new RelayCommandAsync(
					async _ =>
					{
						await ExecuteGenerateOrthoFiposNowButton(true);
					},
					_ => true);
			}
		}
	    
		public RelayCommandAsync SubmitRestorativesCommandAsync
		{
			get
			{
				return new RelayCommandAsync(
					async _ =>
					{
						await SubmitRestoratives(false);
					},
					_ => true);
			}
		}

		#region identify complete change instead of step change 20230424
		
		/// <summary>
		/// The numeric values do not follow declaration order, for example ForceInaccessible is 1,
		/// so code should compare by name, not by order.
		/// </summary>
		public enum AcceptButtonState {
			ForceAccessible = 0,
			ForceAccessibleWithoutAcceptedAssumption = 2,
			ForceInaccessible = 1,
			OkAcceptNext = 3
		}
		public event EventHandler<AcceptButtonState> OnUpdateAcceptButtonState;
		
		/// <summary>
		/// Does nothing without a window or when called off its dispatcher thread; the call is not
		/// marshalled. Without a forced state the button is accessible exactly when non-initial
		/// steps exist.
		/// </summary>
		public void UpdateAcceptButtonState(AcceptButtonState? forceState = null)
		{
			if (_cadWindow == null)
				return;
			
			if (!_cadWindow.Dispatcher.CheckAccess())
				return;

			if (forceState == null)
				forceState = HasNonInitialSteps ? AcceptButtonState.ForceAccessible : AcceptButtonState.ForceInaccessible;
			
			OnUpdateAcceptButtonState?.Invoke(this, forceState.Value);
		}
		#endregion

		private void AddStepCommandExecute(object parameter)
		{
			ExecuteAddStep();
		}

		/// <summary>
		/// Gets or generates the ortho patient id, and raises change notifications for the two
		/// download-related properties before building the generator on the current jaw and scene.
		/// </summary>
		private OrthoFiposGenerator CreateOrthoFiposGenerator()
		{
			var jaw = GetJaw();
			var scene = GetScene();
			string patientId = PatientId.GetOrGenerate(jaw, PatientIdPurpose.Ortho).Value;
			RaisePropertyChanged("AlfTypeDownloadComboBox");
			RaisePropertyChanged("DownloadableContentExists");
			return new OrthoFiposGenerator(jaw, scene, patientId);
		}

		/// <summary>
		/// Downloads whichever ALF file type is currently selected in AlfFileTypeToDownload.
		/// </summary>
		private Task DownloadAlfCommandExecute(object parameter)
		{
			return DownloadAlf(AlfFileTypeToDownload);
		}
	}
}
