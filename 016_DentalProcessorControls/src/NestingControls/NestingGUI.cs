/*
 * Imports user-selected or dropped files into the nesting scene and the nesting queue, and handles
 * the save, close and product-code checks around them. importNestingFileNamesFromUserSelection is
 * the shared entry point. It first checks for a material-block library file, then scene files,
 * then ordinary construction files. Each construction file is enqueued, placed or used to replace
 * an outdated nested object. After that come preform or external placement, support creation, view
 * updates and an optional edit wizard. scene_DragDrop works out a drop point on the z = 0 plane
 * and passes it into that method, so dropped objects are laid out beside the cursor. The close and
 * save handlers guard their actions with save prompts and the product-code query in
 * IsMaterialBlockProductCodePending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalNesting;

namespace DentalProcessorControls.NestingControls
{
    public partial class NestingGUI : UserControl, IDisposable, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Returns the names of the files that were actually imported, or null when nothing was
        /// imported or the import was cancelled or failed. add_to_queue_only_or_nest_now_only is
        /// three-way: true means queue only, false means nest now only, and null means both enqueue
        /// and add to the scene. The two out lists are filled only when the caller passes them.
        /// Scene files are removed from fnames itself, so the caller's list is changed.
        /// </summary>
        public List<string> importNestingFileNamesFromUserSelection(List<string> fnames, bool? add_to_queue_only_or_nest_now_only, List<Reconstruction> out_LoadedReconstructionasIfNotNull, List<NestingQueueEntry> out_LoadedQueueEntriesIfNotNull, DentalBaseDotNet.Vec3? mouseDropPosition)
        {
            // An empty or null selection returns null before any lock or dialog is taken.
            if (fnames == null || fnames.Count == 0)
            {
                return null;
            }
            // The auto-queue lock is held for the whole method and released in the outer finally,
            // including on every early return.
            NestingQueueView.NestingAutoQueueLock nestingAutoQueueLock = new NestingQueueView.NestingAutoQueueLock(_NestingQueueView);
            try
            {
                // Snapshot of every reconstruction already in the nesting, taken before the
                // preform may be removed. Each entry holds the object, its construction GUID, its
                // queue file name and its matrix. Later matching and the replaced-object cleanup
                // both use this snapshot.
                List<Tuple<Reconstruction, string, string, Matrix4>> existingEntries = new List<Tuple<Reconstruction, string, string, Matrix4>>();
                // Maps each outdated nested reconstruction to the freshly loaded one that
                // supersedes it.
                Dictionary<Reconstruction, Reconstruction> replacedReconstructions = new Dictionary<Reconstruction, Reconstruction>();
                if (Nesting != null && Nesting.ReconstructionCount > 0)
                {
                    foreach (Reconstruction reconstruction in Nesting.Reconstructions)
                    {
                        existingEntries.Add(new Tuple<Reconstruction, string, string, Matrix4>(reconstruction, reconstruction.NestingConstructionGUID, reconstruction.NestingQueueFileNameFromMeshData, reconstruction.NestingMatrix));
                    }
                }
                // A preform is discarded only when exactly one real object, not counting
                // stabilizers and collision objects, sits on a material block placed with preform
                // placement.
                bool discardPreform = Nesting != null && Nesting.ReconstructionsCountWithoutStabilizerAndCollisionObjects == 1 && Nesting.MaterialBlock != null && Nesting.PreformPlacementUsed;
                Reconstruction preformReconstruction = null;
                if (discardPreform)
                {
                    preformReconstruction = Nesting.Reconstructions[0];
                    MessageBoxResult messageBoxResult = SolverenMessageBox.Show(ConfigBase.Translation["NestingPreformDiscardQuestion"], ConfigBase.Translation["Nesting"], MessageBoxButton.OKCancel);
                    // Cancelling the discard question aborts the whole import with nothing loaded.
                    if (messageBoxResult != MessageBoxResult.OK)
                    {
                        return null;
                    }
                    HourGlassHolder hourGlassHolder = new HourGlassHolder();
                    try
                    {
                        // The object is removed together with its stabilizers and collision
                        // objects before the block itself.
                        Nesting.RemoveReconstructionAndItsStabilizerAndCollisionObjects(preformReconstruction);
                        Nesting.RemoveMaterialBlock();
                    }
                    finally
                    {
                        if (hourGlassHolder != null)
                        {
                            ((IDisposable)(object)hourGlassHolder).Dispose();
                        }
                    }
                }
                List<string> importedFileNames = new List<string>();
                // In queue-only mode a local list is created even when the caller passed none, so
                // the new queue entries can still be scrolled into view.
                if (add_to_queue_only_or_nest_now_only == true && out_LoadedQueueEntriesIfNotNull == null)
                {
                    out_LoadedQueueEntriesIfNotNull = new List<NestingQueueEntry>();
                }
                HourGlassHolder sceneFilesHourGlass = new HourGlassHolder();
                try
                {
                    // This counter is raised for the scene-file phase and lowered in the matching
                    // finally, so it stays balanced on the early return below and on exceptions.
                    _RefreshEntriesInCurrentNestingFromNestinQueueIgnore++;
                    {
                        // Scans every name first. The first one whose lowercase extension is a
                        // material-block library extension and resolves to a library entry is
                        // loaded as that entry, and the method returns null without importing any
                        // other file. Names with such an extension but no library entry fall
                        // through.
                        for (int i = 0; i < fnames.Count; i++)
                        {
                            string fileName = fnames[i];
                            string extension = Path.GetExtension(fileName).ToLowerInvariant();
                            if (!string.IsNullOrEmpty(extension) && MaterialBlockLibrary.SupportedFileExtensionsLowerCase.Contains(extension))
                            {
                                MaterialBlockLibraryEntry materialBlockLibraryEntry = MaterialBlockLibrary.FindEntryByFullPath(Path.GetFullPath(fileName));
                                if (materialBlockLibraryEntry != null)
                                {
                                    bool fileDoesNotExistOption_DeleteFromQueue = false;
                                    _NestingMaterialBlockLibraryView_NestingMaterialBlockLibraryViewOnLoadEvent(materialBlockLibraryEntry, null, ref fileDoesNotExistOption_DeleteFromQueue, internalCall: true);
                                    return null;
                                }
                            }
                        }
                        List<string> sceneFileNames = new List<string>();
                        // Scene files are moved out of fnames into sceneFileNames. j is
                        // decremented after RemoveAt so the element shifted into slot j is not
                        // skipped.
                        for (int j = 0; j < fnames.Count; j++)
                        {
                            string fileName = fnames[j];
                            string extension = Path.GetExtension(fileName);
                            if (string.IsNullOrEmpty(extension))
                            {
                                continue;
                            }
                            // Both scene extensions are compared case-insensitively, so
                            // ".DentalCAD" also counts.
                            if (extension.Equals(".dentalnesting", StringComparison.OrdinalIgnoreCase) || extension.Equals(".dentalcad", StringComparison.OrdinalIgnoreCase))
                            {
                                fnames.RemoveAt(j);
                                j--;
                                sceneFileNames.Add(fileName);
                            }
                        }
                        if (sceneFileNames.Count > 0)
                        {
                            // All scene files load in one call. The queue mode and the entry list
                            // are passed through, so scene entries are queued the same way as
                            // single files.
                            List<Reconstruction> loadedSceneReconstructions = LoadNestingSceneFiles(sceneFileNames, addImmediately: true, forScannerImport: true, add_to_queue_only_or_nest_now_only, queryForExceptionsAndShowDialog: false, out_LoadedQueueEntriesIfNotNull);
                            if (loadedSceneReconstructions != null && loadedSceneReconstructions.Count > 0)
                            {
                                // Scene file names count as imported only when at least one
                                // reconstruction came back.
                                importedFileNames.AddRange(sceneFileNames);
                                if (out_LoadedReconstructionasIfNotNull != null)
                                {
                                    out_LoadedReconstructionasIfNotNull.AddRange(loadedSceneReconstructions);
                                }
                            }
                            if (out_LoadedQueueEntriesIfNotNull != null && out_LoadedQueueEntriesIfNotNull.Count > 0 && add_to_queue_only_or_nest_now_only == true && _NestingQueueView != null)
                            {
                                _NestingQueueView.BringIntoView(out_LoadedQueueEntriesIfNotNull, true);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure here is reported without rethrowing, and processing continues with
                    // whatever names are left in fnames.
                    ErrorReporting.HandleException(new Exception("Nesting.importNestingFileNamesFromUserSelection check scene files"), false);
                }
                finally
                {
                    _RefreshEntriesInCurrentNestingFromNestinQueueIgnore--;
                    if (sceneFilesHourGlass != null)
                    {
                        ((IDisposable)(object)sceneFilesHourGlass).Dispose();
                    }
                }
                // If every selected name was a scene file, nothing remains for the construction
                // import, and the scene names gathered so far are returned.
                if (fnames.Count == 0)
                {
                    return importedFileNames;
                }
                bool handledByRunningControls = false;
                bool anyControlRunningOrFinished = false;
                HourGlassHolder importHourGlass = new HourGlassHolder();
                try
                {
                    // Raised again for the construction phase, with the matching decrement and the
                    // clearing of the don't-discard list in the finally below.
                    _RefreshEntriesInCurrentNestingFromNestinQueueIgnore++;
                    List<string> filesToLoad = DataImport.FetchFilesToLoad(fnames);
                    // When no loadable files come out of the remaining names, all of them are
                    // listed in a message. Execution then leaves the try and the method returns
                    // null.
                    if (filesToLoad == null || filesToLoad.Count == 0)
                    {
                        string fileList = "";
                        foreach (string fileName in fnames)
                        {
                            fileList += fileName;
                            fileList += Environment.NewLine;
                        }
                        SolverenMessageBox.Show(ConfigBase.Translation["Nesting.ImportNotPossibleForSelectedFiles"] + Environment.NewLine + fileList, ConfigBase.Translation["Nesting.ImportConstructionButton"]);
                    }
                    else
                    {
                        // Running CNC controls get the first chance at the new files.
                        List<RunCNCControl> runCNCControls = FindRunCNCControls();
                        if (runCNCControls.Count > 0)
                        {
                            // With CNC controls present but no queue, the import is abandoned.
                            if (_NestingQueue == null)
                            {
                                return null;
                            }
                            // An explicit nest-now-only request is refused while CNC controls
                            // exist.
                            if (add_to_queue_only_or_nest_now_only.HasValue && !add_to_queue_only_or_nest_now_only.Value)
                            {
                                return null;
                            }
                            foreach (RunCNCControl runCNCControl in runCNCControls)
                            {
                                // Read before HandleNewNestingImportFiles so it reflects the
                                // control's state ahead of that call.
                                bool wasRunningOrFinished = runCNCControl.IsRunning || runCNCControl.FinishedSucessfully;
                                bool? handled = runCNCControl.HandleNewNestingImportFiles(filesToLoad, _NestingQueue);
                                if (handled == true)
                                {
                                    handledByRunningControls = true;
                                    anyControlRunningOrFinished |= wasRunningOrFinished;
                                }
                                // Only an explicit false aborts the import. Null counts like true
                                // here, so the loop continues.
                                if (!(handled ?? true))
                                {
                                    return null;
                                }
                            }
                            // Controls are looked up again after handling. If any remain, the
                            // import switches to queue-only mode and nothing is added to the live
                            // scene.
                            runCNCControls = FindRunCNCControls();
                            if (runCNCControls.Count > 0)
                            {
                                add_to_queue_only_or_nest_now_only = true;
                            }
                        }
                        List<Reconstruction> loadedReconstructions = new List<Reconstruction>();
                        bool changedEntryNotified = false;
                        string failedFiles = "";
                        // Union of the bounds of every object added in this call. It drives the
                        // zoom, and an empty box later means nothing was placed.
                        ABox3 loadedBounds = DentalBaseDotNet.ABox3.EmptyBox;
                        foreach (string fileToLoad in filesToLoad)
                        {
                            List<Reconstruction> importedReconstructions = new List<Reconstruction>();
                            bool blankIsRequiringAChange = false;
                            bool isBlankIsRequiringAChangeEvaluated = false;
                            // Material-block files supply their reconstructions through the block
                            // importer, without adding the block or applying its settings.
                            if (MaterialBlock.QueryMaterialBlockFile(fileToLoad, out isBlankIsRequiringAChangeEvaluated, out blankIsRequiringAChange))
                            {
                                MaterialBlock newOrChangedMaterialBlock = null;
                                importedReconstructions = FixedReconstructions.ImportReconstructionsFromMaterialBlockFile(Nesting, addReconstruction: false, fileToLoad, out newOrChangedMaterialBlock, addMaterialBlockAndChangeAppliedSettings: false, checkRestrictions: false);
                                foreach (Reconstruction materialBlockReconstruction in importedReconstructions)
                                {
                                    // Each block reconstruction is taken out of the nesting so
                                    // that only the shared per-object handling below decides
                                    // whether it goes back in.
                                    Nesting.RemoveReconstruction((ViewerObject)materialBlockReconstruction);
                                }
                            }
                            else
                            {
                                try
                                {
                                    Reconstruction importedReconstruction = Nesting.ImportReconstructionFromFile(fileToLoad);
                                    // A null result or a mesh with zero triangles counts as a
                                    // failed file and is listed in the error message shown at the
                                    // end.
                                    if (importedReconstruction == null || importedReconstruction.TriangleCount == 0)
                                    {
                                        failedFiles = failedFiles + Path.GetFileName(fileToLoad) + Environment.NewLine;
                                        continue;
                                    }
                                    importedReconstructions.Add(importedReconstruction);
                                }
                                catch (Exception innerException)
                                {
                                    // Import exceptions are wrapped and rethrown. The outer catch
                                    // reports them and the method returns null, so a single bad
                                    // file stops the rest of the batch.
                                    throw new Exception("Nesting.ImportFileException", innerException);
                                }
                            }
                            if (importedReconstructions == null || importedReconstructions.Count == 0)
                            {
                                failedFiles = failedFiles + Path.GetFileName(fileToLoad) + Environment.NewLine;
                                continue;
                            }
                            // The file counts as imported even if its objects are later only
                            // queued or disposed.
                            importedFileNames.Add(fileToLoad);
                            // Marks the current file's reconstructions as ones not to discard. It
                            // is cleared in the finally.
                            _RefreshEntriesInCurrentNestingDontDiscardThese = importedReconstructions;
                            foreach (Reconstruction loadedReconstruction in importedReconstructions)
                            {
                                try
                                {
                                    Reconstruction outdatedReconstruction = null;
                                    // Enqueueing happens for queue-only and for the combined mode
                                    // (null), and only when a queue exists.
                                    if (add_to_queue_only_or_nest_now_only != false && NestingQueue != null)
                                    {
                                        if (NestingQueue.IsLoadingAsync)
                                        {
                                            // Enqueue runs only after any background queue load
                                            // has finished.
                                            NestingQueue.WaitLoadingAsyncToFinishIfRunning();
                                        }
                                        bool? canEditExternally = true;
                                        NestingQueueEntry nestingQueueEntry = NestingQueue.Enqueue(loadedReconstruction, null, null, fileToLoad, new DateTime?(File.GetLastWriteTimeUtc(fileToLoad)), ref canEditExternally, null);
                                        if (nestingQueueEntry != null)
                                        {
                                            // The object's queue file name and viewer file name
                                            // both point at the queue entry's path. The matching
                                            // below compares against that path.
                                            loadedReconstruction.NestingQueueFileNameFromMeshData = nestingQueueEntry.FullPath;
                                            ((ViewerObject)(object)loadedReconstruction).FileName = nestingQueueEntry.FullPath;
                                            if (out_LoadedQueueEntriesIfNotNull != null)
                                            {
                                                out_LoadedQueueEntriesIfNotNull.Add(nestingQueueEntry);
                                            }
                                            // Looks for an already nested object that this loaded
                                            // file supersedes, but only when queue changes are set
                                            // to be reflected into the nesting.
                                            if (ApplicationSettings.NestingQueueReflectChangesToNesting && _NestingQueue != null)
                                            {
                                                foreach (Tuple<Reconstruction, string, string, Matrix4> existingEntry in existingEntries)
                                                {
                                                    // A match needs the same queue file path, plus
                                                    // either the same construction GUID
                                                    // (case-insensitive) or a queue entry that is in use
                                                    // and flagged as needing a refresh. Only the first
                                                    // match is taken.
                                                    if (Nesting.ArePathsEqual(existingEntry.Item3, loadedReconstruction.NestingQueueFileNameFromMeshData) && ((string.Equals(existingEntry.Item2, loadedReconstruction.NestingConstructionGUID, StringComparison.InvariantCultureIgnoreCase) || (Nesting.ArePathsEqual(existingEntry.Item3, nestingQueueEntry.FullPath) && nestingQueueEntry.IsCurrentlyUsed && nestingQueueEntry.IsCurrentlyUsedButNeedsRefresh))))
                                                    {
                                                        outdatedReconstruction = existingEntry.Item1;
                                                        replacedReconstructions[outdatedReconstruction] = loadedReconstruction;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // In queue-only mode an object that replaces nothing is
                                    // disposed right away and never enters the scene. An object
                                    // that does replace something still goes on to the replacement
                                    // step.
                                    if (add_to_queue_only_or_nest_now_only == true && outdatedReconstruction == null)
                                    {
                                        ((ViewerObject)(object)loadedReconstruction).Dispose();
                                        continue;
                                    }
                                    bool replaced = false;
                                    // Replacement is tried only when the old object has a real
                                    // placement, meaning its matrix has no NaN or infinity and is
                                    // not all zeros. Otherwise the new object is added as new.
                                    if (outdatedReconstruction != null && !outdatedReconstruction.NestingMatrix.isNaN_Or_Infinity && !outdatedReconstruction.NestingMatrix.isZero)
                                    {
                                        // changedEntryNotified limits the notification to once per
                                        // import call.
                                        if (!changedEntryNotified)
                                        {
                                            SolverenNotification.Show("NestingQueueChangedNestedEntry", "Nesting", MessageBoxImage.Information, true);
                                        }
                                        changedEntryNotified = true;
                                        replaced = ReplaceExistingReconstructionBecauseItsOutdated(outdatedReconstruction, loadedReconstruction);
                                    }
                                    if (!replaced)
                                    {
                                        // With a valid drop point, objects are placed side by side
                                        // along the viewer's right axis, flat on z = 0, instead of
                                        // being added with animation.
                                        if (mouseDropPosition.HasValue && !mouseDropPosition.Value.isNaN_Or_Infinity)
                                        {
                                            Nesting.AddReconstruction(loadedReconstruction, animate: false, addMaterialBlockIfRequired: true);
                                            loadedReconstruction.ForceMaterialEmptySpaceToDefaultsButOnlyIfBlankSettingsParameterChanged(forceNow: true);
                                            int count = loadedReconstructions.Count;
                                            DentalBaseDotNet.Vec3 pos = mouseDropPosition.Value;
                                            // The gap is the object's BlockMinmumDistance when
                                            // positive, otherwise 3.0.
                                            double minimumDistance = ((Nesting != null && loadedReconstruction.BlockMinmumDistance > 0.0) ? loadedReconstruction.BlockMinmumDistance : 3.0);
                                            // The step is the right axis scaled by the length of
                                            // axis 2 of the object's box in that direction, plus
                                            // the gap. For example, a length of 8 and a gap of 3
                                            // give a step of 11.
                                            DentalBaseDotNet.Vec3 offset = ((ViewerObject)(object)loadedReconstruction).Viewer.ViewAxisRight * (((ViewerObject)(object)loadedReconstruction).GetBoundingBoxO_XY(((ViewerObject)(object)loadedReconstruction).Viewer.ViewAxisRight).GetAxis(2).GetLength() + minimumDistance);
                                            // The first object sits exactly at the drop point.
                                            // Later ones are shifted by their own step, starting
                                            // from the previous location plus the previous step.
                                            if (count > 0)
                                            {
                                                pos += offset;
                                            }
                                            ((ViewerObject)(object)loadedReconstruction).Location = new DentalBaseDotNet.Vec3(pos.x, pos.y, 0.0);
                                            // Drop at x = 10 with a step of 11: the first object
                                            // goes to 10 and the drop point moves to 21. A second
                                            // object with a step of 9 then lands at 30.
                                            mouseDropPosition = ((ViewerObject)(object)loadedReconstruction).Location + offset;
                                        }
                                        else
                                        {
                                            Nesting.AddReconstruction(loadedReconstruction, animate: true, addMaterialBlockIfRequired: true);
                                        }
                                    }
                                    loadedBounds.ExtendBy(((ViewerObject)(object)loadedReconstruction).BoundingBox);
                                    loadedReconstructions.Add(loadedReconstruction);
                                    if (buttonArrangeObjects != null && !PreformMode_ArrangeDisabled)
                                    {
                                        buttonArrangeObjects.IsChecked = true;
                                    }
                                    // The view is refit after each object. With no drop point it
                                    // zooms to the bounds padded by 5.0; with a drop point it only
                                    // zooms out until the bounds are visible.
                                    if (!loadedBounds.IsEmpty)
                                    {
                                        if (!mouseDropPosition.HasValue)
                                        {
                                            ((DentalBaseDotNet.Viewer)(object)Scene).ZoomToBox(loadedBounds.GetExtendedAxisLengthOffset(5.0));
                                        }
                                        else
                                        {
                                            ((DentalBaseDotNet.Viewer)(object)Scene).ZoomOutUntilFullyVisible(new OBox3(loadedBounds));
                                        }
                                    }
                                    if (out_LoadedReconstructionasIfNotNull != null)
                                    {
                                        out_LoadedReconstructionasIfNotNull.Add(loadedReconstruction);
                                    }
                                }
                                catch (Exception innerException2)
                                {
                                    throw new Exception("Nesting.ImportFileException", innerException2);
                                }
                            }
                        }
                        // After all files are processed, any old object whose replacement has no
                        // triangles or is not in the nesting is removed. This covers queue-only
                        // replacements that never entered the scene.
                        if (replacedReconstructions.Count > 0)
                        {
                            foreach (Reconstruction recOld in replacedReconstructions.Keys)
                            {
                                if (existingEntries.FirstOrDefault((Tuple<Reconstruction, string, string, Matrix4> q) => q.Item1 == recOld) != null)
                                {
                                    Reconstruction replacement = replacedReconstructions[recOld];
                                    if (replacement.TriangleCount == 0 || !Nesting.Reconstructions.Contains(replacement))
                                    {
                                        if (!changedEntryNotified)
                                        {
                                            SolverenNotification.Show("NestingQueueChangedNestedEntry", "Nesting", MessageBoxImage.Information, true);
                                        }
                                        changedEntryNotified = true;
                                        Nesting.RemoveReconstruction((ViewerObject)recOld);
                                    }
                                }
                            }
                        }
                        // All placement post-processing is skipped when nothing was added to the
                        // bounds.
                        if (!loadedBounds.IsEmpty)
                        {
                            // Preform placement is tried first. If it places objects, those leave
                            // the list and the bounds and drop point are reset, so the view later
                            // falls back to the default view.
                            List<Reconstruction> preformRecos = InitPreformPlacementIfPossible(importNotInitialDataIfExceptionHappens: true, loadedRecos: loadedReconstructions);
                            if (preformRecos != null && preformRecos.Count > 0)
                            {
                                mouseDropPosition = null;
                                loadedBounds = DentalBaseDotNet.ABox3.EmptyBox;
                                loadedReconstructions.RemoveAll((Reconstruction r) => preformRecos.Contains(r));
                            }
                            else
                            {
                                // External placement is tried only when preform placement did
                                // nothing. Existing manual import data may override the placement
                                // unless the import was nest-now-only.
                                List<Reconstruction> externallyPlaced = InitExternalImportedPlacementIfPossible(importNotInitialDataIfExceptionHappens: true, initIfExistingManualImportData_CanOverridePlacement: add_to_queue_only_or_nest_now_only != false);
                                if (externallyPlaced != null && externallyPlaced.Count > 0)
                                {
                                    // Objects the external placement took out of the nesting are
                                    // dropped from the list.
                                    loadedReconstructions.RemoveAll((Reconstruction rec) => !rec.IsAddedToNesting);
                                    loadedBounds = DentalBaseDotNet.ABox3.EmptyBox;
                                    mouseDropPosition = null;
                                }
                            }
                            // No supports are created in premill abutment mode.
                            if (Nesting != null && !Nesting.InPremillAbutmentMode && loadedReconstructions != null && loadedReconstructions.Count > 0)
                            {
                                List<Reconstruction> reconstructionsNeedingSupports = new List<Reconstruction>();
                                foreach (Reconstruction candidate in loadedReconstructions)
                                {
                                    // Supports are created only for objects that have none yet,
                                    // need them, and have no import type or come from Welnodor.
                                    // Premill abutment mode gets none.
                                    if ((candidate.Supports == null || candidate.Supports.Count == 0) && (string.IsNullOrEmpty(candidate.NestingDataImportType) || candidate.NestingDataImportIsFromWelnodor) && candidate.CreateSupportsRequired)
                                    {
                                        reconstructionsNeedingSupports.Add(candidate);
                                    }
                                }
                                if (reconstructionsNeedingSupports.Count > 0)
                                {
                                    m_Nesting.CreateSupports(reconstructionsNeedingSupports, allowAnimation: true);
                                    ((DentalBaseDotNet.Viewer)(object)Scene).EnforceDrawNow();
                                }
                            }
                            // An empty box or a missing drop point leads to the padded zoom or the
                            // default view. Only a drop with real bounds uses the zoom-out fit.
                            if (!mouseDropPosition.HasValue || loadedBounds.IsEmpty)
                            {
                                if (!loadedBounds.IsEmpty)
                                {
                                    ((DentalBaseDotNet.Viewer)(object)Scene).ZoomToBox(loadedBounds.GetExtendedAxisLengthOffset(5.0));
                                }
                                else
                                {
                                    SetDefaultView();
                                }
                            }
                            else
                            {
                                ((DentalBaseDotNet.Viewer)(object)Scene).ZoomOutUntilFullyVisible(new OBox3(loadedBounds));
                            }
                            ((DentalBaseDotNet.Viewer)(object)Scene).EnforceDrawNow();
                            if (loadedReconstructions.Count > 0)
                            {
                                foreach (Reconstruction loaded in loadedReconstructions)
                                {
                                    // Material and empty-space defaults are reapplied to every
                                    // loaded object after placement and support creation.
                                    loaded.ForceMaterialEmptySpaceToDefaultsButOnlyIfBlankSettingsParameterChanged(forceNow: true);
                                }
                            }
                            if (loadedReconstructions.Count > 0 && ApplicationSettings.NestingShowEditReconstructionControl && ApplicationSettings.NestingShowEditReconstructionControlOnDataImport)
                            {
                                // The hourglass is released while the edit wizard runs and then
                                // taken again, so the wizard is not shown under a busy cursor.
                                if (importHourGlass != null)
                                {
                                    ((IDisposable)(object)importHourGlass).Dispose();
                                    importHourGlass = null;
                                }
                                StartNestingShowEditReconstructionControlOnDataImportWizardIfRequired(loadedReconstructions);
                                if (importHourGlass == null)
                                {
                                    importHourGlass = new HourGlassHolder();
                                }
                                UpdateMaterialTypeFilterByReconstructionIfNoBlockIsLoaded();
                            }
                        }
                        // One message lists every file that failed to load or produced no objects.
                        if (!string.IsNullOrEmpty(failedFiles))
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["NestingDataImportError"] + " " + Environment.NewLine + failedFiles, ConfigBase.Translation["Nesting"], MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        if (out_LoadedQueueEntriesIfNotNull != null && out_LoadedQueueEntriesIfNotNull.Count > 0 && add_to_queue_only_or_nest_now_only == true && _NestingQueueView != null)
                        {
                            _NestingQueueView.BringIntoView(out_LoadedQueueEntriesIfNotNull, true);
                        }
                        // When running CNC controls took the files and objects were loaded,
                        // production may continue automatically if restarting tool calculation is
                        // allowed.
                        if (handledByRunningControls && loadedReconstructions != null && loadedReconstructions.Count > 0 && ApplicationSettings.NestingAllowRestartToolCalculationAfterAutomaticCancel)
                        {
                            if (IsHiddenNestingGUIMode || !ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoDisabledInFullNesting)
                            {
                                // Tool paths are accepted automatically when the auto-accept
                                // setting is on and any loaded object has external nesting
                                // information, or when any control was running or finished before
                                // the import.
                                bool autoAcceptToolPath = ApplicationSettings.NestingAllowImportOfExternalPlacementBlankCreationAutoAcceptAutoRunToolPath && loadedReconstructions.Any((Reconstruction rec) => rec.HasExternalNestingInformation) || anyControlRunningOrFinished;
                                BeginInvokeAutoProceedToProductionAfterExistingPlacement(autoAcceptToolPath);
                            }
                        }
                        return importedFileNames;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the construction phase, including wrapped per-file errors,
                    // is reported, and the method returns null.
                    ErrorReporting.HandleException(new Exception("Nesting.ImportConstructionButton failed with Exception.", ex), false);
                }
                finally
                {
                    _RefreshEntriesInCurrentNestingFromNestinQueueIgnore--;
                    _RefreshEntriesInCurrentNestingDontDiscardThese = null;
                    if (importHourGlass != null)
                    {
                        ((IDisposable)(object)importHourGlass).Dispose();
                        importHourGlass = null;
                    }
                }
                // Reached after the no-loadable-files message or an exception.
                return null;
            }
            finally
            {
                if (nestingAutoQueueLock != null)
                {
                    ((IDisposable)(object)nestingAutoQueueLock).Dispose();
                }
            }
        }

        /// <summary>
        /// Decides, for each loaded object with triangles, whether to open the edit-reconstruction
        /// tool. Objects awaiting manual margin definition always get it.
        /// </summary>
        private void StartNestingShowEditReconstructionControlOnDataImportWizardIfRequired(List<Reconstruction> loadedRecos)
        {
            if (loadedRecos == null || loadedRecos.Count <= 0 || !ApplicationSettings.NestingShowEditReconstructionControlOnDataImport)
            {
                return;
            }
            foreach (Reconstruction item in loadedRecos)
            {
                if (((ViewerObject)(object)item).TriangleCount == 0)
                {
                    continue;
                }
                if (!item.IsManualMarginDefinitionPending.GetValueOrDefault(defaultValue: false))
                {
                    // An object with no import type is skipped, as is one whose type contains
                    // "constructioninfo" (case-insensitive) or "CAMReaderHDPP" (case-sensitive).
                    if (string.IsNullOrEmpty(item.NestingDataImportType) || item.NestingDataImportType.ToLowerInvariant().Contains("constructioninfo") || item.NestingDataImportType.Contains("CAMReaderHDPP"))
                    {
                        continue;
                    }
                    if (item.NestingDataImportIsFrom3OX)
                    {
                        bool showForPremillAbutment = false;
                        // For NestingDataImportIsFrom3OX objects with a premill abutment part, a
                        // setting above 1 always shows the tool. A setting of exactly 1 shows it
                        // only when the abutment library check fails with one of the two listed
                        // errors.
                        if (ApplicationSettings.Nesting3OXImportShowEditReconstructionToolForPremillAbutments > 0 && item.PartsInLocalCS.Any((Reconstruction.Part part) => part.HasPremillAbutmentDesign == true))
                        {
                            if (ApplicationSettings.Nesting3OXImportShowEditReconstructionToolForPremillAbutments > 1)
                            {
                                showForPremillAbutment = true;
                            }
                            else
                            {
                                string error = null;
                                if (!DentalNesting.PremillAbutments.IsPremillAbutmentLibrarySupported(item.Nesting, item, ref error) && (error == "ErrorNoImplantDescriptorFromObject" || error == "ErrorNoCAMDescriptorForSelectedToImplantConfig"))
                                {
                                    showForPremillAbutment = true;
                                }
                            }
                        }
                        // Otherwise the general 3OX setting decides: 0 or less never shows the
                        // tool. 1 shows it only when the object carries import warnings in its
                        // mesh data. 2 or more always shows it.
                        if (!showForPremillAbutment && (ApplicationSettings.Nesting3OXImportShowEditReconstructionTool <= 0 || (ApplicationSettings.Nesting3OXImportShowEditReconstructionTool == 1 && string.IsNullOrEmpty(((ViewerObject)(object)item).GetMeshData_String("SubObject_DataImportWarnings_0")))))
                        {
                            continue;
                        }
                    }
                }
                // Reached by every non-3OX object with another import type, and by every object
                // not skipped above.
                ShowEditReconstructionControl(item, false, true);
            }
        }

        /// <summary>
        /// Loads dropped files and places them at the point where the mouse ray meets the z = 0
        /// plane.
        /// </summary>
        private void scene_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Drops are ignored until both a viewer and a nesting exist.
            if (Scene == null || Nesting == null)
            {
                return;
            }
            using HourGlassHolder hourGlassHolder = new HourGlassHolder();
            using NestingQueueView.NestingAutoQueueLock nestingAutoQueueLock = new NestingQueueView.NestingAutoQueueLock(_NestingQueueView);
            try
            {
                List<string> filesToLoad = DataImport.FetchFilesToLoad(e, true);
                if (filesToLoad != null && filesToLoad.Count > 0)
                {
                    ((DentalBaseDotNet.Viewer)(object)Scene).EnforceDrawNow();
                    DentalBaseDotNet.Vec3? mouseDropPosition = null;
                    DentalBaseDotNet.Ray ray = ((DentalBaseDotNet.Viewer)(object)Scene).MouseRayAtMousePositionOnScreen(e.X, e.Y);
                    DentalBaseDotNet.Vec3 pos = DentalBaseDotNet.Vec3.Zero;
                    // If the ray misses the plane, mouseDropPosition stays null and the import
                    // uses animated default placement.
                    if (ray.Intersect(new DentalBaseDotNet.CPlane(DentalBaseDotNet.Vec3.AxisZ, 0.0), ref pos))
                    {
                        mouseDropPosition = pos;
                    }
                    else if (ray.Intersect(new DentalBaseDotNet.CPlane(DentalBaseDotNet.Vec3.AxisZ, 0.0), ref pos))
                    {
                        mouseDropPosition = pos;
                    }
                    List<Reconstruction> outLoadedReconstructionasIfNotNull = new List<Reconstruction>();
                    // The hourglass is released before the import, which manages its own busy
                    // cursor.
                    hourGlassHolder.Dispose();
                    // Dropped files are nested immediately and not only queued. Any exception is
                    // swallowed, and the GUI is always refreshed afterwards.
                    importNestingFileNamesFromUserSelection(filesToLoad, add_to_queue_only_or_nest_now_only: false, outLoadedReconstructionasIfNotNull, null, mouseDropPosition);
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

        /// <summary>
        /// Shows the copy cursor only when the dragged data yields at least one loadable file. On
        /// an exception, or when nothing loads, the effect stays None.
        /// </summary>
        private void scene_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = System.Windows.Forms.DragDropEffects.None;
            try
            {
                List<string> filesToLoad = DataImport.FetchFilesToLoad(e, false);
                if (filesToLoad != null && filesToLoad.Count > 0)
                {
                    e.Effect = System.Windows.Forms.DragDropEffects.Copy;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when no product-code check is required. It returns false when the check is
        /// needed but the block is missing or already has a code. It returns true when the code is
        /// missing and no dialog is allowed, or when the editor dialog is not confirmed. Choosing
        /// the skip option also ends at the null return.
        /// </summary>
        private bool? IsMaterialBlockProductCodePending(bool showDialog)
        {
            if (ProductCodeHistory.Instance.IsProductCodeCheckBeforeProductionRequired())
            {
                MaterialBlock materialBlock = Nesting.MaterialBlock;
                if (materialBlock != null && string.IsNullOrWhiteSpace(materialBlock.MaterialBlockProductCode))
                {
                    if (!showDialog)
                    {
                        return true;
                    }
                    // Option 0 opens the product-code editor. Any other answer falls through to
                    // the null return.
                    if (MultiMessageBox.Show("Nesting.ProductCodeRequiredButMissing", new string[2] { "Nesting.ProductCodeRequiredButMissing.DefineProductCode", "Nesting.ProductCodeRequiredButMissing.SkipProductCodeAndProceedToProduction" }) == 0)
                    {
                        ProductCodeEditor productCodeEditor = new ProductCodeEditor();
                        // Saving in the editor writes the entered blank info back through
                        // UpdateMaterialBlockProductCode.
                        productCodeEditor.SaveAction = (ProductCodeReaders.BlankInfo value) => UpdateMaterialBlockProductCode(value);
                        productCodeEditor.ProductCode = materialBlock.MaterialBlockProductCode;
                        Window window = CreateOrActivateToolWindow(productCodeEditor, "Nesting.ProductCode.Title");
                        window.Owner = ContainerWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        bool? dialogResult = window.ShowDialog();
                        // A closed or cancelled dialog (false or null) leaves the code pending.
                        if (!dialogResult.GetValueOrDefault())
                        {
                            return true;
                        }
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// Null from the check is treated as not pending. Accept runs only when nothing is pending,
        /// and the changed flag is cleared only if Accept succeeds.
        /// </summary>
        private void saveNestingButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsMaterialBlockProductCodePending(showDialog: true).GetValueOrDefault(defaultValue: false) && Accept())
            {
                nestingChanged = false;
            }
        }

        /// <summary>
        /// Runs the close logic with null sender and event arguments.
        /// </summary>
        public void InvokeCloseNestingButton()
        {
            closeNestingButton_Click(null, null);
        }

        /// <summary>
        /// Closing stops if any tool window refuses to close.
        /// </summary>
        private void closeNestingButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CloseToolWindows(true))
            {
                return;
            }
            NestingGUI nestingGUI = this;
            // Saving is considered only when no close has been received yet and the nesting is
            // neither written nor empty.
            if (nestingGUI != null && !nestingGUI._NestingGUIClosedRecieved && !nestingGUI.NestingWasWrittenOrEmpty)
            {
                // With auto-save, a failed save aborts the close.
                if (ApplicationSettings.NestingAutoSaveOnClosing)
                {
                    if (!nestingGUI.SaveNesting(true, true, true))
                    {
                        return;
                    }
                }
                else
                {
                    // Answer 0 saves and aborts the close if the save fails. Answer 2 cancels.
                    // Answer 1 closes without saving.
                    int answer = MultiMessageBox.Show("NestingSaveSceneOnCloseAppQuestion", new string[3] { "SaveScene_Yes", "SaveScene_No", "SaveScene_Cancel" });
                    if (answer == 0)
                    {
                        if (!nestingGUI.SaveNesting(true, true, true))
                        {
                            return;
                        }
                    }
                    else if (answer == 2)
                    {
                        return;
                    }
                }
            }
            // Without a hosting processor control, the whole application shuts down with exit code
            // 0. Otherwise the host is told the GUI closed.
            if (NestingProcessorControl == null)
            {
                System.Windows.Application.Current.Shutdown(0);
            }
            else
            {
                NestingProcessorControl.NestingGUIClosed(true, true);
            }
        }
    }
}
