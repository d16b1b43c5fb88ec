/*
 * Runs automatic tooth detection on the processor, then auto-segments and extracts each detected
 * tooth, and returns the detected position per tooth or null. Guards first reject the call if it
 * is disallowed by settings, has no processor, is already running or the detection service is
 * unavailable. When the cloud backend path with mesh reduction applies, an upload throughput
 * measurement is taken first. A blocked helper task keeps AsyncAwaitHelper busy across the
 * separate detection and segmentation awaits and is released in the inner finally. The outer
 * finally clears the running flag, reports any processor error and picks the next tooth to mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfigControl;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalServices;
using static DentalHelperLib.IProcessor;

namespace DentalProcessorControls
{
  /// <summary>
  /// Interaktionslogik für MultiToothSegmentationProcessorControl.xaml
  /// </summary>
  public partial class MultiToothSegmentationProcessorControl : IProcessorControl
  {



    /// <summary>
    /// Returns null on any guard failure or when Processor becomes null after an await. A
    /// UserBreakException raised on cancellation propagates after both finally blocks have run.
    /// </summary>
    public async Task<Dictionary<Tooth, Vec3>> PerformAutoDetection()
    {
      if (!ApplicationSettings.MultiToothSegmentationPerformAutoDetectionAllowed)
        return null;
      if (_processor == null)
        return null;
      // Re-entry is only reported, without throwing, and the call returns null.
      if (BackgroundTasksAreRunning)
      {
        ErrorReporting.HandleException(new Exception("MultiToothSegmentationProcessorControl.PerformAutoDetection already running"), false);
        return null;
      }

      // The notice appears only when the cloud RPC path is allowed and not forbidden; otherwise
      // the call returns null silently.
      if (!_processor.IsPerformAutoDetectionAvailable(true))
      {
        if (ApplicationSettings.CloudBackendMultiToothSegmentationPerformAutoDetectionAllowedRPC && !ApplicationSettings.CloudBackendForbidden)
          SolverenNotification.Show(ConfigBase.Translation["DentalServices.MultiToothAutoSegmentationNotPossibleBecauseServiceNotAvailable"], ConfigBase.Translation["DentalServices.MultiToothAutoSegmentationNotPossibleBecauseServiceNotAvailable.Title"], MessageBoxImage.Information, true);
        return null;
      }

      try
      {
        // These returns are inside the try, so the outer finally still runs and resets the tooth
        // selection.
        if (_processor == null || _disposed || AsyncAwaitHelper == null || TerminationPending || Terminated)
          return null;
        PerformAutoDetectionIsRunning = true;

        var wd = AsyncAwaitHelper.WatchDog;


        // A missing watchdog or one still flagged for cancellation is reset so that a leftover
        // cancellation state does not carry into this run.
        if ((wd == null) || (wd.CancellationPending))
          AsyncAwaitHelper.ResetWatchDogNowAfterEverythingStoppedAfterCancellation();

        // The three disposables are released on every exit path, including early returns and
        // exceptions.
        using (var backup_for_processor = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(_processor))
        using (var tmpAutoUpdateIsBusyToUI = new AutoUpdateIsBusyToUI(this))
        using (new HourGlassHolder())
        {


          if (ApplicationSettings.CloudBackendMultiToothSegmentationPerformAutoDetectionAllowedRPC
            && !ApplicationSettings.CloudBackendForbidden
            && ApplicationSettings.CloudBackendShowMeshReductionMode > 1
            && ApplicationSettings.CloudBackendMultiToothSegmentationScanReductionTriangleCountForSlowInternet > 0
            && DentalServiceFactory.MonitoringServiceInstance != null && DentalServiceFactory.MonitoringServiceInstance.IsBackendReachable == true)
          {
            try
            {
              // A missing measurement counts as zero, so throughput is measured only when no
              // positive upload rate is known yet.
              if ((DentalServiceFactory.MonitoringServiceInstance?.LastThroughputMeasurement?.UploadBytesPerSecond ?? 0) <= 0)
              {
                using (var isBusyLock = new IsBusyLock(this))
                {
                  ErrorReporting.AddSessionEvent("MultiToothSegmentationPerformAutoDetectionTriggersMeasureThroughput)");
                  var task_measureThroughput = DentalServiceFactory.MonitoringServiceInstance.MeasureThroughput(true);
                  await AsyncAwaitHelper.AddExternalTaskAndAwait(task_measureThroughput);
                }
              }
            }
            catch (Exception e)
            {
              // If it wasn't successful, we just ignore it
              if (!DentalService.IsOperationCancelledExceptionOrSimilarCause(e))
                if ((DentalServiceFactory.MonitoringServiceInstance?.LastThroughputMeasurement?.UploadBytesPerSecond ?? 0) <= 0)
                  SolverenNotificationWithRelationToOnlinePortals.Show("DentalServices.CloudBackendShowMeshReductionModeMightNotWorkDueToThroughputMeasurement",
                    Title, MessageBoxImage.Information, true, "MultiToothSegmentationPerformAutoDetectionTriggersMeasureThroughput", e);


            }

          }

          ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = btnAutosegmentAll;
          ProcessorAsyncSettings.EnableCancel = true;
          ProcessorAsyncSettings.EnableCancelOnAccept = true;
          var watchDog = AsyncAwaitHelper.WatchDog;
          // The event starts unset, so keepBusyTask blocks inside the helper until the inner
          // finally calls Set.
          var task_to_keep_async_await_helper_busy_wait = new System.Threading.ManualResetEvent(false);
          var keepBusyTask = AsyncAwaitHelper.callFuncAsync(() =>
          {
            task_to_keep_async_await_helper_busy_wait.WaitOne();
          });


          Dictionary<Tooth, Vec3> dict = null;
          try
          {
            var progress = new Progress<string>();
            // The tooth override callback is passed only when mainWindow is a MainWindow;
            // otherwise detection receives null.
            var task = AsyncAwaitHelper.callFuncAsync(() =>
              _processor.PerformAutoDetection(progress,
              (mainWindow is MainWindow bvm) ? (idx) => bvm.GetToothOverrideFor(idx) : null,
              (tooth, pos, color) => ActivelyCheckToothPosition(tooth, pos, color)));
            // This flag becomes true only after a progress text has arrived while a watchdog
            // exists. The label is cleared or overwritten only when the flag is true.
            bool continueUsingProgressLabels = false;
            if (ApplicationSettings.MultiToothSegmentationPerformAutoDetectionShowProgress)
              progress.ProgressChanged += (sender, text) =>
              {
                if (watchDog != null)
                {
                  continueUsingProgressLabels = true;
                  watchDog.MainStepLabel = text;
                }
              };

            AutoDetectionTask = task;
            dict = await task;

            if (Processor == null)
              return null;


            if ((ApplicationSettings.MultiToothSegmentationPerformAutoDetectionShowProgress && (watchDog != null)) && continueUsingProgressLabels)
              watchDog.MainStepLabel = null;

            // toothList feeds only the progress label. For example, if 11, 12 and 21 are detected,
            // 11 is marked and _teeth2Mark holds 12 and 13, the label lists 12.
            if (dict != null)
            {


              // Display tooth name as markers
              List<Tooth> toothList = dict.Keys.ToList();

              // remove tooth that we already have marked
              if (_teethMarked != null)
                toothList.RemoveAll(t => _teethMarked.Contains(t));

              // remove all other tooth that the user has chosen to handle expliclity
              if (_teeth2Mark != null)
                toothList.RemoveAll(t => !_teeth2Mark.Contains(t));

              if ((ApplicationSettings.MultiToothSegmentationPerformAutoDetectionShowProgress && (watchDog != null)) && continueUsingProgressLabels && (toothList.Count > 0))
                watchDog.MainStepLabel = ConfigBase.Translation.StringFormat("DentalServices.MultiToothDetectionProgress.CalculationContinuesForTeeth", ToothList.ToothNumbersForDisplay(toothList, true));

              var segmentedTeeth = new List<Tooth>();

              // Markers are shown only for unmarked teeth. When the tooth's part has triangles and
              // a finite non-zero occlusal axis, the position is projected onto the bounding-box
              // plane for that axis and lifted 5.5 along it. Otherwise the raw detected position
              // is used.
              foreach (var t in dict.Keys)
              {
                if ((_teethMarked == null) || (!_teethMarked.Contains(t)))
                {
                  PerformAutoDetectionDidRunWithSomeResults = true;
                  Vec3 v = dict[t];

                  // Center for which we do better quality detection

                  var currentPart = _processor.GetPartForInput(t); // use  MeshedInput.ForMeshSegmentation  or  MultiToothSegmentationDoneProcessor.CurrentPart
                  if (currentPart != null && currentPart.TriangleCount > 0)
                  {
                    var occlusal = MultiToothSegmentationProcessor.GetOrEstimateAxisOcclusalForSegmentation(t);
                  if (!occlusal.isNaN_Or_Infinity && (!occlusal.isZeroVector))
                  {
                    var bb = currentPart.BoundingBox;
                    var plane = bb.GetPlane(occlusal);

                    v = plane.projectPoint(v) + occlusal * 5.5;
                  }
                }

                ShowToothNumber(t, v);
                }
              }


              // Teeth are segmented one after another, each awaited before the next. Marked teeth
              // are skipped, and teeth outside _teeth2Mark have their segmentation removed
              // instead.
              foreach (var t in dict.Keys)
              {
                if ((_teethMarked != null) && (_teethMarked.Contains(t)))
                  continue;

                if ((_teeth2Mark != null) && (!_teeth2Mark.Contains(t)))
                {
                  RemoveSegmentedTooth(t);
                  continue;
                }

                ChangeToothAndSwitchCurrentLabelsIfRequired(t, false);
                var segmentationTask = AsyncAwaitHelper.callFuncAsync(() =>
                  _processor.PerformAutoSegmentation(dict[t], true, _teethMarked, progress,
                  (mainWindow is MainWindow bvm) ? (idx) => bvm.GetToothOverrideFor(idx) : null));
                AutoSegmentationTask = segmentationTask;
                bool segmented = await segmentationTask;

                if (Processor == null)
                  return null;

                if (segmented)
                  segmentedTeeth.Add(t);
              }

              MakeCurrentInputPartTransparent(false);

              // Teeth flagged in an earlier run get the to-mark colour back before the set is
              // rebuilt from this run's segmented teeth that fail the plausibility check.
              foreach (Tooth t in _teethUnplausible)
                tsc[t.ToothNumber.ToString()].ColorKey = ToothToMarkDescription;

              _teethUnplausible = new HashSet<Tooth>(segmentedTeeth.Where(t => !_processor.SegmentationPlausabilityCheck(t, false)));
              UpdateAcceptEnabled(false);

              var toothList2 = new List<Tooth>();

              // Only plausible segmented teeth are extracted. Cancellation is checked before and
              // after each extraction, so a user break leaves through the finally blocks.
              foreach (var t in segmentedTeeth.Except(_teethUnplausible))
              {
                if (watchDog?.CancellationPending == true)
                  throw new UserBreakException();
                ChangeToothAndSwitchCurrentLabelsIfRequired(t, true);
                if (await BeginExtractSegmentedTooth(t, true, false, false) != null)
                {

                  if (watchDog?.CancellationPending == true)
                    throw new UserBreakException();

                  // remove any current mark. This should normally not be required, but can be if the mark for the tooth sepration was not really executed
                  if (!_teethMarked.Contains(t)) _teethMarked.Add(t);
                  _teeth2Mark.Remove(t);
                }
                else
                {
                  if (watchDog?.CancellationPending == true)
                    throw new UserBreakException();

                  // Teeth whose extraction returned null are collected for the check below.
                  toothList2.Add(t);
                }
              }

              if (toothList2.Count > 0)
              {


                foreach (var t in toothList2)
                {
                  // A failed extraction counts as unplausible only when the tooth is not already
                  // flagged, has no segmented part and is in the marked set.
                  if (!_teethUnplausible.Contains(t) && (_processor.GetSegmentedToothPart(t) == null) && (_teethMarked.Contains(t)))
                  {
                    StatisticsLogUsage("UnplausibleTooth");
                    StatisticsLogUsage("UnplausibleTooth.Tooth_" + t.ToothNumber);
                    _teethUnplausible.Add(t);
                  }
                }
              }

              // Flagged teeth are recoloured and listed together in a single warning.
              if (_teethUnplausible.Count > 0)
              {
                StatisticsLogUsage("UnplausibleToothWarning");
                foreach (Tooth t in _teethUnplausible)
                  tsc[t.ToothNumber.ToString()].ColorKey = UnplausibleSegmentationDescription;
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("MultiToothSegmentation.UnplausibleSegmentationWarning", ToothList.ToothNumbersForDisplay(_teethUnplausible, true)), Title, MessageBoxImage.Warning);
              }
            }
          }
          finally
          {

            // The label is cleared whenever progress display is on, even on exceptions.
            if ((ApplicationSettings.MultiToothSegmentationPerformAutoDetectionShowProgress && (watchDog != null)))
              watchDog.MainStepLabel = null;

            if (keepBusyTask != null)
            {

              // Setting the event lets keepBusyTask finish. Awaiting it ensures the helper is free
              // again before the method returns or rethrows.
              task_to_keep_async_await_helper_busy_wait?.Set();

              await keepBusyTask;
            }

          }
          return dict;
        }
      }
      finally
      {

        // This runs on every exit after the inner guards, including the early null returns.
        PerformAutoDetectionIsRunning = false;

        if (_processor != null)
        {
          // A processor error is shown and then reset, so the same error is not reported again on
          // a later call.
          if (_processor != null && _processor.ProcessorException != null && _processor.ProcessorException.Error)
          {
            StatisticsLogUsage("ToothMeshGenerationFailed");
            _processor.ProcessorException.ShowToothProcessorErrorToUser(false, "MultiToothSegmentation.ToothMeshGenerationFailed.Error", Title, true);
            _processor.ProcessorExceptionReset();
          }

                 // The current tooth is kept if it still needs marking. Otherwise the next tooth
                 // to mark is selected, or tooth-center definition is switched off when none
                 // remain.
                 if ((CurrentTooth != null) && (_teeth2Mark.Contains(CurrentTooth)))
                 {
                   ChangeToothAndSwitchCurrentLabelsIfRequired(CurrentTooth, true);
                   btnDefineToothCenters.IsChecked = true;
                 }
                 else if (_teeth2Mark.Count > 0)
                 {
                   CurrentTooth = null;
                   SelectNextTooth(true, null, false, false, true);
                   btnDefineToothCenters.IsChecked = true;
                 }
                 else
                 {
                   CurrentTooth = null;
                   btnDefineToothCenters.IsChecked = false;
                 }

        }
      }
    }
  }
}
