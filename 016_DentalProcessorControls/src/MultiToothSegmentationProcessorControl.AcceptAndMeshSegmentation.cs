/*
 * Completes the multi-tooth segmentation step and rebuilds one tooth's mesh from its segmentation.
 * OnAcceptAsync first checks that every tooth to mark is segmented or may be skipped. It then asks
 * how to treat teeth that are already segmented and sets the processor's skipping-wizard-step
 * flags. Next it logs statistics and collects the gingiva and library-model choices. It then runs
 * the processor's FinalizeAction off the UI thread, optionally warns before saving tooth models
 * and the scene, and calls CleanUp. The shared revert map records which flags this accept switched
 * on, so several cancel paths can undo exactly those marks. MeshSegmentation resets labels and
 * stores a correction, generates a new ToothPart in the background, reports errors and hands the
 * result to OnMeshSegmentationFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;
using DentalData.Config;
using DentalData;
using DentalHelperLib;
using welnoDor;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.Views;

namespace DentalProcessorControls
{
    public partial class MultiToothSegmentationProcessorControl : IProcessorControl, IAsyncDisposable
    {
        #region Finalize
        /// <summary>
        /// Returns false to keep the control open whenever a check fails or the user cancels a
        /// dialog; it returns true only after FinalizeAction, the optional saves and CleanUp have
        /// run.
        /// </summary>
        protected override async Task<bool> OnAcceptAsync()
        {
            // Runs before any check, so the backup also happens when the accept is refused later.
            CorrectionTabOpacityUndoBackup();

            // The map records, per tooth, that its skip flag was switched on by this accept, so
            // the undo helper turns off only those flags; an existing map is kept rather than
            // replaced.
            _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor ??= new Dictionary<Tooth, bool?>();

            if (_processor != null && _teeth2Mark != null && _teeth2Mark.Count > 0)
            {
                // A null answer from the per-tooth check counts as allowed; only an explicit false
                // puts the tooth in the error list.
                var notsegmented = _teeth2Mark.Where(t => !(_processor.SkippingWizardStep_IsAllowed(t) ?? true)).ToList();
                if (notsegmented.Count > 0)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("MultiToothSegmentation.NotAllTeethAreSegmentedYet", ToothList.ToothNumbersForDisplay(notsegmented)), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                else if (!(_processor.SkippingWizardStep_IsAllowed(_teeth2Mark, _processor.ApplicableTeethConsideringWorksOnUpperJaw) ?? true))
                {
                    // Reached when every marked tooth passes on its own but the check of the whole
                    // marked set against the applicable teeth fails.
                    SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("MultiToothSegmentation.NotAllTeethAreSegmentedYetButSomeAreRequired", ToothList.ToothNumbersForDisplay(_teeth2Mark)), Title, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // removeExisting means marked teeth get their skip flag set with true;
                // undoActiveForRemovingExisting widens this to all applicable teeth.
                bool removeExisting = false;
                bool undoActiveForRemovingExisting = false;
                // Branch taken when at least one tooth already has a segmentation.
                if (_processor.GetAllSegmentedTeeth().Count > 0)
                {
                    int result = -1;
                    bool askedWithDiscardAll = false;
                    // The three-button dialog with a discard-all option is offered only when
                    // skipping is allowed for all teeth and the whole applicable set passes the
                    // set check.
                    if (_processor.SkippingWizardStep_IsAllowedForAllTeeth ?? true)
                    {
                        if (_processor.SkippingWizardStep_IsAllowed(_processor.ApplicableTeethConsideringWorksOnUpperJaw, _processor.ApplicableTeethConsideringWorksOnUpperJaw) ?? true)
                        {
                            // Button indices: 0 keeps existing segmentations, 1 discards them all,
                            // 2 cancels.
                            result = MultiMessageBox.Show(Title, ConfigBase.Translation.StringFormat("MultiToothSegmentation.SomeButNotAllTeethAreSegmented", ToothList.ToothNumbersForDisplay(_teeth2Mark), ToothList.ToothNumbersForDisplay(_processor.GetAllSegmentedTeeth())), Window.GetWindow(this), [new MultiMessageBoxItemData(ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.Yes.Title"], ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.Yes.Description"], ConfigBase.Icon["SomeButNotAllTeethAreSegmented.Yes"]), new MultiMessageBoxItemData(ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.YesDiscardAll.Title"], ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.YesDiscardAll.Description"], ConfigBase.Icon["SomeButNotAllTeethAreSegmented.YesDiscardAll"]), new MultiMessageBoxItemData(ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.No.Title"], ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.No.Description"], ConfigBase.Icon["Cancel.Icon"])], MessageBoxImage.Question);
                            askedWithDiscardAll = true;
                        }
                    }
                    if (!askedWithDiscardAll)
                    {
                        // Two-button fallback without discard-all; its second button (index 1) is
                        // cancel, so it is remapped to 2 to fit the shared index scheme.
                        result = MultiMessageBox.Show(Title, ConfigBase.Translation.StringFormat("MultiToothSegmentation.SomeButNotAllTeethAreSegmented", ToothList.ToothNumbersForDisplay(_teeth2Mark), ToothList.ToothNumbersForDisplay(_processor.GetAllSegmentedTeeth())), Window.GetWindow(this), [new MultiMessageBoxItemData(ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.Yes.Title"], ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.Yes.Description"], ConfigBase.Icon["SomeButNotAllTeethAreSegmented.Yes"]), new MultiMessageBoxItemData(ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.No.Title"], ConfigBase.Translation["MultiToothSegmentation.SomeButNotAllTeethAreSegmented.No.Description"], ConfigBase.Icon["Cancel.Icon"])], MessageBoxImage.Question);
                        // Example: the user picks the second button, result 1 becomes 2, and the
                        // check below returns false instead of discarding everything.
                        if (result == 1)
                            result = 2;
                    }

                    // -1 comes from closing the dialog without a button; 2 is the explicit cancel.
                    if (result < 0 || result >= 2) // Abbruch, z.B. ESC-Taste bzw. der letzte Button
                        return false;
                    else if (result == 1)
                    {
                        // Discard-all flags the applicable teeth for skipping below and removes
                        // every segmented tooth.
                        undoActiveForRemovingExisting = true;
                        foreach (var s in _processor.GetAllSegmentedTeeth())
                        {
                            var t = s?.Tooth;
                            if (t != null)
                            {
                                RemoveSegmentedTooth(t);
                                // Removing a tooth can leave _processor cleared, so the loop stops
                                // and the accept is refused.
                                if (_processor == null)
                                    return false;
                            }
                        }
                    }
                    // Both the keep and the discard answers lead to skip flags being set.
                    if (result == 0 || result == 1)
                        removeExisting = true;
                }
                else if (!ApplicationSettings.MultiToothSegmentationShowSkipWizardButtonThenDontAskWithMessageBox || !ApplicationSettings.MultiToothSegmentationShowSkipWizardButton)
                {
                    // Shown when nothing is segmented and the settings do not allow a silent skip;
                    // button 0 skips the segmentation, button 1 returns to it. When both
                    // skip-button settings are on, the else branch sets removeExisting without
                    // asking.
                    var btnResults = new List<MultiMessageBoxItemData> { new (ConfigBase.Translation["MultiToothSegmentation.NoTeethSegmentedYet.Yes"], ConfigBase.Translation[""], ConfigBase.Icon["MultiToothSegmentationProcessor.Skip_32x32"]), new (ConfigBase.Translation["MultiToothSegmentation.NoTeethSegmentedYet.No"], ConfigBase.Translation[""], ConfigBase.Icon["MultiToothSegmentationProcessor.ContinueSegmentation.Icon"]) };
                    var result = MultiMessageBox.Show(Title, ConfigBase.Translation.StringFormat("MultiToothSegmentation.NoTeethSegmentedYet", ToothList.ToothNumbersForDisplay(_teeth2Mark)), Window.GetWindow(this), btnResults, MessageBoxImage.Question);
                    // Example: result 0 skips and flags all applicable teeth; result 1 or -1
                    // returns false and leaves the user in the segmentation.
                    if (result < 0 || result >= 1) // Abbruch, z.B. ESC-Taste bzw. der letzte Button
                        return false;
                    else if (result == 0)
                    {
                        undoActiveForRemovingExisting = true;
                        removeExisting = true;
                    }
                }
                else
                    removeExisting = true;

                // A tooth goes into the revert map only if its flag was not active yet, so undo
                // never clears a flag that was set before this accept.
                if (undoActiveForRemovingExisting)
                {
                    foreach (var t in _teeth2Mark.Union(_processor.ApplicableTeethConsideringWorksOnUpperJaw).Distinct())
                    {
                        if (!_processor.SkippingWizardStep_IsActive(t))
                            _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor[t] = true;
                        _processor.SkippingWizardStep_MarkActive(t, true);
                    }
                }
                else if (removeExisting)
                {
                    // Without discard-all, only marked teeth and teeth defined as missing are
                    // flagged, not all applicable teeth.
                    _teethDefinedAsMissing ??= [];
                    foreach (var t in _teeth2Mark.Union(_teethDefinedAsMissing).Distinct())
                    {
                        if (!_processor.SkippingWizardStep_IsActive(t))
                            _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor[t] = true;
                        _processor.SkippingWizardStep_MarkActive(t, true);
                    }
                }

                // Every tooth that still has a segmentation is flagged as well, with the call form
                // that omits the second argument used above.
                foreach (var s in _processor.GetAllSegmentedTeeth())
                {
                    var t = s?.Tooth;
                    if (t != null)
                    {
                        if (!_processor.SkippingWizardStep_IsActive(t))
                            _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor[t] = true;
                        _processor.SkippingWizardStep_MarkActive(t);
                    }
                }
            }

            // Runs even when there are no teeth to mark, since it lies outside the block above.
            MarkCurrentApplicableExistingSegmentedTeethAsExistingInScan();
            if (_teethDefinedAsMissing != null && _teethDefinedAsMissing.Count > 0)
            {
                foreach (var t in _teethDefinedAsMissing)
                {
                    // A tooth defined as missing is flagged only while it has no segmented part; a
                    // tooth with a segmentation keeps the flag set above.
                    if (_processor.GetSegmentedToothPart(t) == null)
                    {
                        if (!_processor.SkippingWizardStep_IsActive(t))
                            _processor.SkippingWizardStep_MarkActiveRevertInReattachProcessor[t] = true;
                        _processor.SkippingWizardStep_MarkActive(t, true);
                    }
                }
            }

            // Statistik, AcceptedSegmentedTeethWithCorrectionCount
            if (_processor != null && _processor.GetAllSegmentedTeeth().Count > 0)
            {
                // Statistics keys depend on the correction count; for example, 3 applied
                // corrections log "AcceptedSegmentedTeethWithCorrectionsCount_3".
                StatisticsLogUsage("AcceptedSegmentedTeeth");
                if (CorrectedTeethApplied.Count > 0)
                    StatisticsLogUsage("AcceptedSegmentedTeethWithCorrections");
                else
                    StatisticsLogUsage("AcceptedSegmentedTeethWithoutCorrections");
                StatisticsLogUsage("AcceptedSegmentedTeethWithCorrectionsCount_" + CorrectedTeethApplied.Count);
            }
            else
            {
                StatisticsLogUsage("AcceptedWithoutAnySegmentedTeeth");
            }

            // The gingiva question is asked only while the processor holds no stored decision and
            // at least one tooth is segmented.
            if (_processor != null && !_processor.GenerateGingivaAfterSegmentationOnFinalizeAction.HasValue && _processor.GetAllSegmentedTeeth().Count > 0)
            {
                int result = MultiMessageBox.Show(Title, "MultiToothSegmentationGenerateGingivaQuestion", Window.GetWindow(this), MessageBoxImage.Question, ["MultiToothSegmentationGenerateGingivaQuestion.Yes", "MultiToothSegmentationGenerateGingivaQuestion.No", "MultiToothSegmentationGenerateGingivaQuestion.Cancel"]);
                // Cancelling here reverts the skip flags set above before refusing the accept.
                if (result < 0 || result >= 2) // Abbruch, z.B. ESC-Taste bzw. der letzte Button
                {
                    UndoSkippingWizardStep_MarkActiveRevertInReattachProcessor();
                    return false;
                }
                // Button 0 means generate gingiva and button 1 means don't; the answer is also
                // kept in GenerateGingivaAfterSegmentationOnFinalizeActionLast.
                _processor.GenerateGingivaAfterSegmentationOnFinalizeAction = result == 0;
                GenerateGingivaAfterSegmentationOnFinalizeActionLast = result == 0;
            }

            // Mapping der segmentierten Zähne auf die Bibliothożekte
            if (_processor != null && cbUseSegmentedTeethAsLibraryModels.Visibility == Visibility.Visible && (cbUseSegmentedTeethAsLibraryModels.IsChecked ?? false))
            {
                // Only applies when the library-model checkbox is visible and checked. Teeth
                // without a tooth, without a reconstruction type listed in
                // TeethWithReconstructions, or of the egdXt or egdHt types are dropped.
                var segTeeth = _processor.GetAllSegmentedTeeth();
                segTeeth?.RemoveAll(s => s.Tooth == null || !DentalData.ReconstructionTypeCollection.TeethWithReconstructions.Contains(s.Tooth.ReconstructionType) || s.Tooth.ReconstructionType == ReconstructionType.egdXt || s.Tooth.ReconstructionType == ReconstructionType.egdHt);
                if (segTeeth != null && segTeeth.Count > 0 && segTeeth != null)
                {
                    // These teeth already have a reconstruction or abutment part, which a
                    // generated library model would overwrite.
                    var segTeethRestoAlreadyExist = segTeeth.Where(tp => tp.Tooth != null && (tp.Tooth[ToothPartType.Reconstruction] != null || tp.Tooth[ToothPartType.Abutment] != null)).ToList();
                    if (segTeethRestoAlreadyExist.Count > 0)
                    {
                        // Button 0 overwrites and keeps all teeth, button 1 leaves those teeth
                        // out, and cancel or closing returns false.
                        var btnResult = MultiMessageBox.Show(Title, ConfigBase.Translation.StringFormat("MultiToothSegmentation.UseSegmentedAsLibraryModelsAlreadyExistsOverwriteQuestion", ToothList.ToothNumbersForDisplay(segTeethRestoAlreadyExist)), Window.GetWindow(this), MessageBoxImage.Question, ["MultiToothSegmentation.UseSegmentedAsLibraryModelsAlreadyExistsOverwriteQuestion.Yes", "MultiToothSegmentation.UseSegmentedAsLibraryModelsAlreadyExistsOverwriteQuestion.No", "MultiToothSegmentation.UseSegmentedAsLibraryModelsAlreadyExistsOverwriteQuestion.Cancel"]);
                            //Restoration Model Exists
                        if (btnResult < 0 || btnResult >= 2) // Abbruch, z.B. ESC-Taste bzw. der letzte Button
                            return false;
                        if (btnResult == 1)
                        {
                            segTeeth.RemoveAll(x => segTeethRestoAlreadyExist.Contains(x));
                        }
                    }
                    // The processor generates restorative models for this list during
                    // FinalizeAction; if no teeth remain, the list is set to null.
                    _processor.GenerateRestorativeToothModelsAfterSegmentationOnFinalizeActionForTheseTeeth = segTeeth.Select(x => x.Tooth).ToList();
                }
                else
                    _processor.GenerateRestorativeToothModelsAfterSegmentationOnFinalizeActionForTheseTeeth = null;
            }

            // A missing tooth is an applicable tooth without a segmented part; the session event
            // records them together with the teeth defined as missing.
            var missingTeeth = _processor.ApplicableTeeth.Where(t => _processor.GetSegmentedToothPart(t) == null).ToList();
            if (missingTeeth.Count > 0)
                ErrorReporting.AddSessionEvent($"MultiToothSegmentationEndsWithMissingTeeth(ProcessorType={_processor.GetType()}, ApplicableTeeth={ToothList.ToothNumbersForFileNames(_processor.ApplicableTeeth)}, MissingTeeth={ToothList.ToothNumbersForFileNames(missingTeeth)}, ExplicitelyMarkedAsMissing=MissingTeeth={ToothList.ToothNumbersForFileNames(_teethDefinedAsMissing)})");
            else
                ErrorReporting.AddSessionEvent($"MultiToothSegmentationEndsWithAllTeeth(ProcessorType={_processor.GetType()}, ApplicableTeeth={ToothList.ToothNumbersForFileNames(_processor.ApplicableTeeth)})");

            // FinalizeAction runs through callFuncAsync while the UI shows busy state; the inner
            // HourGlassHolder covers the worker side too.
            using (new HourGlassHolder())
            using (new AutoUpdateIsBusyToUI(this))
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    using (new HourGlassHolder())
                        _processor.FinalizeAction();
                });

            // A false result from the post-finalize hook reverts the skip flags and refuses the
            // accept.
            if (!await OnAcceptAsyncAfterFinalizeActionBeforeSaveAndCleanup())
            {
                UndoSkippingWizardStep_MarkActiveRevertInReattachProcessor();
                return false;
            }
            if (AcceptAutoSaveToothModels)
            {
                var myWin = Window.GetWindow(this);
                bool cancel = false;
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    DentalHelperLib.Processor.Model model = _processor.FirstParentModel?.Model;
                    // Only applicable teeth whose skip flag is active and that exist as a model or
                    // restoration in the parent model are listed for saving.
                    var toSave = _processor.ApplicableTeeth?.Where(t => _processor.SkippingWizardStep_IsActive(t) && t.ExistsAndIsModelOrRestoration(model)).ToList();
                    if (toSave != null && toSave.Count > 0)
                    {

                        // Records whether the main window showed the wait cursor before the
                        // dialog; this decides below whether its cursor is reset directly or
                        // through its dispatcher.
                        var mouseUp = Application.Current.MainWindow.Cursor == Cursors.Wait;
                        try
                        {
                            // The warning is shown on the UI side at Render priority, with the
                            // cursor override cleared so the dialog shows a normal pointer.
                            _ = solverenGlobals.SystemEnvironment.Current.Direct(() =>
                            {
                                Mouse.OverrideCursor = null;
                                Mouse.UpdateCursor();

                                string msg;
                                if (AcceptAutoSaveToothModelsOnlyWhenCorrectionsWereApplied)
                                {
                                    msg = "saveFilesSegmentationCorrectionAbortTimeout";
                                    _processorAbortedByUserTimeoutCts?.Dispose();
                                    // In this mode a 20-second token source calls cancelProcessor
                                    // when it expires; any previous source is disposed first.
                                    _processorAbortedByUserTimeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
                                    _processorAbortedByUserTimeoutCts.Token.Register(cancelProcessor);
                                }
                                else
                                    msg = "saveFilesSegmentationCorrectionAbort";
                                // The message is split into chunks before display. Any answer
                                // other than OK cancels the timeout, which runs cancelProcessor at
                                // once, and sets cancel.
                                if (SolverenMessageBox.Show([.. ConfigBase.Translation.StringFormat(msg, ToothList.ToothNumbersForDisplay(toSave)).SplitInChunksOfMaxLength()], welnoDor.solverenGlobals.LicenseManager.getProductAndVersionName(), MessageBoxButton.OK, MessageBoxImage.Warning) != MessageBoxResult.OK)
                                {
                                    if (_processorAbortedByUserTimeoutCts != null)
                                        _processorAbortedByUserTimeoutCts.Cancel();
                                    cancel = true;
                                    return;
                                }
                            }, DispatcherPriority.Render); // Render
                            if (mouseUp)
                                myWin.Cursor = Cursors.Arrow;
                            else
                                _ = myWin.Dispatcher.Invoke(() => myWin.Cursor = Cursors.Arrow, DispatcherPriority.Render); // Render
                        }
                        catch (Exception ex) { ex.ReportException(); }
                    }
                });
                // A cancelled save warning reverts the skip flags and refuses the accept.
                if (cancel)
                {
                    UndoSkippingWizardStep_MarkActiveRevertInReattachProcessor();
                    return false;
                }
            }

            // A non-null prefix forces the scene save, including tooth faces, even without
            // changes.
            if (AcceptAutoSaveScenePrefix != null)
                await AutoSaveSceneToProjectDirForProcessorAsync(forceAutoSave: true, saveToothFacesAfterSceneToProjectDirEvenIfHasNoChanges: true, fileNamePrefix: AcceptAutoSaveScenePrefix);
            // _closing is set before CleanUp, and true is returned only after both.
            _closing = true;
            CleanUp();

            return true;
        }
        #endregion // Finalize

        #region Methods
        /// <summary>
        /// Returns null when there is no processor or tooth, or when the processor is cleared while
        /// the mesh is built.
        /// </summary>
        protected async Task<ToothPart> MeshSegmentation(Tooth? t, bool restoreFeatureLabel, bool? wasUserMouseClickOnMeshEvent = null, bool? meshSegmentationTriggeredFromCorrectionTab = null)
        {
            if (_processor == null || t == null)
                return null;
            // The stored feature label is restored only if requested and the restore succeeds;
            // otherwise the label is rebuilt from the weights.
            if (!(restoreFeatureLabel && _processor.RestoreSegmentationFeatureLabel(t, false)))
                _processor.SetFeatureLabelFromWeight(t);
            // The correction is stored before the previously generated part is removed, so the new
            // part replaces it rather than adding to it.
            _processor.StoreCorrection(t);
            t?.RemovePart(_processor.GeneratedToothPart(t));
            // Texture display and freeforming are switched off before the new mesh is built.
            SwitchFromTexture();
            DeactivateFreeforming();
            // The mesh is created off the UI thread from the segmentation and the tooth's defined
            // occlusal axis.
            ToothPart generatedToothPart = await AsyncAwaitHelper.callFuncAsync(() =>
            {
                using (new HourGlassHolder())
                    return _processor.CreateMeshFromSegmentation(_processor.GetDefinedOcclusalAxisOrNaNOrZero(t), t); // OcclusalAxis
            });
            // _processor is checked again because it can be cleared while the await runs.
            if (_processor == null)
                return null;
            // A processor error is logged, shown and then reset, so the next generation starts
            // without it.
            if (_processor != null && _processor.ProcessorException != null && _processor.ProcessorException.Error)
            {
                StatisticsLogUsage("ToothMeshGenerationFailed");
                _processor.ProcessorException.ShowToothProcessorErrorToUser(false, "MultiToothSegmentation.ToothMeshGenerationFailed.Error", Title);
                _processor.ProcessorExceptionReset();
            }
            // The finished callback is called also after an error, with whatever part was
            // returned.
            OnMeshSegmentationFinished(generatedToothPart, wasUserMouseClickOnMeshEvent, meshSegmentationTriggeredFromCorrectionTab);
            return generatedToothPart;
        }
        #endregion // Methods
    }
}
