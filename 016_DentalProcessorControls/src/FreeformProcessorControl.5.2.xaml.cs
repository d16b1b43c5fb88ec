/*
 * Runs gingiva and pontic adaptation for the freeform processor, either as part of a full apply or
 * on its own. The two button handlers both do the same setup: they take a settings backup and a
 * change synchronizer, mark the run as cancellable, and await the work. If a UserBreakException
 * ends the run, they raise the undo-success handler unless the async helper reports the run as
 * rejected. DoAdaptToGingiva first asks the user about hard-cut cases and writes the slider
 * distance onto every applicable tooth. It then backs up the affected parts and runs single-tooth
 * pontic adaptation and merged-part adaptation through the async helper. Afterwards it forces a
 * redraw when some parts ended up without a backup ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using DentalProcessors;
using System.Diagnostics;
using DentalData;
using System.Threading.Tasks;

using DentalConfig;
using DentalBaseDotNet;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for FreeformProcessorControl.xaml
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow   
    {

        /// <summary>
        /// Does nothing when no processor is set. Otherwise it awaits AdaptAll under a processor
        /// settings backup, with cancel enabled and the clicked control passed as the one to
        /// replace while running. Button states are cached before the run and cleared in the
        /// finally.
        /// </summary>
        private async void ApplyAll(object sender, RoutedEventArgs e)
        {
            if (m_processor != null)
            {
                bool userBreak = false;

                // The synchronizer is created outside the using block and disposed by hand in the
                // finally, so it is released before the undo handler is raised. It is set to null
                // after disposal so the finally cannot dispose it twice.
                var backupUpcomingChangesSynchronizer = this.BackupUpcomingChangesSynchronizer(true, this.AsyncAwaitHelper.WatchDog, true);
                using (ProcessorAsyncSettings.ProcessorSettingsBackup backup = new ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
                {
                    try
                    {

                        ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender;
                        ProcessorAsyncSettings.EnableCancel = true;


                        CacheButtonStates();

                        // IsRunning is set only after the button states are cached. The finally
                        // resets it to false whether the run ends normally, by user break or by
                        // any other exception.
                        AsyncAwaitHelper.IsRunning = true;

                        await AdaptAll();

                    }
                    catch (UserBreakException)
                    {
                        // Only a user break is caught. Any other exception still runs the finally
                        // and then escapes this async void handler.
                        userBreak = true;
                    }

                    finally
                    {

                        ClearButtonStatesCache();

                        if (AsyncAwaitHelper != null)
                        {
                            AsyncAwaitHelper.IsRunning = false;
                        }

                        if (backupUpcomingChangesSynchronizer != null)
                        {
                            backupUpcomingChangesSynchronizer.Dispose();
                            backupUpcomingChangesSynchronizer = null;
                        }

                        // Only when UserBreakException is thrown should we consider to undo (and not when other exceptions occur, due to programming errors)

                        if (m_processor != null)
                        {
                            if (userBreak)
                            {
                                if (AsyncAwaitHelper != null)
                                {
                                    if (!AsyncAwaitHelper.Rejected)
                                    {
                                        // Passes the processor's undo/redo information and true to
                                        // the success handler. This only happens when the user
                                        // broke off the run and the helper did not flag it as
                                        // rejected.
                                        m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(m_processor.m_UndoRedoControlInformation, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Runs gingiva adaptation first when the pontic box is visible and enabled and the
        /// merged-only occlusion case below does not apply. It then awaits the two-argument
        /// overload, all within one change synchronizer.
        /// </summary>
        private async Task AutoAdjustOcclusionsAndApproximal()
        {


            using (var BackupUpcomingChangesSynchronizer = this.BackupUpcomingChangesSynchronizer(true))
            {

                bool disableApplyGingivaPonticCheckbox;
                // For example, a merged processor whose occlusion processor is restricted to
                // merged parts, is executable and has three applicable teeth sets the flag.
                // Gingiva adaptation is then skipped even while the pontic box is shown.
                if (m_processor is FreeformMergedProcessor &&
                    _adjustingOcclusionsProcessor != null &&
                    _adjustingOcclusionsProcessor.RestrictToMergedPartsOnly &&
                    _adjustingOcclusionsProcessor.adjustingToOcclusionsIsExecutable &&
                    _adjustingOcclusionsProcessor.ApplicableTeeth.Count > 0
                )
                {
                    disableApplyGingivaPonticCheckbox = true;
                }
                else
                {
                    disableApplyGingivaPonticCheckbox = false;
                }

                if (IsVisibleAndEnabled(this.tbPontic) && !disableApplyGingivaPonticCheckbox)
                {
                    await DoAdaptToGingiva();
                }


                await AutoAdjustOcclusionsAndApproximal(false, true);

            }



        }


        /// <summary>
        /// Follows the same backup, cancel and undo pattern as ApplyAll, but runs only
        /// DoAdaptToGingiva. It neither caches button states nor touches IsRunning.
        /// </summary>
        private async void ApplyGingivaAndPonticSeparately(object sender, RoutedEventArgs e)
        {
            if (m_processor != null)
            {
                bool userBreak = false;

                // Disposed by hand in the finally before any undo handling, and nulled so it is
                // released only once.
                var backupUpcomingChangesSynchronizer = this.BackupUpcomingChangesSynchronizer(true, this.AsyncAwaitHelper.WatchDog, true);
                using (ProcessorAsyncSettings.ProcessorSettingsBackup backup = new ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
                {
                    try
                    {
                        ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender;
                        ProcessorAsyncSettings.EnableCancel = true;

                        await DoAdaptToGingiva();
                    }
                    catch (UserBreakException)
                    {
                        userBreak = true;
                    }
                    finally
                    {
                        if (backupUpcomingChangesSynchronizer != null)
                        {
                            backupUpcomingChangesSynchronizer.Dispose();
                            backupUpcomingChangesSynchronizer = null;
                        }

                        if (m_processor != null)
                        {
                            if (userBreak)
                            {
                                if (AsyncAwaitHelper != null)
                                {
                                    if (!AsyncAwaitHelper.Rejected)
                                    {
                                        m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(m_processor.m_UndoRedoControlInformation, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }




        /// <returns>Returns <code>true</code> if at least one tooth was adapted.</returns>
        public async Task<bool> DoAdaptToGingiva()
        {


            if (m_processor == null)
            {
                return false;
            }

            // Asked only when some part is a hard-cut postpone candidate and no earlier answer was
            // OK. OK stores true, so later calls skip the question. Cancel stores false, so the
            // question comes back next time. Neither answer stops the method here.
            if (m_processor.GetAllPartsToModify(true).Any(IsHardCutPostponeCandidate) && !ponticAdaptationHardCutModeSkipCaseAskedUserResult.GetValueOrDefault(false))
            {
                MessageBoxResult postponeResult = DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["FreeformProcessor.AdaptToGingivaHardCutButtonPostpone.Question"],
                                                                                  DentalConfig.ConfigBase.Translation["AdaptToGingivaHardCutMessageTitle"],
                                                                                  MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                if (postponeResult == MessageBoxResult.OK)
                {
                    ponticAdaptationHardCutModeSkipCaseAskedUserResult = true;
                }
                else
                {
                    ponticAdaptationHardCutModeSkipCaseAskedUserResult = false;
                }
            }

            // Yes stores false and logs a session event, and No stores true. Cancel or closing the
            // box clears the answer to null and returns false before anything is adapted. When no
            // part has had a hard cut, the stored answer is reset to null.
            if (m_processor.GetAllPartsToModify(true).Any(WasHardCutAlreadyApplied))
            {
                MessageBoxResult secondRunResult = DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["FreeformProcessor.AdaptToGingivaHardCutAvoidSecondRun.Question"],
                                                                                   DentalConfig.ConfigBase.Translation["AdaptToGingivaHardCutMessageTitle"],
                                                                                   MessageBoxButton.YesNoCancel, MessageBoxImage.Hand);
                if (secondRunResult == MessageBoxResult.Yes)
                {
                    ponticAdaptationHardCutModeAvoidDoingAgainAskedUser = false;
                    ErrorReporting.AddSessionEvent("WarningMessageAdaptToGingivaHardCutAvoidSecondRunIgnoredByUser");
                }
                else if (secondRunResult == MessageBoxResult.No)
                {
                    ponticAdaptationHardCutModeAvoidDoingAgainAskedUser = true;
                }
                else
                {
                    ponticAdaptationHardCutModeAvoidDoingAgainAskedUser = null;
                    return false;
                }
            }
            else
            {
                ponticAdaptationHardCutModeAvoidDoingAgainAskedUser = null;
            }

            bool parentsNotModified = false;
            bool success = false;

            // Wraps the run in an hour glass, a preform visualization lock, a synchronizer and a
            // progress label. The hard-cut label is used only when the mode is true, since null
            // counts as false. All four are disposed before the redraw check at the end.
            using (HourGlassHolder _1 = new HourGlassHolder())
            using (var disablePreformVisualizationLock = new DisablePreformVisualizationLock(this))
            using (var BackupUpcomingChangesSynchronizer = this.BackupUpcomingChangesSynchronizer(true))
            using (var ___dummy = new AsyncOperationWatchDog.TemporarySetLabel(this.AsyncAwaitHelper.WatchDog,
                                                                               IsPonticAdaptationHardCutMode.GetValueOrDefault(false) ?
                                                                               DentalConfig.ConfigBase.Translation["AdjustingOcclusionsProcessor.CutGingivaHardCut.ProgressbarLabel"] :
                                                                               DentalConfig.ConfigBase.Translation["AdjustingOcclusionsProcessor.CutGingiva.ProgressbarLabel"]))
            {
                // Snapping counts only when the checkbox is enabled and checked; an indeterminate
                // (null) state counts as unchecked.
                this.snapToGingiva = this.checkBoxSnapToGingiva.IsEnabled && (this.checkBoxSnapToGingiva.IsChecked == true);
                // Without a slider value, each tooth keeps its existing adaptation epsilon.
                if (AdaptToGingivaDistanceSlider.Value != null)
                {
                    foreach (Tooth tooth in this.m_processor.ApplicableTeeth)
                    {
                        tooth.SetConstructionParam(ConstructionParam.ADAPT_TO_GINGIVA_EPSILON, AdaptToGingivaDistanceSlider.Value.Value);
                    }
                }

                // Keeps only applicable teeth for which the count function returns exactly one. A
                // tooth counting zero or two is left out of the single-tooth run.
                var AdaptPonticToGingivaSingleToothModels = Enumerable.ToList(Enumerable.Where(m_processor.ApplicableTeeth, t => Welnodor_Functionalities.getCountOfPreparationOrMergedPartsOfToothPonticSideOff(t) == 1));
                var mergedParts = PonticModelAdaptToGingivaPossibleMergedParts;

                // The backup set is the first part of each single-tooth model plus every merged
                // part. Union drops duplicates, so a part found in both lists is backed up once.
                var partsToBackup = Enumerable.ToList(Enumerable.Union(Enumerable.Select(AdaptPonticToGingivaSingleToothModels, t => t.MyToothPartsFromList(ToothType.PreparationType.BOTH, true)[0]), mergedParts));
                ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(partsToBackup);

                // The brush selection is backed up here before adaptation and again after both
                // runs.
                if (SelectionBrushCheck)
                {
                    _SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
                }

                using (HourGlassHolder _2 = new HourGlassHolder())
                {
                    if (AdaptPonticToGingivaSingleToothModels.Count > 0)
                    {
                        Trace.WriteLine("LaunchAdaptToGingivaForToothWithPontic for teeth:" + ToothList.ToothNumbersForDisplay(AdaptPonticToGingivaSingleToothModels, false));
                        ErrorReporting.AddSessionEvent("Gingiva adaptation for teeth:" + ToothList.ToothNumbersForDisplay(AdaptPonticToGingivaSingleToothModels, false));
                        // The single-tooth batch runs through the async helper. If the awaited
                        // call throws, for example on a user break, success stays unset and the
                        // exception leaves the method.
                        await this.AsyncAwaitHelper.
                                    callFuncAsync(delegate
                                    {
                                        IProcessor.RunOnTeeth(AdaptPonticToGingivaSingleToothModels, LaunchAdaptToGingivaForToothWithPontic);
                                    });
                        // Marks success once the single-tooth batch has completed, regardless of
                        // what the per-tooth calls changed.
                        success = true;
                    }
                    else
                    {
                        Trace.WriteLine("LaunchAdaptToGingivaForToothWithPontic not launched because no teeth");
                    }
                }

                if (mergedParts.Count > 0)
                {
                    using (HourGlassHolder _ = new HourGlassHolder())
                    {
                        Trace.WriteLine("LaunchAdaptToGingivaForMerged for parts:" + ToothList.ToothNumbersForDisplay(mergedParts, false));
                        ErrorReporting.AddSessionEvent("Gingiva adaptation for teeth:" + ToothList.ToothNumbersForDisplay(mergedParts, false));



                        if (SelectionBrushCheck)
                        {
                            // The brush-selected feature labels are placed in a static field for
                            // the length of the merged run and reset to 0 afterwards, also when
                            // the awaited call throws.
                            AdaptToGingiva.m_IgnoredFeatureLabels = OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker();
                        }

                        try
                        {
                            // Runs LaunchAdaptToGingivaForMerged on every merged part through the
                            // async helper. The brush selection is revisualized only after this
                            // call completes.
                            await this.AsyncAwaitHelper.callFuncAsync(delegate
                            {
                                IProcessor.RunOnObjects<ToothPart>(mergedParts, o => LaunchAdaptToGingivaForMerged(o as ToothPart));
                            });

                            success = true;
                            if (SelectionBrushCheck)
                            {
                                _SelectionWithBrush.Revisualize(ToothPartsToBrush());
                            }
                        }
                        finally
                        {
                            AdaptToGingiva.m_IgnoredFeatureLabels = 0;
                        }
                    }
                }
                else
                {
                    Trace.WriteLine("LaunchAdaptToGingivaForMerged not launched because no teeth");
                }


                {

                    // After both runs, a part with a negative backup ID counts as not modified.
                    // Its render effect is scheduled again, and the flag requests an explicit
                    // redraw.
                    foreach (var part in m_processor.GetAllPartsToModify(true))
                    {
                        if (part.Backup_FindBackupID() < 0)
                        {
                            parentsNotModified = true;

                            part.ReapplyRenderEffectOnNextDraw();
                        }
                    }




                    if (SelectionBrushCheck)
                    {
                        _SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
                    }
                }
            }


            // The forced draw happens only after all the using blocks above have been disposed.
            if (parentsNotModified)
            {
                using (HourGlassHolder _ = new HourGlassHolder())
                {
                    this.GetScene().EnforceDrawNow(); // This is required if parts are not modified, but still we want to enforce new rendering. In this case "Invalidate()" does not work!
                }

            }

            // True when either batch completed its awaited call, false when neither batch had
            // anything to run.
            return success;
        }

    }
}
