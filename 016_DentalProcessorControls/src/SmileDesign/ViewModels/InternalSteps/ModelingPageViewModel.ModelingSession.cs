/*
 * Runs the modeling session of the smile design wizard step. It picks the visual setup and chooses
 * which tooth-library loader fills the library combo box. It also switches editing on and off and
 * keeps the secondary views in step with the primary scene. BeginModeling and EndModeling are a
 * pair: the first attaches key, undo/redo and scale-message handlers, and the second detaches
 * them. EnterCriticalMode saves the view-orientation lock in a field, and LeaveCriticalMode
 * restores it from there before it calls BeginModeling again. SetModelingProcessors caches the
 * ortho loading mode before any loader is created, because CreateNewLoadCustomToothmodelProcessor
 * reads that cached value.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Linq;
using DentalData.SmileDesign.Helpers;
using DentalProcessorControls.SmileDesign.VisualSetups;
using DentalBaseDotNet;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using DentalData;
using DentalHelperLib;
using DentalData.Config;
using DentalProcessorControls.Utility;
using DentalData.SmileDesign;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessors;
using GalaSoft.MvvmLight.Messaging;
using EnumerableExtensions;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    public partial class ModelingPageViewModel : WizardStepBase
    {
        /// <summary>
        /// This method should be called from the parent UI when the user clicked on a button to enable a different visual setup.
        /// </summary>
        /// <param name="setupName">The display name of the visual setup, must exist in VisualSetupManager.Instance.Setups</param>
        public void ApplySelectedVisualSetup(string setupName = null)
        {
            // A null name falls back to the outline setup, and the chosen name is kept in
            // _setupName.
            if (setupName == null) setupName = SetupNameOutline;
            _setupName = setupName;
            // With neither a retracted image nor a face scan there is no photo to show behind the
            // teeth. A derived setup therefore keeps the named setup as its Parent but turns the
            // smile image background off and shows only the smile and mouth parts at full opacity.
            if (_model.RetractedImage == null && ! _model.HasFaceScan())
            {
                var oldSetup = DentalProcessorControls.SmileDesign.VisualSetups.VisualSetupManager.Instance[setupName];
                VisualSetup visual;
                visual = new VisualSetup { Parent = oldSetup, IsSmileImageInBackground = false };
                visual.PartSetups = new[] { new PartSetup
                    {
                        IsVisible = true,
                        Opacity = 1.0,
                        Targets = new[] { new SmileDesignObjectIdentifier(SmileDesignPartType.Smile), new SmileDesignObjectIdentifier(SmileDesignPartType.Mouth) }
                    }
                };
                // The derived setup object is applied directly, unlike the other branch, which
                // switches by name.
                VisualSetupManager.Instance.ChangeSetup(visual);
            }
            else
            {
                VisualSetupManager.Instance.ChangeSetup(setupName);
                // In outline mode a setting can force the smile image visible, but only when the
                // model has one.
                if (setupName == SetupNameOutline && ApplicationSettings.SmileDesignOutlineModePreferSmileImage && _model.SmileImage != null)
                {
                    _model.SmileImage.Visible = true;
                }
            }
            // Runs after either branch so that visibilities and measurements reflect the setup
            // that is now active.
            SmileDesignUtils.UpdateVisibilitiesForTeethIntendedForRestorations(Jaw, showTeethIntendedForRestorations: false, updateAllOtherViews: true, showOrHideMouth: true);
            UpdateMeasurements();
        }

        private void SmileDesignModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name means that all properties changed, so the lock state is
            // re-raised in that case as well.
            if (e.PropertyName == string.Empty || e.PropertyName == nameof(StaticSmileDesignModel.IsOrientationLocked))
                RaisePropertyChanged(nameof(this.LockViewOrientation));
        }

        /// <summary>
        /// Holds the lock state from before critical mode. It is written only by EnterCriticalMode
        /// and read only by LeaveCriticalMode.
        /// </summary>
        private bool backupLockViewOrientation = true;
        private void EnterCriticalMode(EnterCriticalModeMessage msg)
        {
            // Critical-mode messages are ignored while another tab is selected, and
            // LeaveCriticalMode checks the same condition.
            if (!IsModelingTabSelected) return;
            // Editing is ended first so that key handlers and edit frames are gone before the
            // helpers and placement modes are switched off.
            EndModeling();
            _model.Helpers.ForEach(helper => helper.Editable = false);
            IsBasicPlacement = false;
            IsPickToothparts = false;
            LibrarySelectionControlsEnabled = false;
            BridgeModelNotDetectedWarningEnabled = false;
            // Saved before the lock may be forced on, so that LeaveCriticalMode can put back the
            // user's own choice.
            backupLockViewOrientation = LockViewOrientation;
            if (Scene != null && Scene.Camera.GetViewMode() == ViewerCamera.ViewMode.Free)
            {
                this.LockViewOrientation = true; // free camera movements are confusing during critical steps
            }
        }
        
        private void LeaveCriticalMode(LeaveCriticalModeMessage msg)
        {
            if (!IsModelingTabSelected) return;
            // Tooth-part picking comes back only if basic placement was not switched on again
            // during critical mode.
            if (!IsBasicPlacement) IsPickToothparts = true;
            LibrarySelectionControlsEnabled = true;
            BridgeModelNotDetectedWarningEnabled = true;
            this.LockViewOrientation = backupLockViewOrientation;
            // Called last, after the controls and the lock are restored, so that the handlers are
            // attached to the restored state.
            BeginModeling();
        }

        public void Dispose()
        {
            // The flag is set first so that mesh-change callbacks arriving during or after cleanup
            // return early.
            _disposed = true;
            FinishForOtherProcessors();
            ClearToothpartPicking();
            ClearMeasurements();
        }

        /// <summary>
        /// This method determines of the library loaders should be loaded in ortho configuration if ortho is possible and usefull at all
        /// </summary>
        /// <returns> <c>True</c> or <c>False</c>, if it should load ortho settings, or <c>null</c> if there is no library loaded at all.</returns>
        private bool? ToothLibraryLoaderShouldBeInOrthoMode()
        {
            // The treatment plan options may be null; the ortho-parts check below requires them.
            var tpo = Jaw.TreatmentPlanOptions;
            bool? orthoLoading = default;
            // Yields null when no ortho mode setting is on, when the plan options are missing or
            // when the jaw has no ortho parts. Otherwise it yields true only if the plan
            // explicitly includes ortho plans; a false or null flag gives false.
            if (ApplicationSettings.SolverenOrthoMode || ApplicationSettings.OrthoMode)
            {
                if (tpo != null && Jaw.AllPartsOfTypes(ToothPartTypeCollection.OrthoPartsForAnOrthoRestorativePlan).Any())
                {
                    if (tpo.InteractiveSessionIncludeOrthoPlans ?? false)
                    {
                        orthoLoading = true;
                    }
                    else
                    {
                        orthoLoading = false;
                    }
                }
            }
            return orthoLoading;
        }


        /// <summary>
        /// The union of ordinary tooth-model part types and restorative tooth models of ortho
        /// plans, used to filter parts that could have come from a library.
        /// </summary>
        public ToothPartTypeCollection AllLibraryModelPartTypesThatCouldHaveBeenLoadedFromToothLibrary => ToothPartTypeCollection.ToothModelToothPartTypes.Join(ToothPartTypeCollection.OrthoPlanRestorativeToothModels);
        
        public LoadCustomToothmodelProcessor CreateNewLoadCustomToothmodelProcessor()
        {
            // A new loader is built on each call. Its ortho mode comes from
            // _SetModelingProcessorsInOrthoMode, so the result depends on SetModelingProcessors
            // having run first.
            var recreate = new LoadCustomToothmodelProcessor() { Teeth = Jaw.Teeth, OverrideIsCompatibleWithSmileDesignOpenFlag = true, ConsiderSegmentedTeethForPlacement = ApplicationSettings.SmileDesignLoadCustomToothModelConsiderSegmentedTeethForPlacement, OrthoPlanningMode = _SetModelingProcessorsInOrthoMode };

            return recreate;
        }

        private void SetModelingProcessors(bool allowToLoadLibraryTeeth)
        {
            // Collects the parts that would be edited, including editing parts stored in the jaw.
            // Both lists below are reduced to part types that a library could have loaded.
            var objThatShouldBeEditedIfVisible = SmileDesignUtils.GetObjectsOfInterestForEditing(this.Jaw, includeSmileDesignEditingPartsStoredInJaw: true);
            var libraryModelPartTypes = this.AllLibraryModelPartTypesThatCouldHaveBeenLoadedFromToothLibrary;
            // Adapted parts, including those on virtual preparations, are gathered as well, but
            // the filter below removes any whose type is not a library model type.
            var youCouldEditObjsFromTheLibraryModels = Jaw.AllPartsOfTypes(libraryModelPartTypes.Join(ToothPartTypeCollection.Adapted.Join(ToothPartTypeCollection.AdaptedToothOnVirtualPreparations))).Distinct().ToList();
            if (youCouldEditObjsFromTheLibraryModels != null)
            {
                youCouldEditObjsFromTheLibraryModels = youCouldEditObjsFromTheLibraryModels.Where(tp => (libraryModelPartTypes as List<ToothPartType>).Contains(tp.PartType)).ToList();
            }
            if (objThatShouldBeEditedIfVisible != null)
            {
                objThatShouldBeEditedIfVisible = objThatShouldBeEditedIfVisible.Where(tp => (libraryModelPartTypes as List<ToothPartType>).Contains(tp.PartType)).ToList();
            }

            var orthoLoading = ToothLibraryLoaderShouldBeInOrthoMode();
            // Cached before any loader is created or updated below, so that every loader gets the
            // same ortho mode.
            _SetModelingProcessorsInOrthoMode = orthoLoading;

            // Denture cases have no natural teeth to replace. The library controls are hidden, and
            // the null choice makes the loader code below skip entirely.
            if (Jaw.IsFullDentureOrSingleArchDentureCase)
            {
                // dont load any teeth, because they dont exist anyway !
                LibrarySelectionControlsVisible = false;
                UseBridgeModelsProcessor = null;
                return;
            }

            // The loader is chosen once, while the choice is still null. The bridge loader wins if
            // it applies to any tooth. Otherwise the single-tooth loader is used if it applies to
            // any tooth. If neither applies, the choice stays null and no library is offered.
            if (!UseBridgeModelsProcessor.HasValue)
            {
                if (BridgeModelsProcessor == null) BridgeModelsProcessor = new SmileDesignLoadBridgeModelsProcessor() { Teeth = Jaw.Teeth, OverrideIsCompatibleWithSmileDesignOpenFlag = true, AssumeAllTeethAsSelectedInApplicableTeeth = true, OrthoPlanningMode = _SetModelingProcessorsInOrthoMode };
                else BridgeModelsProcessor.OrthoPlanningMode = _SetModelingProcessorsInOrthoMode;
                // BridgeModels in the library ?! if we can load any tooth for this case, we use the SmileDesignLoadBridgeModelsProcessor
                // however, YES ! SmileDesign uses the SmileDesignLoadBridgeModelsProcessor only, NOT the default LoadBridgeModelsProcessor, which is needed for *scan* cases as processor !
                if (BridgeModelsProcessor.ApplicableTeeth.Count > 0) UseBridgeModelsProcessor = true;
                else
                {
                    // since we dont have any bridge models, or no bridge models for the right teeth, at least there may be tooth singles available in the library ?
                    if (ToothLibraryProcessor == null) ToothLibraryProcessor = CreateNewLoadCustomToothmodelProcessor();
                    else ToothLibraryProcessor.OrthoPlanningMode = _SetModelingProcessorsInOrthoMode;
                    // If no loader applies, UseBridgeModelsProcessor remains null, and the next
                    // call tries again.
                    if (ToothLibraryProcessor.ApplicableTeeth.Count > 0) UseBridgeModelsProcessor = false;
                }
            }
            // Each loader is recreated if missing and otherwise given the current ortho mode,
            // because the mode can differ between calls.
            if (UseBridgeModelsProcessor.HasValue)
            {
                List<Tooth> available = new List<Tooth>(); // the SmileDesign Processor is what you mostly want !
                if (!UseBridgeModelsProcessor.Value)
                {
                    if (ToothLibraryProcessor == null) ToothLibraryProcessor = CreateNewLoadCustomToothmodelProcessor();
                    else ToothLibraryProcessor.OrthoPlanningMode = _SetModelingProcessorsInOrthoMode;
                    available = ToothLibraryProcessor.ApplicableTeeth;
                }
                else
                {
                    if (BridgeModelsProcessor == null) BridgeModelsProcessor = new SmileDesignLoadBridgeModelsProcessor() { Teeth = Jaw.Teeth, OverrideIsCompatibleWithSmileDesignOpenFlag = true, AssumeAllTeethAsSelectedInApplicableTeeth = true, OrthoPlanningMode = _SetModelingProcessorsInOrthoMode };
                    else BridgeModelsProcessor.OrthoPlanningMode = _SetModelingProcessorsInOrthoMode;

                    available = BridgeModelsProcessor.ApplicableTeeth;
                }
                // Only when bridges are used and the setting allows it, single-tooth library teeth
                // missing from the bridge list are appended without duplicates. The temporary
                // loader is disposed after its teeth are read.
                if ((ApplicationSettings.SmileDesignLoadBridgeAllowLoadRemainingTeeth) && UseBridgeModelsProcessor == true)
                { // add the individual teeth as well, if allowed to do so.
                    using (var tooth = this.CreateNewLoadCustomToothmodelProcessor())
                    {
                        foreach (var a in tooth.ApplicableTeeth)
                        {
                            if (!available.Contains(a))
                            {
                                available.Add(a);
                            }
                        }
                    }
                }

                // -1 stands for "no entry to select"; any negative index skips the selection step.
                int index = -1;

                var hasAnyApplicableToothPartsOfInterestForEditing = objThatShouldBeEditedIfVisible != null && objThatShouldBeEditedIfVisible.Count > 0;

                // The combo box is rebuilt when it is empty or when there is nothing editable to
                // match against. The helper returns the entries together with the entry to
                // preselect, which may be null.
                if (ModelLibraries.Count == 0 || !hasAnyApplicableToothPartsOfInterestForEditing)
                {
                    var entries = CreateLibrarySelectionEntries.CreateEntriesAndSelected(available, this.Jaw.Teeth, objThatShouldBeEditedIfVisible, youCouldEditObjsFromTheLibraryModels, ApplicationSettings.SmileDesignModelLibraryShowCopySegmentedSelection);
                    var entriesList = entries.Item1;
                    var selected = entries.Item2;

                    ModelLibraries = new ObservableCollection<ToothLibraryComboBoxEntry>(entriesList);
                    if (selected != null)
                        index = ModelLibraries.IndexOf(selected);
                }
                else if (index < 0 && objThatShouldBeEditedIfVisible != null && objThatShouldBeEditedIfVisible.Count > 0)
                {
                    // select a library by matching processed model
                    index = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(ModelLibraries, objThatShouldBeEditedIfVisible);
                    if (index < 0)
                    {
                        var unknown = ToothLibraryComboBoxEntry.FindOrCreateTheUnknownLibraryEntry(ModelLibraries, insertIfNotExists: true);
                        if (unknown != null) index = ModelLibraries.IndexOf(unknown);
                    }
                }
                else
                {
                    if (index < 0 && youCouldEditObjsFromTheLibraryModels != null && youCouldEditObjsFromTheLibraryModels.Count > 0)
                    {
                        index = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(ModelLibraries, youCouldEditObjsFromTheLibraryModels);
                    }
                    if (index < 0)
                    {
                        index = ToothLibraryComboBoxEntry.GetSelectedLibraryIndex(ModelLibraries, available);
                    }
                }

                // The range check also covers the case where no entry was found (index -1).
                if (ModelLibraries.Count > index && index >= 0)
                {
                    if (!allowToLoadLibraryTeeth)
                    {
                        // When library teeth must not be loaded, the counter is raised only for
                        // this assignment. The finally block lowers it again even if the setter
                        // throws, so the counter cannot stay raised.
                        this.IgnoreModelLibrarySelectionChangedEventsLock++;
                    }
                    try
                    {
                        ModelLibrarySelectionValue = ModelLibraries[index];
                    }
                    finally
                    {
                        if (!allowToLoadLibraryTeeth)
                        {
                            this.IgnoreModelLibrarySelectionChangedEventsLock--;
                        }
                    }
                }
            }
        }

        private void InitProstheticModelAnalysisData()
        {
            // Built once, and only when the jaw and scene exist and posteriors move in groups
            // (full-arch or single-arch dentures).
            if (ModelAnalysis == null && Jaw != null && Scene != null)
            {
                if (!this.IsFullDentureOrSingleArchDentureCaseMovePosteriorsInGroups) return; // just fullarch and single arch
                ModelAnalysis = new ProstheticModelAnalysisData(Scene, Jaw, null);
                ModelAnalysis.RestoreFromMeshMetaData();
                // A posterior group is created only for a side that has a prosthetic molar or
                // premolar. A side without one keeps a null group.
                _leftPosteriors = null; _rightPosteriors = null;
                var prostheticObjectsOfInterest = Jaw.AllPartsOfTypes(ToothPartType._OSTeethAll);
                if (prostheticObjectsOfInterest.Any(p => p.Tooth.ToothNumberIsMolarOrPremolar && CorrectProstheticToothPlacementProcessorControl.PosteriorMovementGroup.IsOnLeftSide(p.Tooth)))
                {
                    _leftPosteriors = new CorrectProstheticToothPlacementProcessorControl.PosteriorMovementGroup(ModelAnalysis, prostheticObjectsOfInterest, leftOrRight: true, keepSide: true);
                }
                if (prostheticObjectsOfInterest.Any(p => p.Tooth.ToothNumberIsMolarOrPremolar && !CorrectProstheticToothPlacementProcessorControl.PosteriorMovementGroup.IsOnLeftSide(p.Tooth)))
                {
                    _rightPosteriors = new CorrectProstheticToothPlacementProcessorControl.PosteriorMovementGroup(ModelAnalysis, prostheticObjectsOfInterest, leftOrRight: false, keepSide: true);
                }
            }
        }

        /// <summary>
        /// Call this method from the parent UI to allow editing (if not already allowed)
        /// </summary>
        public void BeginModeling()
        {
            // Each handler is removed before it is added, so repeated BeginModeling calls never
            // attach a handler twice. Removing a handler that was never attached has no effect.
            UndoRedoInformation.OnUndoRedoActionEnd -= this.OnUndoRedoActionEnd;
            UndoRedoInformation.OnUndoRedoActionEnd += this.OnUndoRedoActionEnd;
            foreach (var sc in this.SecondaryViews)
            {
                sc.SceneSecondary.OnViewerKeyUp -= this.OnAddRemoveSelectionKeyUp;
                sc.SceneSecondary.OnViewerKeyDown -= this.OnAddRemoveSelectionKeyDown;
                sc.SceneSecondary.OnViewerKeyDown += this.OnAddRemoveSelectionKeyDown;
                sc.SceneSecondary.OnViewerKeyUp += this.OnAddRemoveSelectionKeyUp;
                // Brings each secondary view's grid in line with its primary scene when modeling
                // begins.
                UpdateSecondaryViewsViewerGridSettings(sc.ScenePrimary.ScaleSettings);
            }
            Scene.OnViewerKeyUp -= this.OnAddRemoveSelectionKeyUp;
            Scene.OnViewerKeyDown -= this.OnAddRemoveSelectionKeyDown;
            Scene.OnViewerKeyDown += this.OnAddRemoveSelectionKeyDown;
            Scene.OnViewerKeyUp += this.OnAddRemoveSelectionKeyUp;

            UpdateTeethOutlineColor(SmileDesignUtils.GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(Jaw), null);

            // A setting decides whether the scan axes are fixed to occlusal or merely updated.
            if (ApplicationSettings.SmileDesignAllowToFixScanAxisOcclusal)
            {
                FixScanAxisOcclusals();
            }
            else
            {
                UpdateOrientationAxes();
            }
            // Unregistering first keeps a single subscription. Later scale changes in the primary
            // view are copied to the secondary grids.
            Messenger.Default.Unregister<ScaleSettingsChangedMessage>(this);
            Messenger.Default.Register<ScaleSettingsChangedMessage>(this, (ScaleSettingsChangedMessage msg) =>
            {
                UpdateSecondaryViewsViewerGridSettings(msg.Settings);
            });

        }

        /// <summary>
        /// Call this method from the parent UI to disallow eding (if not currently disallowed)
        /// </summary>
        public void EndModeling()
        {
            // Undoes every subscription made by BeginModeling. It also removes the edit frames and
            // repairs block placement so that no frame is left behind.
            Scene.OnViewerKeyUp -= this.OnAddRemoveSelectionKeyUp;
            Scene.OnViewerKeyDown -= this.OnAddRemoveSelectionKeyDown;
            foreach (var sc in this.SecondaryViews)
            {
                sc.SceneSecondary.OnViewerKeyUp -= this.OnAddRemoveSelectionKeyUp;
                sc.SceneSecondary.OnViewerKeyDown -= this.OnAddRemoveSelectionKeyDown;
            }
            RemoveEditFrames();
            UndoRedoInformation.OnUndoRedoActionEnd -= this.OnUndoRedoActionEnd;
            ProstheticToothRepairBlockPlacement();

            Messenger.Default.Unregister<ScaleSettingsChangedMessage>(this);

        }

        /// <summary>
        /// Copies the current grid settings to the secondary views.
        /// </summary>
        /// <param name="settings">current settings for the grid, as set by the Primary View</param>
        private void UpdateSecondaryViewsViewerGridSettings(ScaleSettings settings)
        {
            // Copying the grid is switched off entirely unless a setting allows grids in secondary
            // views.
            if (!ApplicationSettings.SmileDesignAllowViewerGridInSecondaryViews) return;
            foreach (var sc in this.SecondaryViews)
            {
                // Only the display-related fields are copied. The settings are then written back
                // through the property so that the viewer receives them.
                var s = sc.SceneSecondary.ScaleSettings;
                s.DrawInForeground = settings.DrawInForeground;
                s.Enabled = settings.Enabled;
                s.GridEnabled = settings.GridEnabled;
                s.GridCMColor = settings.GridCMColor;
                s.GridColor = settings.GridColor;
                sc.SceneSecondary.ScaleSettings = s;
            }
        }

        private void OnMouseDownObject(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null) return;
            // Reacts only to a plain left click, with no other mouse button held down.
            if (argsMayBeNull.Button == MouseButtons.Left && (Control.MouseButtons & ~MouseButtons.Left) == 0)
            {
                if (Scene != null && Scene.IsMouseViewIsActivated) return; // no pics !
                var vo = argsMayBeNull.ViewerObject as ToothPart;
                // A measurement is taken only when measurements are shown and the clicked object
                // is a tooth part. Its type must be an editing or visualization type, without the
                // jaw-stored and measurement types.
                if (vo != null && IsShowMeasurement)
                {
                    if (SmileDesignUtils.GetPartTypesOfInterestForEditingOrVisualizationOrMeasurement(Jaw, includePartTypesStoredInJaw: false, includeMeasurements: false).Contains(vo.PartType))
                    {
                        ClearMeasurements(); // Remove measurement line when clicked
                        MeasurePart(Scene, argsMayBeNull.ViewerObject as ToothPart);
                        // Marks the click as handled so that later handlers do not also act on it.
                        argsMayBeNull.IgnoreFurtherEvents = true;
                    }
                }
            }
        }

        /// <summary>
        /// Here, we synchronize the other views
        /// </summary>
        private void OnUpdateSecondaryColorsTimerElapsed(object sender, EventArgs e)
        {
            // Skips the timer tick while the scene is gone, disposed, being serialized or hidden.
            if (Scene == null || Scene.IsDisposed || Scene.IsSerializingRightNow || !Scene.Visible) return;
            UpdateSecondaryColorsTimerElapsed(Scene.FreeformButtons);
        }

        private void OnMeshChanged(ViewerObject objThatChanged, bool meshCoordinateSystemTransformationChanged, bool vertexPositionDataChanged, bool triangleIndexDataChanged, int meshChangeIdentifier, ref bool sendLaterAgainPlease)
        {
            if (this._disposed) return;
            if (objThatChanged is not ToothPart part) return;

            var tooth = part.Tooth;
            // Parts that span several teeth are skipped, as is any part without a tooth.
            if (tooth == null || part.Teeth.Count > 1) return; // assume it's a restoration...

            // The change is forwarded to each part of the same tooth that the placement processor
            // modifies. The ref flag is passed through, so any handler can ask for the change to
            // be delivered again later.
            var towatchParts = SmileDesignUtils.GetObjectsOfInterestModifiedByCorrectPlacementProcessor(Jaw, onlyParts: true).Where(x => x.Tooth == tooth);
            foreach (var tp in towatchParts)
            {
                CorrectPlacementProcessorControlNew._OnMeshChanged(tp, objThatChanged, meshCoordinateSystemTransformationChanged, vertexPositionDataChanged, triangleIndexDataChanged, meshChangeIdentifier, ref sendLaterAgainPlease);
            }
        }

        private void OpacityChanged(ViewerObject vo)
        {
            if (!IsSyncSecondaryView) return;
            // The map links a primary part to its copies in the secondary views. A part with no
            // entry has nothing to synchronize.
            if (!SharedToothPartMap.TryGetValue(vo as ToothPart, out List<ToothPart> sharedToothPart)) return;
            sharedToothPart.ForEach(stp => stp.Opacity = vo.Opacity);
            EnforceDrawSecondaryViews(force: false); // partial draw calls only, to reduce drawing load while changing e.g with a slider
        }

        private void VisibilityChanged(ViewerObject vo)
        {
            if (!IsSyncSecondaryView) return;
            if (!SharedToothPartMap.TryGetValue(vo as ToothPart, out List<ToothPart> sharedToothPart)) return;
            sharedToothPart.ForEach(stp => stp.Visible = vo.Visible);
            EnforceDrawSecondaryViews(force: false); // partial draw calls only, to reduce drawing load while changing e.g with a slider
        }

        private void undoRedoInformation_OnUndoRedoActionEnd(UndoRedoControlInformation sender, bool undoOtherwiseRedo)
        {
            // Nothing is done without undo data, without any library loader or with an empty list
            // of affected parts.
            if (UndoRedoInformation == null || (ToothLibraryProcessor == null && BridgeModelsProcessor == null) || UndoRedoInformation.Parts == null || UndoRedoInformation.Parts.Count == 0) return;
            if (ApplicationSettings.SmileDesignUndoRedoRestoreOldToothLibraryName)
            {
                if (this.ModelLibraries.IsNullOrEmpty()) return;
                var partsForEditingWithToothLibraries = SmileDesignUtils.GetObjectsOfInterestForEditing(this.Jaw, includeSmileDesignEditingPartsStoredInJaw: true); // note: *not* parts of measurements !
                // The library selection is updated only when the undone or redone parts include
                // editing parts. Measurement parts do not count.
                if (partsForEditingWithToothLibraries != null && partsForEditingWithToothLibraries.Count > 0 && UndoRedoInformation.Parts.Any(x => partsForEditingWithToothLibraries.Contains(x)))
                {
                    ModelLibrarySelectionValueUpdateByToothModels(partsForEditingWithToothLibraries);
                }
                // Cleared whenever the setting is on, even if no editing part was affected.
                UpdateToothModelsCallPendingFlag = false;
            }
        }

        private void OnUpdateEditFramesViewOrientation()
        {
            foreach (var ef in _editFrames)
            {
                // A frame index of -1 takes the model's default view matrix. Other indexes take
                // the reset orientation of that secondary view.
                if (ef.FrameIndex == -1)
                {
                    ef.EditableViewOrientation = _model.DefaultViewMatrix;
                }
                else
                {
                    ef.EditableViewOrientation = GetSecondaryViewResetOrientation(ef.FrameIndex, scaleCameraPositionWithFocusDistance: false, updateAxis: false);
                }
            }
        }

        private void StartDragEditFrame(EditFrame frame)
        {
            // Before a drag, the other processors get the current state of each basic placement
            // part. The symmetry centre and orientation are then cached and marked valid for use
            // during the drag.
            foreach (var p in _basicPlacementParts) UpdateForOtherProcessors(p);
            _editFrameSymmetryCenter = FindSmileCenterPoint(restorationIfAvailable: true);
            _editFrameSymmetryOrientation = GetSymmetryMirrorOrientation(true);
            _editFrameSymmetryValid = true;
        }

        private void EndDragEditFrame(EditFrame frame)
        {
            if (UndoRedoInformation == null) return;
            // With symmetry preserved, the affected parts are backed up again after the drag so
            // that undo covers the mirrored changes.
            if (IsPreserveSymmetry)
            {
                ViewerObject.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(UndoRedoInformation.Parts);
            }
        }

        public void OnUpdateTeethOutlineColor(object sender, EventArgs e)
        {
            // Parts in the first edit frame are given one outline colour, and all other editable
            // parts are given another.
            if (_editFrames.Count > 0)
            {
                UpdateTeethOutlineColor(_editFrames[0].Parts, SmileDesignUtils.GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(Jaw).Except(_editFrames[0].Parts));
            }
            else
            {
                UpdateTeethOutlineColor(null, SmileDesignUtils.GetObjectsOfInterestForEditingOrVisualizationOrMeasurement(Jaw));
            }
        }

        private void OnBasicPlacementChanged(bool isBasicPlacements)
        {
            // Turning basic placement off deactivates it; the false argument is passed to
            // DeactivateBasicPlacement.
            if (!isBasicPlacements)
            {
                DeactivateBasicPlacement(false);
            }
            else
            {
                // Turning it on creates edit frames only if none exist yet, which avoids duplicate
                // frames, and then refreshes the outline colours.
                if (_editFrames.Count == 0)
                {
                    ActivateBasicPlacement(GetObjectsOfInterestForEditing(Jaw, includeSmileDesignEditingPartsStoredInJaw: true));
                    OnUpdateTeethOutlineColor(null, null);
                }
            }
        }

    }


}
