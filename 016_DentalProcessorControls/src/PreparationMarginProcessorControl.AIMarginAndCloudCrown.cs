/*
 * Two async handlers of the preparation-margin control, both working only when the processor's
 * exact type is one of the three margin processors. The first reacts to an imported AI margin on
 * the current tooth: it may ask the user, then clears drawings, detector and margin state, awaits
 * GetAIMargin, and switches the draw mode to detect or correct-draw depending on the outcome and
 * on application settings. A ScopedCounter blocks re-entry across that await, and a finally block
 * restores the flags and buttons. The second checks whether cloud crown generation may be
 * triggered from margin detection, narrows the candidate teeth, builds a hidden crown-generation
 * control, optionally probes the backend online, and subscribes to the crown-generation
 * calculation events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalServices;
using EnumerableExtensions;
using welnodor.Maintenance;

namespace DentalProcessorControls;

/// <summary>
/// Interaction logic for PreparationMarginProcessorControl.xaml
/// </summary>
public partial class PreparationMarginProcessorControl : 
    IProcessorControl
{
    /// <summary>
    /// Returns null when skipped, cancelled or when the processor went away during the await, false
    /// when the user declines, and true once the import path has run. A non-cancellation exception
    /// is reported and still ends in true. A caller passing true always gets the question; null or
    /// false lets the checks below decide.
    /// </summary>
    private async Task<bool?> CheckAndAskForUsingImportedMarginFromAIHandler(bool? askUser = null)
    {
        if (dtj == null || m_disposing)
            return null;
        Tooth tooth = CurrentTooth;
        if (tooth == null)
            return null;
        // Exact type comparison, so subclasses of these processors are rejected too.
        if (dtj.GetType() != typeof (PreparationMarginProcessor) && dtj.GetType() != typeof (EmergenceProfileProcessor) && dtj.GetType() != typeof (CorrectPreparationMarginProcessor))
            return null;
        // While a background operation or the detector is busy, hint_Click is queued at Background
        // priority and nothing is imported on this call.
        if (AsyncAwaitHelper?.IsRunning == true || detector?.IsBusy == true)
        {
            Dispatcher.BeginInvoke(new Action(hint_Click), DispatcherPriority.Background, Array.Empty<object>());
            return null;
        }
        ToothPart margin = tooth[ToothPartType.ImportedMarginFromAI];
        // A usable imported margin needs at least three points.
        if (margin == null || margin.PointCount <= 2)
            return null;
        // The counter is created on first use. If a handle is still held, an earlier call is
        // suspended at the await below, so this call returns null instead of resetting state a
        // second time.
        if (_ImportedMarginFromAIHandlerRunning == null)
            _ImportedMarginFromAIHandlerRunning = new ScopedCounter(null, null);
        else if (_ImportedMarginFromAIHandlerRunning.HasHandles)
            return null;
        // Captured before the reset steps below clear repair and marker state. The captured values
        // later decide the extra repair confirmation, the repair-button reset and whether the
        // marker is recreated.
        bool hadRepairEditObject = dtj.m_RepairEditObject != null;
        bool hadMarkerPart = MarkerPart != null;
        using (_ImportedMarginFromAIHandlerRunning.Increment())
        {
            if (!askUser.GetValueOrDefault())
            {
                // && binds tighter than ||: any click points, or an existing margin with points,
                // forces the question.
                if (HasSomeClickPoints || PreparationMargin != null && PreparationMargin.PointCount > 0)
                {
                    askUser = true;
                }
                else if (dtj.ImportedMarginFromAIWasUsed.GetValueOrDefault())
                {
                    askUser = true;
                }
                else if (btnRepair.IsChecked.GetValueOrDefault() && dtj != null && dtj.m_RepairEditObject != null)
                {
                    askUser = true;
                }
                else if (detector != null && !detector.AddedPointsByUser.IsNullOrEmpty())
                {
                    askUser = true;
                }
            }
            SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.ArrivedWhileOpen");
            if (askUser.GetValueOrDefault())
            {
                // Makes the imported margin visible before the dialog, so the user can see what
                // they are accepting.
                margin.Visible = true;
                SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.AskUser");
                int chosenButton = MultiMessageBoxMoveable.Show(base.Title, "PreparationMarginAskImportedMarginFromAIAskUser", DentalCADWindow, MessageBoxImage.Question, new string[2]
                {
                    "PreparationMarginAskImportedMarginFromAIAskUser.Yes",
                    "PreparationMarginAskImportedMarginFromAIAskUser.No"
                });
                // Only index 0, the Yes button, continues. A negative result or any later index is
                // treated as No.
                if (chosenButton < 0 || chosenButton >= 1)
                {
                    SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.AskUserNo");
                    Button_Status();
                    return new bool?(false);
                }
                // With an active repair edit a second confirmation is needed, because the import
                // below discards it.
                if (hadRepairEditObject && !change_from_repair_dialogue())
                {
                    SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.AskUserNoBecauseOfRepairMargin");
                    Button_Status();
                    return new bool?(false);
                }
                SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.AskUserYes");
            }
            // Records whether a detector existed before CleanupDetector removes it, so the finally
            // block knows to call ResetDetector.
            bool nextNotificationShowedTo = false;
            try
            {
                using var _ = new HourGlassHolder();
                // Stores a backup step of the current closed drawing before the drawing interfaces
                // are destroyed.
                if (DrawInterfaceFreeClosed != null)
                    DrawInterfaceFreeClosed.Backup_StoreData(true);
                nextNotificationShowedTo = detector != null;
                stopButton.IsEnabled = false;
                startButton.IsEnabled = false;
                // Everything drawn, detected or marked is cleared so that GetAIMargin starts from
                // an empty state.
                DestroyDrawInterfaces(false, false, true);
                CleanupDetector(true);
                btnCorrectDraw.IsChecked = true;
                clearFreedrawNow(false, false);
                PreparationMargin = null;
                MarkerPart = null;
                dtj.ImportedMarginFromAIWasUsed = false;
                // Stays true only while GetAIMargin runs; the finally block sets it back to false
                // on every exit.
                dtj.ImportedMarginFromAIShouldBeUsedNextTime = true;
                await AsyncAwaitHelper.callFuncAsync(new Action(GetAIMargin));
                // The control can be closed during the await. Returning here still runs the
                // finally block, which skips its work because dtj is null.
                if (dtj == null)
                    return null;
                // Example: AI margin used, PreparationMargin is the AI margin with 5 points, the
                // "switch to correct by default" setting off, and the spline setting off → true.
                // With spline allowed, the "also as detect" setting must be on.
                bool switchToDetect = dtj.ImportedMarginFromAIWasUsed.GetValueOrDefault() && PreparationMargin != null && PreparationMarginIsImportedMarginFromAI(PreparationMargin) && PreparationMargin.PointCount > 2 && !ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIAsSplineAlsoAsDetectButSwitchToCorrectByDefault && (!ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIAsSpline || ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIAsSplineAlsoAsDetect);
                // Without detect mode, success needs a valid closed drawing of at least three
                // points produced from the AI margin. Otherwise the failure is logged and shown,
                // and UserBreakException is thrown into the catch below.
                if (!switchToDetect && (DrawInterfaceFreeClosed == null || DrawInterfaceFreeClosed.PointCount < 3 || !HasValidDrawnClosedInterface || !dtj.ImportedMarginFromAIWasUsed.GetValueOrDefault()))
                {
                    ErrorReporting.AddSessionEvent($"PreparationMarginAskImportedMarginFromAIFailed(Tooth={CurrentTooth.ToothNumber})");
                    SolverenNotification.Show(DentalConfig.ConfigBase.Translation["PreparationMarginAskImportedMarginFailed"], base.Title, "PreparationMarginAIImportInfo.Icon", true);
                    SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.Failed");
                    throw new UserBreakException();
                }
                if (DrawInterfaceFreeClosed != null)
                {
                    DrawInterfaceFreeClosed.IsAddedToViewer = true;
                    DrawInterfaceFreeClosed.Visible = true;
                    // A backup step of the imported drawing is stored, and its time is recorded
                    // next as the moment the repair object last adopted changes.
                    DrawInterfaceFreeClosed.Backup_StoreData(true);
                }
                if (PreparationMargin != null)
                    PreparationMargin.IsMouseCollider = MouseColliderState.DisableCompletely;
                if (DrawInterfaceFreeClosed != null)
                    dtj.m_TimeWhenRepairObjectLastAdoptedChanges = DrawInterfaceFreeClosed.Backup_GetTimeOfCurrentStep();
                buttonFreedrawByFeatureLine.IsChecked = false;
                if (DrawInterfaceFreeClosed != null && DrawInterfaceFreeClosed.PointCount > 2)
                    buttonFreeDrawClosed.IsChecked = true;
                if (switchToDetect)
                    btnDetect.IsChecked = true;
                if (hadRepairEditObject)
                    ResetRepairButtonImplementation();
                // Called with null sender and arguments to apply the button states just set, the
                // same way the UI events would.
                buttonFreeDraw_CheckedUnchecked(null, null);
                PreparationMarginDrawMode_Changed(null, null);
                // The marker is recreated only if one existed before the reset. A failure is
                // reported without aborting the import.
                if (ApplicationSettings.PreparationMarginSegmentAndHideNeighbors && hadMarkerPart)
                {
                    try
                    {
                        CreateMarkerIfNeeded(false);
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.HandleException(new Exception("PreparationMarginAskImportedMarginFromAIMarkerCreationFailed", ex), true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure clears the partial drawing and refreshes the draw modes.
                // Cancellation-like exceptions return null without a report; other exceptions are
                // reported, and the code then continues to the warning and returns true.
                clearFreedrawNow(false, false);
                buttonFreeDraw_CheckedUnchecked(null, null);
                PreparationMarginDrawMode_Changed(null, null);
                if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex, true))
                    return null;
                ErrorReporting.HandleException(new Exception("PreparationMarginAskImportedMarginFromError", ex));
            }
            finally
            {
                // Runs on every exit from the try, including the early returns inside it.
                if (dtj != null)
                {
                    dtj.ImportedMarginFromAIShouldBeUsedNextTime = false;
                    if (nextNotificationShowedTo)
                        ResetDetector();
                    Button_Status();
                }
            }
            // Warns only when both AI-margin settings are on, the AI margin was really used and
            // still exists on the tooth, and a margin or a closed drawing is present.
            if (ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAI && ApplicationSettings.PreparationMarginAllowUseImportedMarginFromAIWarnUser && dtj.ImportedMarginFromAIWasUsed.GetValueOrDefault() && CurrentTooth?[ToothPartType.ImportedMarginFromAI] != null && (PreparationMargin != null || DrawInterfaceFreeClosed != null))
            {
                ErrorReporting.AddSessionEvent($"PreparationMarginAskImportedMarginFromAIWarnUser(Tooth={CurrentTooth.ToothNumber})");
                SolverenNotification.Show(DentalConfig.ConfigBase.Translation["PreparationMarginAskImportedMarginFromAIWarnUser"], base.Title, "PreparationMarginAIImportInfo.Icon", true);
                SolverenAppInfo.StatisticsLogUsage("PreparationMargin.ImportedMarginFromAI.WarnUser");
            }
            return true;
        }
    }

    /// <summary>
    /// Returns false at the first failed gate; otherwise it returns the result of
    /// UpdateCloudCrownGenerationTeethPossibleState. The candidate teeth go into
    /// CrownGenerationTeethPossible, and an accepted online probe goes into
    /// CrownGenerationTeethOnlineProbeResult.
    /// </summary>
    private async Task<bool> InitCloudCrownGeneration()
    {
        if (IsAutoAcceptMarginsCase(false))
            return false;
        if (ApplicationSettings.CloudBackendForbidden)
            return false;
        if (!ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginDetection)
            return false;
        if (dtj.GetType() != typeof (PreparationMarginProcessor) && dtj.GetType() != typeof (CorrectPreparationMarginProcessor) && dtj.GetType() != typeof (EmergenceProfileProcessor))
            return false;
        var list = new List<Tooth>();
        try
        {
            // A missing monitoring service gives null, which != true treats as unreachable.
            if (!ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginDetectionEvenWhenOffline && DentalServiceFactory.MonitoringServiceInstance?.IsBackendReachable != true)
                return false;
            // Passes true unless both the "even when crown generation disabled" and the "even when
            // offline" settings are on.
            if (!CloudBackendCrownGenerationProcessor.IsCrownGenAllowedAndPossible(!ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginDetectionEvenWhenCrownGenDisabled || !ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginDetectionEvenWhenOffline))
                return false;
            CrownGeneration.InitializeCrownGenerationInstanceIfRequired();
            if (CrownGeneration.Instance == null)
                return false;
            // An empty or null list means the whole case is unsuitable.
            list = CrownGeneration.CheckIfWholeCaseIsSuitableAndFindApplicableTeeth(GetJaw());
            if (list.IsNullOrEmpty())
                return false;
            if (!ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginDetectionWhenAnatomicPartsExist)
            {
                // Unless the setting allows it, teeth that already have any anatomic part are
                // dropped from the candidates.
                list.RemoveAll(t => t.GetPartByType(ToothPartTypeCollection.AnatomicParts) != null);
            }

            // Crown generation is offered only if the tooth being edited is still among the
            // candidates.
            if (!list.Contains(CurrentTooth))
                return false;
            var generationProcessor = new CloudBackendCrownGenerationProcessor();
            // The backend and instance checks were done above, so the processor is told to skip
            // them.
            generationProcessor.IgnoreCloudBackendAndInstanceChecks = true;
            generationProcessor.Teeth = list;
            var applicableTeeth = generationProcessor.ApplicableTeeth;
            // Nothing applicable: the processor is disposed here because no control takes
            // ownership of it.
            if (applicableTeeth.IsNullOrEmpty())
            {
                generationProcessor.Dispose();
                return false;
            }
            // Keeps the intersection of the candidates and the processor's applicable teeth, e.g.
            // candidates {11,12,13} and applicable {12,13} leave {12,13}.
            list.RemoveAll(t => !applicableTeeth.Contains(t));
            if (!list.Contains(CurrentTooth))
                return false;
            // A hidden control owns the processor; its style list, style text and selected style
            // are copied onto this control.
            CloudBackendCrownGenerationProcessorControl backendCrownGenerationProcessorControl = new CloudBackendCrownGenerationProcessorControl();
            backendCrownGenerationProcessorControl.ClearPostponedVisibilityAndTransparencyBackupsShallBeCalledInDispose = false;
            backendCrownGenerationProcessorControl.IsHiddenProcessorControlMode = true;
            backendCrownGenerationProcessorControl.Processor = generationProcessor;
            CrownGenerationProcessorControl = backendCrownGenerationProcessorControl;
            if (backendCrownGenerationProcessorControl.KnownStyles == null)
                backendCrownGenerationProcessorControl.InitKnownStyles();
            backendCrownGenerationProcessorControl.ConfigureSliderForTeeth(list);
            KnownStyles = backendCrownGenerationProcessorControl.KnownStyles;
            CurrentStyleText = backendCrownGenerationProcessorControl.CurrentStyleText;
            SelectedStyleItem = backendCrownGenerationProcessorControl.SelectedStyleItem;
            CrownGenerationProcessorControl = backendCrownGenerationProcessorControl;
        }
        catch (Exception ex)
        {
            // Any exception during setup is reported and disables the cloud trigger.
            ErrorReporting.HandleException(new Exception("CloudBackendCrownGenerationAllowTriggerFromMarginDetectionInitFailed", ex), true);
            return false;
        }
        if (list.IsNullOrEmpty())
            return false;
        // Stays null when no probe is made or when the probe gives no answer.
        bool? onlineProbeResult = new bool?();
        // The online probe runs only when the backend is online and both probe-capability settings
        // are on.
        if (DentalServiceFactory.IsBackendOnline && ApplicationSettings.CloudBackendProbeCapabilitiesForScene && ApplicationSettings.CloudBackendCrownGenerationAllowTriggerFromMarginProbeCapabilitiesForScene)
        {
            var serviceRequestReason = new ServiceRequestReason("PreparationMarginProbeCapabilitiesForSceneForCrownGen");
            ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationAllowTriggerFromMarginDetectionCheckPossibleOnline(Teeth={ToothList.ToothNumbersForFileNames(list, true)})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\PreparationMarginProcessorControl.xaml.cs", "InitCloudCrownGeneration", null, serviceRequestReason.ToSessionEventString());
            SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.InPreparationMargin");
            var tokenSource = new System.Threading.CancellationTokenSource();
            // Waits at most the configured front-end blocking time-out; the token source is
            // disposed right after the await.
            onlineProbeResult = await CrownGeneration.Instance.CheckIfWholeCaseIsSuitableAndFindApplicableTeethByOnlineService(GetJaw(), list, ApplicationSettings.CloudBackendProbeCapabilitiesForSceneTimeOutMSFrontEndBlocking, tokenSource.Token, serviceRequestReason, false);
            try
            {
                tokenSource?.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
            // The control may have closed while awaiting the probe, so the result is discarded.
            if (dtj == null || BaseWasDisposed)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationAllowTriggerFromMarginDetectionCheckPossibleEndedAfterClose(Teeth={ToothList.ToothNumbersForFileNames(list, true)})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\PreparationMarginProcessorControl.xaml.cs", "InitCloudCrownGeneration", null, serviceRequestReason.ToSessionEventString());
                SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.InPreparationMarginTooSlow");
                return false;
            }
            // false clears the list and disables the trigger, true is stored, and null (unknown)
            // keeps the local list without storing anything.
            if (onlineProbeResult.HasValue)
            {
                if (!onlineProbeResult.Value)
                {
                    ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationAllowTriggerFromMarginDetectionCheckPossibleOnlineFailed(Teeth={ToothList.ToothNumbersForFileNames(list, true)})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\PreparationMarginProcessorControl.xaml.cs", "InitCloudCrownGeneration", null, serviceRequestReason.ToSessionEventString());
                    SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.InPreparationMarginRejected");
                    list.Clear();
                    return false;
                }
                SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.InPreparationMarginAccepted");
                ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationAllowTriggerFromMarginDetectionCheckPossibleOnlineSucceed(Teeth={ToothList.ToothNumbersForFileNames(list, true)})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\PreparationMarginProcessorControl.xaml.cs", "InitCloudCrownGeneration", null, serviceRequestReason.ToSessionEventString());
                CrownGenerationTeethOnlineProbeResult = onlineProbeResult;
            }
            else
            {
                SolverenAppInfo.StatisticsLogUsage("CrownGeneration.CrownGenerationCheckIfPossible.InPreparationMarginUnknown");
                ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGenerationAllowTriggerFromMarginDetectionCheckPossibleOnlineUnknown(Teeth={ToothList.ToothNumbersForFileNames(list, true)})", false, "T:\\J\\ws\\elivery_release3.3_2\\DentalCADDevelopment\\DentalCAD\\DentalProcessorControls\\PreparationMarginProcessorControl.xaml.cs", "InitCloudCrownGeneration", null, serviceRequestReason.ToSessionEventString());
            }
        }
        if (list.Count == 0 || CrownGeneration.Instance == null)
            return false;
        CrownGenerationTeethPossible = list;
        // Unsubscribing before subscribing keeps repeated calls from adding the same handler
        // twice.
        CrownGeneration.Instance.OnCalculationEndedEvent -= new CrownGeneration.OnCalculationEndedEventHandler(CloudCrownGeneration_OnCalculationEndedEvent);
        CrownGeneration.Instance.OnCalculationEndedEvent += new CrownGeneration.OnCalculationEndedEventHandler(CloudCrownGeneration_OnCalculationEndedEvent);
        CrownGeneration.Instance.OnCalculationStartedEvent -= new CrownGeneration.OnCalculationStartedEventHandler(CloudCrownGeneration_OnCalculationStartedEvent);
        CrownGeneration.Instance.OnCalculationStartedEvent += new CrownGeneration.OnCalculationStartedEventHandler(CloudCrownGeneration_OnCalculationStartedEvent);
        return UpdateCloudCrownGenerationTeethPossibleState(true);
    }
}
