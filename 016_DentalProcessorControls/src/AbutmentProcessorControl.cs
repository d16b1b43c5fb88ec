/*
 * Rebuilds abutment meshes that were first built quickly during interactive editing, creates
 * abutment edit parts for a batch of teeth, and handles a user break during accept.
 * ApplyPendingChangesToCurrentInteractiveAbutmentImpl picks the fast-built abutments that are due
 * and rebuilds them on a background task. That task is tracked through the shared
 * _ApplyPendingToothChangesGoingOnRightNow fields. AddAbutmentsToTeeth builds an
 * AbutmentEditInterface per tooth inside Task.Run, and a cancellation on any tooth stops the rest
 * of the batch. AcceptAsync turns a UserBreakException into a false result while the control is
 * still live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DentalBaseDotNet;

using DentalData;

using DentalHelperLib;


using DentalProcessors;
using DentalProcessors.ViewModels;
using static DentalHelperLib.IProcessor.ProcessorAsyncSettings;

using System.Threading;
using DentalConfig;
using DentalProcessorControls.Abutment;
using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using Microsoft.VisualBasic;

using System.ComponentModel.DataAnnotations;
using DentalProcessors.ViewModels.Interface;

namespace DentalProcessorControls
{
    /// <summary>
    ///  Encapsulates a processorControl, that can handle Abutment teeth in an interactive environment.
    /// </summary>
    public partial class AbutmentProcessorControl : IProcessorControl, DentalProcessors.IAngleEditToothPartCreator, DentalConfig.IUserControlRegistrationObserver, IAbutmentV2SliderHandler
    {

        #region ToothViewAndTimerChangedInterface
        /// <summary>
        /// Turns fast interactive abutment meshes into full rebuilds, deferring unless forced while
        /// the user is still interacting.
        /// </summary>
        public async Task ApplyPendingChangesToCurrentInteractiveAbutmentImpl(bool forceNowEvenIfInteractive)
        {
            // A null _IsDisposed counts as not disposed, so only an explicit true stops the
            // method.
            if ((this.m_processor == null) || _IsDisposed.GetValueOrDefault(false)) return;
            Scene sc = GetScene();
            if (sc == null) return;
            Viewer v = sc;

            // A forced call skips every deferral check below and always proceeds to the rebuild.
            if (!forceNowEvenIfInteractive)
            {
                if (AsyncAwaitHelper.IsRunning) return;

                if (sc.ContextMenusDisabled) return;

                // Holding the left or right mouse button, or an active mouse view, means the user
                // is still manipulating the scene, so the rebuild waits for a later call.
                if ((((System.Windows.Forms.Control.MouseButtons & (System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right)) != 0) || sc.IsMouseViewIsActivated)) return;
            }

            // Ensure everything is done properly before we start to modify and reset everything (e.g. valid teeth).
            this.ApplyPendingToothChanges_WaitForStop(false, false);

            // Collects the parts to rebuild; storing construction metadata for each part happens
            // here on the calling thread, before the background work starts.
            List<AbutmentEditInterface> aisToUpdate = new List<AbutmentEditInterface>();
            foreach (Tooth t in m_processor.ApplicableTeeth)
            {
                AbutmentEditInterface ai = t[ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2] as AbutmentEditInterface;
                if (ai != null)
                {
                    // Only meshes built in the fast interactive mode and with at least one
                    // triangle need a full rebuild.
                    if (ai.CurrentMeshWasCreatedFastForInteractivity)
                    {
                        if (ai.TriangleCount > 0)
                        {
                            // A part is due when forced, when no control point is active, or when
                            // 500 ms have passed since its last change. Example: last change at
                            // 1000 ms, now 1400 ms with an active point gives 400, so it is
                            // skipped; at 1500 ms it qualifies.
                            if (forceNowEvenIfInteractive || ai.ActiveControlPointID < 0 || v.GetCurrentTimePointInMs() - ai.LastChangedTimeInMs >= 500)
                            {
                                this.StoreConstructionParamAsMetaData(ai, t);
                                aisToUpdate.Add(ai);
                            }
                        }
                    }
                }
            }

            // Nothing qualified, so the hourglass, settings changes and redraw below are all
            // skipped.
            if (aisToUpdate.Count == 0) return;

            using (var hourglass = new DentalBaseDotNet.HourGlassHolder())
            {
                // The static settings assignments below happen inside the scope of this backup
                // object, which is disposed on every exit from the block, including the early
                // return on a user break.
                using (var bak = new ProcessorSettingsBackup((IProcessor)m_processor))
                {
                    ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = true;
                    ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
                    ProcessorAsyncSettings.EnableDistanceToAntagonist = true;
                    ProcessorAsyncSettings.RenderCopiesForModifiedParts = false;
                    ProcessorAsyncSettings.EnableSollaDor = true;
                    ProcessorAsyncSettings.EnableJawMovement = true;

                    // A UserBreakException from the rebuild makes the method return early,
                    // skipping the backup synchronization and the forced redraw.
                    try
                    {
                        // This token is both handed to the task and stored as the current run's
                        // marker, so the task's finally block can tell whether a newer run has
                        // replaced it.
                        var task_cst = new CancellationTokenSource();
                        _ApplyPendingToothChangesGoingOnRightNowCancelToken = task_cst;
                        Task task = AsyncAwaitHelper.callFuncAsync(() =>
                        {
                            try
                            {
                                // Each part rebuilds its visuals; the last argument is -1 when
                                // per-tooth multithreading is enabled in the application settings,
                                // otherwise 1.
                                IProcessor.RunOnObjects<AbutmentEditInterface>(aisToUpdate, (o) =>
                                {
                                    AbutmentEditInterface ai = o as AbutmentEditInterface;
                                    if (ai != null)
                                    {
                                        ai.UpdateVisuals(0);
                                    }

                                }, DentalData.Config.ApplicationSettings.AbutmentDesignMultithreadingPerTooth ? -1 : 1);
                            }
                            finally
                            {
                                // Clears the running-task state only if this run is still the
                                // current one, so a newer run's task reference is not overwritten.
                                if (task_cst == _ApplyPendingToothChangesGoingOnRightNowCancelToken)
                                {
                                    _ApplyPendingToothChangesGoingOnRightNowEnded = task_cst;
                                    _ApplyPendingToothChangesGoingOnRightNow = null;
                                }
                            }

                        }, task_cst);
                        _ApplyPendingToothChangesGoingOnRightNow = task;
                        await task;
                        // Backups are synchronized only for parts that no longer report a fast-built
                        // mesh after the rebuild.
                        ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(aisToUpdate.ToList().Where(ai => !ai.CurrentMeshWasCreatedFastForInteractivity).ToList<ToothPart>());
                    }
                    catch (UserBreakException) { return; }
                }
            }
            ((Viewer)this.GetScene()).EnforceDrawNow();

        }
        #endregion



        #region Abutment specific stuff


        /// <summary>
        /// Creates an abutment edit part for each listed tooth in a background task and throws
        /// UserBreakException to the caller if any tooth was cancelled.
        /// </summary>
        protected async Task AddAbutmentsToTeeth(List<Tooth> abutmentsToCreate, MouseButtonEventArgs args = null, DentalData.AbutmentDesign currentAbutmentDesign = null)
        {
            if ((this.m_processor == null) || _IsDisposed.GetValueOrDefault(false)) return;

            if (abutmentsToCreate.Count > 0)
            {
                // Only the first tooth in the list is checked; its result decides for the whole
                // batch.
                if (IsAbutmentAllowedForTooth(abutmentsToCreate.First()))
                {
                    // Filled under a lock because teeth may be processed in parallel; a failed or
                    // cancelled tooth is recorded as null.
                    Dictionary<Tooth, AbutmentEditInterface> created = new Dictionary<Tooth, AbutmentEditInterface> { };
                    // Set by any tooth that hits a cancellation so that teeth started afterwards
                    // bail out and the batch ends with a user break.
                    bool cancelOrUserBreak = false;

                    // Execute the entire batch asynchronously to prevent UI blocking
                    await Task.Run(() =>
                    {
                        // Get cancellation token from AsyncAwaitHelper
                        var cancelToken = AsyncAwaitHelper.GetCancellationTokenOfExecutingTask(true) ?? CancellationToken.None;
                        DentalHelperLib.IProcessor.RunActionOnObjects<Tooth>(abutmentsToCreate, (Tooth t) =>
                        {
                            try
                            {
                                // After one tooth is cancelled, each later tooth throws here and
                                // takes the cancellation branch of the catch below.
                                if (cancelOrUserBreak) throw new UserBreakException();
                                int implVersion = AbutmentEditInterface.GetAbutmentDesignVersionThatIsCurrentlyUsedOrPlannedToBeUsed(t);
                                // When the maximum-supported version setting has no value, version
                                // 1 is used.
                                int implVersionV2 = DentalData.Config.ApplicationSettings.AbutmentDesignImplementationVersionMaxSupported.GetValueOrDefault(1);

                                if (currentAbutmentDesign != null)
                                {
                                    t.AbutmentDesign = currentAbutmentDesign;
                                }

                                AbutmentEditInterface ai = new AbutmentEditInterface(GetScene(), t, implVersion, implVersionV2, cancelToken);
                                if (currentAbutmentDesign != null && ai.TriangleCount > 0)
                                {
                                    // Needed since editing is started on the new object right after Add (Material change).    
                                    ai.AbutmentDesignCurrentName = currentAbutmentDesign.Name;
                                    StoreConstructionParamAsMetaData(ai, t);
                                }
                                lock (created)
                                {
                                    created[t] = ai;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Real failures always remove the tooth's abutment part and report
                                // the error; cancellations remove it only when the control is not
                                // yet prepared, and they only log a session event.
                                if (!(ex is UserBreakException || ex is OperationCanceledException || DentalConfig.Utils.ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex)))
                                {
                                    t.RemovePartByType(ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2);
                                    DentalConfig.ErrorReporting.HandleException(new Exception("CreateAbutmentEditInterfaceException", ex), false, $"ToothNumber={t.ToothNumber}");
                                }
                                else
                                {
                                    if (!m_IsPrepared) t.RemovePartByType(ToothPartType.AUTOMATED_PATIENT_ABUTMNET_V2);
                                    DentalConfig.ErrorReporting.AddSessionEvent($"CreateAbutmentEditInterfaceExceptionUserBreak(ToothNumber={t.ToothNumber})");
                                    cancelOrUserBreak = true;
                                }
                                lock (created)
                                {
                                    created[t] = null;
                                }
                            }
                        }, DentalData.Config.ApplicationSettings.AbutmentDesignMultithreadingPerTooth ? -1 : 1);

                        // Runs once after all teeth, so a single batch event lists every tooth
                        // number before the exception leaves Task.Run.
                        if (cancelOrUserBreak)
                        {
                            DentalConfig.ErrorReporting.AddSessionEvent($"CreateAbutmentEditInterfaceExceptionUserBreak(Teeth={ToothList.ToothNumbersForFileNames(abutmentsToCreate, true)})");
                            throw new UserBreakException();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Lets a user break during accept end as a plain false result instead of an exception when
        /// the control can keep running.
        /// </summary>
        async Task<bool> IUserControlRegistrationObserver.AcceptAsync()
        {
            try
            {
                return await AcceptAsyncImpl();
            }
            catch (UserBreakException)
            {
                // Returns false only while the async helper exists, has not been rejected and the
                // control is not terminated; otherwise the exception is rethrown below.
                if (AsyncAwaitHelper != null && !AsyncAwaitHelper.Rejected && !Terminated)
                {
                    // The timer is restarted only after full preparation, so a break during setup
                    // does not resume periodic updates.
                    if (m_processor != null && !Terminated && m_IsPreparedFullyDone)
                    {
                        this.StartTimer();
                    }

                    return false;
                }

                throw;
            }
        }
        #endregion
    }
}
