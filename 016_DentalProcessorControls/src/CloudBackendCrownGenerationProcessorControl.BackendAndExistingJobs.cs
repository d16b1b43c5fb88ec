/*
 * Checks that the cloud crown-generation backend can be used and waits for crown jobs that were
 * started earlier to finish, for the crown generation view. EnsureCloudBackendAsync may first
 * offer to turn the cloud backend on, then tells the user why the service cannot be used, or
 * returns true. FindExistingJobResultsToothNumbersOnlyAndWaitToFinish asks
 * CrownGeneration.Instance which teeth of the current jaw have earlier jobs. While any are still
 * running, it polls again on a fixed delay behind a cancellable hour glass. Both methods resume on
 * the UI thread after each await and stop early once the processor is gone or the control is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Media3D;
using DentalConfig;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using DentalServices;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalData;
using static DentalServices.CrownGeneration;
using EnumerableExtensions;
using welnodor.Maintenance;
using Path = System.IO.Path;
using System.Windows.Media.Animation;

namespace DentalProcessorControls
{
  /// <summary>
  /// Implements the crown generation view.
  /// </summary>
  public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
  {
      /// <summary>
      /// Ensures cloud availability. Possibly asks to enable cloud for welnodor-Account and shows error message if cloud is currently nonoperable.
      /// </summary>
        public async Task<bool?> EnsureCloudBackendAsync(AsyncAwaitHelper AsyncAwaitHelper,
            DentalCADWindow dentalCADWindow, string requestReason, IEnumerable<Tooth> teeth, string logPrefix, bool forceCheckConnection)
        {
            // Null arguments fall back to this control's own helper and window, so callers may
            // pass null for either one.
            AsyncAwaitHelper ??= this.AsyncAwaitHelper;
            dentalCADWindow ??= this.GetDentalCADWindow();
            ArgumentNullException.ThrowIfNull(dentalCADWindow);
            if (string.IsNullOrWhiteSpace(logPrefix))
            {
                // A blank prefix is replaced so that every session event written below still
                // carries a readable tag.
                logPrefix = $"CloudBackendCrownGeneration_StartCrownGeneration";
            }
            // Usage is counted once in total and once per request reason, so the reasons can be
            // compared.
            SolverenAppInfo.StatisticsLogUsage($"CrownGeneration.PrepareCloudConnection");
            SolverenAppInfo.StatisticsLogUsage($"CrownGeneration.PrepareCloudConnection.Reason_{requestReason}");
            
            // The user is only asked to turn the cloud on when crown generation and asking are
            // both allowed, the cloud is not forbidden, and it is not already on.
            if (Config.ApplicationSettings.CloudBackendCrownGenerationAllowed
                && Config.ApplicationSettings.CloudBackendCrownGenerationAskToEnableCloudBackend
                && Config.ApplicationSettings.CloudBackendAllowAskUserToEnable
                && !Config.ApplicationSettings.CloudBackendForbidden
                && !Config.ApplicationSettings.CloudBackendEnabled)
            {
                try
                {
                    if (dentalCADWindow == null)
                    {
                        return false;
                    }
                    ErrorReporting.AddSessionEvent(
                        $"{logPrefix}(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckAskToEnableCloud)");
                    var enableCloudTask = dentalCADWindow.AskToEnableCloudBackendWhenMakesSenseAndNotAskedBefore(this,
                        forceAskAgain: false, showSeparateNoButton: false,
                        FeatureNameShort: "CrownGenerationService",
                        ExplanationTitle: Title,
                        Explanation: "CloudBackendAskToEnable.CrownGeneration.Explanation");
                    // The prompt task is awaited through the helper, and ConfigureAwait(true)
                    // brings the rest of the method back onto the UI thread.
                    await AsyncAwaitHelper.AddExternalTaskAndAwait(enableCloudTask).ConfigureAwait(true);
                    // Jump back to UI thread
                    if (m_processor == null)
                    {
                        // return default gives null here, not false, so a caller can tell "view
                        // closed or user cancelled" apart from "cloud unusable".
                        return default;
                    }
                }
                catch (UserBreakException)
                {
                    return default;
                }
                catch (OperationCanceledException)
                {
                    return default;
                }
                catch (Exception ex)
                {
                    // Any other failure in the prompt is reported and then ignored, and the method
                    // goes on to the enabled check below.
                    ErrorReporting.HandleException(
                        new Exception(
                            "DentalServices.CrownGeneration.StartCrownGeneration.AskToEnableCloudBackendWhenMakesSenseAndNotAskedBefore Crash",
                            ex));
                }
            }
            
            // The setting is read again after the prompt. If the user declined, the cloud is still
            // off, this path runs, and the result is null.
            if (!Config.ApplicationSettings.CloudBackendEnabled)
            {
                // Cloud is not enabled, so the cloud generation feature is hidden in this wizard session:
                Config.ApplicationSettings.CloudBackendCrownGenerationProcessorForbiddenInWizard = true;

                // Only the generic offline notice is shown here. Unlike the branches below, no
                // session event is written.
                SolverenNotification.Show("DentalServices.CloudBackendOffline.FurtherInformation",
                                        Title,
                                        MessageBoxImage.Error,
                                        compactMode:true);
                return default;
            }
            else
            {
                // The monitoring service can be absent. Then no forced check runs, and the
                // reachability test below fails, so the result is false.
                var monitoring = DentalServiceFactory.MonitoringServiceInstance;
                // A forced connectivity check runs only when the caller asks for it and one of the
                // three availability checks currently fails. This way a healthy state costs no
                // extra round trip.
                if (monitoring != null &&
                    (monitoring.IsBackendReachable != true ||
                    !monitoring.IsOperationAvailable(OperationIds.CrownGenerationGenerateCrown) ||
                    !Config.ApplicationSettings.CloudBackendCrownGenerationAllowedForThisUserSession.GetValueOrDefault(true)) &&
                    forceCheckConnection)
                {
                    // Force the monitoring instance to recalculate its state, since 'IsOperationAvailable' may be outdated:
                    var connectionCheck = monitoring.ForceConnectivityCheckAsync();
                    // The forced check is awaited so that IsBackendReachable and
                    // IsOperationAvailable are fresh before the tests below read them.
                    await AsyncAwaitHelper.AddExternalTaskAndAwait(connectionCheck).ConfigureAwait(true);
                    // Jump back to UI thread
                    if (m_processor == null)
                    {
                        return false;
                    }
                }

                // With a null monitoring instance the comparison is still true, so monitoring
                // cannot be null past this block.
                if (monitoring?.IsBackendReachable != true)
                {
                    // A background check is started without waiting, so the cached state may
                    // already be up to date the next time this runs.
                    DentalServiceFactory.ForceConnectivityCheckAsyncFireAndForget(Dispatcher, null, false);
                    ErrorReporting.AddSessionEvent(
                        $"{logPrefix}(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckCloudIsEnabledButNotReachable)");

                    SolverenNotificationWithRelationToOnlinePortals.Show("DentalServices.CloudBackendOffline.FurtherInformation",
                                            Title,
                                            MessageBoxImage.Error,
                                            compactMode: true,
                                            reason: requestReason);
                    return false;
                }

                // GetValueOrDefault(true) treats an unset per-session permission as allowed. Only
                // an explicit false blocks the user.
                if (!monitoring.IsOperationAvailable(OperationIds.CrownGenerationGenerateCrown) ||
                    !Config.ApplicationSettings.CloudBackendCrownGenerationAllowedForThisUserSession.GetValueOrDefault(true))
                {
                    ErrorReporting.AddSessionEvent(
                        $"{logPrefix}(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckCloudIsEnabledButServiceNotAvailableForUser)");

                    SolverenNotificationWithRelationToOnlinePortals.Show("DentalServiceOperation.CloudOperationUserOutOfQuota.FailedBecauseUserIsForbidden",
                                            Title,
                                            MessageBoxImage.Error,
                                            compactMode: true,
                                            reason: requestReason);
                    return false;
                }
            }

            // True is returned only when the cloud is enabled, the backend is reachable, and the
            // crown operation is available to this user.
            return true;
        }

        /// <summary>
        /// Returns (null, null) when the cloud is off or forbidden, teeth are empty, or the view
        /// goes away. The first value is true once no job is still running, false when the wait was
        /// cancelled, and null after any other failure. The peek option returns after the first
        /// query and does not wait.
        /// </summary>
        public async Task<(bool? IndeedRunning, IReadOnlyCollection<int> DownloadableResultsForTeeth)>
            FindExistingJobResultsToothNumbersOnlyAndWaitToFinish(
            AsyncAwaitHelper AsyncAwaitHelper,
                        DentalCADWindow dentalCADWindow,
                        string requestReason,
                        IEnumerable<Tooth> teeth,
                        CancellationToken? cancelTokenForThisAction = null, bool onlyPeekInsteadOfWaiting = false)
        {
            // This early exit runs before the argument checks, so a blank requestReason only
            // throws when the cloud is actually enabled.
            if (Config.ApplicationSettings.CloudBackendForbidden || !Config.ApplicationSettings.CloudBackendEnabled ||
                teeth.IsNullOrEmpty())
            {
                return (null, null);
            }

            AsyncAwaitHelper ??= this.AsyncAwaitHelper;
            dentalCADWindow ??= this.GetDentalCADWindow();
            ArgumentNullException.ThrowIfNull(dentalCADWindow);
            // requestReason is required because it becomes part of every service request reason
            // and session event built below.
            ArgumentException.ThrowIfNullOrWhiteSpace(requestReason);
            var jaw = GetJaw();

            ErrorReporting.AddSessionEvent(
                $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_InitialCheck(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
            // The reason for the service request is the caller's reason with "FindExistingJobs"
            // appended. Each poll wraps it again with the elapsed wait time.
            var reason = new ServiceRequestReason($"{requestReason}FindExistingJobs");
            (IReadOnlyCollection<int> DownloadableResultsForTeeth, bool? IndeedRunning)? initialCheck = await CrownGeneration.Instance.FindExistingJobResultsToothNumbersOnly(
                jaw: jaw,
                teeth: teeth.ToList(),
                cancellationToken: cancelTokenForThisAction ?? CancellationToken.None,
                reason: reason).ConfigureAwait(true);

            // Jump back to UI thread
            if (Processor == null || BaseWasDisposed)
            {
                return (null, null);
            }

            // A null answer from the service counts as "nothing running", so the method does not
            // wait when the service gives no answer.
            var stillRunning = initialCheck?.IndeedRunning ?? false;
            IReadOnlyCollection<int> lastFoundDownloadResults = initialCheck?.DownloadableResultsForTeeth;
            // debugResults is either empty or a suffix such as ",
            // DownloadableResultsForTeeth=11,12". It is appended to the session events.
            var debugResults = lastFoundDownloadResults.IsNullOrEmpty()
                ? ""
                : ", DownloadableResultsForTeeth=" + string.Join(",", lastFoundDownloadResults);

            // As long as teeth in download state (black x), the tasks in Dentalservices are still processed.
            // Thats why we also wait if we found existing jobs in download state.
            var debugWaitUntilStateCalculatingOrStuckInEndlessWaitAgain = Config.ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculatingTestDebugCount;
            // A positive configured count forces the wait loop to run even when no job is running.
            bool forceIterationUntilDebugUntilStateCalculated = debugWaitUntilStateCalculatingOrStuckInEndlessWaitAgain > 0;
            if (!stillRunning && !forceIterationUntilDebugUntilStateCalculated)
            {
                ErrorReporting.AddSessionEvent(
                    $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_NoRunningJob(Teeth={ToothList.ToothNumbersForFileNames(teeth)}{debugResults}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                // In this branch stillRunning is false, so the first value is always true here.
                return  (IndeedRunning : !stillRunning, DownloadableResultsForTeeth : lastFoundDownloadResults);
            }
            else if (onlyPeekInsteadOfWaiting)
            {
                ErrorReporting.AddSessionEvent(
                    $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_PeekOnlySkipWaitLoop(Teeth={ToothList.ToothNumbersForFileNames(teeth)}{debugResults}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                // Peeking returns without waiting. The first value is false when a job is still
                // running, and true when only the configured count brought execution here.
                return (IndeedRunning: !stillRunning, DownloadableResultsForTeeth: lastFoundDownloadResults);
            }
            else
            {
                ErrorReporting.AddSessionEvent(
                    $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_StartWaitLoop(Teeth={ToothList.ToothNumbersForFileNames(teeth)}{debugResults}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                // waitStarted is used both for the per-poll wait time and for the total wait time
                // logged in finally.
                var waitStarted = DateTimeOffset.UtcNow;
                var waitAbort = new CancellationTokenSource();
                try
                {
                    // The running marker is released when the try block is left, before any catch
                    // or finally code runs.
                    using var _ = AsyncAwaitHelper.CreateTemporarySetRunning();
                    // The hour glass is given waitAbort, so its cancel button can cancel the token
                    // that both the delay and the poll use.
                    AsyncAwaitHelper.ShowHourGlass(taskbarOwner: Window.GetWindow(this) ?? dentalCADWindow,
                        checkCanceled: true,
                        statusText:
                        $"@{DentalConfig.ConfigBase.Translation["DentalServices.CrownGeneration.ExistingPreviouslyStartedCrownOperationsStillCalculating"]}",
                        noProgress: true,
                        hideDetailText: true,
                        showCancelButtonIfCancelIsSupported: true,
                        cancellationTokenSource: waitAbort);
                    SolverenAppInfo.StatisticsLogUsage("CrownGeneration.WaitingForRunningBackgroundJobs.Started");
                    while (!waitAbort.IsCancellationRequested)
                    {
                        // Cancelling waitAbort during the delay makes Task.Delay throw a
                        // TaskCanceledException. The catch block turns that into a cancelled
                        // result.
                        await Task.Delay(Config.ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculatingDelay,
                            waitAbort.Token).ConfigureAwait(true);
                        // Jump back to UI thread
                        if (Processor == null || BaseWasDisposed)
                        {
                            return (null, null);
                        }
                        // A cancel requested through the helper is turned into the same exception
                        // path as a cancelled token.
                        if (AsyncAwaitHelper.CancellationPending)
                        {
                            throw new OperationCanceledException();
                        }

                        var timeSpan = DateTimeOffset.UtcNow - waitStarted;
                        // Seconds are rounded, so 12.4 s becomes "WaitTime-12s" in the reason of
                        // the next request.
                        var waitTime = (int)Math.Round(timeSpan.TotalSeconds);

                        var checkAgainReason = new ServiceRequestReason(reason, $"WaitTime-{waitTime}s");

                        initialCheck = await CrownGeneration.Instance.FindExistingJobResultsToothNumbersOnly(
                            jaw: jaw,
                            teeth: teeth.ToList(),
                            cancellationToken: waitAbort.Token,
                            reason: checkAgainReason).ConfigureAwait(true);
                        // Jump back to UI thread
                        if (Processor == null || BaseWasDisposed)
                        {
                            return (null, null);
                        }
                        var downloadableResultsForTeeth = initialCheck?.DownloadableResultsForTeeth;
                        // A poll that returns no list keeps the last known downloadable teeth, so
                        // a missing answer cannot clear earlier results.
                        if (downloadableResultsForTeeth != null)
                        {
                            lastFoundDownloadResults = downloadableResultsForTeeth;
                        }
                        debugResults = lastFoundDownloadResults.IsNullOrEmpty()
                            ? ""
                            : ", DownloadableResultsForTeeth=" + string.Join(",", lastFoundDownloadResults);

                        stillRunning = initialCheck?.IndeedRunning ?? false;
                        if (forceIterationUntilDebugUntilStateCalculated)
                        {
                            // The comparison uses the count before it is decremented. With a count
                            // of 2, iterations 1 to 3 are forced (2, 1, 0 ≥ 0) and iteration 4
                            // (−1) stops forcing. Only then does the real running state decide.
                            // Once forcing is false, this block never runs again.
                            forceIterationUntilDebugUntilStateCalculated = debugWaitUntilStateCalculatingOrStuckInEndlessWaitAgain-- >= 0;
                            if (forceIterationUntilDebugUntilStateCalculated)
                            {
                                stillRunning = true;
                            }
                        }
                        // As long as teeth in download state (black x), the tasks in Dentalservices are still processed.
                        // Thats why we also wait if we found existing jobs in download state.
                        if (!stillRunning)
                        {
                            SolverenAppInfo.StatisticsLogUsage("CrownGeneration.WaitingForRunningBackgroundJobs.Ended");
                            stillRunning = false;
                            ErrorReporting.AddSessionEvent(
                                $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_EndWaitLoop(Teeth={ToothList.ToothNumbersForFileNames(teeth)}{debugResults}, Reason={checkAgainReason.ToSessionEventString()}, WaitTime={waitTime}s, Status=StartupFindExistingJobResults)");
                            break;
                        }
                        SolverenAppInfo.StatisticsLogUsage("CrownGeneration.WaitingForRunningBackgroundJobs.Continued");
                        ErrorReporting.AddSessionEvent(
                            $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_ContinueWaitLoop(Teeth={ToothList.ToothNumbersForFileNames(teeth)}{debugResults}, Reason={checkAgainReason.ToSessionEventString()}, WaitTime={waitTime}s, Status=StartupFindExistingJobResults)");
                    }

                    // The loop can also end because the token was cancelled without an exception.
                    // That case is turned into a cancellation as well.
                    if (waitAbort.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                    // The loop above only ends without an exception when stillRunning is false, so
                    // the first value returned here is true.
                    return (IndeedRunning: !stillRunning, DownloadableResultsForTeeth: lastFoundDownloadResults);
                }
                catch (Exception ex)
                {
                    // Both the cancel button and a pending helper cancel arrive here. They give
                    // false together with whatever downloadable teeth were found so far.
                    if (DentalConfig.Utils.ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
                    {
                        ErrorReporting.AddSessionEvent(
                            $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_CancelledWaitLoop(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                        SolverenAppInfo.StatisticsLogUsage("CrownGeneration.WaitingForRunningBackgroundJobs.Cancelled");
                        return (IndeedRunning : false, DownloadableResultsForTeeth : lastFoundDownloadResults);
                    }
                    else
                    {
                        SolverenAppInfo.StatisticsLogUsage("CrownGeneration.WaitingForRunningBackgroundJobs.Exception");
                        
                        ErrorReporting.AddSessionEvent(
                            $"CloudBackendCrownGenerationFindExistingJobsWaitToFinish_ExceptionInWaitLoop(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                        // Other failures are shown to the user with the original request reason.
                        // The first value is then null, which tells them apart from cancellation.
                        SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(
                            ex,
                            "DentalServices.CrownGeneration.ExistingPreviouslyStartedCrownOperationsStillCalculating",
                            "DentalServices.CrownGeneration.Title",
                            reason?.ToSessionEventString());
                        return (IndeedRunning: default, DownloadableResultsForTeeth: lastFoundDownloadResults);
                    }
                }
                finally
                {
                    // Total wait time is rounded up to whole seconds and clamped at zero, so 12.1
                    // s is logged as 13. This runs on every exit from the loop, including returns
                    // caused by disposal.
                    SolverenAppInfo.StatisticsLogUsageWithCount("CrownGeneration.WaitingForRunningBackgroundJobs.OverallWaitTime", (uint)Math.Round(Math.Max(0, Math.Ceiling((DateTimeOffset.UtcNow - waitStarted).TotalSeconds))));
					// waitAbort is disposed only after the loop and the poll that use its token
					// have finished.
					waitAbort?.Dispose();
                    try
                    {
                        // Failures while hiding the hour glass are swallowed, so they cannot
                        // replace the result or the exception of the try block.
                        AsyncAwaitHelper?.HideHourGlass();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
