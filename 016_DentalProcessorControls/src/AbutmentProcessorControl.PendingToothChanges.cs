/*
 * Turns queued per-tooth update requests into rebuilt abutment and emergence profile parts, and
 * takes the control out of the manual emergence profile mode. Changes raised by another processor
 * come in through the tooth-part-changed handler, which queues the affected teeth and then calls
 * the pending-changes routine. That routine reads the shared updateRestrictionList map of tooth to
 * pending update flags and backs up, for undo, the parts that the combined flags touch. It then
 * processes the teeth either in the background or directly. It removes entries only when no user
 * break occurred, so interrupted teeth stay queued, and m_UpdateIsRunning keeps a second run from
 * starting while one is in progress.
 */
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalBaseDotNet;
using DentalProcessors;
using DentalProcessors.Models;
using DentalProcessors.ViewModels;
using DentalProcessorControls.Abutment;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für AbutmentProcessorControl.xaml
    /// </summary>
    public partial class AbutmentProcessorControl : IProcessorControl, IAngleEditToothPartCreator, IUserControlRegistrationObserver, IAbutmentV2SliderHandler
    {
        /// <summary>
        /// Handles tooth part changes raised by other processors, but only when this control's
        /// processor is an AbutmentEditProcessor and the sender is an
        /// AbutmentInsertionDirectionProcessor. The identity check skips events this control's own
        /// processor raised.
        /// </summary>
        private async void ei_OnToothPartChanged(DentalHelperLib.IProcessor callingProcessor, List<Tooth> teeth, List<ToothPart> toothParts, List<Tooth>? teethThatWereUpdatedByEventRecievers)
        {
            if (m_processor != null && m_processor != callingProcessor)
            {
                if (m_processor is AbutmentEditProcessor)
                {
                    if (callingProcessor is AbutmentInsertionDirectionProcessor)
                    {
                        // Only teeth the processor handles are refreshed; if three teeth arrive
                        // and two are in ApplicableTeeth, only those two are queued and reported
                        // back.
                        var teethToAddPendingAbutmentUpdate = teeth.Where(t => Processor.ApplicableTeeth.Contains(t)).ToList();
                        if (teethToAddPendingAbutmentUpdate != null && teethToAddPendingAbutmentUpdate.Count > 0)
                        {
                            this.ApplyPendingToothChanges_WaitForStop(false, false); // For not doing this as UndoAction, of the undo action has already been executed by the callingProcessor
                            foreach (var item in teethToAddPendingAbutmentUpdate)
                            {
                                // Reports each refreshed tooth back to the event raiser through
                                // its shared list.
                                teethThatWereUpdatedByEventRecievers.Add(item);
                                DentalProcessors.AbutmentEditInterface AbutmentAE = item[ToothPartType.Abutment] as DentalProcessors.AbutmentEditInterface;
                                if (AbutmentAE != null)
                                {
                                    AbutmentAE.UpdateAbutmentTopAxis(); // this call will update the top axis vector line
                                }
                                if (ApplicationSettings.EmergenceProfileDesignDefomsCrown)
                                {
                                    // When this setting is on, the library model is recomputed for
                                    // the tooth before it is queued.
                                    m_processor.UpdateLibraryModel(item, AsyncAwaitHelper?.WatchDog);
                                }
                                // Only queues a full update; the rebuild itself happens once, for
                                // all queued teeth, in the ApplyPendingToothChanges call after the
                                // loop.
                                RegisterToothForUpdate(item, PendingUpdateType.All);
                            }
                            // With isPrepareAction false this does nothing until the control is
                            // prepared, and the teeth then simply stay queued.
                            await this.ApplyPendingToothChanges(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the display flags of the other tooth parts and turns emergence profile editing
        /// off, unhooking its mesh handler. It then shows the abutment fully opaque, ends the screw
        /// channel angle session when that setting is on, unhooks render-effect notifications, and
        /// finally runs the processor's UndoAction through AsyncAwaitHelper. Returns true whenever
        /// it runs to the end.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> EndManualEmergenceProfileDesignModeAndClean()
        {
            StopTimer();
            foreach (var item in m_processor.ApplicableTeeth)
            {
                RestoreVisibilityFlag(item[ToothPartType.Modified]);
                RestoreTransparencyAndMouseColliderFlag(item[ToothPartType.MergedTooth]);
                RestoreTransparencyAndMouseColliderFlag(item[ToothPartType.Original]);
                foreach (ToothPart toothPart in item.GetAllPartsByType(ToothPartTypeCollection.AnatomicParts))
                {
                    RestoreTransparencyAndMouseColliderFlag(toothPart);
                }
            }
            foreach (var item in m_processor.ApplicableTeeth)
            {
                DentalProcessors.EmergenceProfileEditInterface emergenceProfile = item[ToothPartType.EmergenceProfile] as DentalProcessors.EmergenceProfileEditInterface;
                if (emergenceProfile != null)
                {
                    emergenceProfile.IsEditEnabled = false;
                    // Unhooking stops later mesh edits from reaching ei_OnMeshChanged; removing a
                    // handler that is not attached is a no-op in C#.
                    emergenceProfile.OnMeshChanged -= ei_OnMeshChanged;

                }
            }
            foreach (var item in m_processor.ApplicableTeeth)
            {
                ToothPart toothPart = item[ToothPartType.Abutment];
                if (toothPart != null)
                {
                    // Set unconditionally, whatever opacity or visibility the abutment had before.
                    toothPart.Opacity = 1;
                    toothPart.Visible = true;
                }
            }
            if (ApplicationSettings.AbutmentEditScrewChannelsWithArrows)
            {
                m_angulatedScrewChannelEditor.FinishAngleEditSession(m_processor.ApplicableTeeth);
            }
            DentalHelperLib.RenderEffectProvider.RenderEffectDrawModeChanged -= OnRenderEffectDrawModeChanged;
            await AsyncAwaitHelper.callFuncAsync(() => { m_processor.UndoAction(); });
            return true;
        }

        private async System.Threading.Tasks.Task ApplyPendingToothChanges(bool isPrepareAction = false)
        {
            // Returns at once when there is no processor, the control was disposed, an update is
            // already running, or undo/redo clearing is still pending; queued entries stay in
            // updateRestrictionList for a later call.
            if (m_processor == null || BaseWasDisposed || m_UpdateIsRunning || m_3DUpdateIsRunning || _MustClearUndoRedoStackAfterLoadingCaseToAvoidCrash?.Count > 0)
                return;
            // Before preparation only a prepare action may run.
            if (!m_IsPrepared && !isPrepareAction)
                return;

            // Declared outside the try so the UserBreakException handler below can requeue these
            // teeth.
            List<Tooth> teethThatWereUpdated = new List<Tooth>();
            try
            {
                FinishAbutmentDesignSliderDelayDispatcherOperation(false);
                ApplyPendingToothChanges_WaitForStop(false, true);
                // Set only after the wait; every return inside the try still passes through the
                // finally, which clears it.
                m_UpdateIsRunning = true;

                if (updateRestrictionList == null)
                    return;

                var task_cst = new CancellationTokenSource();
                var ct = task_cst.Token;

                List<Tuple<Tooth, PendingUpdateType, CancellationToken>> teethToProcess = new List<Tuple<Tooth, PendingUpdateType, CancellationToken>>();

                // OR of all pending flags; EmergenceProfile on one tooth and AbutmentEditInterface
                // on another sets both bits, so both the bottom and the top undo parts are backed
                // up below.
                PendingUpdateType pendingUpdateTypeSum = PendingUpdateType.None;
                foreach (var item in updateRestrictionList.Keys)
                {
                    var pendingUpdateType = updateRestrictionList[item];
                    if (pendingUpdateType != PendingUpdateType.None)
                    {
                        teethThatWereUpdated.Add(item);
                        teethToProcess.Add(new Tuple<Tooth, PendingUpdateType, CancellationToken>(item, pendingUpdateType, ct));
                        pendingUpdateTypeSum |= pendingUpdateType;
                    }
                }
                // Nothing to do when every entry is None; the finally still runs.
                if (teethToProcess == null || teethToProcess.Count == 0)
                    return;

                Boolean UserBreakOccured = false;
                using (HourGlassHolder holder = new HourGlassHolder())
                {
                    List<ToothPart> toothpartsForBackup = new List<ToothPart>();
                    if ((pendingUpdateTypeSum & PendingUpdateType.EmergenceProfile) != PendingUpdateType.None)
                    {
                        toothpartsForBackup.AddRange(UndoRedoBottomParts);
                    }
                    if ((pendingUpdateTypeSum & PendingUpdateType.AbutmentEditInterface) != PendingUpdateType.None)
                    {
                        toothpartsForBackup.AddRange(UndoRedoTopParts);
                    }
                    // Background path, taken when the per-tooth async setting is on or for a
                    // prepare action.
                    if (ApplicationSettings.AbutmentDesignUseAsyncAwaitPerTooth || isPrepareAction)
                    {
                        using (var old = new DentalHelperLib.IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
                        {
                            using (var backupHolder = new DentalHelperLib.BackupUpcomingChangesSynchronizer(toothpartsForBackup))
                            {
                                // These settings are changed inside the scope of the processor
                                // settings backup created above.
                                ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = true;
                                ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
                                // The control is disabled during the run and, in the finally,
                                // re-enabled only if it was enabled before.
                                var IsEnabledBackup = this.IsEnabled;
                                if (IsEnabledBackup)
                                    this.IsEnabled = false;
                                // The token source and the task are kept in fields, where the rest
                                // of the class can reach the running update.
                                _ApplyPendingToothChangesGoingOnRightNowCancelToken = task_cst;
                                try
                                {
                                    var task = AsyncAwaitHelper.callFuncAsync(() =>
                                    {
                                        // Teeth are run through RunActionOnObjects only when there
                                        // is more than one and the multithreading setting is on; a
                                        // single tooth always goes through the plain loop.
                                        if (teethToProcess.Count > 1 && ApplicationSettings.AbutmentDesignMultithreadingPerTooth)
                                        {
                                            DentalHelperLib.IProcessor.RunActionOnObjects(teethToProcess, ApplyPendingToothChangesToToothNow);
                                        }
                                        else
                                        {
                                            foreach (var item in teethToProcess)
                                            {
                                                ApplyPendingToothChangesToToothNow(item);
                                            }
                                        }

                                    }, task_cst);
                                    _ApplyPendingToothChangesGoingOnRightNow = task;
                                    await task;
                                    // The processor may be gone after the await; returning here
                                    // still runs both finally blocks.
                                    if (m_processor == null)
                                    {
                                        return;
                                    }
                                    if (task_cst.IsCancellationRequested)
                                    {
                                        // Cancellation becomes a UserBreakException caught just
                                        // below, so the method goes on to refresh the scene but
                                        // keeps the entries queued.
                                        throw new UserBreakException();
                                    }
                                }
                                catch (UserBreakException)
                                {
                                    UserBreakOccured = true;
                                }
                                finally
                                {
                                    if (m_processor != null)
                                    {
                                        if (IsEnabledBackup && !this.IsEnabled) // Enabling was set to true by loading a case :(
                                            this.IsEnabled = true;
                                    }
                                }

                            }

                        }

                    }
                    else
                    {
                        // Direct path: the same per-tooth dispatch on the calling thread, without
                        // processor settings changes, disabling the control or publishing the
                        // token.
                        using (var backupHolder = new DentalHelperLib.BackupUpcomingChangesSynchronizer(toothpartsForBackup))
                        {
                            if (teethToProcess.Count > 1 && ApplicationSettings.AbutmentDesignMultithreadingPerTooth)
                            {
                                DentalHelperLib.IProcessor.RunActionOnObjects(teethToProcess, ApplyPendingToothChangesToToothNow);
                            }
                            else
                            {
                                foreach (var item in teethToProcess)
                                {
                                    ApplyPendingToothChangesToToothNow(item);
                                }
                            }
                        }
                    }
                }
                // Also catches cancellation seen only through the token handed to each tooth in
                // teethToProcess.
                if (ct.IsCancellationRequested)
                    UserBreakOccured = true;

                if (this.updateRestrictionList != null && teethToProcess != null)
                {
                    if (!UserBreakOccured)
                    {
                        // Entries are removed only after a run without a break; after a break
                        // every processed tooth stays queued with its original flags for the next
                        // call.
                        foreach (var item in teethToProcess)
                        {
                            this.updateRestrictionList.Remove(item.Item1);
                        }
                    }

                }

                // Mesh update, redraw and undo button refresh run after a break as well.
                await AbutmentEditInterface_UpdateCurrentMeshWasCreatedFastForInteractivity(true);
                GetScene().EnforceDrawNow();
                if (undoRedoControlTop != null)
                    undoRedoControlTop.EnableOrDisableButtonsDependingOnAvailableBackups();
            }
            catch (UserBreakException)
            {
                // A UserBreakException that reaches this point requeues every collected tooth with
                // PendingUpdateType.All, not with its original flags.
                foreach (var item in teethThatWereUpdated)
                {
                    this.RegisterToothForUpdate(item, PendingUpdateType.All);
                }
            }
            finally
            {
                // On every exit, early returns included, the screw channel mode is refreshed once
                // preparation is fully done.
                if (m_IsPreparedFullyDone)
                {
                    UpdateAngulatedScrewChannelMode();
                }
                m_UpdateIsRunning = false;
            }
        }

        /// <summary>
        /// Builds one abutment edit interface per tooth in the background and maps each tooth to
        /// it. Null input returns null and an empty list returns an empty dictionary; a tooth
        /// listed twice makes Dictionary.Add throw.
        /// </summary>
        public async System.Threading.Tasks.Task<Dictionary<Tooth, DentalProcessors.AbutmentEditInterface>> CreateAbutmentEditInterfacesV2(List<Tooth> abutmentsToCreate)
        {
            if (abutmentsToCreate == null)
            {
                return null;
            }
            var created = new Dictionary<Tooth, DentalProcessors.AbutmentEditInterface>();
            if (abutmentsToCreate.Count == 0)
            {
                return created;
            }
            // Read once on the calling thread before the background work, so every tooth is built
            // from the same design.
            var currentAbutmentDesign = CurrentAbutmentDesign;
            Boolean cancelOrUserBreak = false;
            await AsyncAwaitHelper.callFuncAsync(() =>
            {
                foreach (var teeth in abutmentsToCreate)
                {
                    // Checked before each tooth; on cancellation the loop stops and the dictionary
                    // holds only the teeth built so far.
                    if (task_cst.IsCancellationRequested)
                    {
                        cancelOrUserBreak = true;
                        return;
                    }
                    DentalProcessors.AbutmentEditInterface aber = DentalProcessors.AbutmentEditInterface.createAbutmentFromList(m_processor.GlobalErrorLogObject, currentAbutmentDesign, teeth, jaw, UnsolvableErrorFilenameAbutment, AsyncAwaitHelper != null ? AsyncAwaitHelper.WatchDog : null);
                    created.Add(teeth, aber);
                }
            });
            return created;
        }
    }
}
