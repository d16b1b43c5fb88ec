/*
 * Re-attaches the freeform control to a processor, warps surgical guide parts away from invasive
 * collisions, and re-adapts prosthetic bases when a freeform step is finalized. OnBeforeTabSwitch
 * re-points both undo/redo controls at the processor's undo information. TryWarp may first ask
 * whether to adapt parts that intersect the clearance, then tags colliding parts and warps
 * repeatedly until no collisions remain or the operation is canceled. In one mode it can then roll
 * the warp back if the user declines the improved result. FinalizeFreeform collects the parts
 * changed since the processor ran, re-adapts each prosthetic base against changed merged bridges
 * or waxups, and reports failure by storing the exception on the processor rather than throwing
 * it.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for FreeformProcessorControl.xaml
    /// </summary>
    public partial class FreeformProcessorControl : IProcessorControl
    {
        public new async System.Threading.Tasks.Task OnBeforeTabSwitch(IProcessor processor)
        {
            // The reattach flag is raised before OnProcessorChanged and the Processor assignment
            // run.
            _isReattached = true;

            OnProcessorChanged(processor);

            Processor = processor;

            await PrepareControlActionAsync();

            // Both undo/redo controls are given the same m_UndoRedoControlInformation, read only
            // after PrepareControlActionAsync has finished.
            undoRedoControlAnatomic.UndoRedoControlInformation =

            m_processor.m_UndoRedoControlInformation;

            undoRedoControlFreeform.UndoRedoControlInformation =

            m_processor.m_UndoRedoControlInformation;
        }

        /// <summary>
        /// Returns false if the user declines adapting clearance intersections or if warping is
        /// canceled; otherwise it returns true.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> TryWarp()
        {
            HourGlassHolder hourGlassHolder = new HourGlassHolder("Warping...");

            SurgicalGuideFreeformProcessorBase proc = m_processor as SurgicalGuideFreeformProcessorBase;

            System.Func<bool> HasIntersectionsWithClearance = () => proc.HasIntersectionWithClearance();

            if (HasIntersectionsWithClearance())
            {
                // The "Warping..." holder is closed before the prompt. On Yes, an "Adapting..."
                // holder replaces it, so a single holder remains for the disposals further down.
                hourGlassHolder.Dispose();

                MessageBoxResult mbrHasIntersections = DentalProcessorsHelperMethods.ShowMBox
                    (StringHelper.SurgicalGuideProstheticsInBone + Environment.NewLine + Environment.NewLine + StringHelper.DoYouWantToAdaptSurgicalGuideProsthetics,
                    DentalConfig.ConfigData.ApplicationName,
                    MessageBoxButton.YesNo);

                // Any answer other than Yes leaves the method before any part is tagged or warped.
                if (mbrHasIntersections != MessageBoxResult.Yes)
                    return false;

                hourGlassHolder = new HourGlassHolder("Adapting...");
            }

            DoSurgicalGuide = false;

            // This first list only drives the tagging below. CollisionsExist later reassigns this
            // captured variable with fresh collision results.
            List<ToothPart> collidingToothParts = m_processor.InvasivePartsAffectingInvasiveArea;

            foreach (ToothPart collidingToothPart in collidingToothParts)
            {
                try
                {
                    // Only parts that lack the surgical guide property get it set to TrueValue. A
                    // failure on one part is swallowed so that the remaining parts are still
                    // tagged.
                    if (IProcessor.PartLacksProperty(collidingToothPart, DentalProcessors.Controller.m_SurgicalGuide))
                        collidingToothPart.SavePartProperty(DentalProcessors.Controller.m_SurgicalGuide, Controller.TrueValue);
                }
                catch
                { }
            }

            // Each pass warps all surgical guide data and replaces ChangedSavedProstheticParts
            // with that pass's parts, removing duplicates. For example, a pass returning A, B, A
            // leaves the list as A, B, and earlier passes' parts are dropped.
            System.Action WarpIt = () =>
            {
                System.Collections.Generic.List<DentalData.ToothPart> warpedAndSavedParts =
                                AsyncWarpSurgicalGuide.Warp(m_processor.m_allSurgicalGuidesData, true);

                ChangedSavedProstheticParts.Clear();

                foreach (DentalData.ToothPart warpedPart in warpedAndSavedParts)
                    if (!ChangedSavedProstheticParts.Contains(warpedPart))
                        ChangedSavedProstheticParts.Add(warpedPart);
            };

            // Re-queries collisions on every call, so the while loops below test the state left by
            // the latest warp.
            System.Func<bool> CollisionsExist = () =>
            {
                collidingToothParts = proc.CollidingToothPartsWithInvasiveParts();

                return collidingToothParts.Count > 0;
            };

            // In endless mode it warps with no backup and no prompt. Otherwise it warps only when
            // invasive parts exist, after backing up the original part properties.
            bool performIterativeWarping()
            {
                if (DentalProcessors.DentalProcessorConfig.EndlessIterativeWarping)
                {
                    while (CollisionsExist() && !AsyncAwaitHelper.IsCanceled)
                        WarpIt();

                    if (AsyncAwaitHelper.IsCanceled)
                        return false;
                }
                else
                {
                    // if we have more intolerant colliding teeth, make iterative warping
                    if (m_processor.InvasivePartsAffectingInvasiveArea.Count > 0)
                    {
                        // backup
                        m_processor.BackupOriginalOrNewSavedToothPartPropertiesAgainstChangesThroughProcessor
                            (BackupOrRestoreDirection.BackupOriginals);

                        // Example: with 3 invasive parts before warping and 1 after, the user is
                        // asked whether to keep the result. With 3 after, no prompt appears and
                        // the warped result stays without a restore.
                        int collidingCountBeforeWarping = m_processor.InvasivePartsAffectingInvasiveArea.Count;

                        while (CollisionsExist() && !AsyncAwaitHelper.IsCanceled)
                            WarpIt();

                        if (AsyncAwaitHelper.IsCanceled)
                            return false;

                        // if the results are better, ask the user if he/she wants to take them
                        if (m_processor.InvasivePartsAffectingInvasiveArea.Count < collidingCountBeforeWarping)
                        {
                            // Any dialog result other than Yes is collapsed to No, which restores
                            // the backup.
                            MessageBoxResult mbrResult =
                            (MessageBoxResult.Yes == DentalProcessorsHelperMethods.ShowMBox
                            (StringHelper.IterativeWarpingProducedBetterResultTakeIt, ConfigData.ApplicationName, MessageBoxButton.YesNo)) ?
                            MessageBoxResult.Yes : MessageBoxResult.No;

                            if (mbrResult == MessageBoxResult.No)
                                // restore backup
                                m_processor.BackupOriginalOrNewSavedToothPartPropertiesAgainstChangesThroughProcessor
                                    (BackupOrRestoreDirection.RestoreOriginals);
                            else
                            {
                                // When the user accepts a result that still has invasive parts,
                                // the first entry of TotalToothPartsChangedPerAction is flagged to
                                // show a warping warning.
                                if (m_processor.InvasivePartsAffectingInvasiveArea.Count > 0)
                                    m_processor.m_UndoRedoControlInformation.TotalToothPartsChangedPerAction.FirstOrDefault().ShowWarpingWarning = true;
                            }

                        }
                    }
                }

                // ChangedSavedProstheticParts holds only the last pass's parts, or its earlier
                // contents if no pass ran.
                UpdateStatusBarTextForTolerantInvasiveTeeth(warpedAndSavedParts: ChangedSavedProstheticParts,
                        onlyWarped: true);

                return true;
            }

            AsyncAwaitHelper.TimeStatisticsManager.StartOtherOperations();

            // On cancel, the holder is closed and the method returns before the decimation reset
            // and the wait flag below.
            if (!performIterativeWarping())
            {
                hourGlassHolder.Dispose();
                return false;
            }

            // These two steps run only after warping completed without cancellation.
            DentalData.MeshDecimationParams.Reset();
            MiscellaneousControl.WaitForCompletionOfAsyncAwaitThreads = true;

            hourGlassHolder.Dispose();
            return true;
        }

        /// <summary>
        /// Returns true unless an exception is caught. The parts list built here stays local and is
        /// not handed back to the caller.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> FinalizeFreeform(MergeFunctor mergeFunctor, RetVal? before = null)
        {
            bool result = true;

            // The prosthetic bases are collected before the try block, from every part in the view
            // manager whose type is ProstheticBase.
            var prostheticbases =
                m_processor.m_toothViewManager.AllToothParts.Where(tp => tp.PartType == ToothPartType.ProstheticBase).ToList();

            try
            {
                List<ToothPart> modifiedSavedParts = m_processor.BackupFindNewOrChangedPartsSinceProcessor(m_processor.GetAllPartsToModify(true));

                // modifiedSavedParts starts with the parts changed since the processor ran, so
                // this list holds the teeth whose merged bridge or waxup was changed; later
                // additions to modifiedSavedParts do not refill it.
                List<Tooth> TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors =
                    m_processor.CalibratedToothList.Where(t => t[ToothPartType.ModifiedBridge] != null &&
                                      ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(Processor.GetPartToModify(t).PartType) &&
                                      modifiedSavedParts.Contains(Processor.GetPartToModify(t))).ToList();

                {
                    // calculate total teeth pocket considering modified bridges to keep total pocket

                    void adaptTotalProsthesis()
                    {
                        // The bases are processed in parallel only when there is more than one
                        // base and the setting allows it, and the base count is passed along. The
                        // sequential path passes 1 and checks cancellation before and after each
                        // base, so the remaining bases are skipped once cancellation is requested.
                        if (prostheticbases.Count > 1 && ApplicationSettings.TotalProsthesisToothPocketConsiderConnectorsAlsoAfterMergingInParallel)
                            IProcessor.RunOnObjects(prostheticbases, (o) =>
                            {
                                ToothPart t = o as ToothPart;

                                AdaptProstheticBaseProcessor.AdaptProstheticBaseAgainAgainstMergedBridges(TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors, t,
                                modifiedSavedParts, AsyncAwaitHelper.WatchDog, m_processor.ProcessorException, prostheticbases.Count);
                            });
                        else
                            foreach (ToothPart prostheticBase in prostheticbases)
                            {
                                if (AsyncAwaitHelper.WatchDog.CancellationPending)
                                    break;

                                AdaptProstheticBaseProcessor.AdaptProstheticBaseAgainAgainstMergedBridges(TeethWithMergedPartsForTotalProsthesisToothPocketConsiderConnectors, prostheticBase,
                                modifiedSavedParts, AsyncAwaitHelper.WatchDog, m_processor.ProcessorException, 1);

                                if (AsyncAwaitHelper.WatchDog.CancellationPending)
                                    break;
                            }

                        // Bases that need a finalization update, or that changed since the
                        // processor backup, are appended. The Contains checks keep each part in
                        // the list only once.
                        foreach (ToothPart tp in prostheticbases)
                            if (m_processor.DoesPartRequireFreeformFinalizationUpdate(tp) && !modifiedSavedParts.Contains(tp))
                                modifiedSavedParts.Add(tp);

                        foreach (ToothPart changedPart in m_processor.BackupFindNewOrChangedPartsSinceProcessor(prostheticbases))
                            if (!modifiedSavedParts.Contains(changedPart))
                                modifiedSavedParts.Add(changedPart);
                    }

                    adaptTotalProsthesis();
                }

                // Only the catch block sets result to false, so this branch runs whenever
                // adaptation did not throw.
                if (result)
                {
                    // A snapshot is taken only when bases exist and none has been saved yet, so an
                    // existing snapshot is kept.
                    if (prostheticbases.Count > 0 && !m_processor.m_UndoRedoControlInformation.HasSnapshot)
                        m_processor.SaveSnapshot();

                    // Repeats the finalization check after the snapshot, again without adding
                    // duplicates.
                    foreach (ToothPart p in prostheticbases)
                        if (m_processor.DoesPartRequireFreeformFinalizationUpdate(p) &&
                            !modifiedSavedParts.Contains(p))
                            modifiedSavedParts.Add(p);
                }
            }
            catch (Exception ex)
            {
                result = false;
                // A ToothProcessorException is stored as it is. Any other exception is replaced by
                // a new ToothProcessorException that carries only its message.
                m_processor.ProcessorException = ex as ToothProcessorException ?? new ToothProcessorException(ex.Message);
            }

            return result;
        }
    }
}
