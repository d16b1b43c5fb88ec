/*
 * Runs occlusion adaptation passes on the selected tooth parts and handles an auto-adjust run,
 * cancellation of a running attachment thread, and a gingiva adaptation for thimble crowns. Both
 * restart methods share one pattern: hold the hourglass, lock preform visualization and open a
 * backup synchronizer. They then set ExcludedFeatureLabels on _adjustingOcclusionsProcessor, run
 * applyDirectly and/or applyDynamic off the UI thread through AsyncAwaitHelper.callFuncAsync, and
 * reset the exclusion. With the brush selection active, the brush selection is backed up before
 * and after the passes. A ToothProcessorException is shown to the user and the processor is reset
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaktionslogik für freeformProcessorControl.xaml
	/// </summary>
	public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow {

        /// <summary>
        /// The hourglass, visualization lock and synchronizer are declared with using var, so they
        /// are released only when the method ends, after every awaited pass has finished, in
        /// reverse order of declaration.
        /// </summary>
        public async Task restartHeavyOcclusions() {
            using var __ = new HourGlassHolder() ;
            Action cb = null ;
            Action cb2 = null ;

            using var __1 = new DisablePreformVisualizationLock(this);
            using var ___ = BackupUpcomingChangesSynchronizer(true, null, true, null);
            try {
                
                if (SelectionBrushCheck) {
                    _SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
                }

                // The brush marker is excluded whenever a brush selection object exists, even if
                // SelectionBrushCheck is off; otherwise no labels are excluded.
                _adjustingOcclusionsProcessor.ExcludedFeatureLabels = _SelectionWithBrush != null ? OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker() : 0;

                if (SelectionBrushCheck) {
                    // Milling compensation is turned off only for brush-selected runs and is set
                    // back to true after both passes.
                    _adjustingOcclusionsProcessor.DoMillingCompensationForByteSplintInTransientArea = false;
                }

                // IsChecked is a nullable bool, so an indeterminate radio button counts as
                // unchecked.
                if (radioButtonDynamicOcclusions.IsChecked ?? false) {
                    cb = delegate {
                        using var __2 = new HourGlassHolder(true);
                        _adjustingOcclusionsProcessor.applyDirectly(true);
                    };
                    await AsyncAwaitHelper.callFuncAsync(cb);
                    // For a bite splint processor the brush display and feature labels are
                    // restored right after the first pass, and again after the second pass below.
                    if ( SelectionBrushCheck  && m_processor is FreeformBiteSplintProcessor ) {
                        _SelectionWithBrush.Revisualize(ToothPartsToBrush());
                        _SelectionWithBrush.RestoreFeatureLabelsFromDeformationWeight(ToothPartsToBrush());
                    }
                }

                // The applyDynamic pass runs when dynamic is not checked, or when the setting
                // makes dynamic trigger it as well. Example: dynamic checked and setting false
                // runs only applyDirectly; dynamic unchecked runs only applyDynamic.
                if ( !(radioButtonDynamicOcclusions.IsChecked ?? false) || DentalData.Config.ApplicationSettings.AdjustingOcclusionsDynamicTriggersStaticAdaptation) {
                    cb2 = delegate {
                        using var __2 = new HourGlassHolder(true);
                        _adjustingOcclusionsProcessor.applyDynamic(true);
                    };
                    await AsyncAwaitHelper.callFuncAsync(cb2);
                }

                if ( SelectionBrushCheck ) {
                    _SelectionWithBrush.Revisualize(ToothPartsToBrush());
                }
                if ( SelectionBrushCheck && m_processor is FreeformBiteSplintProcessor ) {
                    _SelectionWithBrush.RestoreFeatureLabelsFromDeformationWeight(ToothPartsToBrush());
                }
                // Clearing the exclusion keeps later calls on the shared processor from inheriting
                // this run's brush marker.
                _adjustingOcclusionsProcessor.ExcludedFeatureLabels = 0;
                _adjustingOcclusionsProcessor.DoMillingCompensationForByteSplintInTransientArea = true;

                if (SelectionBrushCheck) {
                    _SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
                }
            } catch (ToothProcessorException e2) {
                SolverenMessageBox.Show(ErrorI18n.TranslateError(e2),ConfigBase.Translation["Error"]);
                _adjustingOcclusionsProcessor.ProcessorExceptionReset();
            }
        }
        /// <summary>
        /// Unlike the heavy variant, the locks live inside an explicit using block, so they are
        /// released before the optional CutOcclusions step runs.
        /// </summary>
        public async Task restartLightOcclusions() {
            bool success = true;
            using (var __ = new HourGlassHolder()) {
                Action cb = null ;
                Action cb2 = null ;

                using var __1 = new DisablePreformVisualizationLock(this);
                using var ___ = BackupUpcomingChangesSynchronizer(true, null, true, null);
                try {
                    
                    if (SelectionBrushCheck) {
                        _SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
                    }

                    _adjustingOcclusionsProcessor.ExcludedFeatureLabels = _SelectionWithBrush != null ? OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker() : 0;


                    if (radioButtonDynamicOcclusions.IsChecked ?? false) {
                        cb = delegate {
                            using var __2 = new HourGlassHolder(true);
                            _adjustingOcclusionsProcessor.applyDirectly(true);
                        };
                        await AsyncAwaitHelper.callFuncAsync(cb);
                    }

                    // applyDynamic is skipped only when cutting after adaptation is enabled and
                    // dynamic is checked; in that case CutOcclusions below does the follow-up
                    // instead.
                    if (!(DentalData.Config.ApplicationSettings.CutIntersectionsAfterShapePreservingAdaptation && (radioButtonDynamicOcclusions.IsChecked ?? false))) {
                        cb2 = delegate {
                            using var __2 = new HourGlassHolder(true);
                            _adjustingOcclusionsProcessor.applyDynamic(true);
                        };
                        await AsyncAwaitHelper.callFuncAsync(cb2);
                    }

                    if ( SelectionBrushCheck ) {
                        _SelectionWithBrush.Revisualize(ToothPartsToBrush());
                    }

                    _adjustingOcclusionsProcessor.ExcludedFeatureLabels = 0;

                    if (SelectionBrushCheck) {
                        _SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
                    }
                } catch (ToothProcessorException e2) {
                    SolverenMessageBox.Show(ErrorI18n.TranslateError(e2),ConfigBase.Translation["Error"]);
                    _adjustingOcclusionsProcessor.ProcessorExceptionReset();
                    _adjustingOcclusionsProcessor.ProcessorExceptionReset();
                    // A failed pass clears success so intersections are not cut on a half-adapted
                    // state.
                    success = false;
                }
            }

            // Runs only after the hourglass and locks of the block above have been disposed.
            if (success && DentalData.Config.ApplicationSettings.CutIntersectionsAfterShapePreservingAdaptation) {
                await CutOcclusions();
            }
        }

        /// <summary>
        /// Returns at once with no processor. Exceptions other than UserBreakException are not
        /// caught here, though the finally blocks still run.
        /// </summary>
        private async void AdaptationButton_OnClickHandler(object sender, RoutedEventArgs e) {
            if (m_processor == null) {
                return;
            }

            bool cancel = false;
            var helper = BackupUpcomingChangesSynchronizer(true, AsyncAwaitHelper.WatchDog, true, null);
            // Snapshots the processor settings so the temporary async settings below are undone
            // when backup is disposed last.
            var backup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor);

            try {
                // Passing the clicked button lets a helper control replace it while the run is
                // active.
                ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender;
                ProcessorAsyncSettings.EnableCancel = true;
                await AutoAdjust();
            } catch (UserBreakException) {
                cancel = true;
            } finally {
                try {
                    // The synchronizer is disposed before the undo/redo handler is invoked for a
                    // cancelled run.
                    if (helper != null) {
                        helper.Dispose();
                        helper = null;
                    }
                    if (m_processor != null && cancel) {
                        // The handler is called only when AsyncAwaitHelper exists and Rejected is
                        // false; a null helper yields null and falls back to false.
                        if (!AsyncAwaitHelper?.Rejected ?? false) {
                            m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(m_processor.m_UndoRedoControlInformation, true);
                        }
                    }
                } finally {
                    backup?.Dispose();
                }
            }
        }

        /// <summary>
        /// Early returns still reach the finally block, so the queue is always emptied and the tab
        /// control re-enabled.
        /// </summary>
        private async void AttachmentCancelRunning() {
            try {
                if (attachmentAddRemoveThread == null || !attachmentAddRemoveThread.IsAlive) {
                    return;
                }
                var watchDog = attachmentAsyncOperationWatchDog;
                if (watchDog == null) {
                    return;
                }
                // Cancellation is only requested here; the actual exit is awaited below.
                watchDog.CancelAsync();
                mainTabControl.IsEnabled = false;
                // The wait for the attachment thread to exit runs on the thread pool, and the UI
                // thread awaits it. The tab control stays disabled meanwhile.
                var waitTask = new Task(waitForAttachmentThreadExit);
                waitTask.Start(TaskScheduler.Default);
                await waitTask;
            } finally {
                if (nextAttachmentQueue != null) {
                    // The queue is locked while it is drained, so it is not changed from another
                    // thread that also locks it.
                    lock(nextAttachmentQueue) {
                        foreach(var t in nextAttachmentQueue) {
                            // Each queued part is removed from the scene and disposed before the
                            // queue is cleared.
                            t.Item2.RemovePart();
                            t.Item2.Dispose();
                        }
                        nextAttachmentQueue.Clear();
                    }
                }
                attachmentProgressBar.Visibility = Visibility.Hidden;
                mainTabControl.IsEnabled = true;
            }
        }

        #region other old functions
        /// <summary>
        /// Fire-and-forget wrapper; the returned list of updated parts is discarded.
        /// </summary>
        async void runGingivaAdaptToThimbleCrown() {
            await GingivaAdaptToThimbleCrownRun();
        }

        /// <summary>
        /// Runs the loop on the background through AsyncAwaitHelper and returns the parts the
        /// adaptation changed.
        /// </summary>
        async Task<List<ToothPart>> GingivaAdaptToThimbleCrownRun() {
            var aw = AsyncAwaitHelper;
            return await aw.callFuncAsync(() => {
                List<ToothPart> alreadyUpdated = new List<ToothPart>();
                using (var __ = new DentalGUIHelper.BackgroundHourGlassHolder() ) {
                    foreach (ToothPart x in m_processor.GetAllPartsToModify(true)) {
                        // A cancellation seen between parts stops the loop and returns the parts
                        // updated so far.
                        if (aw.WatchDog.CancellationPending) {
                            break;
                        }
                        // Only lower gingiva and upper gum parts are adapted; all other part types
                        // are passed over.
                        if (x.PartType == ToothPartType.GingivaPartLower || x.PartType == ToothPartType.GumPartUpper) {
                            // Storing a backup first gives the catch block a state to undo to.
                            x.Backup_StoreData(true);
                            try {
                                RetVal res = FreeformVirtualWaxUpBaseProcessor.AdaptGingivaToAllowInsertionOfPossibleThimbleCrownParts(x, aw.WatchDog) ;
                                if (aw.WatchDog.CancellationPending) {
                                    throw new UserBreakException();
                                }
                                // A part is reported when the adaptation changed it, or when its
                                // current state is not found among the stored backups.
                                if (res != RetVal.Unchanged || x.Backup_FindBackupID() < 0) {
                                    alreadyUpdated.Add(x) ;
                                }
                                // The mesh flag marks the part as processed, and the second backup
                                // stores the adapted state including that flag.
                                x.SetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone", 1);
                                x.Backup_StoreData(true);
                            } catch (Exception) {
                                // Undo runs when the part's state is no longer a stored backup,
                                // that is, when the adaptation changed it. The exception,
                                // including a user break, is always rethrown to the caller.
                                if (x.Backup_FindBackupID() < 0) {
                                    x.Backup_Undo();
                                }
                                throw;
                            }
                        }
                    }
                }
                return alreadyUpdated ;
            });
        }
        #endregion
    }
}
