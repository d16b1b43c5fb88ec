/*
 * Handles the interactive side of crown generation for a dental processor. Calculation start and
 * end events are queued onto the dispatcher, and progress events refresh bindings. The user can
 * page through or delete generated crown variants, either per tooth or for all teeth. Conflicts
 * between finished generated parts and existing tooth or pontic models are settled by asking the
 * user or converting parts directly. Accept checks the wizard profile and submit style, hides
 * ignored alternatives, runs the final conflict pass and clears antagonist intercollision before
 * calling the base Accept. Reject can cancel running calculations, keeps or deletes parts received
 * while the control was open, and undoes changes under the result-processing lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.ViewModels.Interface;
using DentalServices;
using DentalBaseDotNet;
using DentalGUIHelper;
using System.Diagnostics.CodeAnalysis;
using EnumerableExtensions;
using static DentalServices.CrownGeneration;
using static DentalServices.CrownGeneration.CreatedResultInformation;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für CloudBackendCrownGenerationProcessorControl.xaml
    /// </summary>
    public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Walks the finished generated parts and decides, per tooth, whether a finished part
        /// replaces the tooth's existing competing model. It returns every part whose type was
        /// rewritten to ToothModel or PonticModel. Non-final calls ask the user only once per part
        /// and first hide competing models. The final call (isFinalCall) revisits parts the user
        /// already answered. With isForPostProcessing, every eligible part is converted without
        /// asking.
        /// </summary>
        public List<ToothPart> AskToUseThisToothModelAlternativeIfRequired(bool isFinalCall, bool isForPostProcessing = false)
        {
            List<ToothPart> toothPartsChanged = new List<ToothPart>();
            // With no finished parts there is nothing to settle, so an empty list is returned
            // before the running flag is touched.
            if (CrownGenerationFinishedToothPartInformationToParts == null || CrownGenerationFinishedToothPartInformationToParts.Count == 0) { return toothPartsChanged; }
            // The running flag makes a nested call during the loop return an empty list instead of
            // processing the same parts a second time.
            if (_AskToUseThisToothModelAlternativeIfRequiredRunning) { return toothPartsChanged; }
            if (isFinalCall || isForPostProcessing)
            {
                // Resetting to null means a Cancel from an earlier non-final pass does not count
                // for the final or post-processing pass. Null means no answer has been given since
                // the reset.
                AskedToUseThisToothModelAlternativeCancelHappened = null;
            }

            try
            {
                _AskToUseThisToothModelAlternativeIfRequiredRunning = true;
                // The loop runs over a snapshot of the dictionary, so changes made to the live
                // dictionary while parts are converted do not disturb the enumeration.
                Dictionary<ToothPart, CrownGenerationToothPartInformation> curFinishedCopy = new Dictionary<ToothPart, CrownGenerationToothPartInformation>(CrownGenerationFinishedToothPartInformationToParts);
                ToothPartTypeCollection tpCrownTypes = CrownGeneration.ToothPartTypesPossiblyAlreadyAdaptedAndConflict;
                // Keeps only the conflict types that this processor also modifies, with duplicates
                // removed. Those are the part types a finished result may compete with.
                ToothPartTypeCollection tpReduced = ((IProcessor)m_processor).GetModifiedParts().Join(tpCrownTypes).CreateListWithDuplicatesRemoved();
                // The estimate-border type is excluded, so tpOtherTypes names only the existing
                // models that a finished part could replace.
                ToothPartTypeCollection tpOtherTypes = new ToothPartTypeCollection(tpReduced.Where(x => x != ToothPartType.CrownGenerationEstimateBorder).ToList());
                // A tooth is added once one of its parts has been converted, so later finished
                // parts of the same tooth are skipped in this call.
                HashSet<Tooth> processed = new HashSet<Tooth>();
                foreach (var tp in curFinishedCopy.Keys)
                {
                    var tpInfo = curFinishedCopy[tp];
                    Tooth t = tp.Tooth;
                    if (t != null && !processed.Contains(t))
                    {
                        var xt = CrownGenerationResults.Where(xt => xt.Tooth == t).FirstOrDefault();
                        // The first interactive pass for a visible finished part hides the tooth's
                        // other visible competing parts, so the generated result can be seen on
                        // its own. Finished parts are left visible. The dictionary entry is always
                        // written, so this runs at most once per part. Its value is true only if
                        // something was actually hidden.
                        if (!isForPostProcessing && !AskToUseThisToothModelAlternativeIfRequiredAdjustedVisibilityBecauseOfFinishedToothPart.ContainsKey(tp) && !isFinalCall && tp.Visible)
                        {
                            AskToUseThisToothModelAlternativeIfRequiredAdjustedVisibilityBecauseOfFinishedToothPart[tp] = false;
                            foreach (var tpOther in t.GetAllPartsByType(tpOtherTypes))
                            {
                                if (tpOther.Visible && tpOther != tp)
                                {
                                    if (!curFinishedCopy.Keys.Contains(tpOther))
                                    {
                                        AskToUseThisToothModelAlternativeIfRequiredAdjustedVisibilityBecauseOfFinishedToothPart[tp] = true;
                                        // The previous visibility is recorded before hiding, so it
                                        // can be restored later.
                                        SaveVisibilityFlag(tpOther, false);
                                        tpOther.Visible = false;
                                    }
                                }
                            }
                        }
                        // These are the tooth's competing parts other than the finished part
                        // itself. The first of them is the candidate for replacement.
                        var existingTpOthers = t.GetAllPartsByType(tpOtherTypes).Where(tpOther => tpOther != tp).ToList();
                        // Outside the final call, a tooth is only handled while it has no part of
                        // the conflict types.
                        if (isFinalCall || t.GetPartByType(tpCrownTypes) == null)
                        {
                            // A finished tooth or pontic model counts as a replacement only when
                            // the tooth still holds another competing part. Without one, it needs
                            // no conversion.
                            var isReplacePonticType = (tp.PartType == ToothPartType.ToothModel || tp.PartType == ToothPartType.PonticModel) && existingTpOthers.Any();
                            // The part stays highlighted for the duration of the block.
                            // EnforceDrawNow renders that highlight before any dialog is shown.
                            using (tp.AcquireIllumination(ViewerObject.IlluminationAcquirationType.Standard))
                            {
                                tp.Viewer.EnforceDrawNow();
                                if (tp.PartType == ToothPartType.CrownGenerationEstimateBorder || isReplacePonticType)
                                {
                                    var otherTp = existingTpOthers.FirstOrDefault();
                                    bool replaceWithNext = false;
                                    // Post-processing always converts. The final call also
                                    // converts without asking when the part is visible, the user
                                    // accepted or rejected it, and it is the tooth's current
                                    // result or no current result exists. Example: on the final
                                    // call, an Accepted, visible part that is the tooth's selected
                                    // variant is converted silently.
                                    if (isForPostProcessing || (isFinalCall && (tpInfo.UserAcceptanceType == AcceptanceType.Accepted || tpInfo.UserAcceptanceType == AcceptanceType.Rejected) && tp.Visible && (xt == null || xt.CurrentToothPartInfo == null || xt.CurrentToothPartInfo == tpInfo)))
                                    {
                                        replaceWithNext = true;
                                    }
                                    else if (otherTp == null) { replaceWithNext = true; }
                                    else if (!tp.Visible) { continue; }
                                    else
                                    {
                                        // A part already answered, or any earlier Cancel,
                                        // suppresses the question outside the final call. The
                                        // final call asks again.
                                        if (AskedToUseThisToothModelAlternative.ContainsKey(tp) || (AskedToUseThisToothModelAlternativeCancelHappened == true)) { if (!isFinalCall) { continue; } }
                                        // Parts the user trashed in this session are never offered
                                        // again.
                                        if (tpInfo.UserAcceptanceType == AcceptanceType.SessionRejected) { continue; }
                                        // Outside the final call, the question waits while another
                                        // finished part of this tooth is itself of a competing
                                        // type.
                                        if (!isFinalCall && curFinishedCopy.Keys.Any(x => x.Tooth == t && tpOtherTypes.Contains(x.PartType))) { continue; }

                                        List<string> buttonsInfo = new List<string>() { "DentalProcessors.CloudBackendCrownGenerationProcessor.AskToothModelAlternative.Yes", "DentalProcessors.CloudBackendCrownGenerationProcessor.AskToothModelAlternative.No", "DentalProcessors.CloudBackendCrownGenerationProcessor.AskToothModelAlternative.Cancel" };
                                        // The question's details combine the style label with the
                                        // style and how long ago the result finished.
                                        var detail_txt = ConfigBase.Translation["DentalServices.CrownGeneration.DisplayStringStyle"] + GetDisplayStyleAndTimeAgoFinished(tpInfo);
                                        var addOptions = new MultiMessageBox.AdditionalOptions();
                                        addOptions.UseMultiMessageBoxMovable = true;
                                        if (!String.IsNullOrWhiteSpace(tpInfo?.DisplayStringWithAllDetails))
                                        {
                                            addOptions.DetailsContent = tpInfo?.DisplayStringWithAllDetails;
                                            addOptions.DetailsTextHeader = ConfigBase.Translation["DentalServices.CrownGeneration.DisplayDetailsHeader"];
                                        }
                                        int answer = MultiMessageBox.Show(ConfigBase.Translation["DentalProcessors.CloudBackendCrownGenerationProcessor.AskToothModelAlternative.Title"],
                                                        ConfigBase.Translation.StringFormat("DentalProcessors.CloudBackendCrownGenerationProcessor.AskToothModelAlternative", tp.Name, tp.ToothNumberStringForDisplay, otherTp.Name, detail_txt),
                                                        Window.GetWindow(this), buttonsInfo, MessageBoxImage.Question, addOptions);
                                        // Cancel or closing the box stops asking for all remaining
                                        // parts in this call. The break leaves the foreach loop,
                                        // and the finally block still clears the running flag.
                                        if (answer < 0 || answer >= 2) // cancel or x pressed
                                        {
                                            AskedToUseThisToothModelAlternativeCancelHappened = true;
                                            break;
                                        }
                                        else
                                        {
                                            // The first Yes or No answer since the reset records
                                            // false. A later Cancel can still turn it into true.
                                            if (!AskedToUseThisToothModelAlternativeCancelHappened.HasValue)
                                            {
                                                AskedToUseThisToothModelAlternativeCancelHappened = false;
                                            }
                                        }
                                        if (answer == 0) // Yes Button
                                        {
                                            AskedToUseThisToothModelAlternative[tp] = true;
                                            replaceWithNext = true;
                                        }
                                        else // No Button
                                        {
                                            AskedToUseThisToothModelAlternative[tp] = false;
                                            replaceWithNext = false;
                                        }
                                    }

                                    if (replaceWithNext)
                                    {
                                        // Marks the tooth before conversion, so its other finished
                                        // parts are not converted as well.
                                        processed.Add(t);
                                        // Pontic status comes from the tooth, not from the part's
                                        // current type. The geometry is then converted in the
                                        // matching direction, and the colour is reapplied for the
                                        // new type.
                                        var isPontic = LoadToothmodelProcessor.IsPontic(t, true);
                                        ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorConvertToothModelAlternative(Tooth={t.ToothNumber}, \"PartInput={tp}\", PartToReplace=\"{otherTp}\", AsPontic={isPontic})");

                                        tp.PartType = isPontic ? ToothPartType.PonticModel : ToothPartType.ToothModel;
                                        if (isPontic)
                                        {
                                            ToothLibrary.ToothModelToPontic(tp);
                                        }
                                        else
                                        {
                                            ToothLibrary.PonticToToothModel(tp);
                                        }
                                        tp.SetColorAndOpacityByType();
                                        toothPartsChanged.Add(tp);
                                        // The replaced part is backed up for undo before it is
                                        // demoted to the ignored type. It is also marked as
                                        // answered No, so it is not offered again.
                                        if (otherTp != null)
                                        {
                                            ((IProcessor)m_processor).UndoActionStoreBackupForAdditionalPartInExistingToothBackup(t, otherTp, false);
                                            otherTp.PartType = ToothPartType.IgnoredLaterReplaceMeWithAnEarlier;
                                            AskedToUseThisToothModelAlternative[otherTp] = false;
                                            otherTp.SetColorAndOpacityByType();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                _AskToUseThisToothModelAlternativeIfRequiredRunning = false;
            }

            return toothPartsChanged;
        }

        private void CrownGeneration_OnCalculationEndedEvent(RunningTaskInformation taskInformation, CreatedResultInformation finishedWithThisResult)
        {
            if (m_processor == null) { return; }
            // The counter counts end events queued but not yet handled on the UI thread.
            // Interlocked keeps it consistent while the event is raised off that thread.
            // Property-changed notifications fire around each step, so bindings re-read the
            // calculating state.
            Interlocked.Increment(ref _CrownGeneration_Events_Pending);
            RaisePropertyChanged("IsCrownGenerationCalculating");
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
            {
                Interlocked.Decrement(ref _CrownGeneration_Events_Pending);
                RaisePropertyChanged("IsCrownGenerationCalculating");
                // Results are applied on the dispatcher at Input priority, after the counter has
                // been decremented.
                ResultReceived(taskInformation, finishedWithThisResult);
                RaisePropertyChanged("IsCrownGenerationCalculating");
            });
        }

        private void CrownGeneration_OnCalculationStartedEvent(RunningTaskInformation taskInformation)
        {
            if (m_processor == null) { return; }
            // Works the same way as the end event, but the queued callback only refreshes the UI
            // for the new calculation state.
            Interlocked.Increment(ref _CrownGeneration_Events_Pending);
            RaisePropertyChanged("IsCrownGenerationCalculating");
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
            {
                Interlocked.Decrement(ref _CrownGeneration_Events_Pending);
                RaisePropertyChanged("IsCrownGenerationCalculating");
                UpdateUIBasedOnCrownGenerationStatusOrJaw();
                RaisePropertyChanged("IsCrownGenerationCalculating");
            });
        }

        private void CrownGeneration_OnCalculationProgressEvent(RunningTaskInformation taskInformation, int percentage, CrownGenerationProgress progressName, DateTime? estimatedTimeOfArrival)
        {
            // Progress only refreshes display bindings and the uploading flag. Nothing is queued
            // on the dispatcher here.
            if (m_processor == null) { return; }
            RaisePropertyChangedForCrownGenerationCalculatingForTeethTextAndOtherDisplayInformation();
            RaisePropertyChanged(nameof(IsCrownGenerationCurrentlyUploading));
        }

        private void Jaw_OnToothPartChanged(object sender, ChangedEventArgs e)
        {
            if (m_processor == null) { return; }
            // While Reject holds the counter above zero, or before the counter exists, part
            // changes are ignored completely.
            if (_ignoreOnToothPartChangedEventCounter == null || _ignoreOnToothPartChangedEventCounter.Counter > 0) { return; }
            // A newly added crown generation part of a type this processor modifies is shown right
            // away.
            if (e != null && e.WasAdded == true && e.Part != null)
            {
                ToothPart tp = e.Part;
                if (((IProcessor)m_processor).GetModifiedParts().Contains(tp.PartType))
                {
                    if (CrownGenerationToothPartInformation.IsCrownGenerationToothPart(tp))
                    {
                        tp.Visible = true;
                    }
                }
            }
            // Any other change only schedules a deferred UI refresh.
            UpdateUIBasedOnCrownGenerationStatusOrJawSoon();
        }

        public override async Task ReattachExistingProcessorAsync(IProcessor processor)
        {
            // The processor is reassigned and its undo state is adjusted before
            // PrepareControlActionAsync runs.
            m_processor = (CloudBackendCrownGenerationProcessor)processor;
            m_processor.UndoActionCloudRestoreCrownGenerationSkipCrownGenerationProcessor();
            await PrepareControlActionAsync();
        }

        public override async Task<bool> AcceptAsync()
        {
            if (m_processor == null) { return false; }
            // Only a result of true continues. Both false and null keep the control open and
            // return false.
            bool? resultWizardProfileRestore = await CloudBackendCrownGenerationEulaHandling.RestoreDefaultWizardProfileReturningIfOverwritingIsRequired();
            if (resultWizardProfileRestore != true) { return false; }
            // Without a submit style, the user is informed and shown the style configuration. The
            // dialog is repeated until it returns an answer other than None.
            if (string.IsNullOrWhiteSpace(m_processor.SubmitStyle))
            {
                string infoBodyNoStyle =
                    ConfigBase.Translation["DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected.StyleConfiguration"] + "\n" + // always show how you can change the style configuration for next time
                   (CrownGenerationResults.Count > 0 ? ConfigBase.Translation["DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected"] + "\n" : null) + // notify user if there are no crown generation results only when there are results
                   ConfigBase.Translation["DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected.SelectStyleOrSkip"];
                ShowInfoBalloon(ToolTipImageType.Information_16x16, "DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected.ShortMessage", $"DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected.FullMessage", addEvenIfAlreadyInfoBalloons: true);

                PopupStyleConfigControl popUp = new PopupStyleConfigControl((Config.ApplicationSettings.IsMouseOnlyOperation || Config.ApplicationSettings.UseTouchUI) ? "CloudBackendCrownGenerationProcessor.CurrentStyle" : null);
                popUp.cLocalStyleConfig.ContextMenu = null;
                popUp.cLocalStyleConfig.DataContext = DataContext;
                MessageBoxResult answer = MessageBoxResult.None;
                do
                {
                    answer = MultiMessageBox.Show(ConfigBase.Translation["DentalProcessors.CloudBackendCrownGenerationProcessor.ProcessorName"], $"DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected.ShortMessage", Window.GetWindow(this), "DentalServices.CrownGeneration.ConfirmedOrTimeoutButStyleNotSelected.ContinueWithoutStyleOrEditStyle", bigImage: ToolTipImage.Information_32x32, detailsContent: popUp);
                } while (answer == MessageBoxResult.None);

                // Yes continues with the default submit tag. When server resources are off and the
                // proxy is an own-server type, the proxy is switched to the one of type
                // WelnodorDiskCloudBackend. Any other answer aborts the accept.
                if (answer == MessageBoxResult.Yes)
                {
                    m_processor.SubmitStyle = DefaultSubmitTagValue;
                    if (!Config.ApplicationSettings.UseServerResources && m_processor.CloudBasedCrownGenerationProxy?.ProxyType.IsOwnServerProxyType() == true)
                    {
                        m_processor.CloudBasedCrownGenerationProxy = CloudBasedCrownGenerationProxy.GetCloudBasedCrownGenerationProxyByProxyType(CloudBasedCrownGenerationProxyType.WelnodorDiskCloudBackend);
                    }
                }
                else
                {
                    return false;
                }
            }

            Stopwatch SW = Stopwatch.StartNew();
            try
            {
                // Alternatives are hidden first, then the final conflict pass runs with
                // isFinalCall set, so answered and accepted parts are converted before the base
                // Accept.
                HideAlternativeToothModels(true);
                DentalConfig.ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorClosingWithAccept");
                await ErrorReporting.RunErrorHandledAction(() => AskToUseThisToothModelAlternativeIfRequired(true), "AskToUseThisToothModelAlternativeIfRequired");
                ErrorReporting.RunErrorHandledAction(() =>
                {
                    // For each applicable tooth, intercollision is removed on the antagonist.
                    // Upper teeth use UpperAntagonist and lower teeth use Antagonist.
                    if (!m_processor.IgnoreIntercollision)
                    {
                        // manually run intercollision as it was stopped while CG was running
                        foreach (Tooth t in ((IProcessor)m_processor).ApplicableTeeth)
                        {
                            if (t.Upper)
                            {
                                t.UpperAntagonist.RemoveIntercollision();
                            }
                            else
                            {
                                t.Antagonist.RemoveIntercollision();
                            }
                        }
                    }
                }, "ManuallyRunAntagonistInterCollision");
            }
            finally
            {
                SW.Stop();
            }

            // The base Accept completes the close only after the steps above.
            return await Accept();
        }

        [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Nothing I can do here, yet")]
        public void AutoShowDistanceToAntagonistIfRequired()
        {
            if (m_processor == null) { return; }
            if (!Config.ApplicationSettings.CloudBackendCrownGenerationAutoShowDistanceToAntagonist) { return; }
            // The distance display is triggered only when the setting is on and at least one
            // applicable tooth has finished generated parts.
            if (((IProcessor)m_processor).ApplicableTeeth.Any(t => CrownGenerationFinishedForToothPartsInTooth(t)?.Count > 0))
            {
                DentalConfig.ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessor.AutoShowDistanceToAntagonistCalledDueToGeneratedCrown");

                try
                {
                    ((IProcessor)m_processor).AutoShowDistanceToAntagonistsIfRequired();
                }
                catch (Exception exc)
                {
                    // Failures are wrapped and reported instead of rethrown, so the caller
                    // continues.
                    DentalConfig.ErrorReporting.HandleException(new Exception($"CloudBackendCrownGenerationProcessorAutoShowDistanceToAntagonistCalledDueToGeneratedCrown", exc));
                }
            }
        }

        [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "Nothing I can do here, yet")]
        public override bool Reject()
        {
            DentalConfig.ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorClosingWithRejectOrBack");
            // A pending deferred refresh is aborted and run immediately, so the UI reflects the
            // current state before parts are removed and undone.
            if (_UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp?.Status == DispatcherOperationStatus.Pending)
            {
                _UpdateUIBasedOnCrownGenerationStatusOrJawSoonDisp.Abort();
                UpdateUIBasedOnCrownGenerationStatusOrJaw();
            }
            // Raising the counter silences Jaw_OnToothPartChanged while parts are removed, undone
            // or hidden below.
            using (_ignoreOnToothPartChangedEventCounter?.Increment())
            {
                // The teeth are copied once, so the question and the session events name the same
                // set of teeth.
                var teethBeingCalculatedCopy = CrownGenerationCalculatingForTeeth.ToList();
                if (IsCrownGenerationCalculating && teethBeingCalculatedCopy.Count > 0)
                {
                    DentalConfig.ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorClosingWithRejectOrBack(CalculationStillInProgressForTeeth={ToothList.ToothNumbersForFileNames(teethBeingCalculatedCopy, true)}");
                    int answer = MultiMessageBox.Show("CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.Title",
                        ConfigBase.Translation.StringFormat("CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion", ToothList.ToothNumbersForDisplay(teethBeingCalculatedCopy, true)),
                        Window.GetWindow(this), MessageBoxImage.Error,
                        new string[] { "CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.Yes",
                            "CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.YesAndCancelCalculation",
                            "CloudBackendCrownGenerationProcessor.ContinueWithCalculationInProgressQuestion.No"});
                    // Answer 2, or closing the box, keeps the control open by returning false.
                    // Answer 1 cancels all tasks for the applicable teeth. Answer 0 leaves the
                    // calculations running.
                    if (answer < 0 || answer >= 2)
                    {
                        return false;
                    }
                    if (answer == 1)
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorClosingWithRejectOrBack_CancelAll(CalculationStillInProgressForTeeth={ToothList.ToothNumbersForFileNames(teethBeingCalculatedCopy, true)}");
                        CrownGeneration.Instance.CancelAllTasksForTeeth(((IProcessor)m_processor).ApplicableTeeth);
                    }
                }
                // The result-processing lock is held while received parts are handled and the undo
                // runs, so result processing is not run at the same time.
                using (CrownGeneration.Instance?.GetLockProcessCrownGenerationResultRunOperation())
                {
                    if (PartsReceivedWhileProcessorWasOpen != null && PartsReceivedWhileProcessorWasOpen.Count > 0)
                    {
                        foreach (ToothPart tp in PartsReceivedWhileProcessorWasOpen)
                        {
                            Tooth t = tp.Tooth;
                            // Only parts with geometry that are shown in the viewer and not yet in
                            // the undo backup are handled. Parts found in the backup are left to
                            // UndoAction.
                            if (t != null && tp.TriangleCount > 0 && tp.IsAddedToViewer && !((IProcessor)m_processor).UndoActionBackup.IsPartInBackupByReferenceCheckOnly(tp))
                            {
                                // Depending on the setting, a new part is either kept as a hidden
                                // ignored alternative and backed up for undo, or removed from the
                                // tooth and disposed.
                                if (Config.ApplicationSettings.CloudBackendCrownGenerationBackCancelKeepsNewToothParts)
                                {
                                    tp.PartType = ToothPartType.IgnoredLaterReplaceMeWithAnEarlier;
                                    DentalConfig.ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorClosingWithRejectOrBackKeepingNewToothModelAsAlternative(Tooth={t.ToothNumber})");
                                    ((IProcessor)m_processor).UndoActionStoreBackupForAdditionalPartInExistingToothBackup(t, tp, false);
                                    tp.Visible = false;
                                }
                                else
                                {
                                    tp.RemovePart();
                                    tp.Dispose();
                                }
                            }
                        }
                    }
                    ((IGenericAsyncViewModel<InstantAnatomicToothMorphingModel>)_instantAnatomicToothMorphingViewModel)?.Unload();
                    ((IProcessor)m_processor).UndoAction();
                    // Runs after the undo, so ignored alternatives stay hidden once the undo has
                    // finished.
                    HideAlternativeToothModels(false);
                }

                return true;
            }
        }

        /// <summary>
        /// For each applicable tooth, hides parts of the ignored type. When the tooth has no tooth
        /// model, pontic model or conflict-type part, only ignored parts that are rejected crowns
        /// are hidden. For parts found in the undo backup, a false visibility flag is saved before
        /// hiding.
        /// </summary>
        private void HideAlternativeToothModels(bool? isAcceptOrRejectAsyncRunning)
        {
            if (m_processor == null) { return; }
            foreach (var tp in ((IProcessor)m_processor).ApplicableTeeth)
            { 
                // The loop variable tp is a Tooth here. existTpRep is true when a tooth or pontic
                // model, or a conflict-type part, is present.
                bool existTpRep = (tp[ToothPartType.ToothModel] != null || tp[ToothPartType.PonticModel] != null || tp.GetPartByType(CrownGeneration.ToothPartTypesPossiblyAlreadyAdaptedAndConflict) != null);
                foreach (var tpIgnored in tp.GetPartsOfTypes(ToothPartType.IgnoredLaterReplaceMeWithAnEarlier))
                {
                    if (!existTpRep && CrownGenerationToothPartInformation.IsRejectedCrown(tpIgnored) != true) { continue; }
                    if ((m_processor as IProcessor)?.UndoActionBackup?.IsPartInBackupByReferenceCheckOnly(tpIgnored) == true)
                    {
                        SaveVisibilityFlag(tpIgnored, false);
                    }
                    tpIgnored.Visible = false;
                }
            }
        }

        private void bTrashStyle_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FrameworkElement;
            if (btn == null) { return; }
            // The button's DataContext is the variant to delete. If it is not in the list, IndexOf
            // returns -1 and TrashStyle shows the not-possible notice.
            var tpInfo = btn.DataContext as CrownGenerationToothPartInformation;
            if (tpInfo == null) { return; }
            var xt = CurrentResultTooth as CrownGenerationResultsForToothViewModel;
            if (xt == null) { return; }

            int index = xt.GeneratedPartsInfos.IndexOf(tpInfo);
            TrashStyle(index);
        }

        private void bTrashCurrentStyle_Click(object sender, RoutedEventArgs e)
        {
            var xt = CurrentResultTooth as CrownGenerationResultsForToothViewModel;
            if (xt == null) { return; }
            TrashStyle(xt.CurrentToothPartInfoIndex);
        }

        /// <summary>
        /// Deletes the variant at position id for the current result tooth. It records
        /// session-rejected feedback, removes the part, drops the list entry and keeps the
        /// selection on the same crown where possible. An out-of-range id, or an empty list, ends
        /// in a notification that deletion is not possible.
        /// </summary>
        private void TrashStyle(int id)
        {
            var xt = CurrentResultTooth as CrownGenerationResultsForToothViewModel;
            if (xt == null) { return; }

            using (CrownGeneration.Instance?.GetLockProcessCrownGenerationResultRunOperation())
            {
                if (!xt.GeneratedPartsInfos.IsNullOrEmpty())
                {
                    var t = xt.Tooth;
                    if (id >= 0 && id < xt.GeneratedPartsInfos.Count)
                    {
                        using (new HourGlassHolder())
                        {
                            var gpi = xt.GeneratedPartsInfos[id];
                            var tp = GetToothPartFromCrownGenerationToothPartInformation(t, gpi);
                            if (tp != null)
                            {
                                if (tp.TriangleCount > 0)
                                {
                                    DentalConfig.ErrorReporting.AddSessionEvent($"CloudBackendCrownGenerationProcessorRemoveAToothModelOnUserRequest(Tooth={t.ToothNumber}, Name=\"{tp.Name}\")");
                                    var tpas = new List<ToothPart>() { tp };
                                    try
                                    {
                                        // Feedback is recorded as SessionRejected before the
                                        // geometry is removed. Any exception during feedback is
                                        // ignored, so the removal still happens.
                                        var gpiCloned = new CrownGenerationToothPartInformation(tp);
                                        gpiCloned.CrownAcceptanceType = AcceptanceType.SessionRejected;
                                        CrownGenerationToothPartInformation.StoreUserUserFeedback(tp, gpiCloned.UserFeedback);
                                        CrownGeneration.Instance?.RecordUserFeedbackOfPossiblyUserAdjustedCrownOrPontics(tpas, "CloudBackendCrownGenerationTrashButton", true);
                                    }
                                    catch { }
                                    tp.RemovePart();
                                }

                                // The part is also removed from the finished-parts dictionary, so
                                // the conflict pass no longer sees it.
                                CrownGenerationFinishedToothPartInformationToParts?.Remove(tp);
                            }

                            // Example: three variants with index 2 selected. Deleting id 1
                            // decrements the index to 1, so the same crown stays selected.
                            // Deleting id 0 never decrements.
                            bool wasCurindexBehiend = (xt.CurrentToothPartInfoIndex >= id && id > 0);
                            // The list entry is removed even when no part was found for it.
                            xt.GeneratedPartsInfos.Remove(gpi);

                            SolverenNotification.Show(
                                ConfigBase.Translation.StringFormat("DentalProcessors.CloudBackendCrownGenerationProcessor.DeletedTootModelInTooth",
                                    xt.ToothNumberForDisplay, tp?.Name),
                                Title, MessageBoxImage.Information, true);


                            if (xt.GeneratedPartsInfos.Count == 0)
                            {
                                xt.CurrentToothPartInfoIndex = -1;
                            }
                            else if (wasCurindexBehiend)  // we correct under the assumption, that we stay at same crown position if crown does not exist, so if we are behind crown position we have to decrement our index
                            {
                                xt.CurrentToothPartInfoIndex--;
                            }
                            else
                            {
                                xt.CurrentToothPartInfoIndex = xt.CurrentToothPartInfoIndex; // just trigger update
                            }

                            // After the index is adjusted, the auto-select and state update
                            // refresh the displayed variant. The return skips the not-possible
                            // notice.
                            xt.CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(false);
                            UpdateCurrentState();
                            return;
                        }
                    }
                }

                SolverenNotification.Show(
                    ConfigBase.Translation.StringFormat("DentalProcessors.CloudBackendCrownGenerationProcessor.DeleteNotPossible",
                        xt.ToothNumberForDisplay),
                    Title, MessageBoxImage.Information, true);
            }
        }

        private void bPreviousStyle_Click(object sender, RoutedEventArgs e)
        {
            var xt = CurrentResultTooth as CrownGenerationResultsForToothViewModel;
            if (xt == null) { return; }
            // Wraps around. With three variants, index 0 goes back to 2. Adding Count keeps the
            // left operand non-negative before the modulo.
            xt.CurrentToothPartInfoIndex = (xt.CurrentToothPartInfoIndex - 1 + xt.GeneratedPartsInfos.Count) % xt.GeneratedPartsInfos.Count;
        }

        private void bNextStyle_Click(object sender, RoutedEventArgs e)
        {
            var xt = CurrentResultTooth as CrownGenerationResultsForToothViewModel;
            if (xt == null) { return; }
            // Wraps forward. With three variants, index 2 goes to 0.
            xt.CurrentToothPartInfoIndex = (xt.CurrentToothPartInfoIndex + 1) % xt.GeneratedPartsInfos.Count;
        }

        private void bPreviousAllTeethStyle_Click(object sender, RoutedEventArgs e)
        {
            if (MyResultForAllTeeth == null || MyResultForAllTeeth.StyleGroups.Count == 0) { return; }
            // A negative index (no group selected) is treated as 0. With four groups, previous
            // then selects 3 and next selects 1.
            var cur = Math.Max(0, MyResultForAllTeeth.CurrentStyleGroupIndex);
            MyResultForAllTeeth.CurrentStyleGroupIndex = (cur - 1 + MyResultForAllTeeth.StyleGroups.Count) % MyResultForAllTeeth.StyleGroups.Count;
        }

        private void bNextAllTeethStyle_Click(object sender, RoutedEventArgs e)
        {
            if (MyResultForAllTeeth == null || MyResultForAllTeeth.StyleGroups.Count == 0) { return; }
            var cur = Math.Max(0, MyResultForAllTeeth.CurrentStyleGroupIndex);
            MyResultForAllTeeth.CurrentStyleGroupIndex = (cur + 1) % MyResultForAllTeeth.StyleGroups.Count;
        }

        private void bAddStyle_Click(object sender, RoutedEventArgs e)
        {
            // Switches the result view to the tab at index 1.
            SelectedResultTabIndex = 1;
        }

        public static async Task<bool?> AskUserToAcceptEULAWhenRequired(string callerReason, bool forceAskNow, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard)
        {
            // Delegates to the EULA handling class with the same arguments.
            return await CloudBackendCrownGenerationEulaHandling.AskUserToAcceptEULAWhenRequired(callerReason, forceAskNow, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard);
        }

        private void SubmitStyleComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // After the style list closes, focus moves to the matching submit or resubmit button.
            bSubmit.Focus();
        }

        private void ResubmitStyleComboBox_DropDownClosed(object sender, EventArgs e)
        {
            bResubmit.Focus();
        }
    }
}
