/*
 * Submits the jaw's orthodontic planning data to the cloud backend and regenerates report
 * screenshots and pages for the report step. SubmitObjectsToCloudBackendOrtho runs a fixed
 * sequence: it refreshes the backend state, sanitizes the tooth parts, uploads the restorative
 * feedback and auto-saves the scene under the returned planning ID. If the fit checker cancels
 * that save, the previous ID and upload hash are restored.
 * WaitAfterThisUpdateAndResetDeferredCallInProgress rebuilds common, smile-creator and ortho
 * screenshots through _contentGenerator, then the pages. The _updateEventId counter stops an older
 * run from changing the view after a newer one has started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalData.Midas;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.MidasProcessorControl.Services;
using DentalProcessorControls.Ortho;
using DentalProcessorControls.Properties;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Report;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalProcessorControls.SmileDesign.VisualSetups;
using DentalProcessors;
using DentalProcessors.Views;
using DentalServices;
using DentalServices.Application;
using welnodor.Maintenance;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
	public partial class ReportPageViewModel : WizardStepBase
	{
		private async Task SubmitObjectsToCloudBackendOrtho()
		{
			try
			{
				ServiceRequestReason? reason = new ServiceRequestReason(reason: "SmileCreator.ReportPageViewModel.SubmitObjectsToCloudBackendOrtho");
				ErrorReporting.AddSessionEvent("SmileCreator.SubmitObjectsToCloudBackendOrtho");
				SolverenAppInfo.StatisticsLogUsage("SmileCreator.SubmitObjectsToCloudBackendOrtho");
				// When the precondition check fails, nothing is uploaded or changed; the method
				// only logs an event and returns.
				if (!CheckIfSubmitRestorativesCanBeExecuted(true))
				{
					ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.SubmitRestorativesCannotBeExecuted", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "SubmitObjectsToCloudBackendOrtho", null, reason.ToSessionEventString());
				}
				else
				{
					// If any restorative plan items come back, the ortho report content is marked
					// stale and the model is deep-copied into the content generator, so later
					// screenshots use the new plan.
					if (OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(_model.Jaw, _model.Jaw.Teeth, null, _model.MainWindow, false, false, false, null, false, null, false)?.Count() > 0)
					{
						IsOrthoContentValid = false;
						_contentGenerator?.DeepCopySmileDesign(_model);
					}
					// These two values are the rollback point used only when the fit checker
					// cancels the auto-save further down.
					PlanningId oldPlanningId = _model.Jaw.PlanningId;
					List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> oldHashList = _model.Jaw.smileDesignSettings?.SolverenOrthoLastBackendUploadHash;
					using IDisposable disposable = StartWaiting();
					// The new hash list is stored and the force flag is cleared before the upload.
					// On upload failure or a missing planning ID they are not put back; only the
					// canceled-save path restores the old hash list.
					List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> updatedHashList = GenerateMeshGeometryHashWithMatrixList("SubmitObjectsToCloudBackend");
					if (_model.Jaw.smileDesignSettings == null)
					{
						_model.Jaw.smileDesignSettings = new DentalData.Jaw.SmileDesignSettings();
					}
					_model.Jaw.smileDesignSettings.SolverenOrthoLastBackendUploadHash = updatedHashList;
					_model.Jaw.smileDesignSettings.ForceSubmitObjectsToCloudBackend = false;
					// An existing patient ID is reused, otherwise one is generated on the jaw, so
					// backend requests get a stable identifier.
					string patientIDForBackendRequests = PatientId.GetOrGenerate(_model.Jaw).Value;
					OrthoFiposGenerator orthoFiposGenerator = new OrthoFiposGenerator(_model.Jaw, _model.Scene, patientIDForBackendRequests);
					// The backend state is updated before the feature upload, and both use this
					// same generator and reason.
					await orthoFiposGenerator.UpdateBackendState(CancellationToken.None, reason);
					RaisePropertyChanged("CopyIdToClipboardAvailable");
					List<ToothPart> toothParts = new SceneElementProvider().GetPrioritizedToothParts(_model.Jaw);
					SanitizationService sanitizationService = new SanitizationService();
					using FeatureLabelBackupList featureLabelBackupList = new FeatureLabelBackupList(((IEnumerable<ViewerObject>)toothParts).ToList());
					if (toothParts != null)
					{
						sanitizationService.EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(_model.Jaw, toothParts);
					}
					// Axes are estimated after gingiva parts are assigned, so the upload below
					// sees fully assigned tooth parts.
					sanitizationService.EstimateAxesIfNotSet(_model.Jaw, toothParts);
					ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "SubmitObjectsToCloudBackendOrtho", null, reason.ToSessionEventString());
					(bool success, PlanningIdOrtho resultPlanningId) = await orthoFiposGenerator.UploadRestorativeFeedBackAsync(_model.Jaw, toothParts, _currentStep.FiPosRequestId, new AsyncOperationWatchDog(), true, CancellationToken.None, reason);
					if (!success)
					{
						// With random patient IDs enabled, the user gets an extra message
						// explaining the failed upload; the failure is logged in either case.
						if (DentalData.Config.ApplicationSettings.UseRandomPatientId)
						{
							SolverenMessageBox.Show(ConfigBase.Translation["SmileDesign.Report.SubmitRestorativesToCloudBackendOrtho.RandomPatientIDActive.Message"], ConfigBase.Translation["SmileDesign.Report.SubmitRestorativesToCloudBackendOrtho.RandomPatientIDActive.Title"], MessageBoxButton.OK, MessageBoxImage.Hand);
						}
						ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.UploadRestorativeFeedbackFailed", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "SubmitObjectsToCloudBackendOrtho", null, reason.ToSessionEventString());
					}
					else
					{
						ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.Ended", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "SubmitObjectsToCloudBackendOrtho", null, reason.ToSessionEventString());
						SolverenAppInfo.StatisticsLogUsage("SmileCreator.SubmitObjectsToCloudBackend.Ended");
						if (resultPlanningId != null)
						{
							_model.Jaw.PlanningId = resultPlanningId;
							// The current draw modes are saved, set to NormalMode for the save,
							// and then put back afterward.
							RenderEffectDrawMode currentRenderEffectDrawMode = RenderEffectProvider.DrawMode;
							SmileDesignDrawMode currentSmileDesignDrawMode = RenderEffectProvider.SmileDesignDrawMode;
							RenderEffectProvider.SetDrawModes(RenderEffectDrawMode.NormalMode, SmileDesignDrawMode.NormalMode);
							// The planning ID is added to the save name with a "-SimulationID-"
							// prefix, for example ID 42 gives "-SimulationID-42".
							KeyValuePair<SaveSceneResult, string> autoSaveSceneResult = await (Application.Current.MainWindow as IDentalCADWindow).SaveSceneToProjectDirAsync(false, true, "-SimulationID-" + $"{resultPlanningId}");
							RenderEffectProvider.SetDrawModes(currentRenderEffectDrawMode, currentSmileDesignDrawMode);
							// A fit-checker cancel undoes the new planning ID and hash list and
							// stops there. The report pages are not reset, and IsPlanningIDCurrent
							// stays unchanged.
							if (autoSaveSceneResult.Key == SaveSceneResult.CanceledFitChecker)
							{
								_model.Jaw.PlanningId = oldPlanningId;
								_model.Jaw.smileDesignSettings.SolverenOrthoLastBackendUploadHash = oldHashList;
								SolverenNotification.Show("SmileDesign.Report.SubmitObjectToCloudBackend.AlignmentSimulationFinished.Canceled.Message", "SmileDesign.Report.SubmitObjectToCloudBackend.AlignmentSimulationFinished.Canceled.Title", MessageBoxImage.Exclamation);
								ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.AutoSaveSceneWasCanceled");
								RaisePropertyChanged("CopyIdToClipboardAvailable");
								return;
							}
							// Any result other than the enum's zero value shows the auto-save
							// failure notice. Execution continues, so the new planning ID is still
							// kept as current.
							if (autoSaveSceneResult.Key != 0)
							{
								SolverenNotification.Show("SmileDesign.Report.SubmitObjectsToCloudBackend.AutoSave.Failed.Message", "SmileDesign.Report.SubmitObjectsToCloudBackend.AutoSave.Failed.Title", MessageBoxImage.Exclamation);
								ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.AutoSaveSceneFailed");
							}
							IsPlanningIDCurrent = true;
							CleanupPagesAndResetReportGeneration();
							RaisePropertyChanged("CopyIdToClipboardAvailable");
						}
						else
						{
							ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.PlanningID.NoValue", logToSessionEvent: false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "SubmitObjectsToCloudBackendOrtho", null, reason.ToSessionEventString());
							SolverenNotification.Show("SmileDesign.Report.SubmitObjectsToCloudBackend.PushFeedback.Failed.Message", "SmileDesign.Report.SubmitObjectsToCloudBackend.PushFeedback.Failed.Title", MessageBoxImage.Hand);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception is logged as a session event. Cancellation-like exceptions end
				// here, and only other exceptions go on to the error handler.
				ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.SubmitObjectsToCloudBackend.Error(Exception=" + ex.Message + ")");
				if (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex, false))
				{
					ErrorReporting.HandleException(new Exception("SmileCreator.ReportPageViewModel.SubmitObjectsToCloudBackend.Error", ex));
				}
			}
		}

		/// <summary>
		/// Runs as async void, so any exception from the debounced update is not returned to a
		/// caller. The timer is stopped first, and the update is skipped after cleanup or when no
		/// WPF application exists.
		/// </summary>
		private async void ScheduleUpdateAfterDelay()
		{
			_updateDebounceTimer?.Stop();
			if (!_isCleanedUp && Application.Current != null)
			{
				await RunDebouncedUpdateAsync();
			}
		}

		private async Task WaitAfterThisUpdateAndResetDeferredCallInProgress(int updateCoordinationNumber, bool updateVisualSetupIfSuccessful = false)
		{
			using (new HourGlassHolder())
			{
				bool chainModeWasAlreadyActive = DisableChainMode(out CorrectPlacementProcessorControlNew cpp);
				// Each call takes a new number from the shared counter. If this call gets 5 and a
				// later call raises the counter to 6, then 5 no longer matches. That stale run
				// then skips the HideAll setup change and does not show the chain controls.
				int subUpdateCoordinationNumber = Interlocked.Increment(ref _updateEventId);
				new Dictionary<ReportType, List<PageViewModel>>();
				// True only when content is invalid, the ortho report is excluded and a
				// smile-creator item is selected; it gates the smile-creator screenshots below.
				bool isCommonDataValid = !IsContentValid && !IncludeOrthoReport && IsAnyItemInReportSelected(IsSmileCreatorReportSelected);
				bool createOrthoScreenshots = IsCreateOrthoScreenshots();
				bool success = true;
				using (StartWaiting())
				{
					VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, true);
					try
					{
						ReportTheme reportTheme = ((SelectedTheme == Theme.Light) ? ReportTheme.LightTheme(LightLogoPath) : ReportTheme.DarkTheme(DarkLogoPath));
						System.Drawing.Color background = reportTheme.Background.ToWinformsColor();
						// Common screenshots are built once and cached behind IsCommonDataValid;
						// they are rebuilt only if one of the three report selections has an item
						// selected.
						if (!IsCommonDataValid)
						{
							if (IsAnyItemInReportSelected(IsSmileCreatorReportSelected) || IsAnyItemInReportSelected(IsOrthoPatientReportSelected) || IsAnyItemInReportSelected(IsOrthoDoctorReportSelected))
							{
								ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.CreateCommonScreenshots");
								using (StartWaiting())
								{
									_contentGenerator.CreateCommonScreenshots(background, IncludeOrthoReport, SelectedTheme == Theme.Light);
									IsCommonDataValid = true;
								}
							}
						}
						if (isCommonDataValid)
						{
							ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.CreateScreenshotsForSmileCreatorReport");
							using (StartWaiting())
							{
								_contentGenerator.CreateScreenshotsForSmileCreatorReport(reportTheme.Background.ToWinformsColor());
							}
							// The cancel option is available only while the async screenshot pass
							// runs; its result overwrites success.
							IsCancelUpdateAvailable = true;
							success = await _contentGenerator.CreateScreenshotsAsync(UpdateAllPreviewsControl, background, SelectedTheme == Theme.Light);
							IsCancelUpdateAvailable = false;
						}
						if (createOrthoScreenshots)
						{
							ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.CreateScreenshotsForOrthoReportWithWatchdog");
							using (StartWaiting())
							{
								_contentGenerator.CreateScreenshotsForOrthoReport(reportTheme.Background.ToWinformsColor());
							}
							IsCancelUpdateAvailable = true;
							// The ortho pass gets the selected theme's background and also the
							// dark theme's background.
							success = await _contentGenerator.CreateScreenshotsForOrthoReportAsync(UpdateAllPreviewsControl, background, ReportTheme.DarkTheme(DarkLogoPath).Background.ToWinformsColor(), SelectedTheme == Theme.Light);
							IsCancelUpdateAvailable = false;
						}
					}
					catch (Exception)
					{
						// Marking failure before rethrowing sends the finally block down the
						// failure branch, and the exception still reaches the caller.
						success = false;
						throw;
					}
					finally
					{
						if (success)
						{
							using (StartWaiting())
							{
								try
								{
									ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.UpdateReportPages");
									// The page update gets the coordination number, so it can
									// compare against the shared counter itself.
									UpdateReportPages(subUpdateCoordinationNumber);
									if (updateVisualSetupIfSuccessful && subUpdateCoordinationNumber == _updateEventId && Pages.Count > 0)
									{
										VisualSetupManager.Instance.ChangeSetup("HideAll");
									}
									ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.UpdateReportPages.Done");
								}
								catch (Exception ex2)
								{
									// A cancellation during the page update marks the run as
									// failed and is only logged; any other exception goes to the
									// error handler without being rethrown.
									if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex2, true))
									{
										success = false;
										ErrorReporting.AddSessionEvent("SmileCreatorReportGeneration.UpdateReportPages.Cancel");
									}
									else
									{
										ErrorReporting.HandleException(new Exception("SmileCreatorReportGeneration.UpdateReportPages.Exception", ex2), false);
									}
								}
							}
							IsGenerateReportAvailable = false;
						}
						else
						{
							// After a failure, generating stays available for the current
							// selection, and an unset selection counts as selected. With the ortho
							// report included, IsOrthoDoctorReportSelected = false and
							// IsOrthoPatientReportSelected = null gives true.
							IsGenerateReportAvailable = (IncludeOrthoReport ? (IsOrthoDoctorReportSelected.GetValueOrDefault(true) || IsOrthoPatientReportSelected.GetValueOrDefault(true)) : IsSmileCreatorReportSelected.GetValueOrDefault(true));
						}
						IsLoading = false;
						IsCancelUpdateAvailable = false;
					}
				}
				// Chain controls are shown again only if chain mode was active before this run and
				// no newer update has started.
				if (subUpdateCoordinationNumber == _updateEventId && chainModeWasAlreadyActive)
				{
					JawModelingProcessor chainJawModelingProcessor = ((ProcessorViewBase)cpp).Processor as CorrectPlacementProcessorNew;
					chainJawModelingProcessor?.ChainControlsMustBeShown(true);
				}
			}
		}
	}
}
