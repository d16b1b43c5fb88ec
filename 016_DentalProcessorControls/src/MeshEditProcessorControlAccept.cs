/*
 * Runs the accept step of the mesh editor and returns true when the step may be left, or false to
 * stay in it. Processor-specific confirmations come first: a warning for stock abutments and an
 * overlap check for wax-up scans. Next comes an optional jaw intersection check. Then the
 * processor is finalized, affected parts are tagged with the processor types used, and clipped
 * parts are released. After that, merged parts and construction info may be resaved, scan data may
 * be resaved, and the scene may be saved automatically. Instance flags such as
 * _checkForIntersectionsCancelt, _savedConstructionInfo and _savedFreeformScanData carry results
 * between this method and the rest of the control.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalHelperLib.Service;
using DentalNesting;
using DentalProcessorControls.Properties;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Views;
using WPFToothSelectionControlv2;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UserControl = System.Windows.Controls.UserControl;
using Viewer = global::DentalBaseDotNet.Viewer;

namespace DentalProcessorControls
{
	public partial class MeshEditProcessorControl
	{
		private async Task<bool> accept_nextStepAsync()
		{
			// Both holders are using declarations, so they stay in force across every await below
			// and are released on every return or exception.
			using var hourGlass = new HourGlassHolder();
			using var jawMovementLock = new JawMovementLock();
			// The watchdog is taken only when the async helper is already running; when it is
			// null, the cancellation check in the save loop is skipped.
			var watchDogForCancellation = AsyncAwaitHelperIsAlreadyInitializedAndRunning ? AsyncAwaitHelper.WatchDog : null;
			bool dataSaved = false;
			bool resaveSceneToProjectDir = false;
			if (m_processor is StockAbutmentEditProcessor)
			{
				var warningItems = new List<MultiMessageBoxItemData>();
				warningItems.Add(new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.StockAbutmentEditProcessor.AcceptWarning.ProceedAnyway.Title"], ConfigBase.Translation["DentalProcessors.StockAbutmentEditProcessor.AcceptWarning.ProceedAnyway.Message"], (ImageSource)ConfigBase.Icon["Ok.Icon"]));
				warningItems.Add(new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.StockAbutmentEditProcessor.AcceptWarning.StayInStep.Title"], ConfigBase.Translation["DentalProcessors.StockAbutmentEditProcessor.AcceptWarning.StayInStep.Message"], (ImageSource)ConfigBase.Icon["Cancel.Icon"]));
				// The dialog returns the index of the chosen item, so 1 is the second entry, "stay
				// in step", which aborts the accept.
				if (MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.StockAbutmentEditProcessor.AcceptWarning.MessageBox.Title"], ConfigBase.Translation["DentalProcessors.StockAbutmentEditProcessor.AcceptWarning.MessageBox.Message"], warningItems) == 1) return false;
			}
			if (m_processor is WaxupSituScanEditProcessor)
			{
				// Marks overlapping regions first, so SomethingMarked and the island size below
				// describe the overlap and not an earlier selection.
				SelectOverlappingRegions(true);
				if (SomethingMarked)
				{
					double largestIsland = m_processor.CalculateLargestMarkedVertexIsland(CurrentlyAffectedPartsOnlyVisible);
					// The dialog appears only when the largest marked island is larger than the
					// configured area threshold; smaller overlaps pass silently.
					if (largestIsland > ApplicationSettings.WaxupOverlappWarning_IslandAreaThreshold)
					{
						string cancelDescription = ConfigBase.Translation.StringFormat("DentalProcessors.MeshEditProcessor.Overlapp.Cancel.Description", Title);
						List<MultiMessageBoxItemData> overlapItems = new List<MultiMessageBoxItemData>
						{
							new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.MeshEditProcessor.Overlapp.Cut.Title"], ConfigBase.Translation["DentalProcessors.MeshEditProcessor.Overlapp.Cut.Description"], (ImageSource)ConfigBase.Icon["CorrectAutomatically.Icon"]),
							new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.MeshEditProcessor.Overlapp.Continue.Title"], ConfigBase.Translation["DentalProcessors.MeshEditProcessor.Overlapp.Continue.Description"], (ImageSource)ConfigBase.Icon["RightArrowIcon"]),
							new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], cancelDescription, (ImageSource)ConfigBase.Icon["Cancel.Icon"])
						};
						int overlapChoice = MultiMessageBoxMoveable.Show(ConfigBase.Translation["DentalProcessors.MeshEditProcessor.Overlapp.Title"], ConfigBase.Translation["DentalProcessors.MeshEditProcessor.Overlapp.Description"], overlapItems);
						// Choice 0 cuts the overlap, choice 1 continues unchanged, and choice 2
						// cancels the accept.
						switch (overlapChoice)
						{
							case 0:
								// Deletes the marked overlap vertices without refreshing islands
								// or reselecting overlaps, so the deleted region is not marked
								// again.
								DeleteVertices(refreshIslandsAndSelectOverlappingRegions: false, updateSingleVertexSelection: false);
								break;
							default:
								if (overlapChoice == 2) return false;
								break;
						}
					}
				}
			}
			welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("MeshEditor");
			// The check runs only if intersections can be updated, this accept has not already
			// checked them, and removal is enabled. The processor must also be a
			// ScanDataEditProcessor or a previous removal result must exist. An unset automatic
			// setting counts as true here.
			bool checkIntersections = UpdatedJawIntersectionsPossible && !_alreadyCheckedForIntersectionsInAccept && ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJaws && ((m_processor is ScanDataEditProcessor || m_RemoveIntersectionsBetweenJawScanData_Result != null) && ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutomatic.GetValueOrDefault(true));
			if (checkIntersections)
			{
				using (new HourGlassHolder())
				{
					// Removal is redone only when there is no result, the last removal failed, it
					// was only a simulation, or the result was invalidated; an unset success value
					// counts as success.
					if (m_RemoveIntersectionsBetweenJawScanData_Result == null || !m_RemoveIntersectionsBetweenJawScanData_Result.IntersectionRemovalSuccess.GetValueOrDefault(true) || m_RemoveIntersectionsBetweenJawScanData_Result.SimulationOnly || m_RemoveIntersectionsBetweenJawScanData_ResultInvalidated.GetValueOrDefault(false))
					{
						try
						{
							if (this._checkForIntersectionsCancelt)
							{
								// When the articulator runs automatically inside the wizard, the
								// skip option also says that it skips the articulator and shows a
								// different icon.
								bool skipArticulator = ApplicationSettings.ArticulatorAutoRun && IsInsideWizard;
								string skipDescription = ConfigBase.Translation["MeshEditProcessor.NotCheckedIntrusionsYet.Skip.Description"];
								if (skipArticulator) skipDescription += "\n" + ConfigBase.Translation["AutoArticulatorProcessor.SkipArticulator.Description"];
								List<MultiMessageBoxItemData> intrusionItems = new List<MultiMessageBoxItemData>
								{
									new MultiMessageBoxItemData(ConfigBase.Translation["MeshEditProcessor.NotCheckedIntrusionsYet.CheckNow"], ConfigBase.Translation["MeshEditProcessor.NotCheckedIntrusionsYet.CheckNow.Description"], (ImageSource)ConfigBase.Icon["CorrectAutomatically.Icon"]),
									new MultiMessageBoxItemData(ConfigBase.Translation["MeshEditProcessor.NotCheckedIntrusionsYet.Skip"], skipDescription, (ImageSource)(skipArticulator ? ConfigBase.Icon["NoArticulator.Icon"] : ConfigBase.Icon["SkipIcon"]))
								};
								int intrusionChoice = MultiMessageBox.Show(ConfigBase.Translation["MeshEditProcessor.NotCheckedIntrusionsYet.Title"], ConfigBase.Translation["MeshEditProcessor.NotCheckedIntrusionsYet.Description"], intrusionItems);
								// Choosing "check now" clears the cancelled flag so the block
								// below runs the check. Skipping leaves the flag set and, with
								// skipArticulator, clears the articulator rerun requirement.
								if (intrusionChoice == 0) this._checkForIntersectionsCancelt = false;
								else if (skipArticulator) GetJaw().AutoArticulatorRerunRequired = false;
							}
							if (!this._checkForIntersectionsCancelt)
							{
								// Here an unset automatic setting is read as false, so manual
								// removal is requested.
								bool? result = await UpdatedJawIntersections(used_by_wizard: false, manualIntersectionRemoval: !ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutomatic.GetValueOrDefault(false));
								// A null result is treated as success; only an explicit false
								// aborts the accept.
								if (result.GetValueOrDefault(true))
								{
									if (ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutomatic.GetValueOrDefault(false) && ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutomatic_ShowNotification && !this._showIntrusionsRemovedNotificationAfterWizardCompletion) DentalGUIHelper.SolverenNotification.Show("MeshEditProcessor.AutoRemoveIntersections", "MeshEditProcessor.AutoRemoveIntersections.Title", MessageBoxImage.Asterisk);
								}
								else return false;
							}
						}
						catch (UserBreakException)
						{
							// While rejecting, the break is rethrown so the reject path sees it;
							// otherwise it just keeps the user in the step.
							if (_rejecting) throw;
							return false;
						}
					}
				}
			}
			m_processor.FinalizeAction();
			// Affected parts include invisible ones, so hidden parts are tagged as well.
			List<ViewerObject> affectedParts = CurrentlyAffectedPartsIncludingInvisible;
			if (affectedParts != null && affectedParts.Count > 0)
			{
				foreach (ViewerObject viewerObject in affectedParts)
				{
					ToothPart item = viewerObject as ToothPart;
					if (item != null)
					{
						item.SetProcessorsUsed(m_processor.GetType());
						if (m_processor.GetType() != typeof(MeshEditProcessor) && m_processor != null) item.SetProcessorsUsed(typeof(MeshEditProcessor));
						// This adds ScanDataEditProcessor only when the processor derives from it
						// without being exactly that type, so derived editors are also recorded
						// under their base type.
						if (m_processor.GetType() != typeof(ScanDataEditProcessor) && m_processor is ScanDataEditProcessor) item.SetProcessorsUsed(typeof(ScanDataEditProcessor));
					}
				}
			}
			// Parts clipped away during editing are detached from their dependencies before
			// disposal, and the list is cleared so no part is disposed twice.
			foreach (ToothPart toothPart in this._ClippedPartsRemoved)
			{
				RemoveFromParentChildDependency(toothPart);
				toothPart.Dispose();
			}
			this._ClippedPartsRemoved.Clear();
			// This list is read once here and reused for both the merged-part resave and the
			// scan-data resave further down.
			List<ToothPart> modifiedPartsByThisProcessor = ModifiedPartsByThisProcessorSinceStart;
			FinishActionsBeforeAcceptOrSaveScene(resaveSceneToProjectDir: false);
			if (ApplicationSettings.MeshEditorAllowResaveMergedParts)
			{
				List<ToothPart> mergedParts = (from tp in modifiedPartsByThisProcessor
						 where ToothPartTypeCollection.MergedParts.Contains(tp.PartType) || ToothPartTypeCollection.MergedPartsAndPartsThatAreSavedWithoutMerging.Contains(tp.PartType)
						 select tp).ToList();
				// Only parts with a real file name can be resaved; blank names and the
				// "uninitialized_string" placeholder are excluded.
				List<ToothPart> modifiedSavedParts = (from tp in mergedParts
										 where !string.IsNullOrWhiteSpace(tp.FileName) && tp.FileName != "uninitialized_string"
										 select tp).ToList();
				if (modifiedSavedParts.Count > 0)
				{
					if (ApplicationSettings.TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist)
					{
						// Removes prosthetic bases whose first sub-object type string does not
						// equal the part type name, so they are not saved as production output.
						modifiedSavedParts.RemoveAll((ToothPart tp) => tp.PartType == ToothPartType.ProstheticBase && tp.GetMeshData_String("SubObject_TypeString_0") != tp.PartType.ToString());
					}
					bool abutmentLimitsViolated = false;
					// For each tooth, the functor picks its first part that is in the resave list,
					// so validation checks only the parts about to be saved.
					SelectToothPartFunctor selectToothPartFunctor = new SelectToothPartFunctor(t => t.Parts.FirstOrDefault(modifiedSavedParts.Contains));
					// Validation shows its errors in any case, but only blocks saving when the
					// setting forbids saving past a limit violation.
					if (AbutmentDesignLimitValidator.ValidateAbutmentDesignLimitsAndShowErrorsDirectly(((IProcessor)m_processor).ApplicableTeeth, selectToothPartFunctor, Title).Count > 0 && ApplicationSettings.AbutmentDesignLimitsForbidsSaveInFreeformMerged)
					{
						abutmentLimitsViolated = true;
					}
					if (!abutmentLimitsViolated)
					{
						string saveQuestion = SaveModifiedPartsToOutputFilesQuestion_GenerateMessageString(modifiedSavedParts, "SaveModifiedPartsAgain");
						bool savedAnyPart = false;
						// Saving goes ahead when parts remain, output writing is allowed, and one
						// more condition holds. That condition is an autorun benchmark, no main
						// window, a stored "yes" from the main window, or, with no stored answer,
						// the user answering Yes. A stored "no" leads to the else branch.
						if (modifiedSavedParts.Count > 0 && !Viewer.CustomerDisableOutputWriting && ((ApplicationSettings.AutoRun && ApplicationSettings.AutoRunBenchmark) || this.GetDentalCADWindow() == null || this.GetDentalCADWindow().DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow == true || (!this.GetDentalCADWindow().DoesControlWriteDataToHardDiscOnAccept_MessageBoxResultFromMainWindow.HasValue && SolverenMessageBox.Show(saveQuestion, ConfigBase.Translation["Save"], MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)))
						{
							// Sets the project directory as current, to check write access before
							// any file is written.
							GetJaw().ProjectDirSetCurrentDirectoryToCheckWriteAccess();
							string failedFiles = "";
							foreach (ToothPart p in modifiedSavedParts)
							{
								int? meshData_Int = p.GetMeshData_Int("NestingProductionProcessorProduced");
								// An existing nesting production marker is reset to -1 because the
								// part has changed.
								if (meshData_Int.HasValue) p.SetMeshData_Int("NestingProductionProcessorProduced", -1);
								// When production saving is disabled, the part is only flagged as
								// pending and no file is written.
								if (ApplicationSettings.SaveFileToProductionDisabled) p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
								else if (await AsyncAwaitHelper.callFuncAsync(() => p.SaveFileNameIfNotEmpty(useSaveFileName: true)) != RetVal.SUCCESS)
								{
									// A save failure while cancellation is pending becomes a user
									// break instead of a pending flag.
									if (watchDogForCancellation != null && watchDogForCancellation.CancellationPending) throw new UserBreakException();
									p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
									failedFiles = failedFiles + p.SaveFileName + Environment.NewLine;
								}
								else
								{
									p.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 0);
									// A saved generated antagonist alone does not count, so it
									// does not trigger the construction info export below.
									if (p.PartType != ToothPartType.GeneratedAntagonistForInitialAlignment) savedAnyPart = true;
								}
							}
							if (!string.IsNullOrEmpty(failedFiles)) SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + failedFiles);
							if (ApplicationSettings.NestingAlwaysEnqueueOnMergeParts && NestingQueueProcessor.UseNestingQueue())
							{
								try
								{
									// Enqueue errors are reported without throwing, so the accept
									// continues.
									NestingQueueProcessor.Enqueue(modifiedSavedParts, ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex);
								}
								catch (Exception ex)
								{
									ErrorReporting.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", ex), exceptionIfApproriate: false);
								}
							}
						}
						else
						{
							// When saving is declined or not allowed, every part is flagged
							// pending so the save can be done later.
							if (modifiedSavedParts.Count > 0) foreach (ToothPart pendingPart in modifiedSavedParts) pendingPart.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
						}
						if (savedAnyPart)
						{
							// Other parts that must be on disk before construction info can be
							// exported are saved first; their failures are only listed to the
							// user.
							List<ToothPart> additionalParts = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(GetJaw(), ConstructionInfoFileWriter.InfoType.Undefined, modifiedSavedParts);
							if (additionalParts != null && additionalParts.Count > 0)
							{
								string failedAdditionalFiles = "";
								foreach (ToothPart p in additionalParts)
								{
									if ((await AsyncAwaitHelper.callFuncAsync(() => p.SaveFileNameIfNotEmpty(useSaveFileName: true))) != RetVal.SUCCESS) failedAdditionalFiles = failedAdditionalFiles + p.SaveFileName + Environment.NewLine;
								}
								if (!string.IsNullOrEmpty(failedAdditionalFiles)) SolverenMessageBox.Show(ConfigBase.Translation["ErrorSavingFile"] + "\n" + failedAdditionalFiles);
							}
							// If no construction info file was written, a session event naming the
							// processor type is logged, but the accept still proceeds.
							if ((await AsyncAwaitHelper.callFuncAsync(() => ConstructionInfoFileWriter.WriteConstructionInfoFiles(showErrorMessages: true, GetJaw(), ConstructionInfoFileWriter.InfoType.Undefined, Viewer.Jaw, modifiedSavedParts))).Count == 0) ErrorReporting.AddSessionEvent("ErrorExportConstructionInfoFilesDidNotWriteAnyFiles(Processor=" + m_processor.GetType() + ")");
							resaveSceneToProjectDir = true;
							dataSaved = true;
							this._savedConstructionInfo = true;
						}
					}
				}
			}
			// The label shows that no jaw intrusions were found, so the jaw no longer needs
			// intersection checks in mesh editing.
			if (labelNoJawIntrusionsFound.Visibility == Visibility.Visible) GetJaw().CheckScandataIntersectionsInEditMeshs = false;
			if (ApplicationSettings.FreeformAndEditScandataResaveToFile)
			{
				bool? resaveResult = new ResaveScandataService().ResaveScanDataEditorIfRequired(CurrentlyAffectedPartsIncludingInvisible.Where((DentalBaseDotNet.ViewerObject v) => v is ToothPart).Cast<ToothPart>().ToList(), Title, modifiedPartsByThisProcessor);
				// Only an explicit false aborts; null or true continue and count as saved data.
				if (resaveResult == false) return false;
				this._savedFreeformScanData = true;
				dataSaved = true;
			}
			if (ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts && ApplicationSettings.MeshEditorAutoSaveSceneAfterSaveAfterChangesInWizard && IsInsideWizard) resaveSceneToProjectDir = true;
			// An unset "always" setting falls back to dataSaved. For example, when null and data
			// was saved, the scene is saved; when null and nothing was saved, and no resave was
			// requested, it is not.
			if (ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts && (resaveSceneToProjectDir || ApplicationSettings.MeshEditorAutoSaveSceneAfterSaveAlways.GetValueOrDefault(dataSaved))) await AutoSaveSceneToProjectDirForProcessorAsync(sceneChanged: false, waitForCompletion: true);
			// The lock is disposed and set to null so a later accept does not dispose it again.
			if (this._distanceToAntagonistVisualizationLock != null)
			{
				this._distanceToAntagonistVisualizationLock.Dispose();
				this._distanceToAntagonistVisualizationLock = null;
			}
			if (this._showIntrusionsRemovedNotificationAfterWizardCompletion) DentalGUIHelper.SolverenNotification.Show(string.Format(ConfigBase.Translation["MeshEditProcessor.ScanDataEditorRemoveIntersectionsFromJawsAutoRemoveThresholdDistanceBetweenJaws.Applied"], ApplicationSettings.ScanDataEditorRemoveIntersectionsFromJawsAutoRemoveThresholdDistanceBetweenJaws), "MeshEditProcessor.ScanDataEditorRemoveIntersectionsFromJawsAutoRemoveThresholdDistanceBetweenJaws.Applied.Title", MessageBoxImage.Asterisk);
			// true lets the caller leave the step; every earlier false keeps the user in it.
			return true;
		}
	}
}
