/*
 * Handles the material-block library view's events (mark as current, destroy, revert history,
 * load) and creates and shows the nesting queue and its view. Each library handler takes a ref
 * cancel flag. It returns at once when the flag is already set, and it sets the flag to veto the
 * action. The flag is also set whenever CheckMaterialBlockChangeAllowed refuses or the user
 * declines a question. Loading a block sorts the current reconstructions into ones to delete and
 * ones to keep, and may ask the user which to do. It then imports the block file, restores the
 * machine selection and written status, and places the kept reconstructions on the new block. The
 * queue is built lazily, reusing NestingProcessor.g_NestingQueue when that exists, and its view is
 * built once and then placed into nestingQueueContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using DentalNesting;
using DentalBaseDotNet;
using DentalGUIHelper;
using DentalProcessors;
using DentalConfig;
using System.Windows.Media.Animation;
using DentalData;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using DentalProcessorControls.NestingControls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WPFToothSelectionControlv2;
using GalaSoft.MvvmLight.Messaging;

using GalaSoft.MvvmLight.CommandWpf;
using System.Xml.Serialization;
using MaterialDesignThemes.Wpf;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs twice per mark-as-current, with isEventBeforeAction true before the action and
        /// false after it. Before the action, an entry that matches the loaded block always cancels
        /// the mark. When writing is allowed and the paths match, it strips the written parts from
        /// the block instead. After the action, queue entries for the entry are removed, and a
        /// matching loaded block is rebuilt from the entry's file.
        /// </summary>
        private void _NestingMaterialBlockLibraryView_OnMarkAsCurrent(MaterialBlockLibraryEntry e, bool isEventBeforeAction, ref bool cancel)
        {
            // A handler earlier in the chain already vetoed, so nothing is done.
            if (cancel) return;
            if (e == null) return;

            if (isEventBeforeAction == true)
            {
                // The match uses only ID and descriptor. An entry with the same ID but another
                // path still cancels the mark, then falls through to the path check below and only
                // shows the message.
                if (Nesting != null && Nesting.MaterialBlock != null
                    && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID
                    && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor)
                {
                    cancel = true;
                    // If writing the nesting is not allowed, the user is only told that the mark
                    // is not possible, and the block is left unchanged.
                    if (CheckWriteNestingAllowed(false) == false)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["Nesting.SetCurrentNotPossibleWithCurrentLoadedBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OK);
                        cancel = true;
                    }
                    else {
                        if (DentalNesting.Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, e.FullPath))
                        {
                            using (var hg = new DentalBaseDotNet.HourGlassHolder())
                            {
                                // The first choice is the stabilizers and preform-type fixed
                                // reconstructions that are already in the CNC file.
                                var recoToRemove = Nesting.Reconstructions.Where(rec => ((rec is Stabilizer || 
                                    (rec is FixedReconstructions && ((FixedReconstructions)rec).BlockFlavor == FixedReconstructions.BlockType.Preform))
                                    && rec.IsInCNCFile == true)).ToList();

                                // As a fallback, takes every reconstruction that belonged to the
                                // last written nesting file.
                                if (recoToRemove.Count == 0)
                                {
                                    recoToRemove = Nesting.Reconstructions.Where(rec => rec != null && rec.IsPartOfLastWrittenNestingFile).ToList();
                                }

                                // Neither selection found anything to strip, so the mark cannot be
                                // done and the user is told so.
                                if (recoToRemove.Count == 0)
                                {
                                    SolverenMessageBox.Show(ConfigBase.Translation["Nesting.SetCurrentNotPossibleWithCurrentLoadedBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OK);
                                }
                                else {
                                    // Removes the whole list in one call; the second argument is
                                    // true.
                                    Nesting.RemoveReconstructionFromBlockUnrevertable(recoToRemove, true);
                                }
                            }
                        }   
                        else
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["Nesting.SetCurrentNotPossibleWithCurrentLoadedBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OK);
                        }

                    }
                }
            }
            else
            {
                // Queue entries that refer to this library entry are removed first. The nullable
                // result is not checked here, unlike in the destroy handler.
                RemoveQueueEntries(e, true, true, null).GetValueOrDefault(true);

                if (Nesting != null && Nesting.MaterialBlock != null
                   && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID
                   && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor)
                {
                    // The argument true lets the check ask the user; a refusal is reported back
                    // through cancel.
                    if (CheckMaterialBlockChangeAllowed(true) == false)
                    {
                        cancel = true;
                        return;
                    }

                    // The same match is tested again after CheckMaterialBlockChangeAllowed, so a
                    // block that is no longer loaded is not rebuilt.
                    if (Nesting != null && Nesting.MaterialBlock != null
                    && Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID
                    && Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor)
                    {
                        // Removes the old block before a new MaterialBlock is built from the
                        // entry's file and set on the nesting.
                        Nesting.RemoveMaterialBlock();
                        try
                        {
                            Nesting.SetMaterialBlock(new MaterialBlock(Nesting, e.FullPath, true, false, null), true, null);
                        }
                        catch (Exception) { }
                    }

                }
            }
        }

        /// <summary>
        /// Destroys a library entry. The veto is raised when a block change is not allowed, when
        /// the user declines destroying the loaded block, or when the queue cleanup returns false.
        /// The loaded block is removed only as the last step, after the queue cleanup has
        /// succeeded.
        /// </summary>
        private void _NestingMaterialBlockLibraryView_OnDestroyButton(MaterialBlockLibraryEntry e, bool isDeleteAll, ref bool cancel)
        {
            if (cancel) return;

            if (CheckMaterialBlockChangeAllowed(true) == false)
            {
                cancel = true;
                return;
            }

            bool removeMaterialBlock = false;


            // Unlike in mark-as-current, the path must also match before the entry counts as the
            // loaded block.
            if (Nesting != null && Nesting.MaterialBlock != null &&
                Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID &&
                Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor &&
                DentalNesting.Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, e.FullPath))
            {
                var dr = SolverenMessageBox.Show(ConfigBase.Translation["Nesting.MaterialBlockDestroyInUse"], ConfigBase.Translation["Nesting"] + " " + e.DisplayBlockNameShort + " " + e.MaterialBlockID,
                    MessageBoxButton.OKCancel);

                // Cancelling here aborts before any queue entry is touched.
                if (dr == MessageBoxResult.Cancel)
                {
                    cancel = true;
                    return;
                }

                removeMaterialBlock = true;
            }

            // GetValueOrDefault(true) treats a null result as success, so only an explicit false
            // aborts the destroy.
            if (RemoveQueueEntries(e, true, false, null).GetValueOrDefault(true) == false)
            {
                cancel = true;
                return;
            }

            // Removal comes after the queue cleanup, so a failed cleanup leaves the loaded block
            // in place.
            if (removeMaterialBlock == true)
            {
                Nesting.RemoveMaterialBlock();
            }


        }

        /// <summary>
        /// When the flag is false, it only asks the user to confirm the rollback and cancels on
        /// Cancel. When the flag is true and the reverted entry is the loaded block, it reloads the
        /// latest library entry with that ID without any questions. If the library has no such
        /// entry, it removes the block instead.
        /// </summary>
        private void _NestingMaterialBlockLibraryView_OnRevertHistory(MaterialBlockLibraryEntry e, ref bool cancel, bool is_before_revert_otherwise_after)
        {
            if (cancel) return;
            // While _OnRevertHistoryBlockLoading is positive, the event is ignored entirely,
            // including the permission check and the question.
            if (_OnRevertHistoryBlockLoading > 0) return;


            if (CheckMaterialBlockChangeAllowed(true) == false)
            {
                cancel = true;
                return;
            }

            if (is_before_revert_otherwise_after == false)
            {
                var dr = SolverenMessageBox.Show(ConfigBase.Translation["Nesting.MaterialBlockRevertToPreviousStateQuestion"],
                    e.DisplayBlockNameShort + " " + e.MaterialBlockID + ": " +
                    ConfigBase.Translation["Nesting.RollBack"],
                    MessageBoxButton.OKCancel);

                if (dr == MessageBoxResult.Cancel)
                {
                    cancel = true;
                }
                return;
            }

            if (Nesting != null && Nesting.MaterialBlock != null &&
            Nesting.MaterialBlock.MaterialBlockID == e.MaterialBlockID &&
            Nesting.MaterialBlock.MaterialDescriptor == e.MaterialDescriptor &&
            DentalNesting.Nesting.ArePathsEqual(Nesting.MaterialBlock.FileName, e.FullPath)
            && this.MaterialBlockLibrary != null)
            {
                // Looks up the newest library entry that still has this MaterialBlockID after the
                // revert.
                var mbLibEntry = MaterialBlockLibrary.GetLatestBlockByMaterialBlockID(e.MaterialBlockID);
                if (mbLibEntry != null)
                {
                    bool cancel2 = false;
                    // askUserIfNecesary is false, so the reload asks no questions. cancel2 is
                    // local, so a refused reload does not veto the revert.
                    _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(mbLibEntry, null, ref cancel2, false);
                }
                else
                {
                    Nesting.RemoveMaterialBlock();
                }
            }
        }

        /// <summary>
        /// Does a full load that may prompt the user, then refreshes collision markers if a block
        /// ended up loaded.
        /// </summary>
        private void _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(DentalNesting.MaterialBlockLibraryEntry e, MachineDescriptor userSelectedMachineDescriptor, ref bool cancel)
        {
            _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(e, userSelectedMachineDescriptor, ref cancel, true);

            if (Nesting != null && Nesting.MaterialBlock != null) Nesting.VisualizeCollisionMarkers();
        }

        /// <summary>
        /// Core load routine; askUserIfNecesary controls every question it asks. It sorts the
        /// reconstructions into recoDelete and nonGraphicalRecos and asks whether to keep or
        /// discard. It then imports the block file under an update lock and restores the machine
        /// selection and written status. Finally it re-places the kept reconstructions and
        /// refreshes the GUI. If the import returns no block, the nesting is cleared instead.
        /// </summary>
        private void _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(DentalNesting.MaterialBlockLibraryEntry e, MachineDescriptor userSelectedMachineDescriptor, ref bool cancel, bool askUserIfNecesary)
        {
            if (e == null) return;

            // The flag is cleared before loading. If it is set again by the time the machine
            // selection is restored below, that restore is skipped.
            _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEventMachineChangedEventHappened = false;

            if (CheckMaterialBlockChangeAllowed(askUserIfNecesary) == false)
            {
                cancel = true;
                return;
            }

            if (Nesting == null)
            {
                cancel = true;
                return;
            }

            // Captured once, so every decision below uses the written status from before this
            // load.
            bool nestingWasAlreadyWritten = Nesting.NestingWasWritten;

            bool askUserKeep = false;

            // Supports that connect to the current block itself would be lost by the swap, so that
            // alone is reason to ask.
            if (askUserIfNecesary && Nesting.MaterialBlock != null && (nestingWasAlreadyWritten == false))
            {
                foreach (var sp in Nesting.Supports)
                {
                    if (sp.FromReconstruction is MaterialBlock || sp.ToReconstruction is MaterialBlock)
                    {
                        askUserKeep = true;
                        break;
                    }
                }
            }

            // nonGraphicalRecos collects reconstructions that may be kept and placed again on the
            // new block. recoDelete collects those that are removed and also handed to the
            // importer.
            List<Reconstruction> nonGraphicalRecos = new List<Reconstruction>();
            {
                List<Reconstruction> recoDelete = new List<Reconstruction>();
                {
                    foreach (var o in Nesting.Reconstructions)
                    {
                        // Reconstructions without triangles go into neither list, so they are
                        // neither deleted nor placed again here.
                        if (o.TriangleCount == 0) continue;

                        // A reconstruction is deleted if it is fixed, a stabilizer, a collider or
                        // already in the CNC file. With a block loaded, it is also deleted when
                        // the nesting was written or when its ID in the written file is positive.
                        // That ID comes from SubObject_NID, falling back to the field. Example: a
                        // plain reconstruction with no NID and a field value of 0, on an unwritten
                        // nesting, is kept.
                        if ((o is FixedReconstructions) || (o is Stabilizer) || (o is ColliderReconstruction) || 
                            (o.IsInCNCFile == true) || ((Nesting.MaterialBlock != null) && ((nestingWasAlreadyWritten == true) 
                            || ((o.GetMeshData_Int("SubObject_NID") ?? o._UpdateMetaDataBeforeWriting_CurrentReconstructionIDInWrittenFile) > 0))))
                        {
                            recoDelete.Add(o);
                        }
                        else
                        {
                            nonGraphicalRecos.Add(o);
                            // Any reconstruction that can be kept makes the question necessary,
                            // but only when prompting is allowed.
                            if (askUserIfNecesary && nonGraphicalRecos.Count > 0) askUserKeep = true;
                        }
                    }

                    // With no block loaded, there is nothing to replace, so no question is asked.
                    if ((askUserKeep == true) && (Nesting.MaterialBlock != null))
                    {
                        // Only supports tie to the block, so a plain OK/Cancel is enough.
                        if (nonGraphicalRecos.Count == 0)
                        {
                            var dr = SolverenMessageBox.Show(ConfigBase.Translation["Nesting.ReallyChangeMaterialBlock"], ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel);
                            if (dr == MessageBoxResult.Cancel) { cancel = true; return; }
                        }
                        else
                        {
                            // Returns the chosen index: 0 keeps the constructions, 1 discards
                            // them, 2 cancels. A negative value is treated like cancel.
                            int r = MultiMessageBox.Show("Nesting.ReallyChangeMaterialBlock", new string[]{
                            "Nesting.ReallyChangeMaterialBlock.YesAndKeepCurrentConstructions",
                            "Nesting.ReallyChangeMaterialBlock.YesAndDiscardCurrentConstructions",
                            "Cancel" });

                            if (r < 0 || r == 2) { cancel = true; return; }
                            else if (r == 1)
                            {
                                // Discarding on an unwritten nesting first writes it. If writing
                                // is not allowed or WriteNesting returns null, the whole load is
                                // cancelled, so discarded constructions are only dropped after a
                                // successful write.
                                if (nestingWasAlreadyWritten == false)
                                {
                                    if (CheckWriteNestingAllowed(false))
                                    {
                                        if (WriteNesting(false, false) == null) { cancel = true; return; }
                                    }
                                    else { cancel = true; return; }
                                }

                                // The discarded constructions move to the delete list, so nothing
                                // is left to place again.
                                recoDelete.AddRange(nonGraphicalRecos);
                                nonGraphicalRecos.Clear();
                            }
                        }
                    }

                    try
                    {
                        // Set inside try and cleared in finally, so the flag drops even when
                        // loading throws.
                        IsMaterialLibraryLoading = true;

                        bool inPreformMillMode_BlockLoaded = false;

                        // With a block loaded in preform placement and premill abutment mode, the
                        // nesting is cleared up front. Both lists are emptied, so the importer
                        // gets an empty delete list.
                        if (Nesting.MaterialBlock != null && Nesting.PreformPlacementUsed && Nesting.InPremillAbutmentMode)
                        {
                            inPreformMillMode_BlockLoaded = true;
                            recoDelete.Clear();
                            nonGraphicalRecos.Clear();
                            Nesting.Clear(true);
                        }

                        // The import runs under this lock. On success it is released with
                        // DisposeWithoutTriggeringUpdate and the visuals are refreshed once under
                        // UpdateRendereEffectsHolder. When no block is loaded, it is disposed
                        // normally.
                        using (var materialBlockLock = new DentalNesting.Nesting.LoadingMaterialBlockUpdateVisualsLock(Nesting))
                        {
                            using (var hourGlass = new DentalBaseDotNet.HourGlassHolder())
                            {
                                // Remembers the machine selected before the import, to tell later
                                // whether the selection changed during the load.
                                MachineDescriptor preferredMachine = cncMachineSelector != null ? cncMachineSelector.SelectedMachine : null;

                                MaterialBlock tempMB = null;
                                // Reads the reconstructions from the entry's file and returns the
                                // loaded block through tempMB. A null tempMB means no block was
                                // loaded and leads to the else branch.
                                var recos = FixedReconstructions.ImportReconstructionsFromMaterialBlockFile(
                                    Nesting, false, e.FullPath, out tempMB,
                                    false, false, true, null, userSelectedMachineDescriptor, null, recoDelete);

                                if (recos != null && recos.Count > 0 && buttonArrangeObjects != null && PreformMode_ArrangeDisabled == false)
                                {
                                    buttonArrangeObjects.IsChecked = true;
                                }

                                // In preform placement, when the nesting was not cleared above,
                                // kept reconstructions that the import did not return are deleted
                                // as well.
                                if (inPreformMillMode_BlockLoaded == false && Nesting.MaterialBlock != null && Nesting.PreformPlacementUsed) 
                                {
                                    recoDelete.AddRange(nonGraphicalRecos.Where(o => recos.Contains(o) == false));
                                }

                                SetDefaultView();

                                if (tempMB != null)
                                {
                                    // The delete list is applied only once a block has actually
                                    // been loaded.
                                    foreach (var fr in recoDelete) Nesting.RemoveReconstruction(fr);

                                    tempMB.ZoomToObject();
                                    tempMB.Scene.EnforceDrawNow();


                                    // The written status of the block file is reactivated at the
                                    // end unless the machine falls back to a default or the scene
                                    // machine differs from the nesting's machine.
                                    bool repairMachineWriteToken = true;

                                    var currentMachine = cncMachineSelector != null ? cncMachineSelector.SelectedMachine : null;
                                    var sceneMachine = tempMB.MachineDescriptorOnWrite;
                                    // The machine is set from the file only if the selector still
                                    // shows the machine from before the import and no
                                    // machine-change event came in. The order is: the user's
                                    // choice first, then the machine stored on write. If only a
                                    // stored name exists, the user is warned and a default machine
                                    // is used.
                                    if (ReferenceEquals(currentMachine, preferredMachine) && _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEventMachineChangedEventHappened == false)
                                    {
                                        if (userSelectedMachineDescriptor != null)
                                        {
                                            cncMachineSelector.SelectedMachine = userSelectedMachineDescriptor;
                                        }
                                        else if (tempMB.MachineDescriptorOnWrite != null)
                                        {
                                            cncMachineSelector.SelectedMachine = tempMB.MachineDescriptorOnWrite;
                                        }
                                        else if (string.IsNullOrEmpty(tempMB.MachineLongDescriptorNameOnWrite) == false)
                                        {
                                            SolverenMessageBox.Show(ConfigBase.Translation["Nesting.MachineFromSceneFileDoesNotExist"] + (string.IsNullOrEmpty(tempMB.MachineLongDescriptorNameOnWrite) ? "" : Environment.NewLine + "MachineSceneName=" + tempMB.MachineLongDescriptorNameOnWrite));
                                            MachineDescriptor machine = null;
                                            // Tries FindDefaultMachine with the flag pairs
                                            // (true,true), (true,false), (false,true) and
                                            // (false,false), stopping at the first non-null
                                            // result.
                                            if (machine == null) machine = RunCNCProcess.FindDefaultMachine(true, true);
                                            if (machine == null) machine = RunCNCProcess.FindDefaultMachine(true, false);
                                            if (machine == null) machine = RunCNCProcess.FindDefaultMachine(false, true);
                                            if (machine == null) machine = RunCNCProcess.FindDefaultMachine(false, false);
                                            cncMachineSelector.SelectedMachine = machine;

                                            // A fallback machine is not the one the file was
                                            // written for, so the written status is not
                                            // reactivated.
                                            repairMachineWriteToken = false;
                                        }
                                    }

                                    AutoShowMachineSelectorIfNecessary();

                                    currentMachine = cncMachineSelector != null ? cncMachineSelector.SelectedMachine : null;
                                    // Reports an automatic machine switch when the final selection
                                    // differs from the one before the import and the warnings
                                    // setting is on.
                                    if (ReferenceEquals(currentMachine, preferredMachine) == false && DentalData.Config.ApplicationSettings.NestingShowMachineSelectorChangeWarnings)
                                    {
                                        if (currentMachine != null) SolverenNotification.Show(ConfigBase.Translation.StringFormat("Nesting.CurrentMachineWasSwitchedAutomatically", new object[] { currentMachine.MachineNameForDisplay }), "Nesting", MessageBoxImage.Asterisk, true);
                                        else SolverenNotification.Show(ConfigBase.Translation["Nesting.CurrentMachineWasSwitchedAutomaticallyToNone"], "Nesting", MessageBoxImage.Warning, true);
                                    }

                                    Nesting.RefreshIsInCNCFileFlags();
                                    foreach (var ds in Nesting.AllObjects) ds.ProcessMeshChangedEvents(true);

                                    // The machine stored in the scene differs from the nesting's
                                    // current machine, so the written status is not reactivated.
                                    if ((sceneMachine != null) && (Nesting.CurrentMachineDescriptor != null) && (!ReferenceEquals(sceneMachine, Nesting.CurrentMachineDescriptor)))
                                    {
                                        repairMachineWriteToken = false;
                                    }

                                    if (repairMachineWriteToken) Nesting.NestingForceActivateWrittenStatus(tempMB.FileName);

                                    materialBlockLock.DisposeWithoutTriggeringUpdate();
                                    using (var updateRenderEffects = new DentalNesting.Nesting.UpdateRendereEffectsHolder(Nesting))
                                    {
                                        resetAxisMovementRestrictionsToDefault();
                                        Nesting.UpdateDistanceMarkerState(false);

                                        Nesting.UpdateVisualizers();

                                        UpdateGUIFromNesting();
                                        // Drops kept reconstructions that are no longer in the
                                        // nesting after the import and removals, so only present
                                        // ones are placed again.
                                        for (int i = nonGraphicalRecos.Count - 1; i >= 0; i--)
                                        {
                                            if (Nesting.Reconstructions.Contains(nonGraphicalRecos[i]) == false) nonGraphicalRecos.RemoveAt(i);
                                        }

                                        if (Nesting.PreformPlacementUsed)
                                        {
                                            Nesting.ReloadCollisionObjects(false);
                                            if (checkBoxShowColliders.IsEnabled) checkBoxShowColliders.IsChecked = true;
                                            if (checkBoxShowMachineParts.IsEnabled) checkBoxShowMachineParts.IsChecked = true;
                                        }

                                        // Places the kept reconstructions on the new block and, if
                                        // the setting asks for it, creates supports for each
                                        // movable, connectable one that needs them. If only the
                                        // written flag remains set afterwards, the written status
                                        // is invalidated.
                                        if (nonGraphicalRecos.Count > 0)
                                        {
                                            using (var hourGlass2 = new DentalBaseDotNet.HourGlassHolder())
                                            {
                                                Nesting.PlaceReconstructions(nonGraphicalRecos);

                                                if (DentalData.Config.ApplicationSettings.NestingAlwaysCreateSupportsOnAddToNesting == true)
                                                {
                                                    foreach (var r in nonGraphicalRecos)
                                                    {
                                                        if (!r.IsPositionFixed && r.IsConnectable && r.CreateSupportsRequired)
                                                        {
                                                            Nesting.CreateSupports(r, true, null);
                                                        }
                                                    }
                                                }
                                            }

                                            if ((Nesting.NestingWasWrittenFlagOnly == true) && (Nesting.NestingWasWritten == false))
                                            {
                                                Nesting.NestingInvalidateWrittenStatus(false);
                                            }
                                        }
                                        else if (repairMachineWriteToken)
                                        {
                                            // With nothing placed again, the written status for
                                            // the loaded file is set once more after the visual
                                            // updates.
                                            Nesting.NestingForceActivateWrittenStatus(tempMB.FileName);
                                        }
                                        else if ((Nesting.NestingWasWrittenFlagOnly == true) && (Nesting.NestingWasWritten == false))
                                        {
                                            Nesting.NestingInvalidateWrittenStatus(false);
                                        }
                                    }
                                }
                                else
                                {
                                    // The import returned no block, so the lock is disposed
                                    // normally and the nesting is cleared. The axis check boxes
                                    // are then set for uniform Z placement.
                                    materialBlockLock.Dispose();
                                    Nesting.Clear(true);

                                    #region set forced axis the way we need it for suitable for preform mode using a uniform z placement
                                    if (checkBoxRestrictToZ != null)
                                    {
                                        if (checkBoxRestrictToZ.IsChecked != true) checkBoxRestrictToZ.IsChecked = true;
                                    }
                                    if (checkBoxKeep4AxisFixed != null)
                                    {
                                        if (checkBoxKeep4AxisFixed.IsChecked != Nesting.Limit4AxisMachineMovement)
                                        checkBoxKeep4AxisFixed.IsChecked = Nesting.Limit4AxisMachineMovement;
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                    catch (Exception xx)
                    {
                        // Any load error is shown together with the file path. The GUI update
                        // below still runs.
                        SolverenMessageBox.Show(ConfigBase.Translation["Nesting.ErrorLoadingFile"] + ":" + e.FullPath + ". " + xx.ToString());
                    }
                    finally
                    {
                        IsMaterialLibraryLoading = false;
                    }

                    // Runs whether the load succeeded, failed or cleared the nesting.
                    UpdateGUIFromNesting();

                    if (Nesting != null)
                    {
                        if (Nesting.InPremillAbutmentMode)
                        {
                            UpdateGUIByPreformNestingMode(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Status callback given to the queue. It waits for the library's asynchronous load so the
        /// status is based on the full library, and returns None with null when there is no entry
        /// or no library.
        /// </summary>
        private KeyValuePair<NestingQueueEntryStatus, object> _OnNestingQueueEntryStatusQueryHandler(NestingQueueEntry ne)
        {
            if (ne == null || _MaterialBlockLibrary == null) return new KeyValuePair<NestingQueueEntryStatus, object>(NestingQueueEntryStatus.None, null);
            _MaterialBlockLibrary.WaitLoadingAsyncToFinishIfRunning();
            return MaterialBlockLibrary.NestingQueueEntryStatusQuery(ne);
        }

        /// <summary>
        /// Builds the queue lazily. When the queue is disabled, the show buttons are disabled on
        /// every call. _InitNestingQueueCalled stops a second build attempt even if _NestingQueue
        /// stayed null.
        /// </summary>
        private void InitNestingQueue()
        {
            if (_NestingQueue != null) return;

            if (!UseNestingQueue)
            {
                if (buttonShowNestingQueue != null) buttonShowNestingQueue.IsEnabled = false;
                if (buttonShowNestingQueue2 != null) buttonShowNestingQueue2.IsEnabled = false;
                return;
            }

            if (_InitNestingQueueCalled) return;
            _InitNestingQueueCalled = true;

            using (var hourGlass = new DentalBaseDotNet.HourGlassHolder())
            using (var bm1 = new BenchmarkToken("InitNestingQueue"))
            {
                // In stand-alone single-instance mode, the watch-file-system setting for that mode
                // forces the general queue file-system watching on.
                if (IsStandAloneNestingMode && DentalData.Config.ApplicationSettings.IsSingleInstanceModeActivated && DentalData.Config.ApplicationSettings.NestingQueueWatchFileSystemSingleInstanceMode)
                {
                    DentalData.Config.ApplicationSettings.NestingQueueWatchFileSystem = true;
                }

                if (NestingProcessor.g_NestingQueue != null) //the app itself might call the init earlier than this, for better responsiveness
                {
                    // Waits for the shared queue's asynchronous load to finish, then binds its
                    // status handler and nesting to this control.
                    NestingProcessor.g_NestingQueue.WaitLoadingAsyncToFinishIfRunning();
                    _NestingQueue = NestingProcessor.g_NestingQueue;
                    _NestingQueue.OnNestingQueueEntryStatusQueryHandler = _OnNestingQueueEntryStatusQueryHandler;
                    _NestingQueue.Nesting = Nesting;
                }
                else
                {
                    // Builds a new queue over the configured queue directory, with the completion
                    // handler and the stand-alone mode flag.
                    _NestingQueue = new NestingQueue(DentalData.Config.ApplicationSettings.NestingQueueDir, _OnNestingQueueEntryStatusQueryHandler, false, Nesting, NestingQueue_RunWorkerCompleted, IsStandAloneNestingMode);
                }

                if (progressNestingQueue != null)
                {
                    // While the queue is still loading asynchronously, a progress indicator shows
                    // and both show buttons stay disabled.
                    if (_NestingQueue.IsLoadingAsync)
                    {
                        progressNestingQueue.Visibility = Visibility.Visible;
                        buttonShowNestingQueue.IsEnabled = false;
                        buttonShowNestingQueue2.IsEnabled = false;
                    }
                    else
                    {
                        progressNestingQueue.Visibility = Visibility.Collapsed;
                        buttonShowNestingQueue.IsEnabled = true;
                        buttonShowNestingQueue2.IsEnabled = true;
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when the queue is disabled. Otherwise it builds the queue on first access,
        /// which can still leave the result null.
        /// </summary>
        public NestingQueue NestingQueue
        {
            get
            {
                if (_NestingQueue != null)
                {
                    return _NestingQueue;
                }
                else
                {
                    if (UseNestingQueue == false) return null;
                    InitNestingQueue();
                    return _NestingQueue;
                }
            }
        }


        /// <summary>
        /// Does nothing until the queue exists. The view is built only once, its events are wired
        /// to this control's handlers, and its close button hides the queue.
        /// </summary>
        private void InitNestingQueueView()
        {
            if (_NestingQueue == null) return;

            if (_NestingQueueView == null)
            {
                using (var hourGlass = new DentalBaseDotNet.HourGlassHolder())
                using (var bm1 = new BenchmarkToken("InitNestingQueueView"))
                {
                    _NestingQueueView = new NestingQueueView(NestingQueue);
                    _NestingQueueView.CloseNestingButtonVisible = IsCloseNestingButtonVisible;
                    _NestingQueueView.NestingQueueDropEvent += _NestingQueueView_NestingQueueDropEvent;
                    _NestingQueueView.OnLoadUnloadButton += _NestingQueueView_OnLoadUnloadButton;
                    _NestingQueueView.OnLoadByAutoNestingQueue += _NestingQueueView_OnLoadByAutoNestingQueue;
                    _NestingQueueView.OnShowNestingForNesting += _NestingQueueView_OnShowNestingForNesting;
                    _NestingQueueView.OnProductionButton += _NestingQueueView_OnProductionButton;
                    _NestingQueueView.NestingQueueViewShowImportDialog += _NestingQueueView_NestingQueueViewShowImportDialog;
                    _NestingQueueView.OnCloseButton += (s, e) =>
                    {
                        HideNestingQueue();
                    };
                }
            }
        }

        /// <summary>
        /// Shows the queue view in nestingQueueContainer; it returns at once without a nesting or
        /// with the queue disabled.
        /// </summary>
        public void ShowNestingQueue()
        {
            if (Nesting == null)
            {
                return;
            }

            if (UseNestingQueue == false)
            {
                return;
            }

            AutoShowNestingQueuePending = -1;

            using (var hourGlass = new DentalBaseDotNet.HourGlassHolder())
            using (var bm1 = new BenchmarkToken("ShowNestingQueue"))
            {
                bool IsEntriesCount0 = (NestingQueue.IsLoadingAsync == false) && (NestingQueue.Entries.Count == 0);

                // An empty queue that has finished loading is reloaded from its path once before
                // it is shown.
                if (NestingQueue.Entries.Count == 0 && NestingQueue.IsLoadingAsync == false)
                {
                    NestingQueue.ReloadPath(false, null);
                    if (NestingQueue.Entries.Count == 0) IsEntriesCount0 = true;
                }

                // The show buttons are enabled only after the asynchronous load has finished.
                if (NestingQueue.IsLoadingAsync == false)
                {
                    if (buttonShowNestingQueue != null) buttonShowNestingQueue.IsEnabled = true;
                    if (buttonShowNestingQueue2 != null) buttonShowNestingQueue2.IsEnabled = true;
                }

                InitNestingQueueView();
                // Stand-alone mode permits the auto-queue mode but starts with it off. Otherwise
                // the mode is not permitted at all.
                if (IsStandAloneNestingMode)
                {
                    _NestingQueueView.NestingAutoQueueModeAllowed = false;
                    _NestingQueueView.NestingAutoQueueModeAllowedAtAll = true;
                }
                else
                {
                    _NestingQueueView.NestingAutoQueueModeAllowed = false;
                    _NestingQueueView.NestingAutoQueueModeAllowedAtAll = false;
                }

                // Visual refreshes are turned back on before the view is placed into the
                // container.
                _NestingQueueView.IgnoreVisualRefreshes = false;
                nestingQueueContainer.Content = _NestingQueueView;

                IsNestingQueueVisible = true;

                UpdateEnabledButtonStatus();
            }









        }
    }
}
