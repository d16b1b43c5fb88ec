/*
 * Runs the cloud FiPos generation for the current jaw and turns its returned tooth transforms into
 * a new intermediate step in the virtual setup. ExecuteGenerateOrthoFiposNowButton checks the
 * ortho and cloud settings, collects the fixed teeth and any restorative parts to submit, and
 * awaits the generator through the async helper with a fresh cancellation token. It records each
 * request id with a copy of the Rx form, can export the result automatically, and only then
 * applies the transforms. The generation task and its token source are kept in fields so that
 * CancelOrthoFiposGeneratorButton can cancel and briefly wait for a run in progress. The other
 * handlers copy the patient id to the clipboard and export an ALF file through a save dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Utility;
using DentalData;
using DentalData.Config;
using DentalData.SolverenOrtho;
using DentalData.SolverenOrtho.Model;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using DentalServices;
using Solveren.Rpc.Exoortho.V1;

namespace DentalProcessorControls.Ortho;

internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
{
    private async Task<bool> ExecuteGenerateOrthoFiposNowButton(bool isIgnoringRestoratives)
    {
        // The two settings together override the caller: with both on, restoratives are sent even
        // when isIgnoringRestoratives is true. For example, isIgnoringRestoratives=true with both
        // settings on gives submitRestoratives=true, so the part list below is built and the
        // generator's ignore flag is false.
        var submitRestoratives = !isIgnoringRestoratives;
        if (SolverenOrthoSAFiposFlowOnly && ApplicationSettings.SolverenOrthoSAFiposAlwaysSubmitRestos)
        {
            submitRestoratives = true;
        }

        CloseAllAdditionalToolWindows();

        ClearSelection();

        // Both ortho mode and cloud integration must be enabled; otherwise an error box is shown
        // and nothing is sent.
        if (!ApplicationSettings.SolverenOrthoMode || !ApplicationSettings.SolverenOrthoModeCloudIntegrationAllowed)
        {
            SolverenMessageBox.Show(ConfigBase.Translation["DentalServices.OrthoFiposGenerator.NotAvailableDueToMissingSetting"], Title, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        // The cloud backend must be enabled and not forbidden, checked after the ortho settings so
        // the more specific message wins.
        if (!ApplicationSettings.CloudBackendEnabled || ApplicationSettings.CloudBackendForbidden)
        {
            SolverenMessageBox.Show(ConfigBase.Translation["DentalServices.OrthoFiposGenerator.NotAvailableDueToMissingClouldBackend"], Title, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        var jaw = GetJaw();
        // arch and jaw refer to the same object.
        var arch = jaw;
        var patientId = jaw.PatientIdForSolverenOrthoBackend;

        var treatmentPlanOptions = jaw.TreatmentPlanOptions;
        // When options exist, ortho plans are forced into the interactive session; null options
        // are left as they are.
        if (treatmentPlanOptions != null && treatmentPlanOptions.InteractiveSessionIncludeOrthoPlans != true)
        {
            treatmentPlanOptions.InteractiveSessionIncludeOrthoPlans = true;
        }

        GetScene();

        try
        {
            // The accept button state is set for the run; the finally block at the end resets it
            // on every exit, including the early returns inside the try.
            UpdateAcceptButtonState(AcceptButtonState.OkAcceptNext);

            try
            {
                var orthoFiposGenerator = FiposGenerator.Value;

                // Taken before the request so the step's CreationTime marks when generation began,
                // not when it finished.
                var dateOfFiposBegin = DateTime.UtcNow;

                var processor = Processor;

                processor.AsyncSettings.EnableCancel = true;

                var asyncAwaitHelper = AsyncAwaitHelper;

                ErrorReporting.AddSessionEvent("OrthoFiposGeneratorBeginFipos(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");

                // The backup is disposed when the method leaves this scope, after the
                // async-settings changes made below.
                using var settingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(processor);
                {
                    asyncAwaitHelper.AsyncSettings.ShowBusyControlWhileRunning = true;
                    asyncAwaitHelper.AsyncSettings.EnableCancel = true;
                    asyncAwaitHelper.AsyncSettings.EnableAccept = false;

                    try
                    {
                        SolverenNotification.Show(ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.StartedFipos.Information", patientId), ConfigBase.Translation["DentalServices.OrthoFiposGenerator.StartedFipos.Title"], MessageBoxImage.Information, true);

                        // The watchdog is reset before a new run and then shared by the generator
                        // and the helper's await.
                        asyncAwaitHelper.ResetWatchDogNowAfterEverythingStoppedAfterCancellation();
                        var watchDog = asyncAwaitHelper.WatchDog;

                        // The new source is stored in the field so CancelOrthoFiposGeneratorButton
                        // can cancel this run.
                        var currentCancellationTokenSource = new CancellationTokenSource();
                        _FiposGeneratorCancellationTokenSource = currentCancellationTokenSource;
                        var cancellationToken = _FiposGeneratorCancellationTokenSource.Token;

                        // Collects the numbers of teeth whose movable mode is FixedToothRoot or
                        // FixedToothCrown; these are sent as teeth that keep their position.
                        var toothWithFixedPositionIndices = arch.Teeth.Where(tooth => DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(tooth) is OrthoMoveableToothMode.FixedToothRoot or OrthoMoveableToothMode.FixedToothCrown).Select(tooth => tooth.ToothNumber).ToList();

                        orthoFiposGenerator.ToothMismatchMessageBoxFunc = ShowSegmentationInconsistencyMessageBox;

                        // Null means no restorative parts are sent: either restoratives are
                        // ignored without the override, or the part type is None. All takes the
                        // prioritized parts for the jaw, and any other flag set filters the teeth
                        // by those types.
                        var teethWithAvailableOrthoMovedToothParts = isIgnoringRestoratives && !submitRestoratives ? null : _toothPartTypesToSendAsRestoratives switch
                        {
                            ToothPartType.All => _sceneElementProvider.GetPrioritizedToothParts(arch),
                            ToothPartType.None => null,
                            _ => GetTeethToSendAsRestoratives(_toothPartTypesToSendAsRestoratives).ToList()
                        };

                        // A ViewerObject copy of the same parts feeds the feature-label backup;
                        // when no parts are sent it stays null.
                        var teethWithAvailableNonOrthoMovedToothParts = teethWithAvailableOrthoMovedToothParts?.ToList<ViewerObject>();

                        // Backup original restorations
                        using var originalFeatureLabels = new FeatureLabelBackupList(teethWithAvailableNonOrthoMovedToothParts);

                        // Gingiva and segmented parts are assigned only when there are parts to
                        // send, but axis estimation runs in both cases, even with a null list.
                        if (teethWithAvailableOrthoMovedToothParts != null)
                        {
                            _sanitizationService.EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(arch, teethWithAvailableOrthoMovedToothParts);
                        }
                        _sanitizationService.EstimateAxesIfNotSet(arch, teethWithAvailableOrthoMovedToothParts);

                        // The engine comes from the Rx form's general section and falls back to
                        // the enum default when any link is null. An engine missing from the
                        // mapping makes the indexer throw, and the catch at the end of this block
                        // reports that as a crash.
                        var productType = _fiposEngineMapping[arch?.RxFormDataModel?.RxForm?.SolverenArtRx?.General?.AlignmentEngine ?? default];

                        var reason = new ServiceRequestReason($"{nameof(OrthoVirtualSetupProcessor)}.AddStepFromFiposGenerator");

                        // The ignore flag repeats the condition used for the part list, so the
                        // generator and the submitted parts agree.
                        var fiposGeneratorTask = orthoFiposGenerator.GetFiposAsync(toothWithFixedPositionIndices,
                            teethWithAvailableOrthoMovedToothParts, ForceReSegmentation,
                            isSegmentationBackupSearchStillAllowed: true,
                            watchDog, productType, isIgnoringRestoratives && !submitRestoratives, cancellationToken: cancellationToken, reason: reason);
                        // Stored so that a cancel request can wait on this task.
                        _FiposGeneratorTask = fiposGeneratorTask;

                        // The swap stays on only while the task is awaited; every catch and the
                        // finally block clear it again.
                        CancelButtonsShouldBeSwapped = true;

                        var result = await asyncAwaitHelper.AddExternalTaskAndAwait(fiposGeneratorTask, enableAccept: true, _FiposGeneratorCancellationTokenSource, watchDog);

                        CancelButtonsShouldBeSwapped = false;

                        // Success needs a result object with at least one tooth transform. A
                        // result with zero transforms is not successful and falls through to the
                        // failure branch below.
                        bool wasFiposSuccessful = result?.Item2 != null && result.Item2.ToothTransforms.Count > 0;

                        // Store the fiPosRequestId together with a copy of the Rx form data associated with the FiPos generation request id to allow uploading the data.
                        _fiposRxDataList.Add(new FiposRxData
                        {
                            FiposRequestId = result?.Item2?.RequestId ?? string.Empty,
                            RxForm = arch?.RxFormDataModel?.DeepCopy() ?? new DentalData.SolverenOrtho.Model.RxForm()
                        });

                        if (wasFiposSuccessful)
                        {
                            // The label follows isIgnoringRestoratives and not the override, so a
                            // run where restoratives were forced in is still labelled
                            // IgnoreRestorative.
                            LastFiposGeneratorStep = isIgnoringRestoratives
                                ? FiposGeneratorStep.IgnoreRestorative
                                : FiposGeneratorStep.UsedRestorative;
                        }

                        if (wasFiposSuccessful && ApplicationSettings.SolverenOrthoAutomaticFiposExport)
                        {
                            // Asks the provider for the next name until one is free, so an earlier
                            // export in the project directory is never overwritten.
                            var availableFileName = Path.Join(arch.ProjectDir, _fileNameProvider.CreateDefaultForApproval(arch.PatientIdForSolverenOrthoBackend, AlfFileType.FiPos));
                            while (File.Exists(availableFileName))
                            {
                                availableFileName = _fileNameProvider.GetNextFileName(availableFileName);
                            }

                            // The automatic export runs before the teardown and cancellation
                            // checks below, so it can happen even when the step is never added.
                            await DownloadAlf(availableFileName, AlfFileType.FiPos);
                        }

                        // The view model may be torn down during the await; stopping here keeps
                        // the scene and undo stack from being touched afterwards.
                        if (m_processor == null || _IsDisposing == true || _cleanedUp)
                        {
                            ErrorReporting.AddSessionEvent("OrthoFiposGeneratorFiposCanceledBecauseProcessorControlAlreadyDown(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                            return false;
                        }

                        if (cancellationToken.IsCancellationRequested)
                        {
                            // TaskCanceledException derives from OperationCanceledException, so
                            // the catch below logs this as a cancel and returns false.
                            throw new TaskCanceledException();
                        }

                        if (wasFiposSuccessful)
                        {
                            // A result for a different jaw raises a generic exception, which the
                            // general catch below reports as a crash.
                            if (result!.Item1 != arch)
                            {
                                throw new Exception("Jaw mismatch");
                            }

                            ErrorReporting.AddSessionEvent("OrthoFiposGeneratorBeginFiposFinished(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                            SolverenNotification.Show(ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.Information", patientId, arch.OrthoData.FiposResult.MinStageCount, arch.OrthoData.FiposResult.DaliVersion), ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FinishedOrthoFipos.Title"], MessageBoxImage.Information, true);

                            // An undo backup is stored for every split, individually segmented and
                            // restoration part before the new step changes tooth positions.
                            foreach (var part in arch.AllPartsOfTypes(ToothPartType.Split | ToothPartType.IndividuallySegmented | ToothPartType.Restoration))
                            {
                                processor.UndoActionStoreBackup(part.Tooth, false);
                                processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(part.Tooth, part, false);
                            }

                            // The current step's transforms are applied first, and its info is
                            // saved unless it is the initial setup or read-only, before the new
                            // step is added.
                            if (_currentStep != null)
                            {
                                ApplyTransformations();
                                if (_currentStep.IsInitialSetup != true && _currentStep.IsReadOnly != true)
                                {
                                    UpdateStepInfo(_currentStep, JawType.Lower | JawType.Upper);
                                }
                            }

                            var initialStep = _intermediateSteps.FirstOrDefault(step => step.IsInitialSetup == true);
                            // Each returned transform is multiplied by the initial-setup transform
                            // for the same tooth, or by identity when there is no initial step or
                            // the tooth has none. For tooth 11 with result T and initial I, the
                            // stored value is T * I, and the order of that product matters.
                            var toothTransforms = result.Item2.ToothTransforms.Select(transformationForTooth => (transformationForTooth.Key, transformationForTooth.Value * (initialStep?[transformationForTooth.Key] ?? Matrix4.Identity))).ToDictionary(s => s.Key, s => s.Item2);

                            // A MinStageCount of 0 is stored as null, and null distance or
                            // constraint lists become empty lists.
                            var step = new IntermediateStep()
                            {
                                Name = isIgnoringRestoratives ? IntermediateStep.OrthoFiposGeneratorIgnoringRestorativesStepNameKeyword : IntermediateStep.OrthoFiposGeneratorStepNameKeyword,
                                CreationTime = dateOfFiposBegin,
                                DaliVersion = arch.OrthoData.FiposResult.DaliVersion,
                                MinStageCount = result.Item2.MinStageCount != 0 ? result.Item2.MinStageCount : null,
                                InterdentalDistances = result.Item2.InterdentalDistances ?? new List<InterdentalDistance>(),
                                Constraints = result.Item2.Constraints ?? new List<ConstraintInfo>(),
                                FiPosRequestId = result.Item2.RequestId,
                                PatientId = arch.PatientIdForSolverenOrthoBackend
                            };

                            // The returned collection lists what was applied per tooth; an empty
                            // collection means nothing reached the scene.
                            var result2 = AddFiposStep(step, toothTransforms);

                            if (result2.Count == 0)
                            {
                                ErrorReporting.AddSessionEvent("OrthoFiposGeneratorBeginFiposFinishedButApplyOrthoFiposFromServiceFailed(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                                SolverenNotification.Show(ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.FinishedOrthoFiposButApplyOrthoFiposFromServiceFailed.Information", patientId), ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FinishedOrthoFiposButApplyOrthoFiposFromServiceFailed.Title"], MessageBoxImage.Error);
                                return false;
                            }

                            // The applied tooth numbers are logged and shown in the same file-name
                            // format.
                            ErrorReporting.AddSessionEvent($"OrthoFiposGeneratorBeginFiposFinishedButApplyOrthoFiposAppliedForTeeth(PatientIdForSolverenOrthoBackend=\"{patientId}\", Teeth=\"{ToothList.ToothNumbersForFileNames(result2.Select(x => x.Tooth), true)}\")");
                            SolverenNotification.Show(ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.FinishedOrthoFiposAndAppliedToScene.Information", patientId, ToothList.ToothNumbersForFileNames(result2.Select(x => x.Tooth), true)), ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FinishedOrthoFiposAndAppliedToScene.Title"], MessageBoxImage.Information, true);
                        }
                        else if (result != null && result.Item2 == null)
                        {
                            ErrorReporting.AddSessionEvent("OrthoFiposGeneratorFiposCanceled(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                            SolverenNotification.Show(ConfigBase.Translation["DentalServices.OrthoFiposGenerator.CanceledOrthoFipos.Information"], ConfigBase.Translation["DentalServices.OrthoFiposGenerator.CanceledOrthoFipos.Title"], MessageBoxImage.Warning, true);
                        }
                        else
                        {
                            ErrorReporting.AddSessionEvent("OrthoFiposGeneratorFiposFailed(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                            SolverenNotification.Show(ConfigBase.Translation.StringFormat("DentalServices.OrthoFiposGenerator.FailedOrthoFipos.Information", patientId), ConfigBase.Translation["DentalServices.OrthoFiposGenerator.FailedOrthoFipos.Title"], MessageBoxImage.Error);
                        }
                    }
                    catch (UserBreakException)
                    {
                        ErrorReporting.AddSessionEvent("OrthoFiposGeneratorFiposCanceled(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                        CancelButtonsShouldBeSwapped = false;
                        return false;
                    }
                    catch (OperationCanceledException)
                    {
                        ErrorReporting.AddSessionEvent("OrthoFiposGeneratorFiposCanceled(PatientIdForSolverenOrthoBackend=\"" + patientId + "\"");
                        CancelButtonsShouldBeSwapped = false;
                        return false;
                    }
                    catch (Exception e)
                    {
                        ErrorReporting.HandleException(new Exception("OrthoFiposGeneratorBeginFiposCrash", e));
                    }
                }
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(new Exception("OrthoFiposGeneratorConfigureForJawCrash", e));
            }
        }
        catch (Exception e)
        {
            // Wraps anything that escapes the inner handlers under a fixed message before passing
            // it on to the caller.
            throw new Exception("ExecuteOrthoRestorativeNowButton", e);
        }
        finally
        {
            CancelButtonsShouldBeSwapped = false;
            UpdateAcceptButtonState();
        }

        return false;
    }

    /// <summary>
    /// Returns null when there is no task or it has already ended, true when it finishes within two
    /// seconds, and false when the wait throws, which covers a timeout as well as the task faulting
    /// or being cancelled.
    /// </summary>
    private async Task<bool?> CancelOrthoFiposGeneratorButton()
    {
        try
        {
            // The source may already be disposed; that case is ignored and the task checks still
            // run.
            _FiposGeneratorCancellationTokenSource?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // Do nothing
        }

        if (_FiposGeneratorTask == null)
        {
            return null;
        }

        if (_FiposGeneratorTask.IsFaulted || _FiposGeneratorTask.IsCompleted || _FiposGeneratorTask.IsCanceled)
        {
            return null;
        }

        try
        {
            // WaitAsync throws a TimeoutException after two seconds without stopping the task
            // itself.
            await _FiposGeneratorTask.WaitAsync(TimeSpan.FromSeconds(2));
            return true;
        }
        catch (Exception e)
        {
            ErrorReporting.HandleException(e, true);
            return false;
        }
        finally
        {
            // Only the waiting path refreshes the button; the early null returns leave it
            // unchanged.
            UpdateAcceptButtonState();
        }
    }

    /// <summary>
    /// Copies the jaw's patient id, not a request id, to the clipboard and shows a result label on
    /// the button for two seconds.
    /// </summary>
    private async Task ExecuteCopyFiposRequestId()
    {
        var arch = GetJaw();

        if (arch != null && arch.PatientIdForSolverenOrthoBackend.IsNotNullNorEmpty())
        {
            ClipboardHelper.SetClipboardText(arch.PatientIdForSolverenOrthoBackend, false);
            CopyPatientIdButtonText = ConfigBase.Translation["Ortho.PatientId.Copied"];
        }
        else
        {
            CopyPatientIdButtonText = ConfigBase.Translation["Ortho.PatientId.CopyFailed"];
        }

        // The label is reset after the delay whether or not the copy succeeded.
        await Task.Delay(TimeSpan.FromSeconds(2));

        CopyPatientIdButtonText = ConfigBase.Translation["Ortho.PatientId.Copy"];
    }

    /// <summary>
    /// Exports the given ALF type through a save dialog; it returns silently when there is no jaw
    /// or patient id, or when the dialog is cancelled.
    /// </summary>
    private async Task ExecuteExportFiposSetup(AlfFileType alfFileType)
    {
        var arch = GetJaw();
        if (arch == null || arch.PatientIdForSolverenOrthoBackend.IsNullOrEmpty())
        {
            return;
        }

        // The dialog opens in the project directory when one is set; otherwise it restores the
        // last directory used.
        var exportHelper = !string.IsNullOrEmpty(arch.ProjectDir)
            ? new SaveFileDialog { Filter = AlfFilterString, InitialDirectory = arch.ProjectDir }
            : new SaveFileDialog { Filter = AlfFilterString, RestoreDirectory = true };

        exportHelper.FileName = _fileNameProvider.CreateDefault(arch.PatientIdForSolverenOrthoBackend, alfFileType);

        if (!exportHelper.ShowDialog())
        {
            return;
        }

        await DownloadAlf(exportHelper.FileName, alfFileType);
    }
}
