/*
 * Starts cloud crown generation for a set of teeth from this processor control. It checks its
 * arguments and asks the base class to prepare the cloud connection. It may measure upload
 * throughput, then copies the current slider and checkbox values and the chosen style onto each
 * tooth. It settles the EULA step and finally enqueues the work with
 * DentalServices.CrownGeneration. After each await it checks m_processor again and returns null
 * once that is null, so a null result means nothing was enqueued. Searching for existing job
 * results can replace the EULA dialog and can add a wait for jobs that are still calculating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using DentalData;
using DentalServices;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Utils;
using DentalData.Config;
using DentalProcessors;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors.Models;
using DentalProcessors.ViewModels;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.Views;
using static DentalServices.CrownGeneration;
using EnumerableExtensions;
using welnodor.Maintenance;
using DentalProcessorControls.Properties;
using Newtonsoft.Json;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für CloudBackendCrownGenerationProcessorControl.xaml
    /// </summary>
    public partial class CloudBackendCrownGenerationProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Returns the running task list from the enqueue call. It returns null when no tooth is
        /// given, the cloud connection is refused, the processor is gone, cleanup has run, or the
        /// EULA step does not succeed. isPrepareAction reaches PrepareCloudConnection inverted. A
        /// null cancelTokenForThisAction is replaced by CancellationToken.None only at enqueue
        /// time.
        /// </summary>
        private async Task<List<RunningTaskInformation>> StartCrownGeneration(IEnumerable<Tooth> teeth, AsyncAwaitHelper AsyncAwaitHelper, DentalCADWindow? dentalCADWindow, string requestReason, StartCrownGenerationFlags startCrownGenerationFlags, bool isPrepareAction, bool declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard, CancellationToken? cancelTokenForThisAction)
        {
            // An empty tooth set returns before any argument check, counter update or session
            // event.
            if (teeth.IsNullOrEmpty())
                return null;

            // A missing helper or window falls back to the control's own. The throw below happens
            // only if that window lookup also yields null.
            if (AsyncAwaitHelper == null)
                AsyncAwaitHelper = this.AsyncAwaitHelper;
            if (dentalCADWindow == null)
                dentalCADWindow = this.GetDentalCADWindow();
            ArgumentNullException.ThrowIfNull(dentalCADWindow, nameof(dentalCADWindow));
            // requestReason must be non-blank because it goes into every session event and into
            // statistics keys such as CrownGeneration.Start.Reason_ followed by the reason.
            ArgumentException.ThrowIfNullOrWhiteSpace(requestReason, nameof(requestReason));

            // Counts every call that passed validation, including calls that later return null.
            _StartCrownGenerationCallCountSinceStartAtAll += 1;

            // A call is upgraded only when its flags are exactly None and at least one tooth
            // qualifies for finding existing results. The search-only flag is then added. Callers
            // that pass any other flags keep them unchanged.
            if (ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResults && startCrownGenerationFlags == StartCrownGenerationFlags.None && teeth.Any(t => ShallFindExistingResults(t)))
            {
                startCrownGenerationFlags |= StartCrownGenerationFlags.CheckForPreviousResultOnly;
            }

            ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupChecks, StartCrownGenerationFlags={startCrownGenerationFlags})");
            // A null result from PrepareCloudConnection counts as a refusal, just like false.
            var cloudAllowed = await base.PrepareCloudConnection(requestReason, teeth, !isPrepareAction, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard, dentalCADWindow, AsyncAwaitHelper);
            if (!(cloudAllowed ?? false))
                return null;
            // m_processor is checked again after each await below. Once it is null the method
            // stops and returns null.
            if (m_processor == null)
                return null;

            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CrownGeneration.PrepareStart");
            welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CrownGeneration.PrepareStart.Reason_" + requestReason);

            var monitoringService = DentalServices.DentalServiceFactory.MonitoringServiceInstance;

            // Throughput is measured only when the mesh reduction display mode is above 1 and no
            // positive upload rate is known. A missing last measurement counts as 0, so it
            // triggers a measurement.
            if (monitoringService != null && ApplicationSettings.CloudBackendShowMeshReductionMode > 1)
            {
                try
                {
                    if ((monitoringService.LastThroughputMeasurement?.UploadBytesPerSecond ?? 0) <= 0)
                    {
                        ErrorReporting.AddSessionEvent("CloudBackendCrownGeneration_StartCrownGenerationTriggersMeasureThroughput)");
                        var taskMeasureThroughput = DentalServices.DentalServiceFactory.MonitoringServiceInstance.MeasureThroughput(true);
                        await AsyncAwaitHelper.AddExternalTaskAndAwait(taskMeasureThroughput);
                        if (m_processor == null)
                            return null;
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation-like failures are ignored. Other failures show an information
                    // notice only if the upload rate is still not positive. In every case the
                    // start goes on.
                    if (!ex.IsOperationCancelledExceptionOrSimilarCause())
                    {
                        if ((monitoringService.LastThroughputMeasurement?.UploadBytesPerSecond ?? 0) <= 0)
                        {
                            SolverenNotificationWithRelationToOnlinePortals.Show("DentalServices.CloudBackendShowMeshReductionModeMightNotWorkDueToThroughputMeasurement", Title, MessageBoxImage.Information, true, "CloudBackendCrownGeneration_StartCrownGenerationTriggersMeasureThroughput", ex);
                        }
                    }
                }
            }

            ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckCloudOkFeatureAvailable)");

            // In hidden mode the teeth keep their own crown parameters. Otherwise each slider or
            // checkbox that holds a value overwrites the matching property on every tooth, and a
            // null control value leaves that property untouched.
            if (!IsHiddenProcessorControlMode)
            {
                if (sliderCrownGenDistanceToAntagonist.Value != null)
                {
                    teeth.ForEach(t => t.CrownGenDistanceToAntagonist = (sliderCrownGenDistanceToAntagonist.Value!.Value));
                }

                if (sliderCrownGenDistanceToNeighbor.Value != null)
                {
                    teeth.ForEach(t => t.CrownGenDistanceToNeighbor = (sliderCrownGenDistanceToNeighbor.Value!.Value));
                }

                // Style transfer strength is copied only while the setting makes its slider
                // visible.
                if (sliderCrownGenStyleTransferStrength.Value != null && ApplicationSettings.CrownGenStyleTransferStrengthVisible)
                {
                    teeth.ForEach(t => t.CrownGenStyleTransferStrength = sliderCrownGenStyleTransferStrength.Value!.Value);
                }

                if (sliderCrownGenDoArealInterproximalContacts.Value != null)
                {
                    teeth.ForEach(t => t.CrownGenDoArealInterproximalContacts = sliderCrownGenDoArealInterproximalContacts.Value!.Value);
                }

                if (sliderCrownGenStyleRequestedSurfaceDetails.Value != null)
                {
                    teeth.ForEach(t => t.CrownGenStyleRequestedSurfaceDetails = sliderCrownGenStyleRequestedSurfaceDetails.Value!.Value);
                }

                if (cbCrownGenDoMaxDepth.IsChecked != null)
                {
                    teeth.ForEach(t => t.CrownGenDoMaxDepth = cbCrownGenDoMaxDepth.IsChecked!.Value);
                }
                if (cbCrownGenDoHighResStyle.IsChecked != null)
                {
                    teeth.ForEach(t => t.CrownGenDoTransferHighResStyle = cbCrownGenDoHighResStyle.IsChecked!.Value);
                }
                if (cbCrownGenEnforceInterproximalContacts.IsChecked != null)
                {
                    teeth.ForEach(t => t.CrownGenEnforceInterproximalContacts = cbCrownGenEnforceInterproximalContacts.IsChecked!.Value);
                }
            }

            string? selectedText = null;
            // The selected list item's name takes priority over CurrentStyleText.
            if (SelectedStyleItem != null)
            {
                selectedText = SelectedStyleItem.Name;
            }
            else
            {
                selectedText = CurrentStyleText;
            }
            // A blank selection leaves CROWN_GEN_STYLE_INDEX on the teeth unchanged.
            if (string.IsNullOrWhiteSpace(selectedText) == false)
            {
                selectedText = selectedText.Trim();
                // The trimmed text matches a known style by model path, institution id list text
                // or name, and the first match wins.
                int index = KnownStyles.FindIndex(candidate => candidate.ModelPath == selectedText || candidate.InstitutionIDListText == selectedText || candidate.Name == selectedText);
                // An unknown style is appended to the semicolon-separated setting. A separator is
                // added only when the existing value lacks a trailing one, and a null setting
                // simply takes the text. The style then gets the index one past the known styles,
                // so with 3 known styles an unknown text gets index 3.
                if (index < 0)
                {
                    if (ApplicationSettings.CloudBackendCrownGenerationStyleListForConstructionParam == null)
                        ApplicationSettings.CloudBackendCrownGenerationStyleListForConstructionParam = selectedText;
                    else
                    {
                        if (!ApplicationSettings.CloudBackendCrownGenerationStyleListForConstructionParam.EndsWith(";"))
                            ApplicationSettings.CloudBackendCrownGenerationStyleListForConstructionParam += ";";
                        ApplicationSettings.CloudBackendCrownGenerationStyleListForConstructionParam += selectedText;
                    }
                    index = KnownStyles.Count;
                }

                // The stored parameter is one-based. A match at index 0 stores 1, and the unknown
                // style from the example above stores 4.
                teeth.ForEach(t => t.SetConstructionParam(ConstructionParams.CROWN_GEN_STYLE_INDEX, index + 1));
            }

            var jaw = GetJaw();
            // Branding alone can make the EULA dialog unnecessary before any search runs.
            bool isEulaAlreadyAccepted = CloudBackendCrownGenerationEulaHandling.SoftwareEULAInformationNotRequiredDueToBranding();
            bool shallNotWaitForRemainingCalculatingEvenWhenOnlyFindExistingJobResultsCalled = false;
            // When the existing-job search applies and the skip-dialog setting is on, the search
            // runs before the EULA step. The wait setting is inverted here. With
            // WaitCycleWhileCalculating on, this search does not wait for calculating jobs, and
            // the flag set below stops the later search. With it off, this search waits, and the
            // later block is skipped because it requires that setting.
            if (ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResults && (startCrownGenerationFlags & (StartCrownGenerationFlags.CheckForPreviousResultOnly | StartCrownGenerationFlags.CheckForPreviousResultOrStartIfNotFound)) != 0)
            {
                if (ApplicationSettings.CloudBackendCrownGenerationOnLoadFindExistingJobResultsSkipEULADialogWhenOnlySearching)
                {
                    bool shallWaitForRemainingCalculatingDuringExistingJobResultsOnly = !ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculating;

                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGenerationFindExistingJobResults(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                    if (!shallWaitForRemainingCalculatingDuringExistingJobResultsOnly)
                    {
                        shallNotWaitForRemainingCalculatingEvenWhenOnlyFindExistingJobResultsCalled = true;
                    }
                    var waitDone = await CloudBackendCrownGenerationFindExistingJobsWaitToFinish(teeth, requestReason, dentalCADWindow, AsyncAwaitHelper, cancelTokenForThisAction, shallWaitForRemainingCalculatingDuringExistingJobResultsOnly);
                    if (m_processor == null)
                        return null;
                    var waitForToothNumbers = waitDone.waitForToothNumbers;

                    // When the search returns tooth numbers to wait for, existing jobs were found
                    // for these teeth, so the EULA dialog is skipped.
                    if (waitForToothNumbers != null && waitForToothNumbers.Any())
                    {
                        ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGenerationFoundExistingJobResults(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, FoundExistingJobResults={string.Join(",", waitForToothNumbers)}, Reason={requestReason}, Status=StartupFindExistingJobResults)");
                        isEulaAlreadyAccepted = true;
                    }
                }
            }

            if (!isEulaAlreadyAccepted)
            {
                ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckEULACheck)");

            }
            else
            {
                ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupSkipEULACheck)");
            }
            List<RunningTaskInformation>? runningTasks = null;
            // eulaOk comes out true when accepted, false when declined and null on error, as the
            // branches below read it.
            Task<bool?> taskCheckEulaIfAlreadyAccepted = isEulaAlreadyAccepted ? Task.FromResult<bool?>(true) :
                AskUserToAcceptEULAWhenRequired(requestReason, false, declineShallSetCloudBackendCrownGenerationProcessorForbiddenInWizard);
            var eulaOk = await AsyncAwaitHelper.AddExternalTaskAndAwait(taskCheckEulaIfAlreadyAccepted);
            if (m_processor == null)
                return null;
            if (eulaOk ?? false)
            {
                // This second search runs only when the first did not: the skip-dialog setting is
                // off, WaitCycleWhileCalculating is on and a search flag is set. It is called with
                // false for waiting, and only its completion matters because its result is not
                // used.
                if (!shallNotWaitForRemainingCalculatingEvenWhenOnlyFindExistingJobResultsCalled && ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResults && (startCrownGenerationFlags & (StartCrownGenerationFlags.CheckForPreviousResultOnly | StartCrownGenerationFlags.CheckForPreviousResultOrStartIfNotFound)) != 0 && ApplicationSettings.CloudBackendCrownGenerationFindExistingJobResultsWaitCycleWhileCalculating)
                {
                    shallNotWaitForRemainingCalculatingEvenWhenOnlyFindExistingJobResultsCalled = true;
                    var waitDone = await CloudBackendCrownGenerationFindExistingJobsWaitToFinish(teeth, requestReason, dentalCADWindow, AsyncAwaitHelper, cancelTokenForThisAction, false);
                    if (m_processor == null)
                        return null;
                }
                // A control whose cleanup has run never enqueues, even while its processor is
                // still set.
                if (m_processor == null || CleanupDidRunSoNeverReuseThisProcessorControl)
                    return null;

                ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckEULACheckSuccess)");

                var sr = new ServiceRequestReason(requestReason);
                ErrorReporting.AddSessionEventForDentalCADRPC($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=EnqueueCrownGeneration)",
                    false, null, null, null, sr.ToSessionEventString());
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CrownGeneration.Start");
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("CrownGeneration.Start.Reason_" + requestReason);

                // Teeth started with a search flag are recorded by tooth number in
                // _FindJobsTriedExecuteDownloadForToothNumbers.
                if ((startCrownGenerationFlags & (StartCrownGenerationFlags.CheckForPreviousResultOnly | StartCrownGenerationFlags.CheckForPreviousResultOrStartIfNotFound)) != 0)
                {
                    foreach (int toothNumber in teeth.Select(t => t.ToothNumber))
                    {
                        _FindJobsTriedExecuteDownloadForToothNumbers.Add(toothNumber);
                    }
                }

                // The jaw was read before the awaits, and the scene is read now. A null token
                // becomes CancellationToken.None, so this enqueue cannot then be cancelled from
                // here.
                var task = DentalServices.CrownGeneration.Instance.EnqueueCrownGenerationAsyncForAllPossibleTeeth(jaw, GetScene(), teeth, startCrownGenerationFlags, true, null, null, cancelTokenForThisAction ?? CancellationToken.None, sr);
                var liste = await AsyncAwaitHelper.AddExternalTaskAndAwait(task);
                runningTasks = liste;
            }
            else
            {
                SolverenAppInfo.StatisticsLogUsage("CrownGeneration.PrepareStartFailedDueToEula");
                SolverenAppInfo.StatisticsLogUsage("CrownGeneration.PrepareStartFailedDueToEula.Reason_" + requestReason);

                // A null answer means the EULA check failed rather than being declined, so a
                // connectivity check is started without awaiting it.
                if (eulaOk == null)
                {
                    DentalServices.DentalServiceFactory.ForceConnectivityCheckAsyncFireAndForget(Dispatcher, null, false);

                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckEULACheckFailedDueToError)");
                }
                else
                {
                    ErrorReporting.AddSessionEvent($"CloudBackendCrownGeneration_StartCrownGeneration(Teeth={ToothList.ToothNumbersForFileNames(teeth)}, Reason={requestReason}, Status=StartupCheckEULACheck)");
                }
            }
            // Runs after both the accepted and the refused EULA paths, but not after the early
            // returns above.
            UpdateUIBasedOnCrownGenerationStatusOrJawSoon();

            // Still null unless the enqueue branch ran.
            return runningTasks;
        }
    }
}
