/*
 * Imports user-selected or dropped files into the nesting scene and the nesting queue, and handles
 * the scene's drag-and-drop, save, close and clear buttons.
 * importNestingFileNamesFromUserSelection is the central path. It snapshots the current
 * reconstructions and may discard a lone preform entry. It then diverts material-block library
 * files and scene files, and passes the remaining files through DataImport, the running CNC
 * controls, the queue and the nesting, placing, replacing, adding supports and zooming. A queue
 * lock and the _RefreshEntriesInCurrentNestingFromNestinQueueIgnore counter are held around the
 * loading steps, with the counter lowered again in finally blocks. scene_DragDrop turns the mouse
 * position into a point on the Z=0 plane and calls the import in nest-now mode, while the button
 * handlers gate saving and closing on product-code and save prompts.
 */
namespace DentalProcessorControls.NestingControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;

    public partial class NestingGUI : System.Windows.Controls.UserControl, System.IDisposable, INotifyPropertyChanged
    {
        #region NestingSceneFilesAndForcedAutomaticExecutions

        #region NestingQueue

        /// <summary>
        /// Loads the given files and returns the names that produced data, or null on empty input,
        /// a cancelled preform prompt, a library block file, a failed file check, an early CNC
        /// abort or an exception. The nullable mode works as follows: null enqueues and nests, true
        /// enqueues only (a loaded reconstruction is kept only when it replaces a nested one), and
        /// false nests without enqueuing. fnames is modified in place, because scene files are
        /// removed from it. The two out lists are filled only when the caller passes them.
        /// </summary>
        public System.Collections.Generic.List<string> importNestingFileNamesFromUserSelection(System.Collections.Generic.List<string> fnames,
            bool? add_to_queue_only_or_nest_now_only,
            System.Collections.Generic.List<DentalNesting.Reconstruction> out_LoadedReconstructionasIfNotNull,
            System.Collections.Generic.List<DentalNesting.NestingQueueEntry> out_LoadedQueueEntriesIfNotNull,
            DentalBaseDotNet.Vec3? mouseDropPosition)
        {
            // Empty input yields null rather than an empty list, so callers cannot tell it apart
            // from a cancelled import.
            if (fnames == null || fnames.Count == 0)
            {
                return null;
            }

            // The lock is disposed when the method leaves by any path, including every early
            // return inside it.
            using (NestingQueueView.NestingAutoQueueLock queueRefreshLock = new NestingQueueView.NestingAutoQueueLock(_NestingQueueView))
            {
                // Taken before anything changes the nesting, this snapshot records each existing
                // reconstruction with its GUID, queue file name and matrix. Newly enqueued data is
                // later matched against it to find the nested reconstruction it supersedes.
                var cacheOldRecoToQueueReferences = new List<System.Tuple<
                    DentalNesting.Reconstruction,
                    string /* NestingConstructionGUID */,
                    string /* NestingQueueFileNameFromMeshData */,
                    DentalBaseDotNet.Matrix4 /* NestingMatrix */>>();
                // Maps an old nested reconstruction to the newly loaded one that matched it. It is
                // read after the load loop to drop old entries whose replacement never made it
                // into the nesting.
                Dictionary<DentalNesting.Reconstruction, DentalNesting.Reconstruction> dictCacheOldToReplacedNewRecos = new Dictionary<DentalNesting.Reconstruction, DentalNesting.Reconstruction>();

                if (Nesting != null && Nesting.ReconstructionCount > 0)
                {
                    foreach (var nesting_rec in Nesting.Reconstructions)
                    {
                        cacheOldRecoToQueueReferences.Add(
                            new Tuple<
                                DentalNesting.Reconstruction,
                                string,
                                string,
                                DentalBaseDotNet.Matrix4>(
                                    nesting_rec,
                                    nesting_rec.NestingConstructionGUID,
                                    nesting_rec.NestingQueueFileNameFromMeshData,
                                    nesting_rec.NestingMatrix));
                    }
                }

                // True when the nesting holds exactly one reconstruction besides stabilizers and
                // collision objects, has a material block, and uses preform placement. In that
                // case the import must first discard that reconstruction and the block.
                bool nestingIsPreformModeButYesItIsEmpty
                    = Nesting != null
                        && Nesting.ReconstructionsCountWithoutStabilizerAndCollisionObjects == 1
                        && Nesting.MaterialBlock != null
                        && Nesting.PreformPlacementUsed;
                DentalNesting.Reconstruction recToRemoveFromNestingPreform = null;
                if (nestingIsPreformModeButYesItIsEmpty)
                {
                    recToRemoveFromNestingPreform = Nesting.Reconstructions[0];

                    var answer = DentalConfig.SolverenMessageBox.Show(
                        DentalConfig.ConfigBase.Translation["NestingPreformDiscardQuestion"],
                        DentalConfig.ConfigBase.Translation["Nesting"],
                        System.Windows.MessageBoxButton.OKCancel);

                    // Cancel returns null before any file is read or any queue entry is created.
                    if (System.Windows.MessageBoxResult.OK != answer)
                    {
                        return null;
                    }

                    // Removing the reconstruction also removes its stabilizer and collision
                    // objects, and the block goes next. Both are removed under a wait cursor.
                    using (DentalBaseDotNet.HourGlassHolder hourGlassHolder = new DentalBaseDotNet.HourGlassHolder())
                    {
                        Nesting.RemoveReconstructionAndItsStabilizerAndCollisionObjects(recToRemoveFromNestingPreform);
                        Nesting.RemoveMaterialBlock();
                    }
                }

                var loadedFileNames = new System.Collections.Generic.List<string>();

                // In queue-only mode a local list is created when the caller gave none, so the
                // queued entries can still be highlighted in the queue view later. The caller
                // never sees this list.
                if (add_to_queue_only_or_nest_now_only.GetValueOrDefault(false)
                    && out_LoadedQueueEntriesIfNotNull == null)
                {
                    out_LoadedQueueEntriesIfNotNull = new List<DentalNesting.NestingQueueEntry>();
                }

                using (DentalBaseDotNet.HourGlassHolder hourGlassHolder = new DentalBaseDotNet.HourGlassHolder())
                {
                    try
                    {
                        // Raised for the scene-file phase and lowered in the finally block below,
                        // even when a library block aborts the import.
                        _RefreshEntriesInCurrentNestingFromNestinQueueIgnore++;

                        // First pass: a file whose extension belongs to the material block library
                        // and that resolves to a known library entry is loaded as the block
                        // through the library view handler. The whole import then ends with null,
                        // and the other files are ignored.
                        for (int i = 0; i < fnames.Count; i++)
                        {
                            var fname = fnames[i];

                            var lowerFileExtension = System.IO.Path.GetExtension(fname).ToLowerInvariant();

                            if (!String.IsNullOrEmpty(lowerFileExtension)
                               && DentalNesting.MaterialBlockLibrary.SupportedFileExtensionsLowerCase.Contains(lowerFileExtension))
                            {
                                DentalNesting.MaterialBlockLibraryEntry materialBlockLibraryEntry = MaterialBlockLibrary.FindEntryByFullPath(System.IO.Path.GetFullPath(fname));
                                if (materialBlockLibraryEntry != null)
                                {
                                    bool isSelectingReconstruction = false;
                                    _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(materialBlockLibraryEntry, null, ref isSelectingReconstruction, true);
                                    // The return still runs the finally and both using blocks, so
                                    // the counter, hourglass and queue lock are restored.
                                    return null;// abort
                                }
                            }
                        }

                        #region Load SceneFiles of Dental Nesting Windows before anything else is done!
                        System.Collections.Generic.List<string> fileNamesToLoadScenesOf =
                        new System.Collections.Generic.List<string>();
                        // Second pass: scene files (.dentalnesting or .dentalcad, any case) are
                        // moved out of fnames into their own list, so only plain data files reach
                        // the later steps.
                        for (int i = 0; i < fnames.Count; i++)
                        {
                            var fname = fnames[i];
                            var extension = System.IO.Path.GetExtension(fname);
                            if (!String.IsNullOrEmpty(extension))
                            {
                                if (extension.Equals(".dentalnesting", StringComparison.OrdinalIgnoreCase)
                                    || extension.Equals(".dentalcad", StringComparison.OrdinalIgnoreCase)
                                )
                                {
                                    // Removing at i and stepping i back keeps the next element
                                    // from being skipped. For ["a.dentalnesting", "b.stl"],
                                    // removing index 0 sets i to -1, the loop raises it to 0, and
                                    // b.stl is checked.
                                    fnames.RemoveAt(i);
                                    i--;
                                    fileNamesToLoadScenesOf.Add(fname);
                                }
                            }
                        }

                        if (fileNamesToLoadScenesOf.Count > 0)
                        {
                            // Scene files load before any other file. The queued entries they
                            // create are collected in out_LoadedQueueEntriesIfNotNull when that
                            // list exists.
                            var loadedDentalNestingSceneTrioFileRecos = LoadNestingSceneFiles(fileNamesToLoadScenesOf, true, true, add_to_queue_only_or_nest_now_only, false, out_LoadedQueueEntriesIfNotNull);
                            if (loadedDentalNestingSceneTrioFileRecos != null && loadedDentalNestingSceneTrioFileRecos.Count > 0)
                            {
                                // All scene file names are reported together, and only if at least
                                // one reconstruction came back from them.
                                loadedFileNames.AddRange(fileNamesToLoadScenesOf);
                                if (out_LoadedReconstructionasIfNotNull != null)
                                {
                                    out_LoadedReconstructionasIfNotNull.AddRange(loadedDentalNestingSceneTrioFileRecos);
                                }
                            }

                            // In queue-only mode the view scrolls to the queue entries created so
                            // far.
                            if (out_LoadedQueueEntriesIfNotNull != null
                               && out_LoadedQueueEntriesIfNotNull.Count > 0
                               && add_to_queue_only_or_nest_now_only.GetValueOrDefault(false)
                               && (_NestingQueueView != null)
                             )
                            {
                                _NestingQueueView.BringIntoView(out_LoadedQueueEntriesIfNotNull, true);
                            }
                        }
                        #endregion
                    }
                    catch (Exception)
                    {
                        DentalConfig.ErrorReporting.HandleException(new Exception("Nesting.importNestingFileNamesFromUserSelection check scene files"), false);
                    }
                    finally
                    {
                        _RefreshEntriesInCurrentNestingFromNestinQueueIgnore--;
                    }
                }

                // If every file was a scene file, the scene names are returned here, or an empty
                // list when the scenes yielded no reconstructions.
                if (fnames.Count == 0) return loadedFileNames;


                bool anyRunCNCRemovedRecos = false;
                bool anyRunCNCRemovedRecosWasRunning = false;

                // The hourglass is held manually rather than in a using block, because it is
                // released and recreated around the edit wizard further down.
                DentalBaseDotNet.HourGlassHolder importHourGlassHolder = new DentalBaseDotNet.HourGlassHolder();
                try
                {
                    _RefreshEntriesInCurrentNestingFromNestinQueueIgnore++;

                    // Resolves the remaining names to loadable files. If nothing is loadable,
                    // every requested name is listed in a message and null is returned.
                    var just_check_this = DentalNesting.DataImport.FetchFilesToLoad(fnames);
                    if (just_check_this == null || just_check_this.Count == 0)
                    {
                        string filenames = "";
                        foreach (string f in fnames) filenames += f + System.Environment.NewLine;
                        DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Nesting.ImportNotPossibleForSelectedFiles"] + System.Environment.NewLine + filenames, DentalConfig.ConfigBase.Translation["Nesting.ImportConstructionButton"]);
                        return null;
                    }

                    // When CNC run controls are open, each one may drop reconstructions covered by
                    // the incoming files. A true result marks that removal, and 'old' records
                    // whether that control had been running or had finished. A false result aborts
                    // the import, while a null result continues without marking anything.
                    System.Collections.Generic.List<RunCNCControl> runcnccontrols = FindRunCNCControls();
                    if (runcnccontrols.Count > 0)
                    {
                        if (_NestingQueue == null) return null;
                        // Nest-now-only mode cannot be combined with open CNC run controls, so it
                        // returns null here.
                        if (add_to_queue_only_or_nest_now_only.HasValue && !add_to_queue_only_or_nest_now_only.Value) return null;

                        // remove old constructions which are in/over the inputs cnc data files
                        foreach (RunCNCControl onerunccontrol in runcnccontrols)
                        {
                            var old = onerunccontrol.IsRunning || onerunccontrol.FinishedSucessfully;
                            var res = onerunccontrol.HandleNewNestingImportFiles(just_check_this, _NestingQueue);

                            if (res.GetValueOrDefault(false))
                            {
                                anyRunCNCRemovedRecos = true;
                                anyRunCNCRemovedRecosWasRunning |= old;
                            }
                            // GetValueOrDefault(true) lets a null result continue, so only an
                            // explicit false aborts.
                            if (!res.GetValueOrDefault(true)) return null;
                        }

                        // If any CNC control is still present after handling, the mode is forced
                        // to queue-only. Loaded files are then only enqueued, unless they replace
                        // a nested reconstruction.
                        runcnccontrols = FindRunCNCControls();
                        if (runcnccontrols.Count > 0)
                        {
                            add_to_queue_only_or_nest_now_only = true;
                        }
                    }

                    var loadedEntriesToPlace = new System.Collections.Generic.List<DentalNesting.Reconstruction>();

                    bool anyRecoReplacement = false;
                    // Collects the names of files that produced no usable reconstruction. They are
                    // reported together in one message after the loop.
                    string freakFiles = "";

                    // Starts empty and grows by the bounds of each reconstruction that is placed
                    // or replaced. Its emptiness later decides whether any placement or zoom
                    // happens.
                    DentalBaseDotNet.ABox3 loadedNestingEntriesBoundsToPlace = DentalBaseDotNet.ABox3.EmptyBox;

                    foreach (string oneFileToLoad in just_check_this)
                    {
                        var thisRecosToHandle = new System.Collections.Generic.List<DentalNesting.Reconstruction>();
                        bool isPreformNesting = false;
                        bool preformNestingConfirmed = false;
                        // A material block file can carry several reconstructions. They are
                        // imported against the nesting and then removed from it again, so the loop
                        // below can decide for each one whether it is queued, replaces an old
                        // entry or is added.
                        if (DentalNesting.MaterialBlock.QueryMaterialBlockFile(oneFileToLoad, out preformNestingConfirmed, out isPreformNesting))
                        {
                            DentalNesting.MaterialBlock newMaterialBlock = null;
                            thisRecosToHandle = DentalNesting.FixedReconstructions.ImportReconstructionsFromMaterialBlockFile(
                                        Nesting, false, oneFileToLoad, out newMaterialBlock,
                                        false, false, false, null, null, null, null);


                            foreach (DentalNesting.Reconstruction r in thisRecosToHandle)
                            {
                                Nesting.RemoveReconstruction(r);
                            }
                        }
                        else
                        {
                            try
                            {
                                // A null result or a mesh with zero triangles counts as a failed
                                // file. An exception is wrapped and rethrown to the outer catch,
                                // which reports it and makes the method return null.
                                var rec = Nesting.ImportReconstructionFromFile(oneFileToLoad, false);
                                if (rec == null || rec.TriangleCount == 0)
                                {
                                    freakFiles += System.IO.Path.GetFileName(oneFileToLoad) + System.Environment.NewLine;
                                    continue;
                                }
                                thisRecosToHandle.Add(rec);
                            }
                            catch (Exception derrex)
                            {
                                throw new Exception("Nesting.ImportFileException", derrex);
                            }
                        }

                        // Catches a material block file that yielded no reconstructions.
                        if (thisRecosToHandle == null || thisRecosToHandle.Count == 0)
                        {
                            freakFiles += System.IO.Path.GetFileName(oneFileToLoad) + System.Environment.NewLine;
                            continue;
                        }
                        loadedFileNames.Add(oneFileToLoad);
                        // Set to the reconstructions of the current file while they are processed,
                        // and cleared in the outer finally block.
                        _RefreshEntriesInCurrentNestingDontDiscardThese = thisRecosToHandle;

                        foreach (var loaded in thisRecosToHandle)
                        {
                            try
                            {
                                DentalNesting.Reconstruction recForQueueReference = null;
                                // Enqueuing happens unless the mode is nest-now-only. It waits
                                // first for any asynchronous queue loading to finish, so the new
                                // entry is not mixed with a load in progress.
                                if (add_to_queue_only_or_nest_now_only.GetValueOrDefault(true))
                                {
                                    if (NestingQueue != null)
                                    {
                                        if (NestingQueue.IsLoadingAsync) NestingQueue.WaitLoadingAsyncToFinishIfRunning();
                                        bool? readQueueMeshDataNow = true;
                                        var queueEntry = NestingQueue.Enqueue(loaded, null, null, oneFileToLoad, System.IO.File.GetLastWriteTimeUtc(oneFileToLoad), ref readQueueMeshDataNow, null);
                                        if (queueEntry != null)
                                        {
                                            // Both names are redirected to the queue entry's path,
                                            // so the later matching against the snapshot compares
                                            // queue paths.
                                            loaded.NestingQueueFileNameFromMeshData = queueEntry.FullPath;
                                            loaded.FileName = queueEntry.FullPath;
                                            if (out_LoadedQueueEntriesIfNotNull != null)
                                            { // auto return
                                                out_LoadedQueueEntriesIfNotNull.Add(queueEntry);
                                            }
                                            // An old reconstruction matches when its queue path
                                            // equals the new one and either the construction GUIDs
                                            // are equal (case-insensitively) or the queue entry is
                                            // in use and flagged for refresh. The break means only
                                            // the first match in snapshot order is used.
                                            if (DentalData.Config.ApplicationSettings.NestingQueueReflectChangesToNesting && _NestingQueue != null)
                                            {
                                                // check if we already have an entry with this construction guid in nesting - in that case import and replace!
                                                for (int cacheOldRec = 0; cacheOldRec < cacheOldRecoToQueueReferences.Count; cacheOldRec++)
                                                {
                                                    var cacheOldRecoToQueueReference = cacheOldRecoToQueueReferences[cacheOldRec];

                                                    if (DentalNesting.Nesting.ArePathsEqual(cacheOldRecoToQueueReference.Item3, loaded.NestingQueueFileNameFromMeshData))
                                                    {
                                                        if (string.Equals(cacheOldRecoToQueueReference.Item2,
                                                                          loaded.NestingConstructionGUID, StringComparison.InvariantCultureIgnoreCase)
                                                            || (DentalNesting.Nesting.ArePathsEqual(cacheOldRecoToQueueReference.Item3, queueEntry.FullPath)
                                                                && queueEntry.IsCurrentlyUsed
                                                                && queueEntry.IsCurrentlyUsedButNeedsRefresh
                                                                ))
                                                        {
                                                            recForQueueReference = cacheOldRecoToQueueReference.Item1;
                                                            dictCacheOldToReplacedNewRecos[recForQueueReference] = loaded;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // In queue-only mode a reconstruction that matched nothing is
                                // disposed and is not reported in the out list. Only the queue
                                // entry remains.
                                if (add_to_queue_only_or_nest_now_only.GetValueOrDefault(false)
                                    && (recForQueueReference == null)
                                    )
                                {
                                    loaded.Dispose();
                                    continue; // nothing else to do. 
                                }

                                bool didReplaceNestingExistingByPreformLoadedQueueLoad = false;

                                if (recForQueueReference != null)
                                { // o4 switching queue entries - first replace old - even in nesting - then add
                                    // Replacement in place needs a valid, non-zero matrix on the
                                    // old reconstruction. Otherwise the new one is added normally,
                                    // while the old one stays in the map and is handled after the
                                    // loop.
                                    if (!recForQueueReference.NestingMatrix.isNaN_Or_Infinity && !recForQueueReference.NestingMatrix.isZero)
                                    {
                                        // The change notification appears at most once per import,
                                        // because anyRecoReplacement becomes true after the first
                                        // replacement.
                                        if (!anyRecoReplacement)
                                        {
                                            DentalGUIHelper.SolverenNotification.Show("NestingQueueChangedNestedEntry",
                                                "Nesting", MessageBoxImage.Asterisk, true);
                                        }
                                        anyRecoReplacement = true;
                                        didReplaceNestingExistingByPreformLoadedQueueLoad = ReplaceExistingReconstructionBecauseItsOutdated(recForQueueReference, loaded);
                                    }
                                }

                                if (!didReplaceNestingExistingByPreformLoadedQueueLoad)
                                {
                                    // With a valid drop point, reconstructions are laid out side
                                    // by side along the view's right axis at Z=0. For example,
                                    // with a drop at (10,20,5), a width of 8 and a gap of 3, the
                                    // first lands at (10,20,0) and the drop point moves to 21. The
                                    // second starts at 21+11=32, because the offset is added again
                                    // for every entry after the first.
                                    if (mouseDropPosition != null && mouseDropPosition.HasValue && !mouseDropPosition.Value.isNaN_Or_Infinity)
                                    {

                                        Nesting.AddReconstruction(loaded, false, true, false);
                                        loaded.ForceMaterialEmptySpaceToDefaultsButOnlyIfBlankSettingsParameterChanged(true);
                                        int loadedEntriesToPlaceCount = loadedEntriesToPlace.Count;

                                        DentalBaseDotNet.Vec3 locationPlacement = mouseDropPosition.Value;

                                        // The gap is the reconstruction's block minimum distance
                                        // when positive, and 3.0 otherwise.
                                        double andGround = Nesting != null && loaded.BlockMinmumDistance > 0 ? loaded.BlockMinmumDistance : 3.0;
                                        DentalBaseDotNet.Vec3 dropOffset = loaded.Viewer.ViewAxisRight
                                                * (loaded.GetBoundingBoxO_XY(loaded.Viewer.ViewAxisRight).GetAxis(2).GetLength() + andGround);
                                        if (loadedEntriesToPlaceCount > 0)
                                            locationPlacement += dropOffset;

                                        loaded.Location = new DentalBaseDotNet.Vec3(locationPlacement.x, locationPlacement.y, 0);
                                        mouseDropPosition = loaded.Location + dropOffset;
                                    }
                                    else {
                                        // Without a drop point, the reconstruction is added with
                                        // the first flag set to true instead of being positioned
                                        // here.
                                        Nesting.AddReconstruction(loaded, true, true, false);
                                    }
                                }

                                // Bounds and the placement list include replaced reconstructions
                                // as well as newly added ones.
                                loadedNestingEntriesBoundsToPlace.ExtendBy(loaded.BoundingBox);
                                loadedEntriesToPlace.Add(loaded);

                                // The arrange toggle is switched on after each load unless preform
                                // mode disables arranging.
                                if (buttonArrangeObjects != null
                                    && !this.PreformMode_ArrangeDisabled
                                   )
                                {
                                    buttonArrangeObjects.IsChecked = true;
                                }

                                // The zoom follows each loaded reconstruction: without a drop
                                // point it fits the bounds plus 5, and with one it zooms out until
                                // the bounds are visible.
                                if (!loadedNestingEntriesBoundsToPlace.IsEmpty)
                                {
                                    if (mouseDropPosition == null || !mouseDropPosition.HasValue)
                                    {
                                        Scene.ZoomToBox(loadedNestingEntriesBoundsToPlace.GetExtendedAxisLengthOffset(5));
                                    }
                                    else
                                    {
                                        Scene.ZoomOutUntilFullyVisible(new DentalBaseDotNet.OBox3(loadedNestingEntriesBoundsToPlace));
                                    }
                                }

                                if (out_LoadedReconstructionasIfNotNull != null)
                                {
                                    out_LoadedReconstructionasIfNotNull.Add(loaded);
                                }
                            }
                            catch (Exception derrex)
                            {
                                throw new Exception("Nesting.ImportFileException", derrex);
                            }
                        }
                    }

                    // After loading, an old reconstruction whose replacement has no triangles or
                    // never reached the nesting is removed. This covers matches that could not be
                    // replaced in place.
                    if (dictCacheOldToReplacedNewRecos.Count > 0)
                    {
                        foreach (var recoOld in dictCacheOldToReplacedNewRecos.Keys)
                        {
                            var tupleFound = cacheOldRecoToQueueReferences.FirstOrDefault(q => { return object.ReferenceEquals(q.Item1, recoOld); });
                            if (tupleFound != null)
                            {
                                var recoNew = dictCacheOldToReplacedNewRecos[recoOld];
                                if ((recoNew.TriangleCount == 0) || !Nesting.Reconstructions.Contains(recoNew))
                                {
                                    if (!anyRecoReplacement)
                                    {
                                        DentalGUIHelper.SolverenNotification.Show("NestingQueueChangedNestedEntry", "Nesting", MessageBoxImage.Asterisk, true);
                                    }
                                    anyRecoReplacement = true;
                                    Nesting.RemoveReconstruction(recoOld);
                                }
                            }
                        }
                    }

                    // Placement post-processing runs only if at least one reconstruction was
                    // placed or replaced.
                    if (!loadedNestingEntriesBoundsToPlace.IsEmpty)
                    {
                        {
                            // If preform placement takes any reconstructions, they leave the
                            // placement list. The drop point and bounds are cleared, so the final
                            // zoom falls back to the default view.
                            var preformRecos = InitPreformPlacementIfPossible(true, loadedEntriesToPlace);

                            if ((preformRecos != null) && (preformRecos.Count > 0))
                            {
                                // we have no substitue positioning mouse movement as we can not use the mouse more than once for sure

                                mouseDropPosition = null;
                                loadedNestingEntriesBoundsToPlace = DentalBaseDotNet.ABox3.EmptyBox;

                                loadedEntriesToPlace.RemoveAll(r => { return preformRecos.Contains(r); });
                            }
                            else {
                                // Otherwise external placement data may position the entries. If
                                // it does, only reconstructions actually added to the nesting stay
                                // in the list, and the drop point and bounds are cleared.
                                var externalNestingRecos = InitExternalImportedPlacementIfPossible(true, add_to_queue_only_or_nest_now_only.GetValueOrDefault(true));
                                if ((externalNestingRecos != null) && (externalNestingRecos.Count > 0))
                                {
                                    loadedEntriesToPlace.RemoveAll(rec => { return !rec.IsAddedToNesting; });
                                    loadedNestingEntriesBoundsToPlace = DentalBaseDotNet.ABox3.EmptyBox;

                                    mouseDropPosition = null;
                                }
                            }
                        }

                        // Support creation is skipped in premill abutment mode.
                        if (Nesting != null && !Nesting.InPremillAbutmentMode && loadedEntriesToPlace != null && loadedEntriesToPlace.Count > 0)
                        {
                            // handle incoming support columns in situations where imported entries have none or all!
                            var supportlessImports = new System.Collections.Generic.List<DentalNesting.Reconstruction>();
                            foreach (var supportlessCandidate in loadedEntriesToPlace)
                            {
                                // Supports are created only for imports that have none and either
                                // have no import type or came from Welnodor, and then only when the
                                // reconstruction asks for them. Premill abutment mode skips this
                                // step.
                                if ((supportlessCandidate.Supports == null || supportlessCandidate.Supports.Count == 0)
                                  && (string.IsNullOrEmpty(supportlessCandidate.NestingDataImportType)
                                  || supportlessCandidate.NestingDataImportIsFromWelnodor))
                                {
                                    if (supportlessCandidate.CreateSupportsRequired)
                                    {
                                        supportlessImports.Add(supportlessCandidate);
                                    }
                                }
                            }

                            // All qualifying reconstructions get supports in one call, and the
                            // scene is redrawn right away so the supports appear.
                            if (supportlessImports.Count > 0)
                            {
                                m_Nesting.CreateSupports(supportlessImports, true, null);
                                Scene.EnforceDrawNow();
                            }
                        }


                        // Without a drop point, or after the bounds were cleared above, the view
                        // fits the bounds plus 5 or resets to the default view when the bounds are
                        // empty. A drop import instead zooms out until everything is visible.
                        if (mouseDropPosition == null || !mouseDropPosition.HasValue || loadedNestingEntriesBoundsToPlace.IsEmpty)
                        {
                            if (!loadedNestingEntriesBoundsToPlace.IsEmpty)
                            {
                                Scene.ZoomToBox(loadedNestingEntriesBoundsToPlace.GetExtendedAxisLengthOffset(5));
                            }
                            else
                            {
                                SetDefaultView();
                            }
                        }
                        else {
                            Scene.ZoomOutUntilFullyVisible(new DentalBaseDotNet.OBox3(loadedNestingEntriesBoundsToPlace));
                        }
                        Scene.EnforceDrawNow();

                        if (loadedEntriesToPlace.Count > 0)
                        {
                            // Blank settings defaults are applied again after placement and
                            // support creation, since the first call ran only for drop placements.
                            foreach (var loadedRecoForBlankSettingsHotfix in loadedEntriesToPlace)
                            {
                                loadedRecoForBlankSettingsHotfix.ForceMaterialEmptySpaceToDefaultsButOnlyIfBlankSettingsParameterChanged(true);
                            }
                        }

                        if (loadedEntriesToPlace.Count > 0
                            && DentalData.Config.ApplicationSettings.NestingShowEditReconstructionControl
                            && DentalData.Config.ApplicationSettings.NestingShowEditReconstructionControlOnDataImport)
                        {
                            // The hourglass is released while the edit wizard may be shown, and
                            // recreated afterwards so the rest of the import still shows a wait
                            // cursor.
                            if (importHourGlassHolder != null) { importHourGlassHolder.Dispose(); importHourGlassHolder = null; }
                            StartNestingShowEditReconstructionControlOnDataImportWizardIfRequired(loadedEntriesToPlace);
                            if (importHourGlassHolder == null) importHourGlassHolder = new DentalBaseDotNet.HourGlassHolder();

                            UpdateMaterialTypeFilterByReconstructionIfNoBlockIsLoaded();
                        }
                    }

                    // All failed files are reported in one error message after the loop, without
                    // stopping the import of the others.
                    if (freakFiles != "")
                    {
                        DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["NestingDataImportError"] + " " + System.Environment.NewLine + freakFiles,
                            DentalConfig.ConfigBase.Translation["Nesting"],
                            System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    // In queue-only mode the queue view scrolls to every entry queued during this
                    // import, scene entries included.
                    if (out_LoadedQueueEntriesIfNotNull != null
                       && out_LoadedQueueEntriesIfNotNull.Count > 0
                       && add_to_queue_only_or_nest_now_only.GetValueOrDefault(false)
                       && _NestingQueueView != null
                     )
                    {
                        _NestingQueueView.BringIntoView(out_LoadedQueueEntriesIfNotNull, true);
                    }

                    // Decides whether production may continue automatically after CNC controls
                    // removed reconstructions. When the setting accepts auto-run for external
                    // placements and any placed reconstruction has external nesting data, it
                    // always may. Otherwise it may only if a removing control had been running or
                    // had finished.
                    bool allowautoProceedByRunCNCfoundbefore = true;
                    bool lenienceAcceptAutoToolpathRestart = false;
                    {
                        if (anyRunCNCRemovedRecos
                            && (loadedEntriesToPlace != null) && (loadedEntriesToPlace.Count > 0)
                            && DentalData.Config.ApplicationSettings.NestingAllowRestartToolCalculationAfterAutomaticCancel)
                        {
                            lenienceAcceptAutoToolpathRestart
                                = ((DentalData.Config.ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPath
                                    && (loadedEntriesToPlace.Any(rec => { return rec.HasExternalNestingInformation; }))));

                            if (lenienceAcceptAutoToolpathRestart)
                            {
                                allowautoProceedByRunCNCfoundbefore = true;// allow g code regeneration
                            }
                            else {
                                allowautoProceedByRunCNCfoundbefore = anyRunCNCRemovedRecosWasRunning;
                            }
                        }
                    }
                    if (anyRunCNCRemovedRecos
                        && (loadedEntriesToPlace != null) && (loadedEntriesToPlace.Count > 0)
                        && DentalData.Config.ApplicationSettings.NestingAllowRestartToolCalculationAfterAutomaticCancel)
                    {
                        // Scheduled only after CNC controls removed reconstructions, something was
                        // placed, and restarting tool calculation is allowed.
                        BeginInvokeAutoProceedToProductionAfterExistingPlacement(allowautoProceedByRunCNCfoundbefore);
                    }

                    return loadedFileNames;
                }
                catch (Exception ex)
                {
                    DentalConfig.ErrorReporting.HandleException(new Exception("Nesting.ImportConstructionButton failed with Exception.", ex), false);
                }
                finally
                {
                    // Always restores the refresh counter, clears the protected reconstruction
                    // list and releases the hourglass, whether the import returned or threw.
                    _RefreshEntriesInCurrentNestingFromNestinQueueIgnore--;
                    _RefreshEntriesInCurrentNestingDontDiscardThese = null;

                    if (importHourGlassHolder != null) { importHourGlassHolder.Dispose(); importHourGlassHolder = null; }
                }

                return null;
            }
        }

        /// <summary>
        /// Opens the reconstruction editor for each imported reconstruction that has triangles and
        /// an import type. It skips import types containing constructioninfo (in any case) or
        /// exactly CAMReaderHDPP.
        /// </summary>
        private void StartNestingShowEditReconstructionControlOnDataImportWizardIfRequired(List<DentalNesting.Reconstruction> loadedRecos)
        {
            if (loadedRecos == null || loadedRecos.Count == 0) return;
            if (!DentalData.Config.ApplicationSettings.NestingShowEditReconstructionControlOnDataImport) return;

            foreach (var reco in loadedRecos)
            {
                if (reco.TriangleCount == 0) continue;
                if (string.IsNullOrEmpty(reco.NestingDataImportType)) continue;
                if (reco.NestingDataImportType.ToLowerInvariant().Contains("constructioninfo")) continue;
                if (reco.NestingDataImportType.Contains("CAMReaderHDPP")) continue;

                ShowEditReconstructionControl(reco, false, true);
            }
        }
        #endregion

        #endregion

        #region Similar-GUI
        /// <summary>
        /// Handles files dropped onto the 3D scene. The drop point is where the mouse ray meets the
        /// Z=0 plane, and the files are imported in nest-now mode with that point.
        /// </summary>
        private void scene_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (Scene == null || Nesting == null)
            {
                return;
            }

            using (DentalBaseDotNet.HourGlassHolder hourGlassHolder = new DentalBaseDotNet.HourGlassHolder())
            {
                using (NestingQueueView.NestingAutoQueueLock queueRefreshLock = new NestingQueueView.NestingAutoQueueLock(_NestingQueueView))
                {
                    try
                    {
                        var fnames = DentalNesting.DataImport.FetchFilesToLoad(e, true);
                        if (fnames != null && fnames.Count > 0)
                        {
                            Scene.EnforceDrawNow();

                            DentalBaseDotNet.Vec3? mouseDropPosition = null;
                            DentalBaseDotNet.Ray r = Scene.MouseRayAtMousePositionOnScreen(e.X, e.Y);
                            DentalBaseDotNet.Vec3 intersectPoint = DentalBaseDotNet.Vec3.Zero;
                            // If the first intersection test fails, the same test runs once more.
                            // Only a hit sets the drop point; otherwise the import runs without
                            // one and the reconstructions are added without being positioned here.
                            if (!r.Intersect(new DentalBaseDotNet.CPlane(DentalBaseDotNet.Vec3.AxisZ, 0), ref intersectPoint))
                            {
                                if (r.Intersect(new DentalBaseDotNet.CPlane(DentalBaseDotNet.Vec3.AxisZ, 0), ref intersectPoint))
                                {
                                    mouseDropPosition = intersectPoint;
                                }
                            }
                            else {
                                mouseDropPosition = intersectPoint;
                            }

                            List<DentalNesting.Reconstruction> _loadedEntriesToPlace = new List<DentalNesting.Reconstruction>();
                            // Releases the wait cursor before importing, since the import manages
                            // its own.
                            if (hourGlassHolder != null) { hourGlassHolder.Dispose(); }
                            // Passing false means the files are nested but not enqueued. This mode
                            // returns null when CNC run controls are open. The reconstructions
                            // list is filled but not read afterwards.
                            importNestingFileNamesFromUserSelection(fnames, false, _loadedEntriesToPlace, null, mouseDropPosition);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        UpdateGUIFromNesting();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the copy cursor only when the dragged data resolves to at least one loadable file.
        /// Any exception leaves the effect at None.
        /// </summary>
        private void scene_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = System.Windows.Forms.DragDropEffects.None;
            try
            {
                var fnames = DentalNesting.DataImport.FetchFilesToLoad(e, false);
                if (fnames != null && fnames.Count > 0)
                {
                    e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion



        #region Similar-GUI
        /// <summary>
        /// Returns null when no product code check is required, or when the user chose to skip.
        /// Returns true when the block's code is still missing, either because no dialog may be
        /// shown or because the editor was not accepted. Returns false when there is no block, the
        /// code is present, or the editor was accepted.
        /// </summary>
        private bool? IsMaterialBlockProductCodePending(bool showDialog)
        {
            if (!DentalNesting.ProductCodeHistory.Instance.IsProductCodeCheckBeforeProductionRequired()) return null;

            var materialBlock = this.Nesting.MaterialBlock;
            if (materialBlock != null && string.IsNullOrWhiteSpace(materialBlock.MaterialBlockProductCode))
            {
                if (!showDialog) return true;
                var result = DentalConfig.MultiMessageBox.Show("Nesting.ProductCodeRequiredButMissing"
                                , new[] { "Nesting.ProductCodeRequiredButMissing.DefineProductCode", "Nesting.ProductCodeRequiredButMissing.SkipProductCodeAndProceedToProduction" });
                if (result == 0)
                {
                    var productCodeEditor = new DentalProcessorControls.NestingControls.ProductCodeEditor();
                    productCodeEditor.SaveAction = UpdateMaterialBlockProductCode;
                    productCodeEditor.ProductCode = materialBlock.MaterialBlockProductCode;
                    var window = CreateOrActivateToolWindow(productCodeEditor, "Nesting.ProductCode.Title");
                    window.Owner = ContainerWindow;
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    bool? accepted = window.ShowDialog();
                    if (accepted == true) return false;
                    return true;
                }
            }
            else {
                return false;
            }

            return null;
        }
        #endregion

        #region Similar-GUI
        private void saveNestingButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a pending product code blocks saving; null and false both proceed to Accept.
            if (IsMaterialBlockProductCodePending(true) == true)
            {
                return;
            }

            if (Accept())
            {
                // The changed flag is cleared only when Accept succeeds.
                nestingChanged = false;
            }
        }

        public void InvokeCloseNestingButton()
        {
            closeNestingButton_Click(null, null);
        }

        /// <summary>
        /// Closes open tool windows first, prompting to save; if one refuses, closing stops.
        /// Unsaved work is then auto-saved or handled by a yes/no/cancel prompt, where cancel or a
        /// failed save aborts and no continues without saving.
        /// </summary>
        private void closeNestingButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool prompt_save_on_cancel = true;

            if (!CloseToolWindows(prompt_save_on_cancel))
                return;

            NestingGUI that = this;
            if (that != null)
            {
                bool quit_on_fail = true;

                if (!that._NestingGUIClosedRecieved && !that.NestingWasWrittenOrEmpty)
                {
                    if (DentalData.Config.ApplicationSettings.NestingAutoSaveOnClosing)
                    {
                        if (!that.SaveNesting(true, true, true)) return;
                    }
                    else {
                        int answer2 = DentalConfig.MultiMessageBox.Show("NestingSaveSceneOnCloseAppQuestion",
                                                                    new[] { "SaveScene_Yes", "SaveScene_No", "SaveScene_Cancel" });

                        if (answer2 == 2) return;
                        if (answer2 == 0)
                            if (!that.SaveNesting(true, true, true)) return;
                    }
                }

                // Without an owning processor control, closing shuts down the whole application
                // with exit code 0.
                if (this.NestingProcessorControl == null)
                {
                    System.Windows.Application.Current.Shutdown(0);
                    return;
                }
                this.NestingProcessorControl.NestingGUIClosed(quit_on_fail, prompt_save_on_cancel);
            }
        }
        #endregion


        /// <summary>
        /// Clears the nesting once a material block change is allowed. Changed work with a block
        /// and reconstructions is cleared without a prompt if it was written, and otherwise only
        /// after confirmation.
        /// </summary>
        private void clearNestingButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Nesting != null)
            {
                if (!CheckMaterialBlockChangeAllowed(true)) return;

                if (nestingChanged && Nesting != null && Nesting.MaterialBlock != null && Nesting.Reconstructions != null && Nesting.Reconstructions.Count > 0)
                {
                    if (Nesting.NestingWasWritten
                        ||
                        System.Windows.MessageBoxResult.OK == DentalConfig.SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["Nesting.ReallyClearNestingQuestion"], DentalConfig.ConfigBase.Translation["Nesting"], System.Windows.MessageBoxButton.OKCancel)
                        )
                    {
                        Nesting.Clear(false);
                    }
                }
                else {
                    var reconstructions = Nesting.ReconstructionCount;
                    // With a block but no reconstructions, the blank is cleared on its own before
                    // the general clear.
                    if (reconstructions == 0 && Nesting.MaterialBlock != null)
                        ClearNestingBlankOnlyButKeepReconstructions(true);
                    Nesting.Clear(false);
                }
                UpdateGUIFromNesting();
            }
        }


        /// <summary>
        /// A right click clears only the blank and keeps the reconstructions.
        /// </summary>
        private void clearNestingButton_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ClearNestingBlankOnlyButKeepReconstructions(true);
        }
    }
}
