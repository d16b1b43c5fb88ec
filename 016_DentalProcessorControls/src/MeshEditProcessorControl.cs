/*
 * Checks the upper and lower jaw scan meshes for intersections in the mesh editor, can remove
 * them, and updates the false-colour bar, intrusion-depth label and cut button to match.
 * UpdateJawIntersections splits the affected scan parts by jaw and computes an intersection result
 * in the background through CreateRemoveIntersectionsBetweenJawScanData_Result. It then uses
 * settings thresholds and, when asking is allowed, a MultiMessageBox to choose between removing,
 * keeping or staying in the editor. The cached result in
 * m_RemoveIntersectionsBetweenJawScanData_Result and its invalidation flag decide whether a new
 * computation is needed. The result assigned to RemoveIntersectionsBetweenJawScanData_Result is
 * kept, and other results are disposed on the way out.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace DentalProcessorControls
{
	public partial class MeshEditProcessorControl : IProcessorControl, IMouseOverHandler
	{
		/// <summary>
		/// Returns null when the check does not apply or an exception other than UserBreakException
		/// occurs. Returns true when the check finished and its result was stored. Returns false
		/// when the user chose to stay in the editor, or when an automatic removal left too deep an
		/// intrusion and no question could be asked.
		/// </summary>
		private async Task<bool?> UpdateJawIntersections(bool askToDoIt, bool simulationOnly)
		{
			// With the feature switched off in settings, nothing is computed and the UI is left
			// untouched.
			if (!DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJaws)
			{
				return null;
			}
			if (base.CurrentlyAffectedPartsIncludingInvisible == null || base.CurrentlyAffectedPartsIncludingInvisible.Count == 0)
			{
				return null;
			}
			// In AutoRun mode no dialog may appear, so the method behaves as if it had been called
			// without asking.
			if (DentalData.Config.ApplicationSettings.AutoRun)
			{
				askToDoIt = false;
			}
			welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MeshEditor.UpdateJawIntersections");
			// The panel stays hidden unless both jaws are found; it is shown again further down.
			PanelAnatomicDistanceFalseColorBarVisibility = Visibility.Collapsed;
			List<ToothPart> lowerParts = new List<ToothPart>();
			List<ToothPart> upperParts = new List<ToothPart>();
			foreach (ViewerObject currentlyAffectedPartsIncludingInvisible in base.CurrentlyAffectedPartsIncludingInvisible)
			{
				ToothPart toothPart = currentlyAffectedPartsIncludingInvisible as ToothPart;
				if (toothPart != null && ToothPartTypeCollection.ScanDataOfJaw.Contains(toothPart.PartType))
				{
					// Parts whose jaw side is unknown cannot be assigned to a jaw, so they are
					// left out.
					if (!toothPart.IsUpper.HasValue)
					{
						continue;
					}
					// A single unregistered jaw scan stops the whole check, and the cached result
					// is dropped so it cannot be reused later.
					if (toothPart.IsUnregistered == true)
					{
						if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
						{
							m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
							m_RemoveIntersectionsBetweenJawScanData_Result = null;
						}
						return null;
					}
					if (toothPart.IsUpper.Value)
					{
						upperParts.Add(toothPart);
					}
					else
					{
						lowerParts.Add(toothPart);
					}
				}
			}
			// Intersections need both jaws, so at least one part on each side is required.
			if (lowerParts.Count == 0 || upperParts.Count == 0)
			{
				return null;
			}
			// Union removes duplicates; this list is what gets registered for undo and backed up
			// around every change.
			List<ToothPart> jawScanDatasWhereIntersectionsMayHaveBeenChanged = Enumerable.ToList<ToothPart>(Enumerable.Union<ToothPart>(upperParts, lowerParts));
			PanelAnatomicDistanceFalseColorBarVisibility = Visibility.Visible;
			labelIntrusionDepth.Visibility = Visibility.Hidden;
			// Removal without any dialog only happens when asking and simulation are both off and
			// a cached result exists that is not invalidated. Here a null flag counts as not
			// invalidated, while the checks below treat null as invalidated, so a null flag both
			// allows direct removal and forces a fresh computation.
			bool doItNowDirectlyWithoutAsking = !askToDoIt && !simulationOnly && m_RemoveIntersectionsBetweenJawScanData_Result != null && !m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated.GetValueOrDefault();
			bool hasChanged = false;
			RemoveIntersectionsBetweenJawScanData_Result removalResult = null;
			try
			{
				// If the jaw is missing or its articulator orientation is unknown, the try body is
				// skipped and the method returns null.
				if (GetJaw() != null && GetJaw().HasArticulatorOrientation.HasValue)
				{
					// A cached result can be shown again only when the flag is explicitly false
					// and no direct removal was requested.
					bool supportQuickReactivationAfterAlreadyDone = !m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated.GetValueOrDefault(true) && !doItNowDirectlyWithoutAsking;
					// An invalidated or never-set flag is reset and the old result is disposed, so
					// the computation below starts fresh.
					if (m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated.GetValueOrDefault(defaultValue: true))
					{
						m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated = false;
						if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
						{
							m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
							m_RemoveIntersectionsBetweenJawScanData_Result = null;
						}
					}
					labelIntrusionDepth.Visibility = Visibility.Hidden;
					using (new HourGlassHolder())
					{
						if (doItNowDirectlyWithoutAsking)
						{
							// Parts are registered with undo and backed up before the direct run
							// changes them.
							foreach (ToothPart item in jawScanDatasWhereIntersectionsMayHaveBeenChanged)
							{
								m_processor.m_UndoRedoControlInformation.AddPart(item, false);
							}
							ToothPart.Backup_StoreData_And_Synchronize(jawScanDatasWhereIntersectionsMayHaveBeenChanged);
						}
						bool upsideDown = false;
						// Inside this branch the orientation has a value, so upsideDown is true
						// exactly when it is false and no data alignment is assumed.
						if (GetJaw() != null && !GetJaw().HasArticulatorOrientation.GetValueOrDefault() && !GetJaw().HasArticulatorDataAlignmentAssumed)
						{
							upsideDown = true;
						}
						if (DentalData.Config.ApplicationSettings.ScanDataEditorLayoutWithExpanders && _panel_anatomicDistanceFalseColorBarExpander != null && _panel_anatomicDistanceFalseColorBarExpander.IsVisible)
						{
							_panel_anatomicDistanceFalseColorBarExpander.IsExpanded = true;
						}
						// Quick reactivation reuses the cached result instead of running the
						// computation again.
						if (supportQuickReactivationAfterAlreadyDone)
						{
							res = m_RemoveIntersectionsBetweenJawScanData_Result;
						}
						else
						{
							StatusLabel.Text = doItNowDirectlyWithoutAsking ? ConfigBase.Translation["Articulator.RemoveIntersections"] : ConfigBase.Translation["Articulator.CheckIntersections"];
							StatusLabel.Visibility = Visibility.Visible;
							// The three-argument overload runs through AsyncAwaitHelper, so the UI
							// thread is not blocked while the result is built.
							res = await ((ProcessorViewBase)this).AsyncAwaitHelper.callFuncAsync<RemoveIntersectionsBetweenJawScanData_Result>(() => CreateRemoveIntersectionsBetweenJawScanData_Result(lowerParts, upperParts, upsideDown));
						}
						// After a direct run the meshes are backed up again and counted as
						// changed, which later triggers the deselect in finally.
						if (doItNowDirectlyWithoutAsking)
						{
							ToothPart.Backup_StoreData_And_Synchronize(jawScanDatasWhereIntersectionsMayHaveBeenChanged);
							hasChanged = true;
						}
						_noIntrusionCase = false;
						// Results at or below the ignore-too-low depth count as no intrusion,
						// unless this is the direct-removal path.
						if (res != null && (doItNowDirectlyWithoutAsking || (res.IntersectionMaxDeformation.HasValue && res.IntersectionMaxDeformation.Value > DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsIgnoreTooLowValue)))
						{
							anatomicDistanceFalseColorBar.Visibility = Visibility.Visible;
							cb_anatomicDistanceFalseColorBar.Visibility = Visibility.Visible;
							btn_anatomicDistanceCut.Visibility = Visibility.Visible;
							labelNoJawIntrusionsFound.Visibility = Visibility.Collapsed;
							btn_anatomicDistanceCut_SetRefreshMode(!simulationOnly);
							// Decision code used below: 0 removes the intrusion, 1 keeps it, and 2
							// stays in the mesh editor.
							int model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 0;
							if (doItNowDirectlyWithoutAsking)
							{
								model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 0;
								if (!simulationOnly)
								{
									welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveWithoutAsking");
								}
							}
							else if (simulationOnly)
							{
								model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 1;
							}
							else if (!askToDoIt)
							{
								welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveWithoutAsking");
								model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 0;
							}
							else if (res.IntersectionMaxDeformation.HasValue)
							{
								if (res.IntersectionMaxDeformation.Value <= DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsIgnoreTooLowValue)
								{
									model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 1;
									welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveDueToIgnoreValue");
								}
								else if (res.IntersectionMaxDeformation.Value >= DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsIgnoreTooHighValue)
								{
									// Too deep to remove automatically. The user may only stay in
									// the editor or exit without removing.
									welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.NoAutoRemoveDueToTooHighValue");
									// Leaving in this state skips the articulator when it runs
									// automatically inside a wizard, and the exit option text and
									// icon say so.
									bool exitSkipsArticulator = DentalData.Config.ApplicationSettings.ArticulatorAutoRun && base.IsInsideWizard;
									string exitDescription = ConfigBase.Translation["JawIntrusionDistanceRemovalNotPossibleBecauseTooDeep.ExitMeshEditor.Description"];
									if (exitSkipsArticulator)
									{
										exitDescription = exitDescription + "\n" + ConfigBase.Translation["AutoArticulatorProcessor.SkipArticulator.Description"];
									}
									// Dialog index 0 is the stay option, which maps to code 2; any
									// other answer maps to 1.
									if (MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalNotPossibleBecauseTooDeep", new object[1] { Math.Round(res.IntersectionMaxDeformation.Value, 3) }), new List<MultiMessageBoxItemData>
									{
										new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemovalNotPossibleBecauseTooDeep.StayInMeshEditor"], ConfigBase.Translation["JawIntrusionDistanceRemovalNotPossibleBecauseTooDeep.StayInMeshEditor.Description"], (ImageSource)ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"]),
										new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemovalNotPossibleBecauseTooDeep.ExitMeshEditor"], exitDescription, (ImageSource)(exitSkipsArticulator ? ConfigBase.Icon["NoArticulator.Icon"] : ConfigBase.Icon["SkipIcon"]))
									}) == 0)
									{
										model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 2;
									}
									else
									{
										model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 1;
										if (exitSkipsArticulator)
										{
											GetJaw().AutoArticulatorRerunRequired = false;
										}
									}
								}
								else
								{
									// For depths between the auto-remove threshold and the
									// too-high value, the user is asked; at or below that
									// threshold, removal happens without a question.
									if (!(res.IntersectionMaxDeformation.Value <= DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutoRemoveThresholdDistanceBetweenJaws))
									{
										string keepDescription = ConfigBase.Translation["DontRemoveJawIntrusion.Description"];
										bool keepSkipsArticulator = DentalData.Config.ApplicationSettings.ArticulatorAutoRun && base.IsInsideWizard && res.IntersectionMaxDeformation.Value >= DentalData.Config.ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsCancelBecauseTooHighValue;
										if (keepSkipsArticulator)
										{
											keepDescription = keepDescription + "\n" + ConfigBase.Translation["DontRemoveJawIntrusionShowOtherOptions.Description"] + "\n" + ConfigBase.Translation["AutoArticulatorProcessor.SkipArticulator.Description"];
										}
										// The three options are ordered so that the chosen index
										// is the decision code itself: remove, keep, stay.
										model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalWarningQuestion.InMeshEditor", new object[1] { Math.Round(res.IntersectionMaxDeformation.Value, 3) }), new List<MultiMessageBoxItemData>
										{
											new MultiMessageBoxItemData(ConfigBase.Translation["RemoveJawIntrusion"], ConfigBase.Translation["RemoveJawIntrusion.Description"], (ImageSource)ConfigBase.Icon["CorrectAutomatically.Icon"]),
											new MultiMessageBoxItemData(ConfigBase.Translation["DontRemoveJawIntrusion"], keepDescription, (ImageSource)(keepSkipsArticulator ? ConfigBase.Icon["NoArticulator.Icon"] : ConfigBase.Icon["SkipIcon"])),
											new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemoval.StayInMeshEditor"], ConfigBase.Translation["JawIntrusionDistanceRemoval.StayInMeshEditor.Description"], (ImageSource)ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"])
										});
										if (model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer == 0)
										{
											welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveDueToUserAnsweredYes");
										}
										else
										{
											welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.NoAutoRemoveDueToUserAnsweredNo");
										}
										// The non-short-circuit & still gives the plain AND here;
										// keeping a deep intrusion inside a wizard clears the
										// articulator rerun request.
										if (model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer == 1 & keepSkipsArticulator)
										{
											GetJaw().AutoArticulatorRerunRequired = false;
										}
									}
									else
									{
										welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveDueThresholdDistanceBetweenJaws");
										model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 0;
									}
								}
							}
							else
							{
								// Without a measured depth, nothing is removed.
								model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 1;
								welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.NoAutoRemoveDueToProbablyNotRequired");
							}
							HourGlassHolder disposeMe2 = new HourGlassHolder();
							try
							{
								// The direct path runs this pass too, as a simulation, so the
								// displayed result shows the state after the earlier removal.
								if (model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer == 0 || doItNowDirectlyWithoutAsking)
								{
									bool simulationOnlyNow = doItNowDirectlyWithoutAsking;
									HourGlassHolder disposeMe = new HourGlassHolder();
									try
									{
										// A confirmed removal registers undo and backs up the
										// meshes before they are modified.
										if (!simulationOnlyNow)
										{
											foreach (ToothPart scanPart in jawScanDatasWhereIntersectionsMayHaveBeenChanged)
											{
												m_processor.m_UndoRedoControlInformation.AddPart(scanPart, false);
											}
											ToothPart.Backup_StoreData_And_Synchronize(jawScanDatasWhereIntersectionsMayHaveBeenChanged);
										}
										StatusLabel.Text = simulationOnlyNow ? ConfigBase.Translation["Articulator.CheckIntersections"] : ConfigBase.Translation["Articulator.RemoveIntersections"];
										StatusLabel.Visibility = Visibility.Visible;
										if (DentalData.Config.ApplicationSettings.ScanDataEditorLayoutWithExpanders && _panel_anatomicDistanceFalseColorBarExpander != null && _editOptionsExpander != null)
										{
											_panel_anatomicDistanceFalseColorBarExpander.IsExpanded = true;
											// Edit options collapse unless model-creator mode is
											// on and its expanders are not mutually exclusive.
											if (!DentalData.Config.ApplicationSettings.ModelCreatorMode || (DentalData.Config.ApplicationSettings.ModelCreatorMode && DentalData.Config.ApplicationSettings.ScanDataEditorExpandersMutuallyExclusiveInModelCreatorMode))
											{
												_editOptionsExpander.IsExpanded = false;
											}
										}
										// The four-argument overload takes the simulation flag, so
										// the same call either only measures or really removes.
										removalResult = await ((ProcessorViewBase)this).AsyncAwaitHelper.callFuncAsync<RemoveIntersectionsBetweenJawScanData_Result>(() => CreateRemoveIntersectionsBetweenJawScanData_Result(lowerParts, upperParts, upsideDown, simulationOnlyNow));
										// A null result or a remaining depth of 0 or less means
										// nothing is left, so both results are disposed and the
										// no-intrusion UI is used.
										if (removalResult == null || !(removalResult.IntersectionMaxDeformation.GetValueOrDefault(0.0) > 0.0))
										{
											_noIntrusionCase = true;
											removalResult?.Dispose();
											if (res != null)
											{
												res.Dispose();
												res = null;
											}
											if (!simulationOnlyNow)
											{
												hasChanged = true;
											}
										}
										else
										{
											// In the real removal the changed meshes are backed up
											// again, and the new result replaces the old one as
											// the displayed result.
											if (!simulationOnlyNow)
											{
												ToothPart.Backup_StoreData_And_Synchronize(jawScanDatasWhereIntersectionsMayHaveBeenChanged);
												hasChanged = true;
											}
											res.Dispose();
											res = removalResult;
										}
										btn_anatomicDistanceCut_SetRefreshMode(!simulationOnlyNow);
									}
									finally
									{
										disposeMe?.Dispose();
									}
								}
							}
							finally
							{
								disposeMe2?.Dispose();
							}
							// A null res here comes from the no-intrusion case above.
							if (res != null)
							{
								if (res.IntersectionMarkersCreated.Length != 0)
								{
									anatomicDistanceFalseColorBar.Visibility = Visibility.Visible;
									// The colour scale maximum comes from settings, not from the
									// measured depth.
									anatomicDistanceFalseColorBar.MaxValue = DentalData.Config.ApplicationSettings.ArticulatorSupportRemoveIntersectionsMaxDistanceVisualization;
									cb_anatomicDistanceFalseColorBar.Visibility = Visibility.Visible;
									cb_anatomicDistanceFalseColorBar.IsChecked = true;
								}
								else
								{
									anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
									cb_anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
								}
								labelIntrusionDepth.Visibility = Visibility.Visible;
								// The depth is rounded to three decimals with the current culture,
								// so 0.12345 is shown as "0.123 mm".
								labelIntrusionDepth.Content = ConfigBase.Translation["JawIntrusionDistance"] + " " + Math.Round(res.IntersectionMaxDeformation.Value, 3).ToString() + " mm";
								if (model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer == 0)
								{
									// Storing the result before any of the returns below keeps the
									// finally block from disposing it.
									RemoveIntersectionsBetweenJawScanData_Result = res;
									// Removal counts as failed when the remaining depth is above
									// the largest of three settings; with values 0.1, 0.2 and
									// 0.05, a remaining 0.25 fails and a remaining 0.15 passes.
									if (res.IntersectionMaxDeformation.Value > Math.Max(DentalData.Config.ApplicationSettings.ThresholdDistanceBetweenJaws, Math.Max(DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsIgnoreOnTrieButFailedValue, DentalData.Config.ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsIgnoreTooLowValue)))
									{
										welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveFailedWithHighRemaining");
										if (askToDoIt)
										{
											bool exitSkipsArticulator = DentalData.Config.ApplicationSettings.ArticulatorAutoRun && base.IsInsideWizard && res.IntersectionMaxDeformation.Value >= DentalData.Config.ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsCancelBecauseTooHighValue;
											string exitDescription = ConfigBase.Translation["JawIntrusionDistanceRemovalTriedButRemainingTooHigh.ExitMeshEditor.Description"];
											if (exitSkipsArticulator)
											{
												exitDescription = ConfigBase.Translation["AutoArticulatorProcessor.SkipArticulator.Description"] + "\n" + exitDescription;
											}
											// Index 0 means stay, so the method returns false and
											// the editor stays open.
											if (MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalTriedButRemainingTooHigh", new object[1] { Math.Round(res.IntersectionMaxDeformation.Value, 3) }), new List<MultiMessageBoxItemData>
											{
												new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemoval.StayInMeshEditor"], ConfigBase.Translation["JawIntrusionDistanceRemoval.StayInMeshEditor.Description"], (ImageSource)ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"]),
												new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemovalTriedButRemainingTooHigh.ExitMeshEditor"], exitDescription, (ImageSource)(exitSkipsArticulator ? ConfigBase.Icon["NoArticulator.Icon"] : ConfigBase.Icon["SkipIcon"]))
											}) == 0)
											{
												model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 2;
												return false;
											}
											if (exitSkipsArticulator)
											{
												GetJaw().AutoArticulatorRerunRequired = false;
											}
											model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer = 1;
										}
										else
										{
											// Without asking, a failed removal is reported only
											// through the false return value.
											return false;
										}
									}
									else
									{
										welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.AutoRemoveProbablyWorked");
									}
								}
								else if (model5ToModel5K5DistanceBetweenAffectedMarkerRemovalAnswer == 2)
								{
									// Staying in the editor keeps the result visible but returns
									// false.
									RemoveIntersectionsBetweenJawScanData_Result = res;
									return false;
								}
							}
							else
							{
								_noIntrusionCase = true;
							}
						}
						else
						{
							_noIntrusionCase = true;
						}
						// _noIntrusionCase is set in each path above, and it switches the panel
						// between the "no intrusions found" label and the active cut controls.
						if (_noIntrusionCase.GetValueOrDefault())
						{
							welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.NoIntrusionCase");
							anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
							cb_anatomicDistanceFalseColorBar.Visibility = Visibility.Collapsed;
							btn_anatomicDistanceCut.Visibility = Visibility.Collapsed;
							labelNoJawIntrusionsFound.Visibility = Visibility.Visible;
							btn_anatomicDistanceCut_SetRefreshMode(true);
						}
						else
						{
							welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ScanDataEditorRemoveIntersectionsFromJaws.YesIntrusionCase");
							btn_anatomicDistanceCut_SetRefreshMode(false);
						}
						// This is the result that finally keeps; any other res or removalResult is
						// disposed there.
						RemoveIntersectionsBetweenJawScanData_Result = res;
						return true;
					}
				}
			}
			catch (UserBreakException)
			{
				// A user cancel invalidates the visualization and is rethrown to the caller.
				if (m_processor != null)
				{
					InvalidateJawIntersectionVisualization(true, true);
				}
				throw;
			}
			catch (Exception ex)
			{
				// Other exceptions are reported without rethrowing, and the panel is hidden, so
				// the method ends by returning null.
				ErrorReporting.HandleException(new Exception("ArticulatorRemoveIntersections crash", ex), false);
				PanelAnatomicDistanceFalseColorBarVisibility = Visibility.Collapsed;
			}
			finally
			{
				if (m_processor != null)
				{
					StatusLabel.Visibility = Visibility.Collapsed;
					if (hasChanged)
					{
						// After changing the meshes, the selection is cleared through the same
						// handler as the select-none button.
						buttonSelectNone_Click(null, null);
					}
					// Results that were not stored as the current result are disposed here, on
					// every exit path.
					if (res != null && res != RemoveIntersectionsBetweenJawScanData_Result)
					{
						res.Dispose();
						res = null;
					}
					if (removalResult != null && removalResult != RemoveIntersectionsBetweenJawScanData_Result)
					{
						removalResult.Dispose();
						removalResult = null;
					}
					// The edit options expander is opened by default only when the call did not
					// come from the intersection button.
					if (DentalData.Config.ApplicationSettings.ScanDataEditorLayoutWithExpanders && DentalData.Config.ApplicationSettings.ScanDataEditorExpandEditOptionsExpanderPerDefault && _editOptionsExpander != null && !isUpdatedJawIntersectionsCalledFromButton)
					{
						_editOptionsExpander.IsExpanded = true;
					}
				}
			}
			// Reached when the jaw lacks an articulator orientation state or after a reported
			// exception.
			return null;
		}
	}
}
