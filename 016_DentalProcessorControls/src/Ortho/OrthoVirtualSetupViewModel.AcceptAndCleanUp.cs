/*
 * Ends an orthodontic virtual setup session and keeps brackets and gingiva in step with tooth
 * movements while it runs. Accepting stores the steps in the jaw, resets segment matrices,
 * rebuilds gingiva and can drop unbacked ortho parts. It then generates restorative tooth models
 * on a background call, clears processor records, optionally saves tooth models and auto-saves the
 * scene. Rejecting resets all segmented parts and undoes the processor action. Alignment edits
 * record the moved part's matrix into the current step and push undo data. CleanUp unhooks the
 * handlers on the align control, scene and parts to modify, and sets _cleanedUp so Dispose does
 * not run it twice.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.SolverenOrtho;
using DentalGUIHelper;
using DentalHelperLib;
using DentalHelperLib.Ortho;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace DentalProcessorControls.Ortho
{
    internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
    {
        /// <summary>
        /// Mesh-change handler on each applicable tooth's part to modify; CleanUp unhooks it again.
        /// Only a changed ToothPart of type Bracket has an effect: it is moved to follow its tooth.
        /// sendLaterAgainPlease is never set.
        /// </summary>
        private void p_OnMeshChanged(ViewerObject objThatChanged, bool MeshCoordinateSystemTransformationChanged, bool VertexPositionDataChanged, bool TriangleIndexDataChanged, int MeshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            // Returns when no processor is attached, so a mesh event arriving then does nothing.
            if (m_processor == null)
            {
                return;
            }
            var tp = objThatChanged as ToothPart;
            if (tp == null)
            {
                return;
            }
            if (tp.PartType == ToothPartType.Bracket)
            {
                OrthoBracketProcessor.MoveBracketWithTooth(m_processor, tp.Tooth);
            }
        }

        /// <summary>
        /// Builds the default step list and then refreshes the accept button from it.
        /// </summary>
        private void AddDefaultSteps()
        {
            // The first step carries the initial-step keyword as its name and is flagged as the
            // initial setup after its info is updated.
            IntermediateStep bottomXIntermediateStep = new IntermediateStep();
            bottomXIntermediateStep.Name = IntermediateStep.InitialStepNameKeyword;
            UpdateStepInfo(bottomXIntermediateStep);
            bottomXIntermediateStep.IsInitialSetup = true;
            IntermediateSteps.Add(bottomXIntermediateStep);

            // In FiPoS-only mode or with the FiPoS service processor there is one step; otherwise
            // a second, unnamed step is added after the initial one.
            if (!AllowFiposGenerationOnly && !(m_processor is OrthoVirtualSetupFiposServiceProcessor))
            {
                bottomXIntermediateStep = new IntermediateStep();
                IntermediateSteps.Add(bottomXIntermediateStep);
                UpdateStepInfo(bottomXIntermediateStep);
            }

            UpdateAcceptButtonState();
        }

        /// <summary>
        /// Returns false only when the user cancels tooth model saving, and then the second
        /// notification and CleanUp are skipped; every other path ends with CleanUp and true. A
        /// null autoSaveScene is treated as a finished task.
        /// </summary>
        public async Task<bool> AcceptAsyncViewModel(Func<Task> autoSaveScene)
        {
            // Any pending FiPoS generator step addition is cancelled before the step list is
            // stored.
            await CancelAddStepFromFiposGenerator();

            // The current step's transformations are applied and its Guid is recorded on the jaw;
            // the initial step keeps its step info unchanged.
            if (_currentStep != null)
            {
                ApplyTransformations();
                if (!_currentStep.IsInitialSetup.GetValueOrDefault(false))
                {
                    UpdateStepInfo(_currentStep);
                }
                Jaw.OrthoData.IntermediateStepGuid = _currentStep.Guid;
            }
            ShowMovedTeethNotification();

            // Steps go into mesh data, and the collected FiPoS Rx entries are appended to the
            // jaw's list rather than replacing it.
            _dataManager.StoreStepsInMeshData(IntermediateSteps);
            Jaw.OrthoData.FiposRxDataList.AddRange(_fiposRxDataList);

            // Read once here, before parts are removed or models generated, so every later branch
            // sees the same value.
            bool HasNonInitialSteps = this.HasNonInitialSteps;

            if (_alignControl != null)
            {
                _alignControl.ChildObjectRemoveAll();
            }

            // Only ModelSegment and VirtualOccluderModel parts go back to identity; other parts
            // keep their placed matrices. Parts whose IsUpper is null fall into neither jaw set
            // and are not reset.
            foreach (var tp in GetSegmentedTeethInJaw(true).Union(GetSegmentedTeethInJaw(false)))
            {
                if (tp.PartType == ToothPartType.ModelSegment || tp.PartType == ToothPartType.VirtualOccluderModel)
                {
                    tp.MatrixToWorld = Matrix4.Identity;
                }
            }

            // Gingiva is rebuilt only for a jaw that has applicable teeth.
            if (m_processor.ApplicableTeethUpper.Count > 0)
            {
                UpdateGingiva(true);
            }

            if (m_processor.ApplicableTeethLower.Count > 0)
            {
                UpdateGingiva(false);
            }

            using (new DentalBaseDotNet.HourGlassHolder())
            {
                // With this setting and only the initial step present, every tooth that has an
                // undo backup loses the ortho restorative plan parts the backup does not hold by
                // reference; they are removed and disposed.
                if (ApplicationSettings.OrthoVirtualToothSetupWhenOnlyInitialToothSetupsAreThereRemoveNewOrthoPlannedTooth && !HasNonInitialSteps)
                {
                    foreach (var Tooth in GetJaw().Teeth)
                    {
                        if (m_processor.UndoActionBackup.GetExistingBackupToothForNumber(Tooth.ToothNumber) != null)
                        {
                            foreach (var tp in Tooth.GetPartsOfTypes(ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan))
                            {
                                if (!m_processor.UndoActionBackup.IsPartInBackupByReferenceCheckOnly(tp))
                                {
                                    tp.RemovePart();
                                    tp.Dispose();
                                }
                            }
                        }
                    }
                }

                // Assigned inside the background call below and read after the await.
                Dictionary<DentalData.ToothPart, DentalData.ToothPart> generatedToothLibraryList = null;

                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    using (new DentalBaseDotNet.HourGlassHolder())
                    {
                        // Example: only the initial step exists and the do-not-generate setting is
                        // on, so this is false. No restorative models or pulpa zone are made, but
                        // FinalizeAction still runs.
                        var doRestorativeStuff = HasNonInitialSteps || !ApplicationSettings.OrthoVirtualToothSetupWhenOnlyInitialToothSetupsAreThereDoNotGenerateOrthoRestos;

                        if (DentalData.Config.ApplicationSettings.OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModels && doRestorativeStuff)
                        {
                            var moreTeeth = OrthoRestorativeTeeth;

                            // allTeeth refers to the same list as moreTeeth, so teeth added below
                            // are added to that list as well.
                            var allTeeth = moreTeeth;

                            // Extends the list with teeth carrying a bridge preparation, but only
                            // in a jaw that already has a restorative target tooth or an
                            // applicable tooth with a bracket.
                            if (moreTeeth.Count > 0 &&
                                DentalData.Config.ApplicationSettings.OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModelsAlsoAllPonticsInSameJaw)
                            {
                                bool upperJawHasRestorations = moreTeeth.Any(x => x.IsUpper.GetValueOrDefault(false));
                                bool lowerJawHasRestorations = moreTeeth.Any(x => x.IsLower.GetValueOrDefault(false));

                                bool upperJawApplicableTeethHaveBridge = m_processor.ApplicableTeethUpper.Any(t => t.GetPartByType(ToothPartType.Bracket) != null);
                                bool lowerJawApplicableTeethHaveBridge = m_processor.ApplicableTeethLower.Any(t => t.GetPartByType(ToothPartType.Bracket) != null);

                                foreach (var tooth in GetJaw().Teeth)
                                {
                                    if (tooth[ToothPartType.BridgePreparation] == null) continue;

                                    // Example: an upper tooth with a bridge preparation is skipped
                                    // when no upper restorative tooth exists and no upper
                                    // applicable tooth has a bracket. A tooth with neither IsUpper
                                    // nor IsLower set passes both filters.
                                    if (!(upperJawHasRestorations || upperJawApplicableTeethHaveBridge) && tooth.IsUpper.GetValueOrDefault(false)) continue;
                                    if (!(lowerJawHasRestorations || lowerJawApplicableTeethHaveBridge) && tooth.IsLower.GetValueOrDefault(false)) continue;

                                    if (!moreTeeth.Contains(tooth) &&
                                        !allTeeth.Contains(tooth))
                                    {
                                        // Teeth outside the applicable set get an undo backup
                                        // before they are passed to model generation.
                                        if (!m_processor.ApplicableTeeth.Contains(tooth))
                                        {
                                            m_processor.UndoActionStoreBackup(tooth);
                                        }
                                        allTeeth.Add(tooth);
                                    }
                                }
                            }

                            // Returns a map from each source part to its generated part, or null;
                            // nothing is finalized or blended here.
                            generatedToothLibraryList = OrthoVirtualSetupProcessor.CreateOrthoPlanRestorativeToothModels(
                                allTeeth,
                                createRotatedBackup: false,
                                autoFinalize: false,
                                blending: false,
                                statusChangeNotHandledithin: false,
                                watchDog: AsyncAwaitHelper.WatchDog);

                            if (generatedToothLibraryList != null)
                            {
                                foreach (var tp in generatedToothLibraryList.Keys)
                                {
                                    // Where a bridge preparation produced a virtual pontic, the
                                    // pontic is shown and the preparation hidden.
                                    if (tp.PartType == ToothPartType.BridgePreparation && DentalData.Config.ApplicationSettings.OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModelsAlsoAllPonticsInSameJaw)
                                    {
                                        var generated = generatedToothLibraryList[tp];
                                        if (generated != null && generated.PartType == ToothPartType.VirtualPontic)
                                        {
                                            generated.Visible = true;
                                            tp.Visible = false;
                                        }
                                    }
                                }
                            }
                        }

                        // OrthoRestorativeTeeth is computed again on each access, so this count
                        // reflects the parts present after model generation.
                        if (doRestorativeStuff && DentalData.Config.ApplicationSettings.OrthoVirtualToothSetupGenerateVirtualPulpaProtectionZone && OrthoRestorativeTeeth.Count > 0)
                        {
                            VirtualPreparationProcessor.CreateOrUpdateGenerateVirtualPulpaProtectionZone(OrthoRestorativeTeeth, true, AsyncAwaitHelper.WatchDog);
                        }

                        // Runs inside the background call whatever the restorative settings
                        // decide.
                        m_processor.FinalizeAction();
                    }
                });

                // The notification lists the tooth numbers of the generated parts and is shown
                // only when at least one was made.
                if (generatedToothLibraryList != null && generatedToothLibraryList.Count > 0)
                {
                    SolverenNotification.Show(Translation.StringFormat("OrthoVirtualToothSetupGenerateOrthoPlanRestorativeToothModelsInformation", ToothList.ToothNumbersForDisplay(generatedToothLibraryList.Values, true)), Title,
                        System.Windows.MessageBoxImage.Information);
                }

                // Depending on the two trigger settings, the record of the correct-placement and
                // freeform processors is cleared on each plan restorative tooth model of the
                // applicable teeth.
                foreach (var tooth in m_processor.ApplicableTeeth)
                {
                    foreach (var tp in tooth.GetPartsOfTypes(ToothPartTypeCollection.OrthoPlanRestorativeToothModels))
                    {
                        if (ApplicationSettings.OrthoRestorativeTriggerCorrectPlacementAfterVirtualSetup)
                        {
                            tp.ClearProcessorsUsed(typeof(OrthoRestorativesCorrectPlacementProcessor));
                            tp.ClearProcessorsUsed(typeof(CorrectPlacementProcessor));
                        }
                        if (ApplicationSettings.OrthoRestorativeTriggerFreeformAfterVirtualSetup)
                        {
                            tp.ClearProcessorsUsed(typeof(FreeformProcessor));
                        }
                    }
                }

                if (ApplicationSettings.OrthoSaveToothModels && ApplicationSettings.OrthoSaveToothModelsAfterVirtualSetup)
                {
                    // Set by reference inside the background call; a true value makes the method
                    // return false before the scene auto-save and cleanup.
                    var cancel = false;
                    await AsyncAwaitHelper.callFuncAsync(() =>
                    {
                        ScanInfoWriter.SaveToothModelsAutomaticallyToProjectDirIfPossible(GetJaw(), m_processor.GetAllPartsToModify(true), true, cancel: ref cancel);
                    });

                    if (cancel) return false;
                }

                await (autoSaveScene?.Invoke() ?? Task.CompletedTask);
            }

            ShowMovedTeethNotification();

            CleanUp();
            return true;
        }

        /// <summary>
        /// Unlike accept, every segmented part is reset to identity, not only model segments,
        /// before the processor action is undone. It always returns true.
        /// </summary>
        public override async Task<bool> RejectAsync()
        {
            await CancelAddStepFromFiposGenerator();

            foreach (var tp in GetSegmentedTeethInJaw(true).Union(GetSegmentedTeethInJaw(false)))
            {
                tp.MatrixToWorld = Matrix4.Identity;
            }

            using (new DentalBaseDotNet.HourGlassHolder())
            {
                m_processor.UndoAction();
            }

            CleanUp();
            return true;
        }

        /// <summary>
        /// A null Processor makes the call do nothing. The finally block nulls it, so a second
        /// Dispose also returns early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (Processor == null) return;

                // Set before CleanUp runs, so code running during cleanup can see that disposal is
                // in progress.
                _IsDisposing = true;

                // CleanUp runs here only if accept or reject has not already run it.
                if (!_cleanedUp)
                {
                    _cleanedUp = true;
                    CleanUp();
                }

                base.Dispose(disposing);

                RxFormAdapter?.Dispose();
                IntermediateStepDetailsViewModel?.Dispose();
                FiposEngineSelection?.Dispose();
                FiposGenerator.Value.PropertyChanged -= UpdateDownloadButton;
            }
            finally
            {
                Processor = null;
            }
        }

        /// <summary>
        /// Splits the teeth into moved and never-moved groups; a null moved result counts as never
        /// moved. Moved teeth whose parameters give a negative mode, meaning defined as
        /// non-movable, are always logged as a session event. If the setting is on, they also
        /// trigger a warning consolidated under one message id.
        /// </summary>
        public static void ShowMovedTeethNotification(List<Tooth> ApplicableTeeth, string Title, string CurrentStepNameForDisplay)
        {
            var movedTeeth = ApplicableTeeth.Where(t => DataManager.HasOrthoToothBeenMoved(t).GetValueOrDefault(false)).ToList();
            var neverMovedTeeth = ApplicableTeeth.Where(t => !movedTeeth.Contains(t)).ToList();

            foreach (var tooth in movedTeeth)
            {
                var toolMode = DataManager.GetCurrentOrthoMoveableToothModeFromToothParameters(tooth);
                if (toolMode < 0)
                {
                    if (ApplicationSettings.OrthoVirtualToothSetupShowMovedTeethNotificationsIfMismatchToParameter)
                    {
                        SolverenNotification.ShowOrConsolidate(
                            Translation.StringFormat("OrthoToothHasBeenMovedButDefinedAsNonMovableWarning", tooth.ToothNumberForDisplay), 
                            Title,
                            System.Windows.MessageBoxImage.Warning, 
                            messageGuid: "OrthoToothHasBeenMovedButDefinedAsNonMovableWarning");
                    }
                    ErrorReporting.AddSessionEvent($"OrthoToothHasBeenMovedButDefinedAsNonMovableWarning(Tooth={tooth.ToothNumber})");
                }
            }

            // Example: three teeth with one moved gives the mixed message; an empty list gives the
            // no-movement message, since the moved count is zero.
            if (ApplicationSettings.OrthoVirtualToothSetupShowMovedTeethNotifications)
            {
                if (movedTeeth.Count > 0 && neverMovedTeeth.Count > 0)
                {
                    SolverenNotification.Show(Translation.StringFormat("OrthoToothHasBeenMovedInformationMixed", ToothList.ToothNumbersForDisplay(movedTeeth, neverMovedOnly: true),
                        ToothList.ToothNumbersForDisplay(neverMovedTeeth, neverMovedOnly: true), CurrentStepNameForDisplay), Title,
                        System.Windows.MessageBoxImage.Information);
                }
                else if (movedTeeth.Count == 0)
                {
                    SolverenNotification.Show(Translation.StringFormat("OrthoToothHasBeenMovedInformationNoMovementAtAll", ToothList.ToothNumbersForDisplay(movedTeeth, neverMovedOnly: true),
                        ToothList.ToothNumbersForDisplay(neverMovedTeeth, neverMovedOnly: true), CurrentStepNameForDisplay), Title,
                        System.Windows.MessageBoxImage.Information);
                }
                else if (neverMovedTeeth.Count == 0 && movedTeeth.Count > 0)
                {
                    SolverenNotification.Show(Translation.StringFormat("OrthoToothHasBeenMovedInformationAllHaveBeenMoved", ToothList.ToothNumbersForDisplay(movedTeeth, neverMovedOnly: true),
                        ToothList.ToothNumbersForDisplay(neverMovedTeeth, neverMovedOnly: true), CurrentStepNameForDisplay), Title,
                        System.Windows.MessageBoxImage.Information);
                }
            }

            // The mode log is written whatever the notification settings are.
            DataManager.LogGetCurrentOrthoMoveableToothModeFromToothParameters(ApplicableTeeth, false);
        }

        /// <summary>
        /// Undoes the session's hooks: fade-out effects are cleared and the align control loses its
        /// children and three handlers before being disposed and nulled. The scene handler and
        /// selection flags are restored and every selected object is deselected.
        /// </summary>
        private void CleanUp()
        {
            ClearFadeOutEffects();
            if (_alignControl != null)
            {
                _alignControl.ChildObjectRemoveAll();
                _alignControl.EditActionFinishedEvent -= OnTeethAlignmentOccurred;
                _alignControl.BoundingSphereLeaveEvent -= OnAlignmentObjectLeave;
                _alignControl.BoundingSphereEnterEvent -= OnAlignmentObjectEnter;
                _alignControl.Dispose();
                _alignControl = null;
            }

            var scene = GetScene();
            if (scene != null)
            {
                scene.OnMouseDownObject -= OnSceneMouseDownObject;
                scene.VisualizeSelectedIsUsingFreeformAllowedColor = false;
                // Restores the value that was saved before the session changed it.
                scene.VisualizeSelectedDisabled = _visualizeSelectedDisabledBackup;
            }

            foreach (var op in _selectedObjects)
            {
                op.IsSelected = false;
            }

            // Only parts to modify of the current applicable teeth are unhooked; a tooth without
            // such a part is skipped.
            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                var tp = m_processor.GetPartToModify(tooth);
                if (tp != null)
                    tp.OnMeshChanged -= p_OnMeshChanged;
            }

            // Marked before the base dispose so a later Dispose does not repeat this work.
            _cleanedUp = true;

            base.Dispose();
        }

        /// <summary>
        /// Handler for finished alignment edits; it uses only the first ToothPart among the edited
        /// objects. Example: with the upper jaw active, a tooth whose IsUpper is null is ignored,
        /// as is any tooth when the jaw is Unknown.
        /// </summary>
        private void OnTeethAlignmentOccurred(BasicEditInterface sender)
        {
            var selectedParts = sender.ChildObjects.Where(o => o is ToothPart);
            var tp = selectedParts.FirstOrDefault() as ToothPart;
            if (tp == null) return;
            var displacedTooth = tp.Tooth;
            var activeJaw = CurrentJawToChange;
            if (activeJaw == JawType.Unknown) return;
            if (activeJaw == JawType.UpperJaw && !displacedTooth.IsUpper.GetValueOrDefault(false)) return;
            if (activeJaw == JawType.LowerJaw && !displacedTooth.IsLower.GetValueOrDefault(false)) return;

            // With this setting, moving a tooth removes its mass-loss visualization helper parts.
            if (ApplicationSettings.OrthoVirtualToothSetupGenerateOrthoReducedToothAutoDestroyWhenPlacementChanged)
            {
                displacedTooth.RemovePartByType(ToothPartTypeCollection.ToothMassLossVisualizationHelperParts);
            }


            var displacement = OrthoVirtualSetupProcessor.GetToothDisplacement(displacedTooth);

            // Gingiva is rebuilt for the moved tooth's jaw even when the step check below rejects
            // the change.
            UpdateGingiva(tp.Tooth.IsUpper.GetValueOrDefault(false));

            if (PlacementInfoToolWindow.IsOpen)
            {
                // The displacement is shown only for a single moved part; several parts show the
                // default value.
                if (selectedParts.Count() == 1)
                {
                    PlacementInfoToolWindow.Content.ToothDisplacementInfo = displacement;
                }
                else
                {
                    PlacementInfoToolWindow.Content.ToothDisplacementInfo = ToothDisplacement.Default;
                }
            }

            // A move with no step or on the initial step is not recorded; read-only steps are
            // refused too, each with an error notification.
            if (_currentStep == null || _currentStep.IsInitialSetup.GetValueOrDefault(false))
            {
                SolverenNotification.Show("OrthoSetupTargetSelectionRequiredNotfication", Title, System.Windows.MessageBoxImage.Error);
            }
            else if (_currentStep.IsReadOnly.GetValueOrDefault(false))
            {
                SolverenNotification.Show("OrthoSetupTargetSelectionRequiredForReadOnlyNotfication", Title, System.Windows.MessageBoxImage.Error);
            }
            else if (_currentStep != null)
            {
                var tpm = tp;
                // The change is timestamped in UTC and only the first part's matrix is written
                // into the step.
                _currentStep.LastModifiedTime = DateTime.UtcNow;
                _currentStep.AddOrUpdateObjectPosition(tpm, tpm.MatrixToWorld);

                SaveToUndoRedoControl(forceStepForAllIfOneChanged: false);
            }
        }

        /// <summary>
        /// Gathers the parts to modify whose BackupCurrentID is negative. If there are none,
        /// nothing is stored. With forceStepForAllIfOneChanged, all parts to modify are passed
        /// instead of only those.
        /// </summary>
        public void SaveToUndoRedoControl(bool forceStepForAllIfOneChanged)
        {
            var tps = new List<ToothPart>();
            foreach (var Tooth in m_processor.ApplicableTeeth)
            {
                var tp = m_processor.GetPartToModify(Tooth);
                if (tp.BackupCurrentID < 0)
                {
                    tps.Add(tp);
                }
            }

            if (tps.Count > 0)
            {
                ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(forceStepForAllIfOneChanged
                    ? m_processor.GetAllPartsToModify(true)
                    : tps);
            }
        }

        /// <summary>
        /// Skips a missing model or one typed as without gingiva. Otherwise the jaw's segmented
        /// parts are sorted along the jaw and passed with the model to the processor.
        /// </summary>
        private void UpdateGingiva(bool upperIfTrueFalseOtherwise)
        {
            var model = GetModel(upperIfTrueFalseOtherwise);
            if (model == null || model.PartType == ToothPartType.ModelWithoutGingiva || model.PartType == ToothPartType.VirtualModelWithoutGingiva)
            {
                return;
            }

            var segmentedTeeth = GetSegmentedTeethInJaw(upperIfTrueFalseOtherwise).ToList();
            ToothSorter.SortTeethAlongJaw(segmentedTeeth);

            m_processor.UpdateGingiva(segmentedTeeth, model);
        }

        /// <summary>
        /// Null without a processor; otherwise a new list on each read of the applicable teeth
        /// whose part to modify has a target restorative part.
        /// </summary>
        public List<Tooth> OrthoRestorativeTeeth
        {
            get
            {
                if (m_processor == null)
                    return null;

                return m_processor.ApplicableTeeth.Where(
                    t => DataManager.GetOrthoReducedToothTargetRestorativePart(t, m_processor.GetPartToModify(t)) != null).ToList();
            }
        }

        /// <summary>
        /// A null argument returns every part to modify; true or false keeps parts whose IsUpper
        /// equals it, so parts with null IsUpper appear only for null. The query is lazy and runs
        /// again on each enumeration.
        /// </summary>
        public IEnumerable<ToothPart> GetSegmentedTeethInJaw(bool? upperIfTrueFalseOtherwise)
        {
            return m_processor.GetAllPartsToModify(true).Where(tp =>
            {
                if (upperIfTrueFalseOtherwise.HasValue)
                    return tp.IsUpper == upperIfTrueFalseOtherwise.Value;
                return true;
            });
        }

        /// <summary>
        /// Returns the first Model part of the requested jaw side, or null when there is none.
        /// </summary>
        public ToothPart GetModel(bool upperIfTrueFalseOtherwise)
        {
            var tp = GetJaw().AllPartsOfType(new ToothPartTypeCollection(ToothPartType.Model), upperIfTrueFalseOtherwise);
            if (tp != null && tp.Count > 0)
            {
                return tp[0];
            }
            return null;
        }
    }
}
