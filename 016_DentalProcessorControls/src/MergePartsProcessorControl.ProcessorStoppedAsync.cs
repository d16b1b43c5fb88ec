/*
 * Handles the end of a merge-parts run on the control, but only when the event's processor and run
 * id still match the current ones. On failure it clears the results and lists the errors. On
 * success it resaves parts, exports construction info, refreshes the saved-parts view, feeds the
 * nesting queues and may save the scene or move on to production. One watchdog, captured at entry,
 * is checked between steps: UserBreakException stops the handler. After each await the control's
 * processor is checked again, since it may be cleared or running again by then.
 */
namespace DentalProcessorControls
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Threading;
  using DentalBaseDotNet;
  using DentalConfig;
  using DentalData;
  using DentalData.Config;
  using DentalNesting;
  using DentalProcessors;
  using DentalServices;
  using EnumerableExtensions;
  using welnodor.Maintenance;
  using DentalHelperLib;

  public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
  {
    /// <summary>
    /// Stale events are dropped without any report: a different processor, an older run id, or no
    /// async helper.
    /// </summary>
    private async Task Handle_m_processor_MergePartsProcessorStoppedAsync(MergePartsProcessor processor, int oldRunId)
    {
      if (this.m_processor == null) {
        return;
      }

      var asyncAwaitHelper = this.AsyncAwaitHelper;
      if (processor != this.m_processor ||
          oldRunId != this.myMergeRunId ||
          asyncAwaitHelper == null) {
        return;
      }

      // This run's watchdog is captured once, and every later cancellation check uses this
      // instance even if the field is replaced meanwhile. An exception thrown here is not caught
      // in this method, so it reaches whoever awaits it.
      var watchDogForCancellation = asyncAwaitHelper.WatchDog;
      if (asyncAwaitHelper.CancellationPending ||
          watchDogForCancellation == null ||
          watchDogForCancellation.CancellationPending) {
        throw new UserBreakException("Handle_m_processor_MergePartsProcessorStopped cancelled right on start");
      }

      // Re-entry guard: while another invocation holds the counter, this one is ignored. With
      // CustomerID 0 this is reported as an exception; otherwise it is only logged as a session
      // event.
      if (this._Handle_m_processor_MergePartsProcessorStoppedIsRunning.HasHandles) {
        if (Viewer.CustomerID == 0) {
          ErrorReporting.HandleException(new Exception("MergePartsProcessorReentrantStoppedEventIgnored"));
        }
        else {
          ErrorReporting.AddSessionEvent("MergePartsProcessorReentrantStoppedEventIgnored");
        }

        return;
      }

      // The returned disposable is released when the method leaves, so the counter also covers
      // every early return and every thrown UserBreakException.
      using var increment = this._Handle_m_processor_MergePartsProcessorStoppedIsRunning.Increment();
      // A different watchdog stored by an earlier call is cancelled before this run's watchdog
      // takes its place.
      if (this._Handle_m_processor_MergePartsProcessorStoppedWatchDog != watchDogForCancellation) {
        if (this._Handle_m_processor_MergePartsProcessorStoppedWatchDog != null) {
          this._Handle_m_processor_MergePartsProcessorStoppedWatchDog.CancelAsync();
        }

        this._Handle_m_processor_MergePartsProcessorStoppedWatchDog = watchDogForCancellation;
      }

      // On exit the field is cleared only if it still holds this run's watchdog, so a newer
      // invocation that stored its own keeps it.
      using var disposableAction = new DisposableAction(
        () =>
        {
          if (this._Handle_m_processor_MergePartsProcessorStoppedWatchDog == watchDogForCancellation) {
            this._Handle_m_processor_MergePartsProcessorStoppedWatchDog = null;
          }
        },
        null);

      // Bridge problems are only examined when results exist. The first problem that
      // ShowBridgeSampleError rejects switches to the saved-files tab, clears the results and
      // abandons the rest of the handler, including the flag resets below.
      if (this.m_processor.m_bridgeconstraintproblems != null
          && this.m_processor.m_bridgeconstraintproblems.Count > 0
          && this.m_processor.currentResults != null
          && this.m_processor.currentResults.Count > 0) {
        foreach (var pair in this.m_processor.m_bridgeconstraintproblems) {
          if (!ConnectorProcessorControl.ShowBridgeSampleError(
                pair.Key,
                pair.Value,
                this.BridgeLenghtViewerObjects,
                this.BridgeLengthSplineObjects)) {
            this.tiSavedFiles.IsSelected = true;
            this.buttonClearExisting_Click(this.m_processor, null);
            return;
          }
        }
      }

      // The flag is read and cleared together, so it only drives this stop's resave loop, even if
      // a later step fails.
      var resaveParts = this.requireResaveAllExistingPartsInAcceptAsync;
      this.requireResaveAllExistingPartsInAcceptAsync = false;
      if (this.requireStoreSaveAdditionalEnlargedPartSlidersToTeeth) {
        this.StoreSaveAdditionalEnlargedPartSlidersToTeeth();
        this.requireStoreSaveAdditionalEnlargedPartSlidersToTeeth = false;
      }

      // A save IO error marks the control as errored. Inside the wizard, the user is moved off the
      // next-step tab back to the saved files.
      if (this.m_processor.IOSaveErrorOccured) {
        this.m_errorOccured = true;
        if (this.IsInsideWizard && this.tiNextStep != null && this.tiNextStep.IsSelected) {
          this.tiSavedFiles.IsSelected = true;
        }
      }

      // Both locks are held until the method exits by any path, including the awaits below.
      using var distanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
      using var jawMovementLock = new JawMovementLock();

      if (watchDogForCancellation.CancellationPending) {
        throw new UserBreakException();
      }

      // Error path, taken when the processor exception is flagged Error or when
      // MergePartsHelper12Done is explicitly false (null counts as done). Clearing the results may
      // leave m_processor null, hence the check right after.
      if (this.m_processor.ProcessorException != null && this.m_processor.ProcessorException.Error
          || !MergePartsHelper12Done.GetValueOrDefault(true)) {
        this.buttonClearExisting_Click(this.m_processor, null);
        if (this.m_processor == null) {
          return;
        }

        this.removeButtonClicked = false;
        // For a run that was not cancelled, the file list gets one generic error entry holding the
        // exception text (empty if there is none), then one translated entry per reason. Accept is
        // disabled whether or not the run was cancelled.
        if (!this.m_processor.WasCanceled) {
          this.m_errorOccured = new bool?(true);
          var filenameWithDescriptionList = new List<FilenameWithDescription>();
          filenameWithDescriptionList.Add(
            new FilenameWithDescription(
              ConfigBase.Translation["ErrorSavingFile"],
              this.m_processor.ProcessorException?.ToString() ?? string.Empty));
          if (this.m_processor.ProcessorException?.Reasons != null) {
            foreach (var str in this.m_processor.ProcessorException.Reasons) {
              filenameWithDescriptionList.Add(new FilenameWithDescription(null, ConfigBase.Translation[str]));
            }
          }

          this.dragFileList.SetFileList(filenameWithDescriptionList);
          this.UpdateFileListGroupBoxVisibility(filenameWithDescriptionList != null && filenameWithDescriptionList.Count > 0);
          this.m_processor.ProcessorException?.ShowToothProcessorErrorToUser(
            false,
            ConfigBase.Translation["MergePartsProcessorErrorOccured"],
            this.Title,
            ApplicationSettings.MergePartsShowErrorMessageAsNotification);
          if (this.m_errorOccured.GetValueOrDefault(false) && this.IsInsideWizard && this.tiNextStep != null && this.tiNextStep.IsSelected) {
            this.tiSavedFiles.IsSelected = true;
          }
        }

        this.AcceptEnabled = false;
        return;
      }

      // Set only when results exist after resaving. It gates the production export and the later
      // automatic scene save.
      var visualizationChangedData = false;
      if (processor != null && processor.ApplicableTeeth != null && processor.ApplicableTeeth.Count > 0) {
        try {
          // Optionally Augument SaveFiles with ConstructionInfo
          // Done before showSaveFileDataInTreeview, because otherwise the GridView may show
          // an not-yet updated list
          List<ToothPart> partsToSave = null;

          // An exact type comparison: only SurgicalGuideMergePartsProcessor itself skips resaving,
          // leaving partsToSave null so the loop below does nothing.
          if (processor.GetType() != typeof(SurgicalGuideMergePartsProcessor)) {
            partsToSave = ConstructionInfoFileWriter.FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(
              this.GetJaw(),
              ConstructionInfoFileWriter.InfoType.RestorationBlock,
              processor.currentResults,
              true);
            // With the resave flag, parts to modify are appended without duplicates, and the
            // finder then runs again over the enlarged list. Example: finder gives [A] and the
            // parts to modify are [A, B], so the list becomes [A, B]. If the second pass yields
            // [C], the final list is [A, B, C].
            if (resaveParts) {
              foreach (var part in processor.GetAllPartsToModify(false)) {
                if (!partsToSave.Contains(part)) {
                  partsToSave.Add(part);
                }
              }

              var partsAmendedBySliders = ConstructionInfoFileWriter
                .FindPartsThatNeedToBeResavedBeforeConstructionInfoExportIsPossible(
                  this.GetJaw(),
                  ConstructionInfoFileWriter.InfoType.RestorationBlock,
                  partsToSave,
                  true);

              if (partsAmendedBySliders != null && partsAmendedBySliders.Count > 0) {
                foreach (var part in partsAmendedBySliders) {
                  if (!partsToSave.Contains(part)) {
                    partsToSave.Add(part);
                  }
                }
              }
            }
          }

          if (partsToSave != null && partsToSave.Count > 0) {
            if (processor.currentResults == null) {
              // Should never happen
              processor.currentResults = new List<ToothPart>();
            }
            // Each part is resaved through the async helper, with cancellation checked before and
            // after. A failure adds an error with the return value and file name to the processor
            // exception; a success appends the part to currentResults.
            foreach (var p in partsToSave) {
              if (watchDogForCancellation.CancellationPending) {
                throw new UserBreakException();
              }

              var retVal = await asyncAwaitHelper.callFuncAsync(() => ConstructionInfoWriterProgress.ResaveToothPart(p));
              if (this.m_processor == null) {
                return;
              }

              if (watchDogForCancellation.CancellationPending) {
                throw new UserBreakException();
              }

              if (retVal != RetVal.Success) {
                processor.ProcessorException.AddError(
                  ConfigBase.Translation["ErrorSavingFile"]
                    + " (" + retVal + ") : " + p.SaveFileName,
                  p.Tooth);
              }
              else {
                if (processor.currentResults == null) {
                  throw new UserBreakException();
                }

                processor.currentResults.Add(p);
              }
            }
          }

          // Every tooth of every result that is not yet applicable is offered to
          // AddPossiblyApplicableTooth. An undo backup is stored only when that call accepts the
          // tooth.
          if (processor != null
              && processor.currentResults != null
              && processor.currentResults.Count > 0)
          {
            visualizationChangedData = true;
            // Add additional teeth to vis list
            foreach (var part in processor.currentResults) {
              foreach (var tooth in part.Teeth) {
                if (!processor.ApplicableTeeth.Contains(tooth)
                    && processor.AddPossiblyApplicableTooth(tooth))
                {
                  processor.UndoActionStoreBackup(tooth, false);
                }
              }
            }
          }

          // The jaw comes from the first applicable tooth; the non-empty check above guarantees
          // index 0 exists.
          var jaw = this.m_processor.ApplicableTeeth[0].Jaw;
          if (watchDogForCancellation.CancellationPending) {
            throw new UserBreakException();
          }

          // The export needs changed visualization data, output writing not disabled by customer
          // or settings, and a non-surgical-guide processor. An empty list of written files counts
          // as failure and is only logged, unless the processor is gone or running again.
          var saveToProductionIsAllowed = visualizationChangedData
                                       && !Viewer.CustomerDisableOutputWriting
                                       && !this.IsSurgicalGuideMergePartsProcessor
                                       && !ApplicationSettings.SaveFileToProductionDisabled;
          if (saveToProductionIsAllowed
              && (await asyncAwaitHelper.callFuncAsync(
                    () => ConstructionInfoFileWriter.ExportJawObjectFilesForConstructionInfoFileWriterIfRequired(
                      jaw,
                      ConstructionInfoFileWriter.InfoType.RestorationBlock))).Count == 0)
          {
            // Error during writing XMLs
            if (this.m_processor == null || this.m_processor.IsRunning) {
              return;
            }

            if (watchDogForCancellation != null && watchDogForCancellation.CancellationPending) {
              throw new UserBreakException();
            }

            ErrorReporting.AddSessionEvent(
              "ErrorExportConstructionInfoFilesDidNotWriteAnyFiles(Processor=" + this.m_processor.GetType() + ")");
          }

          // If the processor was cleared or restarted during the awaits, the handler stops here.
          if (this.m_processor == null || this.m_processor.IsRunning) {
            return;
          }

          if (watchDogForCancellation != null && watchDogForCancellation.CancellationPending) {
            throw new UserBreakException();
          }
        }
        catch (UserBreakException) {
          // A cancellation inside the export block is only logged. Execution continues, and the
          // watchdog checks that follow can still throw.
          ErrorReporting.AddSessionEvent("UserBreakWhileMergePartsWriteConstructionInfo");
        }

        if (processor == null) {
          return;
        }

        // The start button is disabled only when the processor had applicable teeth.
        this.buttonStart.IsEnabled = false;
      }

      if (processor == null) {
        return;
      }

      if (watchDogForCancellation.CancellationPending) {
        throw new UserBreakException();
      }

      // The hourglass covers the view refresh. After the render pump, the processor is checked
      // again before continuing.
      using (new HourGlassHolder()) {
        this.ShowSavedParts();
        this.checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure_UpdateStatusAndVisibilityFromTeeth(false);
        this.updateButtonState();
        this.UpdateInvisibleObjects(true);

        this.SLMProblemShowPanelIfRequired();

        var visiblityChanged = false;
        // The nesting button is updated only when the blank control reported a visibility value
        // and is not in visualization-only mode.
        var productionBlankVisible = this.ShowProductionBlankProcessorControlIfRequired(true, out visiblityChanged);
        if (productionBlankVisible.HasValue && this.m_ProductionBlankProcessorControl != null &&
            !this.m_ProductionBlankProcessorControl.VisualizationOnlyModeNeverChangeBlanksOrData)
        {
          this.UpdateNestingButton();
        }

        if (watchDogForCancellation.CancellationPending) {
          throw new UserBreakException();
        }

        VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render, false);
        if (this.m_processor == null) {
          return;
        }

        if (watchDogForCancellation.CancellationPending) {
          throw new UserBreakException();
        }
      }

      if (watchDogForCancellation.CancellationPending) {
        throw new UserBreakException();
      }

      #region NesingQueue

      // With a non-empty queue directory setting and existing results, files are written there.
      // The returned names are shown one per line in a single message box, only when that setting
      // is on and at least one name came back.
      if (ApplicationSettings.ExternalNestingQueueDir != "" && this.m_processor != null && this.m_processor.currentResults != null && this.m_processor.currentResults.Count > 0) {

        var forDD = ConstructionInfoFileWriter.PopulateExternalNestingQueueDir(this.m_processor.currentResults);

        if (ApplicationSettings.MergePartsShowEnqueueMessageBoxForLocalProductionExternal && forDD.Count > 0) {
          var msg = ConfigBase.Translation["EnqueuedForLocalProduction"];
          foreach (var fileName in forDD) {
            msg += "\n" + Path.GetFileName(fileName);
          }
          SolverenMessageBox.Show(msg);
        }
      }

      if (watchDogForCancellation.CancellationPending) {
        throw new UserBreakException();
      }

      // Enqueue failures are reported without rethrowing, so the steps after the queue block still
      // run.
      if (ApplicationSettings.NestingAlwaysEnqueueOnMergeParts && NestingQueueProcessor.UseNestingQueue()) {
        // Add it here is surely too late, but should never happen, because the viacam enqueues always a prepared constuctioninfo data
        if (this.m_processor != null && this.m_processor.currentResults != null &&
            this.m_processor.currentResults.Count > 0) {
          try {
            NestingQueueProcessor.Enqueue(this.m_processor.currentResults, ApplicationSettings.NestingAlwaysEnqueueOnMergePartsMaterialRegex);
          }
          catch (Exception ex) {
            ErrorReporting.HandleException(new Exception("NestingAlwaysEnqueueOnMergeParts-Failed", ex), false);
          }
        }
      }

      #endregion

      if (watchDogForCancellation.CancellationPending) {
        throw new UserBreakException();
      }

      // Asking about superfluous files happens only when results exist.
      if (this.m_processor != null && this.m_processor.currentResults != null && this.m_processor.currentResults.Count > 0) {
        this.AskForDeleteSuperfluousFiles();
      }

      if (watchDogForCancellation.CancellationPending) {
        throw new UserBreakException();
      }

      // After the report, the handler stops if the processor was cleared or started again.
      await this.CreateFullDentureReport();

      if (this.m_processor == null || this.m_processor.IsRunning) {
        return;
      }

      // User feedback is recorded for all parts to modify, only with the cloud backend, non-empty
      // results and no pending cancellation.
      if (ApplicationSettings.CloudBackendEnabled
          && this.m_processor != null
          && !this.m_processor.currentResults.IsNullOrEmpty()
          && watchDogForCancellation != null
          && !watchDogForCancellation.CancellationPending)
      {
        RecordUserFeedback.DoRecordUserFeedbackOfPossiblyModifiedParts(
          this.m_processor.GetAllPartsToModify(false),
          "MergePartsDone");
      }

      // The scene is auto-saved only when this stop changed visualization data; the processor is
      // checked again afterwards.
      if (ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts
          && visualizationChangedData)
      {
        await this.AutoSaveScene();
        if (this.m_processor == null || this.m_processor.IsRunning) {
          return;
        }
      }

      // Auto-proceed needs the setting, no error, the wizard, and both possibility checks. It also
      // needs either the before-suprastructure setting or a collapsed suprastructure button; if
      // only that last gate fails, neither branch below runs.
      if (processor != null) {
        if (ApplicationSettings.MergedPartsAutoProceedToProduction && !this.m_errorOccured.GetValueOrDefault(false)
            && IsProceedToProductionPossible(this) && this.IsInsideWizard
            && IsMergedPartsAutoProceedToProductionPossible(this))
        {
          if (ApplicationSettings.MergePartsAutoProceedToProductionBeforeSuprastructure ||
              this.btnSuprastructure.Visibility == Visibility.Collapsed)
          {
            ErrorReporting.AddSessionEvent("MergePartsProcessorControl.MergedPartsAutoProceedToProductionTesting");

            this.btnNesting.IsChecked = true;
            // Scene handling takes the first matching case: save without questions and remember
            // it, untick the save box when saving is disabled and IsPrepareActionRun is set, or
            // save once by default and then untick the box.
            if (ApplicationSettings.MergedPartsAutoProceedToProductionSaveSceneAlwaysSaveSceneWithoutAskingAnyQuestions)
            {
              // The post-fix is passed only when it differs from the default; otherwise null is
              // passed.
              await this.AutoSaveSceneToProjectDirForProcessorAsync(true, true, this.AutoSaveScenePostFix != this.GetDefaultAutoSaveScenePostFix() ? this.AutoSaveScenePostFix : null);
              if (this.m_processor == null || this.m_processor.IsRunning) {
                return;
              }

              this.didAutoSaveSceneOnce = true;
            }
            else if (ApplicationSettings.MergedPartsAutoProceedToProductionDisableSaveScene &&
                     this.IsPrepareActionRun != null)
            {
              this.cbSaveScene.IsChecked = false;
            }
            else if (!this.didAutoSaveSceneOnce && ApplicationSettings.MergedPartsSaveSceneByDefault) {
              await this.AutoSaveScene();
              if (this.m_processor == null || this.m_processor.IsRunning) {
                return;
              }

              this.cbSaveScene.IsChecked = false;
            }

            // Backup input
            this.m_processor.DoNotMergeAgainWhenProcessorIsReattached = true;
            if (ApplicationSettings.MergedPartsAutoProceedToProductionBackButtonSkipToo) {
              this.m_processor.AutoBackAfterReattach = true;
            }
            // ?? binds tighter than ||, so this reads (ProceedToProduction ?? override is Nesting)
            // || override is ProductionBlank. Example: null with a Nesting override gives true;
            // false with a Nesting override gives false; any result with a ProductionBlank
            // override gives true.
            if (ProceedToProduction(this) ?? this.NextProcessorOverride == typeof(NestingProductionProcessor) ||
                this.NextProcessorOverride == typeof(ProductionBlankProcessor)) {
              if (this.NextProcessorOverride == typeof(ProductionBlankProcessor)) {
                SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.NextStep.AutoProceedToProductionBlankAfterMerge");
              }
              else if (this.NextProcessorOverride == typeof(NestingProductionProcessor)) {
                SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.NextStep.AutoProceedToNestingProductionAfterMerge");
              }
              else {
                SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.NextStep.AutoProceedToProductionAfterMerge");
              }

              // Forced-termination flags are set first. Auto-accept is invoked when accept is
              // disabled or the helper is in GUI state; otherwise Terminated is set directly. The
              // return skips the auto-next-step below.
              this._forcedTermination = true;
              this._forcedTerminationToAllowProductionProcessor = true;
              if (!this.AcceptEnabled || (asyncAwaitHelper != null && asyncAwaitHelper.IsRunningGUIState)) {
                Trace.WriteLine("MergePartsProcessorControl.InvokeAutoAcceptOnControl called due to MergedPartsAutoProceedToProduction");
                this.InvokeAutoAcceptOnControl();
              }
              else {
                Trace.WriteLine("MergePartsProcessorControl.InvokeAutoAcceptOnControl sets Terminated=true directly");
                this.Terminated = true;
              }

              return;
            }
          }
        }
        else {
          // When the auto-proceed conditions fail, the undercut display follows the checkbox, with
          // unchecked as the default.
          this.VisualizeUndercutsIfNeeded(this.chkUndercuts.IsChecked.GetValueOrDefault(false));
        }

        // Also reached when auto-proceed ran but the production route returned false. Auto-accept
        // then fires only if no error was recorded.
        if (this.m_processor.AutoNextStepAfterSuccessfulMerge && !this.m_errorOccured.GetValueOrDefault(false)) {
          Trace.WriteLine("MergePartsProcessorControl.InvokeAutoAcceptOnControl called due to AutoNextStepAfterSuccessfulMerge");
          this.InvokeAutoAcceptOnControl();
        }
      }

      // The finished text is set on every path that reaches the end.
      if (this.infoBoxTop != null) {
        this.infoBoxTop.Content = ConfigBase.Translation["DentalProcessors.MergeParstsProcessor.DesignFinished"];
      }
    }
  }
}
