/*
 * Generates the report step's realistic preview images, refreshes the selected previews on a
 * debounce timer, and submits the current design by saving the scene under a new planning ID.
 * Preview generation first requires cloud features, an accepted EULA and available segmentation.
 * It then uses earlier failures, existing previews and an optional dialog to decide whether to
 * generate, and loops until the model's error check stops asking for a repeat. The debounced
 * refresh shares counters of requested and completed updates, a pending-task field and a timer
 * that is restarted to retry later. Submission increments the planning ID and stores a new upload
 * hash before saving, and restores both if the save is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalData.Midas;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.Ortho;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.VisualSetups;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;
using DentalServices;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    /// <summary>
    /// ViewModel for the Report page of the smile design wizard
    /// </summary>
    public partial class ReportPageViewModel : WizardStepBase
    {
        /// <summary>
        /// Returns an empty list if cloud features or the EULA are unavailable, if segmentation is
        /// unavailable or aborted, or if the model is cleared part-way through. Otherwise the list
        /// is filled only when existing previews pass the error check without a repeat. The
        /// optional token source is checked after each generation run, and its cancellation
        /// exception propagates to the caller.
        /// </summary>
        private async Task<List<Image2DPart>> GenerateRealisticPreviewImagesWithErrorCheck(ServiceRequestReason serviceRequestReason, bool updateSceneImage = true, CancellationTokenSource? cts = null)
        {
            List<Image2DPart> result = new();
            // Takes the first available photo in the order smile image, retracted image, face
            // scan; the EULA and calculation-failure checks use this photo.
            ToothPart? face = _model.SmileImage ?? _model.RetractedImage ?? _model.FaceScan;
            List<string> previewKeys = _model.GetAllRealisticPreviewKeys();
            // Lower jaw counts as hidden if any existing preview has this mesh flag set to 1; the
            // flag is passed to both hash generation and the generation call.
            bool hideLowerJaw = _model.RealisticPreviewImages.Any(part =>
                part.GetMeshData_Int("SmileDesign.IsHideLowerJaw") == 1);
            // The hashes go to the failure check, the error check and generation; the run events
            // log hashStrs[0], so the list must be non-empty once the loop runs.
            List<string> hashStrs = _model.SmilePhotoService.GenerateHashStrs(hideLowerJaw, "GenerateRealisticPreviewImageWithErrorCheck", previewKeys, false);
            bool? eulaAccepted = _model.SmilePhotoService.IsEulaAccepted(face);
            // The EULA state must be known (non-null) and the async cloud/EULA check must pass;
            // otherwise control skips to the error check at the end.
            if (eulaAccepted.HasValue && await _model.SmilePhotoService.IsCloudFeaturesEnabledAndEulaAccepted(face, null, false, MessageType.Notification, serviceRequestReason?.ToSessionEventString(), false, false))
            {
                ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.GenerateRealisticPreviewImageWithErrorCheck", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                using CriticalModeLock criticalModeLock = new CriticalModeLock(true, null);
                (bool segmentationAvailable, bool segmentationAborted) = await _model.IsSegmentationAvailableCheckWithDialog(SmileDesignModelExtensions.SegmentationMode.SmilePhoto, false);
                // Non-short-circuit OR: either unavailable segmentation or an aborted dialog ends
                // with an empty result.
                if (!segmentationAvailable | segmentationAborted)
                {
                    return result;
                }
                // Perspective viewer mode is switched on here and switched back off after the
                // loop.
                _model.FovSyncTool.SetPerspectiveImageViewerMode(true, true);
                // True only when no existing preview has any preview key flagged as 1. For
                // example, with keys A and B and one preview flagged A=1, the value is false.
                bool initialPreviewsWithoutRepetitionCheck = previewKeys.All((string key) => _model.RealisticPreviewImages.FirstOrDefault((Image2DPart part) => part.GetMeshData_Int(key) == 1) == null);
                // Any recorded failure for these hashes disables generation completely, whatever
                // previews exist.
                bool initialCalculationFailure = _model.IsRealisticPreviewCalculationFailed(face, previewKeys, hashStrs).Any((bool failed) => failed);
                bool repeat;
                if (initialCalculationFailure)
                {
                    repeat = false;
                }
                else if (initialPreviewsWithoutRepetitionCheck)
                {
                    // When no previews exist yet, a setting decides whether to ask the user
                    // through a dialog; otherwise nothing is generated.
                    if (ApplicationSettings.SmileDesignSpawnDialogIfSollaDorPhotoNotPresentInReport)
                    {
                        repeat = _model.CheckWishToGenerateRealisticPreviewImageWithDialog();
                        // The model can be cleared while the dialog is open; in that case the
                        // method stops with an empty result.
                        if (_model == null)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        repeat = false;
                    }
                }
                else
                {
                    // When previews already exist, the model's error check decides whether to
                    // regenerate; if it does not, the existing previews become the result.
                    repeat = _model.RealisticPreviewImageErrorCheck(previewKeys, hashStrs, serviceRequestReason);
                    if (_model == null)
                    {
                        return result;
                    }
                    if (!repeat)
                    {
                        result = _model.RealisticPreviewImages;
                    }
                }
                // Problems on the first run are reported as a notification; every later run uses a
                // message box.
                MessageType messageType = MessageType.Notification;
                // Loops while the error check asks for a repeat, with no upper bound set here.
                // runCounter is used only for logging, so the first run logs Run=1 and the second
                // Run=2.
                for (int runCounter = 0; repeat; runCounter++)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.ReportPageViewModel.Activate.GenerateRealisticPreviewImageWithErrorCheck(Run={runCounter + 1})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                    List<(Image2DPart, bool)> newRealistcPreviews = await _model.GenerateRealisticPreviewImages(null, null, hashStrs, previewKeys, messageType, false, true, hideLowerJaw, updateSceneImage, false, serviceRequestReason: serviceRequestReason, cts: cts);
                    bool messageFailed;
                    // A returned list whose length differs from the key count marks the run as
                    // failed; otherwise the per-item flags decide.
                    if (newRealistcPreviews.Count() == previewKeys.Count)
                    {
                        messageFailed = newRealistcPreviews.Any(((Image2DPart Part, bool Success) result) => result.Success);
                    }
                    else
                    {
                        messageFailed = true;
                    }
                    // Cancellation is checked after the run but before the error check, so a
                    // cancelled run is neither re-checked nor logged.
                    cts?.Token.ThrowIfCancellationRequested();
                    // Re-running the error check after each run is what ends the loop.
                    repeat = _model.RealisticPreviewImageErrorCheck(previewKeys, hashStrs, serviceRequestReason);
                    messageType = MessageType.MessageBox;
                    if (messageFailed)
                    {
                        ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError($"SmileCreator.ReportPageViewModel.Activate.GenerateRealisticPreviewImageWithErrorCheck(Run={runCounter + 1})", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                        ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError($"SmileCreator.ReportPageViewModel.Failed(Hash={hashStrs[0]}, Run={runCounter + 1})", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                    }
                    else
                    {
                        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.ReportPageViewModel.HasResult(Hash={hashStrs[0]}, Run={runCounter + 1})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                    }
                    if (repeat)
                    {
                        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.ReportPageViewModel.RepeatingAfter(Hash={hashStrs[0]}, Run={runCounter + 1})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                    }
                    else
                    {
                        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileCreator.ReportPageViewModel.DoneAfter(Hash={hashStrs[0]}, Run={runCounter + 1})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                    }
                    // The awaited generation can outlast the model; if the model was cleared, the
                    // method stops immediately.
                    if (_model == null)
                    {
                        return result;
                    }
                }
                _model.FovSyncTool.SetPerspectiveImageViewerMode(false, true);
                // Logs a missing-result event whenever the result count differs from the key
                // count, for example an empty result with two keys.
                if (result.Count != previewKeys.Count)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPCMissingResultError("SmileCreator.ReportPageViewModel.Activate.GenerateRealisticPreviewImageWithErrorCheck.Failed", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                }
                ErrorReporting.AddSessionEventForDentalCADRPC("SmileCreator.ReportPageViewModel.Activate.GenerateRealisticPreviewImageWithErrorCheck.Finished", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\SmileDesign\\ViewModels\\InternalSteps\\ReportPageViewModel.cs", "GenerateRealisticPreviewImagesWithErrorCheck", null, serviceRequestReason?.ToSessionEventString());
                return result;
            }
            // Without cloud features or the EULA nothing is generated, but the error check still
            // runs; its outcome is ignored and an empty list is returned.
            _model.RealisticPreviewImageErrorCheck(previewKeys, hashStrs, serviceRequestReason);
            return result;
        }

        /// <summary>
        /// Runs the update only when there is outstanding dirty work, no update is in flight and
        /// activation has completed; otherwise it stops or restarts the debounce timer.
        /// </summary>
        private async Task DebouncedUpdateSelectedPreviews()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Awaiting the dispatcher operation waits only for the delegate to run, not for
                // the update task it returns.
                await Application.Current.Dispatcher.InvokeAsync(() => UpdateSelectedPreviewsAsync());
                return;
            }
            if (_isCleanedUp)
            {
                return;
            }
            Application application = Application.Current;
            if (application == null || application.Dispatcher.HasShutdownStarted || application.Dispatcher.HasShutdownFinished)
            {
                return;
            }
            if (_model == null || _model.MainWindow == null)
            {
                return;
            }
            // The two counters track requested and completed updates. For example, 5 requested and
            // 5 done means nothing is dirty, so the timer is stopped.
            if (_reportUpdateDirtyNumberDone >= _reportUpdateDirtyNumber)
            {
                _updateDebounceTimer?.Stop();
                return;
            }
            if (_pendingUpdateTask != null && !_pendingUpdateTask.IsCompleted)
            {
                _updateDebounceTimer?.Stop();
                // Stop followed by Start restarts the interval, so the next attempt comes one
                // interval later instead of overlapping the running update.
                _updateDebounceTimer?.Start();
                return;
            }
            // Before after-activation has occurred, updates are postponed the same way; without a
            // timer this check is skipped and the update runs.
            if (!_AfterActivatedOccured && _updateDebounceTimer != null)
            {
                _updateDebounceTimer?.Stop();
                _updateDebounceTimer?.Start();
                return;
            }
            try
            {
                _updateDebounceTimer?.Stop();
                using (new BackgroundHourGlassHolder())
                {
                    // Kept in the field so later timer ticks can see that an update is still
                    // running.
                    _pendingUpdateTask = UpdateSelectedPreviewsAsync();
                    await _pendingUpdateTask;
                }
            }
            catch (UserBreakException)
            {
            }
            catch (Exception ex)
            {
                // User breaks are ignored silently; other exceptions are wrapped and reported, not
                // rethrown.
                ErrorReporting.HandleException(new Exception("SmileCreatorReportGeneration.DebouncedUpdate.Exception", ex));
            }
            finally
            {
                // If more updates were requested while this one ran, the timer is restarted so the
                // remaining work is picked up later; cleanup or a missing timer prevents
                // rescheduling.
                if (_reportUpdateDirtyNumberDone < _reportUpdateDirtyNumber && !_isCleanedUp && _updateDebounceTimer != null)
                {
                    _updateDebounceTimer?.Stop();
                    _updateDebounceTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Exceptions are logged and reported unless they come from cancellation.
        /// </summary>
        private async Task SubmitObjectsToCloudBackend()
        {
            try
            {
                // Only a non-empty dictionary of replaced teeth invalidates the ortho content and
                // re-copies the design into the content generator.
                if (OrthoVirtualSetupProcessorControl.CreateOrthoRestorativePlanIfRequiredAndOptionallyAskDoIt(_model.Jaw, _model.Jaw.Teeth, null, _model.MainWindow, false, false) is Dictionary<ToothPart, ToothPart> replacedTeeth && replacedTeeth.Count() > 0)
                {
                    IsOrthoContentValid = false;
                    _contentGenerator?.DeepCopySmileDesign(_model);
                }
                // The previous hash and planning ID are kept so that a cancelled save can restore
                // both.
                List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> lastUploadHash = _model.Jaw.smileDesignSettings?.SolverenOrthoLastBackendUploadHash;
                PlanningId oldPlanningIdBase = _model.Jaw.PlanningId;
                List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> newUploadHash = GenerateMeshGeometryHashWithMatrixList("SubmitObjectsToCloudBackend");
                if (_model.Jaw.smileDesignSettings == null)
                {
                    _model.Jaw.smileDesignSettings = new Jaw.SmileDesignSettings();
                }
                // The new hash and the cleared force flag are set before the save; on cancel only
                // the hash is restored.
                _model.Jaw.smileDesignSettings.SolverenOrthoLastBackendUploadHash = newUploadHash;
                _model.Jaw.smileDesignSettings.ForceSubmitObjectsToCloudBackend = false;
                // Smile-design IDs are incremented, for example 3 becomes 4; any other or missing
                // ID restarts at 1.
                if (_model.Jaw.PlanningId is PlanningIdSmileDesign planningIdSmileDesign)
                {
                    _model.Jaw.PlanningId = new PlanningIdSmileDesign(((PlanningId)planningIdSmileDesign).Value + 1);
                }
                else
                {
                    _model.Jaw.PlanningId = new PlanningIdSmileDesign(1);
                }
                RaisePropertyChanged("CopyIdToClipboardAvailable");
                // The current draw modes are captured, set to default for the save and restored
                // once it returns.
                RenderEffectDrawMode renderModeBaseBeforeSave = RenderEffectProvider.DrawMode;
                SmileDesignDrawMode smileDesignBeforeSave = RenderEffectProvider.SmileDesignDrawMode;
                RenderEffectProvider.SetDrawModes(RenderEffectDrawMode.Default, SmileDesignDrawMode.Default);
                // The save name suffix is built from the new ID's string form.
                var saveResult = await (Application.Current.MainWindow as IDentalCADWindow).SaveSceneToProjectDirAsync(false, true, "-PlanningID-" + _model.Jaw.PlanningId?.ToString());
                RenderEffectProvider.SetDrawModes(renderModeBaseBeforeSave, smileDesignBeforeSave);
                // On cancel the ID and hash are restored, but the force flag stays cleared and any
                // ortho tooth replacement from above remains.
                if (saveResult.Key == SaveSceneResult.Cancelled)
                {
                    _model.Jaw.PlanningId = oldPlanningIdBase;
                    _model.Jaw.smileDesignSettings.SolverenOrthoLastBackendUploadHash = lastUploadHash;
                    SolverenNotification.Show("SmileDesign.Report.SubmitObjectToCloudBackend.PlanningFinished.Canceled.Message", "SmileDesign.Report.SubmitObjectToCloudBackend.PlanningFinished.Canceled.Title", MessageBoxImage.Warning);
                    ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.AutoSaveSceneWasCanceled");
                    RaisePropertyChanged("CopyIdToClipboardAvailable");
                    return;
                }
                // Other failures only show a warning; the new ID is kept and the flow continues as
                // after a successful save.
                if (saveResult.Key != SaveSceneResult.Success)
                {
                    SolverenNotification.Show("SmileDesign.Report.SubmitObjectsToCloudBackend.AutoSave.Failed.Message", "SmileDesign.Report.SubmitObjectsToCloudBackend.AutoSave.Failed.Title", MessageBoxImage.Warning);
                    ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.Activate.SubmitObjectsToCloudBackend.AutoSaveSceneFailed");
                }
                IsPlanningIDCurrent = true;
                CleanupPagesAndResetReportGeneration();
            }
            catch (Exception ex)
            {
                // The exception message is always logged; cancellation-like exceptions stop there.
                ErrorReporting.AddSessionEvent("SmileCreator.ReportPageViewModel.SubmitObjectsToCloudBackend.Error(Exception=" + ex.Message + ")");
                if (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex, false))
                {
                    ErrorReporting.HandleException(new Exception("SmileCreator.ReportPageViewModel.SubmitObjectsToCloudBackend.Error", ex));
                }
            }
        }
    }
}
