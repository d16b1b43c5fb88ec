/*
 * Finishes the cloud crown generation step when the user accepts, or when the step ends for
 * another reason. It first waits until queued UI updates, the tooth-model-alternative question and
 * pending crown generation events have drained. It then either picks a result and returns early,
 * or walks every result and writes acceptance, rating and feedback onto the tooth parts. It also
 * marks which processors count as used, decides which teeth may skip crown generation, and calls
 * the processor's FinalizeAction. After that it optionally finalizes anatomic morphing, applies
 * jaw transforms, and auto-saves tooth models and the scene. The method relies on shared state:
 * CurrentState, CrownGenerationResults, m_processor and several running flags set elsewhere in the
 * class. It returns true only when the whole sequence completes; every early exit returns false.
 */
using DentalConfig;
using DentalServices;
using DentalGUIHelper;
using DentalData;
using DentalNesting;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using DentalProcessors.Views;
using GalaSoft.MvvmLight;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows;
using WPFToothSelectionControlv2;
using static DentalProcessorControls.CloudBackendCrownGenerationProcessorControl.CrownGenerationResultsForToothViewModel;
using static DentalServices.CrownGeneration.CrownGenerationIniHandler;
using DentalBaseDotNet;

namespace DentalProcessorControls
{
    public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Returns false whenever acceptance is postponed or stopped: the control was disposed, the
        /// user cancelled, a submission is still pending, or a result was only selected. Callers
        /// should treat only true as a finished accept.
        /// </summary>
        private async Task<bool> Accept()
        {
            // When AvoidUsingAwait is set, every step below is skipped and success is reported at
            // once.
            if (AvoidUsingAwait)
            {
                return true;
            }
            // A queued UI update that has not started yet is aborted and run synchronously
            // instead. This way the state read below is current, and the update cannot run a
            // second time later.
            if (_UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp?.Status == DispatcherOperationStatus.Pending)
            {
                _UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp.Abort();
                UpdateUIBasedOnCrownGenerationStatusOrJaw();
            }
            // The counter stays incremented for the whole method, because the using declaration
            // disposes it only at method exit, on every return path. If the counter field is null
            // the handle is null, and the using statement simply does nothing.
            using var ignoreToothPartChangedHandle = _ignoreOnToothPartChangedEventCounter?.Increment();

            // termination is true unless the accept was explicitly caused by an Accept or Next
            // click; a null flag counts as false. In that case the user-facing dialogs,
            // notifications and the final save steps are skipped further down.
            bool termination = !TerminationBecauseUserClickedAcceptOrNext.GetValueOrDefault(false);
            if (termination)
            {
                ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorAcceptRunningForUnknownReason");
            }
            else
            {
                ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorAcceptRunningBecauseUserPressedAcceptOrNext");
            }

            // Polls until none of the three background activities is active. The first pass waits
            // 1 ms and every later pass waits 200 ms. There is no timeout, so the loop keeps
            // waiting for as long as any of the flags stays set.
            bool firstRun = true;
            while (true)
            {
                await AsyncAwaitHelper.AddExternalTaskAndAwait(Task.Delay((firstRun) ? 1 : 200));
                firstRun = false;
                // The control may be torn down while the method awaits, so this check runs after
                // every delay, before any state is read.
                if (m_processor == null || CleanupDidRunSoNeverReuseThisProcessorControl == true)
                {
                    return false;
                }
                if (_AskToUseThisToothModelAlternativeIfRequiredRunning == true)
                {
                    ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorAcceptIsWaitingForTasksToComplete(Task=AskToUseThisToothModelAlternativeIfRequiredRunning)");
                    continue;
                }
                if (_UpdateUIBasedOnCrownGenerationStatusOrJawRunning == true)
                {
                    ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorAcceptIsWaitingForTasksToComplete(Task=UpdateUIBasedOnCrownGenerationStatusOrJawRunning)");
                    continue;
                }
                if (_CrownGeneration_Events_Pending > 0)
                {
                    ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorAcceptIsWaitingForTasksToComplete(Task=CrownGeneration_Events_Pending)");
                    continue;
                }
                break;
            }
            // While a submission is in flight, crown generation is started again with the accept
            // flag. This only happens outside the wizard prepare action, when the Next button (not
            // Skip) is shown, and when awaiting is allowed.
            if (CurrentState == State.Submitting && WasInsideWizardInPrepareAction == false && SkipButtonIsVisibleInsteadOfNextButton == false && AvoidUsingAwait == false)
            {
                //accept was pressed while crown generation is submitted. We will accept as soon as we get the final result back
                await startCrownGenForAll("CloudBackendCrownGenerationProcessorAcceptOrNextClick", true);
                //no further actions until the request is finished
                return false;
            }

            AutoShowDistanceToAntagonistIfRequired();

            // On a termination that was not caused by the user, the current selection and state
            // are cleared. This guarantees that the ShowingResult and RequestingFeedback shortcuts
            // below are never taken and the full processing runs.
            if (termination == true)
            {
                CurrentToothPartInfo = null;
                CurrentState = State.None;
            }

            //when the state is still ShowingResult we simply accept the current result
            if (CurrentState == State.ShowingResult)
            {
                // If the current part was rejected, the rejection is recorded and the method stops
                // there. Otherwise the first result marked Accept becomes CurrentResultTooth, and
                // the method returns false so the actual accept happens later. If no result is
                // marked Accept, the code falls through to the full flow.
                if (CurrentToothPartInfo != null && CurrentToothPartInfo.UserAcceptanceType == DentalData.AcceptanceType.Reject)
                {
                    UserRejectedTooth = true;
                    return false;
                }
                CrownGenerationResultsForToothViewModel selectedTooth = CrownGenerationResults.FirstOrDefault(r => r.CurrentUserAcceptedSelection == UserAcceptedSelection.Accept);
                if (selectedTooth != null)
                {
                    CurrentResultTooth = selectedTooth;
                    return false;
                }
            }

            //when the state is still RequestingFeedback we simply use the tooth that wasn't rejected by the user
            if (CurrentState == State.RequestingFeedback)
            {
                // Here the first result that is not marked Reject is chosen, so an undecided
                // result also qualifies. Only when every result is rejected, or the list is empty,
                // does the code continue to the full flow.
                UserRejectedTooth = false;
                CrownGenerationResultsForToothViewModel selectedTooth = CrownGenerationResults.FirstOrDefault(r => r.CurrentUserAcceptedSelection != UserAcceptedSelection.Reject);
                if (selectedTooth != null)
                {
                    CurrentResultTooth = selectedTooth;
                    return false;
                }
            }

            // Three-valued decision: null means no question was asked, true means keep the running
            // calculations, and false means they were cancelled.
            bool? stillRunning_ContinueWithThisWorkflow = null;
            List<Tooth> teethStillRunning = CrownGenerationCalculatingForTeeth.ToList();
            // The question is only asked for a user-initiated accept while teeth are still
            // calculating. The button indices are 0 for Yes, 1 for Yes and cancel the calculation,
            // and 2 for No. A negative index, for example -1 when the dialog is dismissed, or
            // index 2 aborts the accept.
            if (IsCrownGenerationCalculating && teethStillRunning.Count > 0 && !termination)
            {
                ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorClosingWithAccept(CalculationStillInProgressForTeeth={ToothList.ToothNumbersForFileNames(teethStillRunning, true)}");
                int r = MultiMessageBox.Show("CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.Title",
                    ConfigBase.Translation.StringFormat("CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion", ToothList.ToothNumbersForDisplay(teethStillRunning, true)),
                    System.Windows.Window.GetWindow(this), MessageBoxImage.Error,
                    "CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.Yes",
                    "CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.YesAndCancelCalculation",
                    "CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.No");
                if (r < 0 || r >= 2)
                {
                    return false;
                }

                if (r == 0)
                {
                    stillRunning_ContinueWithThisWorkflow = true;
                }
                else if (r == 1)
                {
                    stillRunning_ContinueWithThisWorkflow = false;
                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorClosingWithAccept_CancelAll(CalculationStillInProgressForTeeth={ToothList.ToothNumbersForFileNames(teethStillRunning, true)}");
                    // Cancels the tasks for all applicable teeth of the processor, not only for
                    // the teeth listed in the dialog.
                    CrownGeneration.Instance.CancelAllTasksForTeeth(m_processor.ApplicableTeeth);
                }
            }

            // AllowCrownFeedbackCalculateCurrentValue fills the list with the affected tooth
            // parts. For a user-initiated accept, any entry blocks the accept, and the
            // notification names only the first part.
            List<ToothPart> nohtt_updated = new List<ToothPart>();
            AllowCrownFeedbackCalculateCurrentValue(true, nohtt_updated);
            if (nohtt_updated.Count > 0 && !termination)
            {
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("CloudBackendCrownGenerationProcessor.AcceptNotPossibleBecauseVisibilityChanged", nohtt_updated[0].ToothNumberStringForDisplay), Title, System.Windows.MessageBoxImage.Error, true);
                return false;
            }

            // True only when at least one result is Reject and every result is Reject; an empty
            // list gives false because Any fails. acceptStillRunning is true when any result is
            // Accept or Adjust. Example: selections {Reject, Accept} give false and true; {Reject,
            // Reject} give true and false.
            var stillRunning_JustRejectThisWorkflow = CrownGenerationResults.Any(x => x.CurrentUserAcceptedSelection == UserAcceptedSelection.Reject) ? CrownGenerationResults.All(x => x.CurrentUserAcceptedSelection == UserAcceptedSelection.Reject) : false;
            var acceptStillRunning = CrownGenerationResults.Any(x => x.CurrentUserAcceptedSelection == UserAcceptedSelection.Accept || x.CurrentUserAcceptedSelection == UserAcceptedSelection.Adjust);
            // The lock is held across the per-part processing and FinalizeAction. If
            // CrownGeneration.Instance is null, the handle is null and the block runs without a
            // lock.
            using (var lockHandle = CrownGeneration.Instance?.GetLockProcessCrownGenerationResultRunOperation())
            {
                if (!stillRunning_JustRejectThisWorkflow && !termination)
                {
                    // The alternative tooth model question is only offered for a user-initiated
                    // accept that does not reject everything.
                    AskToUseThisToothModelAlternativeIfRequired(true, false);
                }

                int acceptToothModel_count = 0;
                int adjustToothModel_count = 0;
                List<ToothPart> selectedForAdjustmentToothParts = new List<ToothPart>();
                List<ToothPart> updatedRatingOrFeedbackToothParts = new List<ToothPart>();
                // Teeth come from the results list, so a tooth appears once per result. For each
                // tooth, the first result with that tooth supplies the user's selection.
                List<Tooth> teeth = CrownGenerationResults.Select(result => result.Tooth).ToList();
                if (teeth?.Count > 0)
                {
                    foreach (var tooth in teeth)
                    {
                        List<ToothPart> toothParts = CrownGenerationFinishedForToothPartsInTooth(tooth);
                        if (toothParts?.Count > 0)
                        {
                            var result = CrownGenerationResults.FirstOrDefault(r => r.Tooth == tooth);
                            if (result != null)
                            {
                                // A part counts as visible only if it has triangles and Visible is
                                // true. For an accepted tooth with no visible part, a
                                // user-initiated accept is refused. If some parts are visible, the
                                // hidden parts of an accepted tooth are skipped. Rejected and
                                // adjusted teeth process all parts, visible or not.
                                List<ToothPart> visibleToothParts = toothParts.Where(x => x.TriangleCount > 0 && x.Visible == true).ToList();
                                foreach (var toothPart in toothParts)
                                {
                                    bool userRejected = result.CurrentUserAcceptedSelection == UserAcceptedSelection.Reject;
                                    bool userAccepted = result.CurrentUserAcceptedSelection == UserAcceptedSelection.Accept;
                                    if (visibleToothParts.Count == 0 && userAccepted && !termination)
                                    {
                                        SolverenNotification.Show(ConfigBase.Translation.StringFormat("CloudBackendCrownGenerationProcessor.AcceptNotPossibleBecauseNoPartInToothIsVisible", tooth.ToothNumberForDisplay), Title, System.Windows.MessageBoxImage.Error, true);
                                        return false;
                                    }
                                    if (visibleToothParts.Count > 0 && !visibleToothParts.Contains(toothPart) && userAccepted)
                                    {
                                        continue;
                                    }

                                    toothPart.SetProcessorsUsed(m_processor.GetType());
                                    // default(UserAcceptedSelection) means the user made no
                                    // choice. Only an explicit choice clears the skip flag for
                                    // this part.
                                    if (result.CurrentUserAcceptedSelection != default(UserAcceptedSelection))
                                    {
                                        m_processor.SetCloudCrownGenerationSkipCrownGenerationProcessor(toothPart, tooth, false);
                                    }
                                    // A rejected part is kept but converted to a
                                    // ToothModelAlternative. Its colour and opacity are reset to
                                    // match the new type.
                                    if (userRejected && toothPart.PartType != ToothPartType.ToothModelAlternative)
                                    {
                                        ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorConvertToToothModelAlternativeDueToReject(Tooth={tooth.ToothNumber}, \"PartInput={toothPart.ToString()}\")");
                                        toothPart.PartType = ToothPartType.ToothModelAlternative;
                                        toothPart.SetColorAndOpacityByType();
                                        userRejected = true;
                                    }
                                    // Acceptance, rating and feedback are only stored for parts
                                    // that have crown generation information. The selection is
                                    // cast to AcceptanceType by numeric value.
                                    if (CrownGenerationFinishedToothPartInformationToParts.TryGetValue(toothPart, out var crownInformation) && crownInformation != null)
                                    {
                                        if (result.CurrentUserAcceptedSelection != default(UserAcceptedSelection))
                                        {
                                            CrownGenerationToothPartInformation.StoreUserAcceptanceType(toothPart, (DentalData.AcceptanceType)result.CurrentUserAcceptedSelection);
                                        }
                                        // A NaN rating is treated like a missing rating and is not
                                        // stored.
                                        if (crownInformation.UserRating != null && !double.IsNaN(crownInformation.UserRating.Value))
                                        {
                                            CrownGenerationToothPartInformation.StoreUserUserRating(toothPart, crownInformation.UserRating.Value);
                                        }
                                        if (crownInformation.UserFeedback != null)
                                        {
                                            CrownGenerationToothPartInformation.StoreUserUserFeedback(toothPart, crownInformation.UserFeedback);
                                        }
                                        // Collects parts for feedback recording: every part that
                                        // is not an alternative, every rejected part, and any part
                                        // with at least one feedback entry.
                                        if (toothPart.PartType != ToothPartType.ToothModelAlternative || userRejected || (crownInformation.UserFeedback != null && crownInformation.UserFeedback.Count > 0))
                                        {
                                            updatedRatingOrFeedbackToothParts.Add(toothPart);
                                        }

                                        // The log text is built once per part and reused in
                                        // session events and exception context. The feedback is
                                        // embedded as Base64 JSON so it fits in a single quoted
                                        // field.
                                        string cloudCrownGenerationLog = $"Tooth={tooth.ToothNumber}, PartType={toothPart.PartType}, CloudCrownGenerationServiceRequestReason=\"{crownInformation.CloudCrownGenerationServiceRequestReason}-{crownInformation.CloudCrownGenerationServiceRequestReasonGuidString}\", CloudCrownGenerationServiceUseCaseId=\"{crownInformation.CloudCrownGenerationServiceUseCaseId}\", UserRating=\"{crownInformation.UserRating}\", UserFeedbackBase64=\"{crownInformation.GetFeedbackAsJsonBase64()}\", CloudCrownGenerationFinishTimeUtcString=\"{crownInformation.CloudCrownGenerationFinishTimeUtcString}\", ConfigSet=\"{crownInformation.ConfigSetString}\"";
                                        if (!userRejected)
                                        {
                                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedCrown");
                                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedCrown_Tooth" + tooth.ToothNumber);
                                            if (crownInformation.UserRating != null)
                                            {
                                                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedCrown_Rating_" + crownInformation.UserRating);
                                            }
                                            // Adjust removes the placement, single-tooth loading
                                            // and freeform processors from the part's used set. It
                                            // counts the adjustment, and only ToothModel parts are
                                            // listed as candidates for single-tooth adjustment.
                                            if (result.CurrentUserAcceptedSelection == UserAcceptedSelection.Adjust)
                                            {
                                                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedCrownButAdjust");
                                                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedCrownButAdjust_Tooth" + tooth.ToothNumber);
                                                ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorEnterAdjustWorkflow({cloudCrownGenerationLog})");
                                                toothPart.ClearProcessorsUsed(typeof(CorrectPlacementProcessor));
                                                toothPart.ClearProcessorsUsed(typeof(CorrectPlacementProcessorNew));
                                                toothPart.ClearProcessorsUsed(typeof(LoadSingleToothmodelProcessorNew));
                                                toothPart.ClearProcessorsUsed(typeof(FreeformProcessor));
                                                adjustToothModel_count++;
                                                if (toothPart.PartType == ToothPartType.ToothModel)
                                                {
                                                    selectedForAdjustmentToothParts.Add(toothPart);
                                                }
                                            }
                                            else if (result.CurrentUserAcceptedSelection == UserAcceptedSelection.Accept)
                                            {
                                                // Accept marks CorrectPlacementProcessor as used. It
                                                // also clears the same mesh data key that is set to
                                                // 2 further down for a single adjusted tooth.
                                                ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorEnterAcceptWorkflowWithoutCorrectPlacement({cloudCrownGenerationLog})");
                                                toothPart.SetProcessorsUsed(typeof(CorrectPlacementProcessor));
                                                toothPart.ClearMeshData("LoadSingleToothProcessorAdjustmentRequested");
                                                acceptToothModel_count++;
                                            }

                                            // In the locked crown workflow, a locked crown is
                                            // unlocked on accept. A failed unlock is reported as
                                            // an error only if the crown already counts as
                                            // accepted; otherwise it is only logged.
                                            if (Config.ApplicationSettings.CloudBackendCrownGenerationLockedCrownWorkflow)
                                            {
                                                if (CrownGenerationToothPartInformation.IsLockedCrown(toothPart) == true)
                                                {
                                                    var retValUnlock = m_processor.UnlockAICrownDueToAccept(toothPart);
                                                    if (retValUnlock == RetVal.OK)
                                                    {
                                                        welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedUnlockResult");
                                                        ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorAcceptedUnlockResult({cloudCrownGenerationLog})");
                                                        // Even after a successful unlock, the result is
                                                        // reported as failed if output is not encrypted and
                                                        // crypto-only output is neither allowed nor
                                                        // enforced, yet the part is still confidential or
                                                        // crypto-only.
                                                        if (Viewer.CustomerOutputEncrypted == false && Config.ApplicationSettings.AllowSaveFileForProductionForToothModelsAllowCryptoOnly == false && Config.ApplicationSettings.CryptoMeshOutputEnforce == false && (toothPart.IsConfidential == true || toothPart.SaveMeshToFileAllowCryptoOnly == true))
                                                        {
                                                            ErrorReporting.HandleException(new Exception("CloudBackendCrownGenerationProcessorAcceptedUnlockResultFailedBecauseStillLocked"), !Config.ApplicationSettings.CloudBackendCrownGenerationLockedCrownWorkflowShowUnlockErrors, cloudCrownGenerationLog);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (CrownGenerationToothPartInformation.IsAcceptedCrown(toothPart) == true)
                                                        {
                                                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedUnlockResultFailed_" + retValUnlock.ToString());
                                                            ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorAcceptedUnlockResultFailed({cloudCrownGenerationLog}, RetVal={retValUnlock.ToString()})");
                                                            ErrorReporting.HandleException(new Exception("CloudBackendCrownGenerationProcessorAcceptedUnlockResultFailed_" + retValUnlock.ToString()), !Config.ApplicationSettings.CloudBackendCrownGenerationLockedCrownWorkflowShowUnlockErrors, cloudCrownGenerationLog);
                                                        }
                                                        else
                                                        {
                                                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorAcceptedUnlockResultIgnoredBecauseNotYetAccepted_" + retValUnlock.ToString());
                                                            ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorAcceptedUnlockResultFailedIgnoredBecauseNotYetAccepted({cloudCrownGenerationLog}, RetVal={retValUnlock.ToString()})");
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A rejected part only produces usage statistics and a
                                            // session event; nothing on the part is changed here.
                                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorRejectedCrown");
                                            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorRejectedCrown_Tooth" + tooth.ToothNumber);
                                            if (crownInformation.UserRating != null)
                                            {
                                                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CloudBackendCrownGenerationProcessorRejectedCrown_Rating_" + crownInformation.UserRating);
                                            }
                                            ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorRejected({cloudCrownGenerationLog})");
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Feedback is recorded in one call for all collected parts. The reason string
                    // depends on whether the whole workflow was rejected.
                    if (updatedRatingOrFeedbackToothParts.Count > 0)
                    {
                        CrownGeneration.Instance?.RecordUserFeedbackOfPossiblyUserAdjustedCrownOrPontics(updatedRatingOrFeedbackToothParts, stillRunning_JustRejectThisWorkflow ? "CloudBackendCrownGenerationProcessorRejectedToothModels" : "CloudBackendCrownGenerationProcessorEnded", true);
                    }
                }

                // When the setting is on, and exactly one tooth was adjusted with nothing
                // accepted, its single ToothModel part gets the adjustment key set to 2. Example:
                // accept 0, adjust 1, one listed part sets the key; two adjusted teeth do not.
                if (Config.ApplicationSettings.CloudBackendCrownGenerationContinueWithSingleToothPlacementIfSingleAcceptedTooth &&
                        acceptToothModel_count == 0 && adjustToothModel_count == 1 && selectedForAdjustmentToothParts.Count == 1)
                {
                    foreach (var toothPart in selectedForAdjustmentToothParts)
                    {
                        toothPart.SetMeshData_Int("LoadSingleToothProcessorAdjustmentRequested", 2);
                    }
                }

                // Queried after the per-part work, so it reflects any cancellation above. It is
                // null when there is no CrownGeneration instance.
                var teethStillRunning_ReallyReallyRunning = CrownGeneration.Instance?.GetTeethWhereCalculationIsInProcess(m_processor.ApplicableTeeth, true);
                if (!termination)
                {
                    // For each applicable tooth whose modifiable part is not an alternative, the
                    // part and all of its alternatives are marked as processed by this processor.
                    // Parts that came from crown generation but are not accepted are skipped.
                    // Alternatives also get their skip flag cleared.
                    foreach (Tooth tooth in m_processor.ApplicableTeeth)
                    {
                        var pit = m_processor.GetPartToModify(tooth);
                        if (pit != null && pit.PartType != ToothPartType.ToothModelAlternative)
                        {
                            if (CrownGenerationToothPartInformation.IsCrownGenerationToothPart(pit) == true && CrownGenerationToothPartInformation.IsAcceptedCrown(pit) != true)
                            {
                                continue;
                            }

                            pit.SetProcessorsUsed(m_processor.GetType());
                            foreach (var aint in tooth.GetAllPartsByType(ToothPartType.ToothModelAlternative))
                            {
                                aint.SetProcessorsUsed(m_processor.GetType());
                                m_processor.SetCloudCrownGenerationSkipCrownGenerationProcessor(aint, tooth, false);
                            }
                        }
                    }
                    // Teeth that are no longer calculating get their input part flagged to skip
                    // crown generation. This happens when the tooth has no modifiable part, or
                    // when the Skip button is shown instead of Next.
                    foreach (Tooth tooth in m_processor.ApplicableTeeth)
                    {
                        if (teethStillRunning_ReallyReallyRunning == null || !teethStillRunning_ReallyReallyRunning.Contains(tooth))
                        {
                            if (m_processor.GetPartToModify(tooth) == null // only if there is no tooth model available, we don't need to waste memory
                                || SkipButtonIsVisibleInsteadOfNextButton == true)
                            {
                                var pit = m_processor.GetPartForInput(tooth);
                                if (pit != null)
                                {
                                    m_processor.SetCloudCrownGenerationSkipCrownGenerationProcessor(pit, tooth, true);
                                }
                            }
                        }
                    }
                }

                // Only when the user chose to continue while the calculation runs: teeth that are
                // still calculating and still valid get the avoid-high-priority flag, provided
                // they have an input part.
                if (stillRunning_ContinueWithThisWorkflow.GetValueOrDefault(false))
                {
                    if (teethStillRunning_ReallyReallyRunning != null && teethStillRunning_ReallyReallyRunning.Count > 0 && m_processor != null)
                    {
                        int foundCount = 0;
                        var teethHavingValidApplicableTeeth = m_processor.GetApplicableTeeth(m_processor.Teeth, ref foundCount);
                        if (foundCount > 0 && teethHavingValidApplicableTeeth?.Count > 0)
                        {
                            foreach (Tooth tooth in m_processor.ApplicableTeeth)
                            {
                                if (teethHavingValidApplicableTeeth.Contains(tooth) && teethStillRunning_ReallyReallyRunning != null && teethStillRunning_ReallyReallyRunning.Contains(tooth))
                                {
                                    if (m_processor.GetPartForInput(tooth) != null)
                                    {
                                        m_processor.SetCloudCrownGenerationAvoidHighPriorityWhileCalculatingCrownGenerationProcessor(tooth, true);
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs inside the lock and on every path that reaches here, including termination.
                m_processor.FinalizeAction();

                HideAlternativeToothModels(true);
            }

            // Morphing is finalized only when enabled, available, and at least one result was
            // accepted or adjusted; it is loaded first if needed. A false result stops the accept.
            // The disposal check follows because the control can be disposed during the awaits.
            if (Config.ApplicationSettings.CloudBackendCrownGenerationInstantAnatomicToothMorphingActive &&
                acceptStillRunning && InstantAnatomicToothMorphingViewModel.OptionsCurrentlyEnabled)
            {
                if (!InstantAnatomicToothMorphingViewModel.IsLoaded)
                {
                    await LoadInstantAnatomicToothMorphing();
                }
                if (await InstantAnatomicToothMorphingViewModel.Finalize() == false)
                {
                    return false;
                }
                if (Processor == null || BaseWasDisposed)
                {
                    return false;
                }
                m_processor.UsedAutoArticulatorProcessor = InstantAnatomicToothMorphingViewModel.AutoArticulatorViewModel.ProcessorThatAppliedTiltProject;
            }
            // Every modifiable part gets its jaw matrix applied to the mesh and its axis updated,
            // also on termination.
            foreach (ToothPart item in m_processor.GetAllPartsToModify())
            {
                item.ApplyTransformationToMeshUsingJawMatrix();
                CorrectPlacementProcessor.UpdateAxisForTooth(item.Tooth, item);
            }

            // Tooth models are auto-saved only for a user-initiated accept with an accepted or
            // adjusted result. A false result from the save is treated as cancel and stops the
            // accept.
            if (!termination && acceptStillRunning && (Config.ApplicationSettings.SaveToothModelsAutomaticallyForAllWorkflows || Config.ApplicationSettings.SaveToothModelsAutomaticallyAlsoAfterCrownGeneration))
            {
                if (m_processor != null)
                {
                    var myWin = System.Windows.Window.GetWindow(this);
                    bool cancel = false;
                    await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        cancel = !MultiFileHandler.SaveProductionToothModelsToAbsoluteFilePath();
                    });

                    // Checked before cancel because the control may have been disposed while the
                    // save was awaited.
                    if (Processor == null || BaseWasDisposed)
                    {
                        return false;
                    }
                    if (cancel)
                    {
                        return false;
                    }
                }
            }

            // The scene file suffix reflects the outcome. Example: all rejected gives
            // "-cloudcrowngeneration-rejected", and any Accept or Adjust gives
            // "-cloudcrowngeneration-accepted". Otherwise, such as an empty or undecided result
            // list, only "-cloudcrowngeneration" is used.
            if (!termination
                && Config.ApplicationSettings.AutoSaveSceneOnImportantSteps == true && Config.ApplicationSettings.AutoSaveSceneOnImportantSteps_AlsoAfterCloudCrownGeneration == true && m_processor != null)
            {
                string prefix = "-cloudcrowngeneration";
                if (stillRunning_JustRejectThisWorkflow)
                {
                    prefix += "-rejected";
                }
                else if (acceptStillRunning)
                {
                    prefix += "-accepted";
                }
                var result = await AutoSaveSceneToProjectDirForProcessorAsync(true, true, prefix);
                if (Processor == null || BaseWasDisposed)
                {
                    return false;
                }
            }

            // Reached only after every step above completed without an early exit.
            return true;
        }
    }
}
