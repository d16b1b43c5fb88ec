/*
 * Finishes a freeform design run: it processes the parts, checks stacked merged guides for
 * collisions, adapts gingiva and prosthetic bases, saves the changed parts for production, and
 * exports construction info and tooth models. The stages run on background tasks and share one
 * list of modified parts. Gingiva adaptation starts the list, prosthetic base adaptation and the
 * backup comparison add to it, and the save and export steps read it. Cancellation is polled
 * through the watchdog of AsyncAwaitHelper and becomes a UserBreakException, which the method lets
 * propagate. Other failures are recorded on the watchdog and give a false result.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.ViewModels;
using DentalProcessorControls.Utility;
using DentalProcessors.Views;
using DentalProcessors.ViewModels.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalServices;
using MaterialDesignThemes.Wpf;

namespace DentalProcessorControls
{
    public partial class FreeformProcessorControl : IProcessorControl, IFreeformProcessorControl, ICanDropFilesToMainWindow, IAllowArticulatorResimulate, ISupportAutoHideViewObstructions, IUserControlRegistrationObserver, ISelfTest
    {
        /// <summary>
        /// Returns true once the parts are saved and exported. Returns false when stacked guides
        /// hit the designed bottom or when a non-cancellation error is caught.
        /// </summary>
        private async Task<bool> savePartsAndShowNesting()
        {
            // Parts are processed first, so every later check and adaptation works on the current
            // processing result.
            await m_processor.ProcessPartsAsync(m_processor.ProcessorSettings);

            // Only a merged surgical guide processor gets the stacked-guide checks. For any other
            // processor proc is null, and in simulation-only mode the block is skipped, so the
            // method goes straight to adaptation and saving.
            var proc = m_processor as SurgicalGuideFreeformMergedProcessor;
            List<ToothPart> collidingToothParts = null;

            if (proc != null && !SimulationOnlyMode)
            {
                /**** check and fix collisions in stacked merged guides ****/

                if (await Task.Run(() => proc.HasIntersectionWithClearance()))
                {
                    // Intersections are resolved under an indeterminate hourglass, and the
                    // watchdog is passed so the resolution can observe cancellation. The user is
                    // then told that the guides were fixed.
                    await AsyncAwaitHelper.StartHourGlassIndeterminateAsyncAwaitAndStopOnExit(TextLogic.Text(TextIDs.eFreeformDesignerStackedGuidesIntersectionLogic),
                        () => proc.ResolveIntersectionsOfStackedGuides(AsyncAwaitHelper.WatchDog));

                    Notify(INotificationOverViewerViewModelBar.NotificationOverViewerSeverity.Info, "FixedStackedGuides", TextLogic.Text(TextIDs.eIntersectingStackedGuidesFixed));
                }

                // The tooth part collision check runs only when the guides don't hit the designed
                // bottom. When they do, the method returns false without saving the parts.
                if (await Task.Run(() => proc.HasIntersectionWithDesignedBottom()))
                {
                    // This case ends the method: the user is notified and sent back to the jaw or
                    // space based design step.
                    Notify(INotificationOverViewerViewModelBar.NotificationOverViewerSeverity.Info, "StackedGuidesHitBottomNotification", TextLogic.Text(TextIDs.eIntersectingStackedGuidesDesignErrorOccured));
                    designSelectAJawOrSpacebased();
                    return false;
                }
                else
                {
                    // The colliding parts are collected on a background thread. A non-empty list
                    // only raises a notification and does not stop the saving.
                    if (await Task.Run(() =>
                    {
                        collidingToothParts = proc.CollidingToothPartsWithInvasiveParts();
                        return collidingToothParts.Count > 0;
                    }))
                    {
                        Notify(INotificationOverViewerViewModelBar.NotificationOverViewerSeverity.Info, "StackedGuidesToorhPartCollisionNotification", TextLogic.Text(TextIDs.eTeethCollisionWarning));
                    }
                }
            }

            try
            {
                /**** Adapt gingiva to allow insertion of possible thimble crown parts ****/

                var aw = AsyncAwaitHelper;

                // Runs on a background thread and yields the parts whose gingiva adaptation counts
                // as a modification. This list later decides which parts are saved and exported.
                var modifiedSavedParts = await Task.Run(() =>
                {
                    var p_modified = new List<ToothPart>();

                    using (new DentalGUIHelper.BackgroundHourGlassHolder())
                    {
                        foreach (var p in m_processor.GetAllPartsToModify(true))
                        {
                            // Cancellation stops the loop between parts, and the parts already
                            // added stay in the result.
                            if (aw.WatchDog.CancellationPending) break;

                            // Only gencontour and thimble prosthesis parts are adapted; every
                            // other part type passes through and is not added here.
                            if (p.PartType == ToothPartType.GencontourProsthesis || p.PartType == ToothPartType.ThimbleProsthesis)
                            {
                                // A backup is stored before adaptation so that the catch block has
                                // a state to undo to.
                                p.Backup_StoreData(true);

                                try
                                {
                                    // Cancellation during adaptation is turned into a
                                    // UserBreakException, which the catch block rethrows after any
                                    // undo.
                                    var res = FreeformVirtualWaxUpBaseProcessor.AdaptGingivaToAllowInsertionOfPossibleThimbleCrownParts(p, aw.WatchDog);
                                    if (aw.WatchDog.CancellationPending)
                                        throw new UserBreakException();

                                    // A part counts as modified when the adaptation did not report
                                    // Unsuccessful, or when Backup_FindBackupID returns a negative
                                    // value.
                                    if (res != RetVal.Unsuccessful || p.Backup_FindBackupID() < 0)
                                        p_modified.Add(p);

                                    // The done flag is written into the mesh data first, so the
                                    // second backup stores the adapted state together with the
                                    // flag.
                                    p.SetMeshData_Int("AdaptGingivaToAllowInsertionOfPossibleThimbleCrownPartsDone", 1);
                                    p.Backup_StoreData(true);
                                }
                                catch (Exception)
                                {
                                    // Undo runs when Backup_FindBackupID() is below zero, that is,
                                    // when the adaptation changed the part since its backup. The
                                    // exception is then rethrown, so cancellation reaches the
                                    // outer catch as a user break.
                                    if (p.Backup_FindBackupID() < 0)
                                        p.Backup_Undo();
                                    throw;
                                }
                            }
                        }
                    }

                    return p_modified;
                });

                /**** adapt prosthetic bases against the merged bridges ****/

                var TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors = GetJaw().Teeth
                    .Where(t => t[ToothPartType.TotalProsthesisToothPocketConsiderConnectors] != null
                             && ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(Processor.GetPartToModify(t).PartType)
                             && modifiedSavedParts.Contains(Processor.GetPartToModify(t)))
                    .ToList();

                // Only prosthetic bases that are not smart are adapted against the merged bridges.
                var prostheticbases = m_processor.GetAllPartsToModify(true).OfType<ProstheticBase>().Where(p => !p.IsSmart).Cast<ToothPart>().ToList();

                await Task.Run(() =>
                {
                    // Bases are adapted one by one when there is at most one base or the
                    // application setting turns off the parallel path. Otherwise RunOnObjects
                    // handles them. The last argument is 1 on the sequential path and the base
                    // count on the parallel path; for example, with three bases and the setting
                    // on, each call receives 3.
                    if (prostheticbases.Count <= 1 || !DentalData.Config.ApplicationSettings.TotalProsthesisToothPocketConsiderConnectorsAlsoAfterMergingInParallel)
                    {
                        foreach (var b in prostheticbases)
                        {
                            // Cancellation is checked before and after each base, so a cancel
                            // raised during one adaptation stops the loop before the next base
                            // starts.
                            if (AsyncAwaitHelper.WatchDog.CancellationPending)
                                break;

                            AdaptProstheticBaseProcessor.AdaptProstheticBaseAgainAgainstMergedBridges(TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors, b, modifiedSavedParts, AsyncAwaitHelper.WatchDog, m_processor.ProcessorException, 1);

                            if (AsyncAwaitHelper.WatchDog.CancellationPending)
                                break;
                        }
                    }
                    else
                    {
                        IProcessor.RunOnObjects<ToothPart>(prostheticbases, o =>
                            AdaptProstheticBaseProcessor.AdaptProstheticBaseAgainAgainstMergedBridges(TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors, o as ToothPart, modifiedSavedParts, AsyncAwaitHelper.WatchDog, m_processor.ProcessorException, prostheticbases.Count));
                    }

                    // Bases that still need a freeform finalization update, and parts that the
                    // backups show as new or changed since processing, are added to the modified
                    // list without duplicates.
                    foreach (var b in prostheticbases)
                    {
                        if (m_processor.DoesPartRequireFreeformFinalizationUpdate(b) && !modifiedSavedParts.Contains(b))
                            modifiedSavedParts.Add(b);
                    }

                    foreach (var changed in m_processor.BackupFindNewOrChangedPartsSinceProcessor(prostheticbases))
                    {
                        if (!modifiedSavedParts.Contains(changed))
                            modifiedSavedParts.Add(changed);
                    }
                });

                { /**** save in to files ****/

                    // The parts to save are the modified ones plus any part for which
                    // ReferenceEqualsPartToModifyFirstOfTooth returns true, even when that part
                    // was not modified.
                    var partsToSave = m_processor.GetAllPartsToModify(true)
                        .Where(tp => modifiedSavedParts.Contains(tp) || m_processor.ReferenceEqualsPartToModifyFirstOfTooth(tp))
                        .ToList();

                    foreach (var p in partsToSave)
                    {
                        if (AsyncAwaitHelper.WatchDog.CancellationPending)
                            throw new UserBreakException();

                        // Parts are saved one at a time, and each save is awaited on a background
                        // thread before the next cancellation check.
                        await Task.Run(() => p.SaveToFileForProduction(p.SaveFileName, AsyncAwaitHelper.WatchDog));
                    }

                    if (AsyncAwaitHelper.WatchDog.CancellationPending)
                        throw new UserBreakException();

                    // The finishing work runs under the process-finish hourglass, and the method
                    // waits for it before storing tooth models.
                    await AsyncAwaitHelper.StartHourGlassIndeterminateAsyncAwait(TextLogic.Text(TextIDs.eProcessFinish), async() =>
                    {
                        List<ToothPart> additionalParts = new List<ToothPart>();

                        if (m_processor is SurgicalGuideFreeformScanbasedProcessor sgfsbp && !m_processor.SimulationOnly)
                        {
                            // For a scan based surgical guide processor, smart
                            // aesthetic-adjustment parts that are not ignored and have a source
                            // tissue get their surface recalculated. They then become the
                            // additional parts that are saved and exported.
                            var modifiedSmartParts = GetJaw().Teeth.SelectMany(t => t.Parts.Where(t => t?.PartType == ToothPartType.ProistheticForAestheticAdjustment)
                                                                                  .Cast<SmartProstheticBase>()
                                                                                  .Where(t => t.asIgnored != SmartProstheticBase.IgnoredReason.Ignored
                                                                                              && t.GetSourceTissue(t.Owner, m_processor.ProcessorException) != null)).Distinct();

                            foreach (var part in modifiedSmartParts)
                                sgfsbp.RecalculateSurface(part, AsyncAwaitHelper.WatchDog);

                            additionalParts = modifiedSmartParts.OfType<ToothPart>().ToList();
                        }
                        if (!m_processor.SimulationOnly)
                        {
                            // The data caches of all parts to modify are reset before the
                            // additional parts are saved and the construction info is exported.
                            foreach (var p in m_processor.GetAllPartsToModify(true))
                                p.DataCacheOrPrepare(reset: true);

                            foreach (var p in additionalParts)
                            {
                                await Task.Run(() => p.SaveToFileForProduction(p.SaveFileName, AsyncAwaitHelper.WatchDog));
                            }

                            //Export the construction info
                            var result = await Task.Run(() => DentalData.ConstructionInfoFileWriter.ExportConstructionInfoFiles(GetJaw(),
                                m_processor.GetModifiedParts(),
                                modifiedSavedParts.Union(additionalParts).ToList(),
                                Title,
                                AsyncAwaitHelper.WatchDog));
                            // Each entry returned by the export is formatted into a summary text
                            // and added to WriterTexts.
                            result.ForEach(t => WriterTexts.Add(TextLogic.FormatText(TextIDs.eExportedSummaryInJsonText, t)));
                        }
                    });

                    /**** store the tooth models in the project directory ****/

                    var myWin = Window.GetWindow(this);
                    var cancel = false;

                    // Tooth models of all parts to modify are stored in the project directory.
                    // SmileDesignFreeformAcceptAskUserToOverwrite and the window hosting this
                    // control are passed to the call.
                    await Task.Run(() => ScanInfoWriter.SaveToothModelsAutomaticallyToProjectDirIfPossible(GetJaw(), m_processor.GetAllPartsToModify(true), true, null, null, SmileDesignFreeformAcceptAskUserToOverwrite, null, myWin, ref cancel));

                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception other than a user break is recorded on the watchdog and reported
                // as false. A user break, or any exception while AsyncAwaitHelper is null, is
                // rethrown to the caller.
                if ((e is DentalBaseDotNet.UserBreakException) == false && AsyncAwaitHelper != null)
                {
                    AsyncAwaitHelper.WatchDog.SetException(e);
                    return false;
                }
                else
                    throw;
            }
        }
    }
}
