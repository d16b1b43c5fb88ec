/*
 * Prepares the cloud crown generation control before the user works with it. It can first extend
 * the processor's applicable teeth with whole-case candidates, and it records locked crowns
 * already present on those teeth. It then makes sure a crown generation instance exists and can
 * probe the online service, which may lead the user to skip the step. Only after that does it call
 * PrepareAction, configure the UI and event subscriptions, and possibly start crown generation for
 * teeth that have matching or existing cloud jobs. After each await it returns early if
 * m_processor has become null, so later steps never run on a detached processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalServices;
using EnumerableExtensions;
using welnodor.Maintenance;

namespace DentalProcessorControls;

/// <summary>
///     Interaction logic for CloudBackendCrownGenerationProcessorControl.xaml
/// </summary>
public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
{
    public override async Task PrepareControlActionAsync()
    {
        var jaw = GetJaw();

        // The default for the all-teeth setting is the negation of the multi-require-metadata
        // setting. For example, if the all-teeth setting is unset and MultiRequireAllTeethMetaData
        // is false, the default is true and whole-case candidates are added.
        if (ApplicationSettings.CloudBackendCrownGenerationAllTeethInJaw.GetValueOrDefault(!ApplicationSettings.CloudBackendCrownGenerationMultiRequireAllTeethMetaData))
        {
            //Prepend suitable Teeth (add, not replace for now) in the case that all teeth should be generated at once
            //It is assumed - and this is implemented by our processor to work this way - that all teeth are automatically 
            // generated together in one task in the cloud and can be UI-accepted individually later after a full result is there with state done
            var possiblyApplicableTeeth = m_processor.ApplicableTeeth; //cache list, to tell those who were here at the beginning from the ones added here
            // A null result means no candidates. Any teeth already in the cached list are removed
            // so that only genuinely new teeth are appended.
            var newTeethCandidates = CrownGeneration.CheckIfWholeCaseIsSuitableAndFindApplicableTeeth(jaw);
            if (newTeethCandidates is not null)
            {
                newTeethCandidates.RemoveAll(t => possiblyApplicableTeeth.Contains(t));
                if (newTeethCandidates.Count > 0)
                {
                    foreach (var t in newTeethCandidates)
                    {
                        if (!possiblyApplicableTeeth.Contains(t))
                        {
                            m_processor.AddPossiblyApplicableTooth(t); //Appending them at the end
                        }
                    }
                    m_processor.ApplicableTeethFlushCache(); //as we added items manually, treat potential non ref equal list as new
                }
            }
        }

        // Runs over the applicable teeth after any candidates were appended, so newly added teeth
        // are also checked for earlier generated parts.
        foreach (var t in m_processor.ApplicableTeeth)
        {
            // Queried one tooth at a time with a single-element collection, so every returned part
            // belongs to t.
            var partsAdded = CrownGeneration
                .GetToothPartsInTeethThatHaveProbablyBeenGeneratedByCrownGenerationBefore([t]);
            if (partsAdded.IsNullOrEmpty()) continue; //nothing there that we did not create!
            
            foreach (var partAdded in partsAdded)
            {
                // Only parts not already scheduled for modification on this tooth are considered.
                // Of those, only parts whose locked-crown check returns exactly true are
                // collected; a null answer counts as not locked.
                if (!m_processor.GetAllPartsToModify(t).Contains(partAdded))
                {
                    if (CrownGenerationToothPartInformation.IsLockedCrown(partAdded) == true)
                    {
                        // The list is created lazily, so it stays null when no locked crown is
                        // found.
                        LockedAdaptedCrownsOnStartThatMustBeAcceptedOrRejected ??= [];
                        // The backup for the extra part is stored in the tooth's existing backup
                        // before the part is queued for accept or reject.
                        m_processor.UndoActionStoreBackupForAdditionalPartInExistingToothBackup(t, partAdded);
                        LockedAdaptedCrownsOnStartThatMustBeAcceptedOrRejected.Add(partAdded);
                    }
                }
            }
        }
        
        if (CrownGeneration.Instance is null)
        {
            //This might not be the case in really old sessions?
            try
            {
                // The instance is created here if needed and checked again right after.
                CrownGeneration.InitializeCrownGenerationInstanceIfRequired();
                if (CrownGeneration.Instance is null)
                {
                    // Turns a still-null instance into an exception so the catch below handles it
                    // exactly like a failed initialization.
                    throw new NullReferenceException("DentalServices.CrownGeneration.Instance after Init");
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(
                    new Exception("DentalServices.CrownGeneration.InitializeCrownGenerationInstanceIfRequired Crash",
                        ex));
                //UI and status handling might rely on an existing crown generation instance, so do not start the processor
                ApplicationSettings.CloudBackendCrownGenerationProcessorForbiddenInWizard = true;
                // Sets the wizard-forbidden setting first, then ends the control without an error
                // dialog.
                throw new StopProcessorControlWithoutErrorException();
            }
        }
        
        if (m_processor == null) return;

        // Probing capabilities of service for the selected teeth and case. If the possibilities are 
        // definitely bad, the user can be informed.
        if (CrownGeneration.Instance != null &&
            ApplicationSettings.CloudBackendProbeCapabilitiesForScene &&
            ApplicationSettings.CloudBackendCrownGenerationProcessorProbeBackendCapabilitiesForScene)
        {
            List<Tooth> applicableTeeth = m_processor.ApplicableTeeth;
            // True when no tooth of the jaw answers IsShapesSpellingWrapped for PartsShape. On a
            // negative probe this chooses between the blocking skip/stay question and a plain
            // notification.
            var wasTeethEmpty = (GetJaw().Teeth.Any(t =>
                t.IsShapesSpellingWrapped(DentalBaseDotNet.ViewerObjectConstants.PartsShape)) == false);
            
            // The service is probed only when at least one tooth is applicable.
            if (applicableTeeth.Count>0)
            {
                try
                {
                    var crownGenerationCheckIfPossibleServiceRequestReason = new ServiceRequestReason("CloudBackendCrownGenerationProcessorCheck");
                    DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeeth(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString());

                    SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.OnProcessorStart");
                    // The token source is passed both to the service call and to the await helper,
                    // so either side can cancel the probe. It is disposed once the await returns.
                    var crownGenCheckPossibleCancelSource = new System.Threading.CancellationTokenSource();
                    var t = CrownGeneration.Instance.CheckIfWholeCaseIsSuitableAndFindApplicableTeethByOnlineService(GetJaw(), applicableTeeth, ApplicationSettings.CloudBackendProbeCapabilitiesForSceneTimeOutMSFrontEndBlocking, crownGenCheckPossibleCancelSource.Token, crownGenerationCheckIfPossibleServiceRequestReason, false);
                    bool? onlineResult = null;
                    // Three outcomes: true means the case seems possible, false means it is not
                    // possible, and null means unknown, for example when no connection is
                    // available.
                    onlineResult = await AsyncAwaitHelper.AddExternalTaskAndAwait(t, true, crownGenCheckPossibleCancelSource);
                    
                    try { crownGenCheckPossibleCancelSource?.Dispose(); }catch (ObjectDisposedException) { }
                    // Re-checked after the await because the processor can be gone by the time the
                    // probe finishes.
                    if (m_processor == null) return;
                    if (onlineResult != null)
                    {
                        if (!onlineResult.Value)
                        {
                            SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.OnProcessorStartRejected");
                            DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethNotPossible(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString());
                            if (wasTeethEmpty)
                            {
                                // The return value is the index of the clicked button, so 0 means
                                // the first button, Skip, and anything else is treated as Stay.
                                var messageBoxClick = MultiMessageBox.Show(Title, "DentalServices.CrownGenerationNotPossibleWithCurrentScene.Question", Window.GetWindow(this), MessageBoxImage.Error, new[] { "DentalServices.CrownGenerationNotPossibleWithCurrentScene.Skip", "DentalServices.CrownGenerationNotPossibleWithCurrentScene.Stay" });
                                if (messageBoxClick == 0)
                                {
                                    DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethNotPossibleSkipping(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString());
                                    //User chose to skip because of bad scene.
                                    if (IsInsideWizard)
                                    {
                                        // Inside the wizard, every applicable tooth that has an
                                        // input part is marked to skip crown generation. Teeth
                                        // without an input part are left unmarked.
                                        foreach (var applicableTooth in applicableTeeth)
                                        {
                                            var input = m_processor.GetPartForInput(applicableTooth);
                                            if (input != null)
                                            {
                                                m_processor.SetCloudCrownGenerationSkipCrownGenerationProcessor(input, applicableTooth);
                                            }
                                        }
                                        applicableTeeth.Clear(); //Prevent Unnecessary Networking
                                        Terminated = true; //Current Processor might be configured by parameters to do things we want (no precessing steps...) so do not skip it but just end it without doing anything in it
                                        return;
                                    }
                                    else
                                    {
                                        // Outside the wizard, skipping ends the control through
                                        // the stop exception instead of terminating quietly.
                                        throw new StopProcessorControlWithoutErrorException();
                                    }
                                }
                                else
                                {
                                    DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethNotPossibleStayingWithMessageBox(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString());
                                }
                            }
                            else
                            {
                                DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethNotPossibleStayingWithNotification(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString());
                                // When the jaw already has teeth, the user is only notified, and
                                // processing continues.
                                SolverenNotification.Show("DentalServices.CrownGenerationNotPossibleWithCurrentScene.Hint", Title, MessageBoxImage.Information, true);
                            }
                        }
                        else
                        {
                            SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.OnProcessorStartAccepted");
                            DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethSeemPossible(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString());
                        }
                    }
                    else
                    {
                        SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.OnProcessorStartUnknown");
                        DentalConfig.ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethUnknownResult(Teeth={ToothList.ToothNumbersForFileNames(applicableTeeth)})", mServiceRequestReasonText: crownGenerationCheckIfPossibleServiceRequestReason.ToSessionEventString()); //note: this happens as default, for example if connection not available
                    }
                }
                catch (DentalServiceNotAvailableException) { } // Silently continue if info not available
                catch (Exception ex)
                {
                    // Passed to the helper to tell it that the cancellation check has already been
                    // done.
                    const bool cWasCancellationExceptionCheckAlready = true;
                    // Only the tool-window stop exception escapes. Every other failure leaves the
                    // probe result unused and preparation continues.
                    if (ex is StopDentalToolWindowException) { throw; }
                    // Cancellation is logged as a session event rather than reported as an error.
                    if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex, cWasCancellationExceptionCheckAlready))
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("CloudBackendCrownGenerationProcessorCheckCancelled");
                    }
                    else
                    {
                        // Do not rethrow here, the probe is optional for the processor itself; report it anyway.
                        ErrorReporting.HandleException(new Exception("CloudBackendCrownGenerationProcessorCheckIfPossibleForTeethCrash", ex));
                    }
                }
            }

            // Also covers the case where the processor went away during a probe that ended in an
            // exception.
            if (m_processor == null) return;
        }
        
        m_processor.PrepareAction(); //must be called after we checked all possible teeth (including extras as from above)
        
        //Allow crown generation editor creation to use some presets (on null only, still, so do last)
        CrownGeneration.InitializeCrownGenConstructionParametersForTeethIfRequired(m_processor.ApplicableTeeth);

        //Configure deformation slider (estimate maximum displacement value...)
        ConfigureSliderForTeeth(m_processor.ApplicableTeeth);
        
        // In hidden processor control mode, part visibility is left untouched.
        if (!IsHiddenProcessorControlMode)
        {
            foreach (Tooth applicableTooth in m_processor.ApplicableTeeth)
            {
                foreach (ToothPart partToHide in applicableTooth.GetAllPartsByType(HidePartTypesOnStart))
                {
                    // Each visible part of the configured types is hidden and recorded once. The
                    // Contains check avoids duplicate entries if this method runs again.
                    if (partToHide.Visible && !HiddenPartTypesOnStart.Contains(partToHide))
                    {
                        HiddenPartTypesOnStart.Add(partToHide);
                        partToHide.Visible = false;
                    }
                }
            }
        }

        // Every handler is removed before it is added, so repeated preparation leaves exactly one
        // subscription per event.
        GetScene().OnVisibilityOfObjectChanged -= CloudBackendCrownGenerationProcessorControl_OnVisibilityOfObjectChanged;
        GetScene().OnVisibilityOfObjectChanged += CloudBackendCrownGenerationProcessorControl_OnVisibilityOfObjectChanged;
        jaw.OnToothPartChanged -= Jaw_OnToothPartChanged;
        jaw.OnToothPartChanged += Jaw_OnToothPartChanged;
        // Instance is non-null here because the initialization block above either created it or
        // threw.
        CrownGeneration.Instance.OnCalculationEndedEvent -= CrownGeneration_OnCalculationEndedEvent;
        CrownGeneration.Instance.OnCalculationEndedEvent += CrownGeneration_OnCalculationEndedEvent;
        CrownGeneration.Instance.OnCalculationStartedEvent -= CrownGeneration_OnCalculationStartedEvent;
        CrownGeneration.Instance.OnCalculationStartedEvent += CrownGeneration_OnCalculationStartedEvent;
        CrownGeneration.Instance.OnCalculationProgress -= CrownGeneration_OnCalculationProgressEvent;
        CrownGeneration.Instance.OnCalculationProgress += CrownGeneration_OnCalculationProgressEvent;
        
        //call this early
        LoadExistingGeneratedCrowns();
        
        //Set jaw selection guide to all negative so that no submit can happen
        TeethSelectedForSubmitSetToCrownGenerationNotStartedForTeeth(true);

        //Check number of applicable teeth and adjust title and header accordingly
        if (m_processor.ApplicableTeeth.Count <= 1)
        {
            // Single-tooth mode also applies when there are no applicable teeth. In that case
            // FirstOrDefault yields null and the hint is formatted with a null tooth number.
            SingleToothNumberMode = true;
            ToothNumberText = Translation.StringFormat("ToothNumberHint", m_processor.ApplicableTeeth.FirstOrDefault()?.ToothNumberForDisplay);
            TabSubmitHeader = Translation["CloudBackendCrownGenerationProcessor.TabSubmit"];
        }
        else
        {
            SingleToothNumberMode = false;
            // For several teeth, the hint lists their numbers in the order they lie along the jaw,
            // and the header switches to tooth selection.
            ToothNumberText = Translation.StringFormat("TeethNumberHint", ToothList.ToothNumbersForDisplay(m_processor.ApplicableTeethSortedAlongJaw));
            TabSubmitHeader = Translation["CloudBackendCrownGenerationProcessor.TabSelectTeeth"];
            
            if (m_processor.ApplicableTeeth.Any())
            {
                // IsUpper and IsLower are compared with true, so a tooth with an unknown side
                // makes both All checks fail. For example, two upper teeth give false for
                // HasApplicableTeethInBothJaws and show the upper jaw, while one upper and one
                // lower tooth give true.
                if (m_processor.ApplicableTeeth.All(t => t.IsUpper == true) || m_processor.ApplicableTeeth.All(t => t.IsLower == true))
                {
                    HasApplicableTeethInBothJaws = false;
                    ShowUpperJaw = m_processor.ApplicableTeeth.First().IsUpper == true;
                }
                else
                {
                    HasApplicableTeethInBothJaws = true;
                }

                // The two selection controls are set up with opposite flags and separate click
                // handlers.
                SetupToothSelectionControlFromApplicableTeeth(tsc, true, TscToothClicked);
                SetupToothSelectionControlFromApplicableTeeth(tsc2, false, Tsc2ToothClicked);
            }
        }

        InitKnownStyles();

        UpdateUIBasedOnCrownGenerationStatusOrJaw();

        // When no result tooth is selected yet, the first available generation result becomes the
        // current one.
        if (CurrentResultTooth == null && CrownGenerationResults.Any())
        {
            CurrentResultTooth = CrownGenerationResults.FirstOrDefault();
        }

        CurrentToothPartInfoIndex_AutoSelectFromGeneratedPartsInfos(true);

        // Set once the main initialization is finished, before the delayed cloud actions below
        // run.
        m_PrepareControlActionMainInitializationDone = true;
        
        //Prepare potential cached delayed actions at the end
        var crownGenActivationMode = (CrownGenActivationMode)ApplicationSettings.CrownGenActivationMode;
        // Starts from the teeth without a started generation whose own activation mode equals the
        // global mode. Teeth with found job results are appended further down.
        var autoGenForTeeth = CrownGenerationNotStartedForTeeth.Where(t => t.GetCrownGenActivationMode() == crownGenActivationMode).ToList();

        WasInsideWizardInPrepareAction = IsInsideWizard;
        
        if (!IsHiddenProcessorControlMode)
        {
            // The waiting message is shown only when the find-existing-jobs wait cycle setting is
            // off.
            var showMessageForPossiblyWaitingForCalculatingJobsUntilPrepareActionIsFinished =
                !ApplicationSettings
                    .CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculating;
            
            var startCrownGenerationFlags = CrownGeneration.StartCrownGenerationFlags.None;
            if (ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResults)
            {
                startCrownGenerationFlags = CrownGeneration.StartCrownGenerationFlags.FindExistingJobResults;
            }
            
            // Inside the wizard this counts as already loaded, so automatic generation can start
            // even when no existing results are found.
            var hasLoadedFoundCandidateResults = WasInsideWizardInPrepareAction;
            
            //Find existing cloud generation jobs/results as soon as possible (when the processor gets activated)
            if (ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResults
                && ApplicationSettings.CloudBackendEnabled
                && CrownGeneration.Instance != null
                && DentalServiceFactory.MonitoringServiceInstance?.IsBackendReachable == true)
            {
                var teethInteresting = CrownGenerationNotStartedForTeeth;
                // Only Item2, the tooth numbers of the found candidates, is used.
                var finedCandidateTeeth
                    = (await CloudBackendCrownGenerationFindExistingJobsWaitToFinish(teethInteresting,
                        "CloudBackendCrownGenerationProcessorPrepareAction", null, AsyncAwaitHelper,
                        null, showMessageForPossiblyWaitingForCalculatingJobsUntilPrepareActionIsFinished)).Item2;

                if (m_processor == null) return;
                
                // Each found tooth number is mapped to its applicable Tooth. Numbers with no
                // matching applicable tooth are ignored, and teeth already queued are not added
                // twice.
                if (finedCandidateTeeth is not null && finedCandidateTeeth.Any())
                {
                    hasLoadedFoundCandidateResults = true;
                    
                    foreach (var t in finedCandidateTeeth)
                    {
                        var applicableToothIntern = m_processor.ApplicableTeeth.FirstOrDefault(t2 => t2.ToothNumber == t);
                        if (applicableToothIntern != null 
                            && !autoGenForTeeth.Contains(applicableToothIntern))
                        {
                            autoGenForTeeth.Add(applicableToothIntern);
                        }
                    }
                }
            }
            
            // Generation starts only if results were loaded or the control is inside the wizard,
            // the cloud backend is enabled, and at least one tooth is queued.
            if (hasLoadedFoundCandidateResults &&
                ApplicationSettings.CloudBackendEnabled &&
                CrownGeneration.Instance != null && autoGenForTeeth.Count > 0)
            {
                _ = await StartCrownGeneration(autoGenForTeeth, startCrownGenerationFlags, "CloudBackendCrownGenerationProcessorPrepareAction", true, false);
                
                if (m_processor == null) return;
            }

            //show matching results before dialog asks for status info for jobs
            if (_StartCrownGenerationCallCountSinceStartAtAll == 0 && CrownGenerationResults.Any())
            {
                UpdatePartVisibilities();
                // this tries to load the generated morphing from the server
                // this is done asynchronous and does not block the gui anymore,
                // the tooth is displayed right after the gui, while the remeshing of the generation with the resulting morphing is still in process
                await LoadInstantAnatomicToothMorphing();

                if (m_processor == null) return;
            }
            
            AllowCrownFeedbackUpdate(true);

            // Passing null raises change notification for all bound properties at once.
            RaisePropertyChanged(null);

            AutoShowDistanceToAntagonistIfRequired();

            // The counter is created lazily, and only once, after the rest of the preparation has
            // finished.
            if (_ignoreOnToothPartChangedEventCounter == null)
                _ignoreOnToothPartChangedEventCounter = new ScopedCounter();
        }
    }
}
