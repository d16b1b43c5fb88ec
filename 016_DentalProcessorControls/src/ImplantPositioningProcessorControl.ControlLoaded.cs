/*
 * Runs the startup sequence of the implant positioning control once it has loaded. It first
 * decides whether invasive parts are locked, then shows the views and base meshes, and stops early
 * if the library check at startup reports a problem. After that it builds the manipulation helpers
 * and the bone-reduction reference planes, subscribes to events, sets up the safety-distance
 * sliders and finally picks a tooth to work on. The lock flag decided first controls which helpers
 * and context menu handlers get wired up later, and all of the setup runs while an hourglass
 * holder is in scope. A separate handler opens the library download manager and treats a user
 * cancellation as a normal end.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Windows.Data;
using DentalData;
using DentalHelperLib;
using System.Collections.Generic;
using GalaSoft.MvvmLight.CommandWpf;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using DentalConfigControl;
using DentalData.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning;
using DentalProcessorControls.ImplantPlanning.UtilityTools;
using DentalProcessorControls.ImplantPlanning.LibraryViewPopup;
using DentalProcessorControls.Utility;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using DentalProcessors.ViewModels.Interface;
using DentalServices;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ImplantPositioningProcessorControl.xaml
    /// </summary>
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {
        
        #region Async Property Binding Handler

        private async Task AsyncProcessorControlLoaded()
        {
            
            // Awaiting an already completed task returns at once, so everything below runs
            // synchronously up to the first await that is not yet complete.
            await Task.CompletedTask;
            this.SetVisibilityOfGroupSelectorOnFirstStartOfProcessor();

            using (DentalBaseDotNet.HourGlassHolder jawChanger = new DentalBaseDotNet.HourGlassHolder())
            {
                // Invasive parts are locked when the jaw holds imported planning data with precise
                // registration, or when running inside the wizard and no applicable tooth has
                // tooth-model parts. Because All is true on an empty sequence, a wizard run with
                // no applicable teeth is also locked.
                m_processor.LockInvasivePartsModificationMode = this.GetJaw().HasImportedImplantPlanningInformationWithPreciseRegistration == true
                                                                || (this.IsInsideWizard && this.m_processor.ApplicableTeeth.All(x => x.GetPartsOfTypes(ToothPartTypeCollection.ToothModelToothPartTypes).Count <= 0));

                this.IsRejecting = false;
                this.InitViewForProcessor();
                // Both jaws' base meshes are shown (true, then false), and then the current jaw's
                // mesh, if there is one, is explicitly made visible.
                this.ShowBaseMeshOfJawUpperOrLower(true);
                this.ShowBaseMeshOfJawUpperOrLower(false);
                var baseMeshForCurrentJaw = this.GetBaseMeshForCurrentJaw(true);
                if (baseMeshForCurrentJaw != null)
                {
                    baseMeshForCurrentJaw.Visible = true;
                }

                // When the library check returns true, the rest of the setup is skipped by
                // throwing. The suppress flag is set before the throw, so it is already in place
                // while the exception propagates.
                if (await base.CheckUsedLibrariesOnStartup())
                {
                    this._suppressUserControlEvents = true;
                    throw new StopProcessorControlWithoutErrorException();
                }
                this.ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;
                var currentJaw = this.GetJaw();
                ImplantLibrary.Initialize();

                this.InitImplantLibraryPopup();
                this.InitManualSleeveEditControl();

                //Moving
                this.RotationWidgetHelper = new LibraryPartRotationHelper(this.GetScene());

                // The length and diameter manipulator and the parallelize handler are created and
                // subscribed only in unlocked mode. In locked mode this method leaves
                // ImplantLengthManipulator unassigned.
                if (!LockInvasivePartsModificationMode)
                {

                    this.ImplantLengthManipulator = new ImplantLengthManipulatorHelper(this.GetScene(), this._popupFilteredImplantLibrary);
                    this.ImplantLengthManipulator.ImplantLengthChangedEvent += this.ImplantLengthManipulator_ImplantLengthChangedEvent;
                    this.ImplantLengthManipulator.ImplantDiameterChangedEvent += this.ImplantLengthManipulator_ImplantDiameterChangedEvent;
                    this.ImplantLengthManipulator.ImplantLengthInitiatedEvent += this.ImplantLengthManipulator_ImplantLengthInitiatedEvent;
                    this.ImplantParallelizationControl.ImplantParallelizeEvent += this.Parallelization_ImplantParallelizeEvent;
                }
                // Both translation helpers share the one rotation helper created just above, so
                // that helper has to exist before these initializers run.
                this.ProstheticTranslationWidgetHelper = new AxialTranslationWidgetHelper
                {
                    libraryPartRotationHelper = this.RotationWidgetHelper
                };
                this.OcclusalTranslationWidgetHelper = new AxialTranslationWidgetHelper
                {
                    libraryPartRotationHelper = this.RotationWidgetHelper
                };

                ImplantPlanningHelper.LastDateTimeOfWarningMessageAboutInitiallyPlacedImplantsInScene = null;
                List<Tuple<Vec3, Vec3>> reductionPlanesOrigins;

                // Upper-jaw masks are converted with false and lower-jaw masks with true. Each
                // resulting tuple becomes a named reference plane that is registered in
                // boneMaskPlanes and added to the viewer, but is hidden at first.
                reductionPlanesOrigins = ReductionProfileController.CreatePlaneInfosFromReductionMasks(this.GetScene(), this.GetJaw().ImplantPlanningData.UpperJawBoneReductionMasks, false);
                foreach (Tuple<Vec3, Vec3> origin in reductionPlanesOrigins)
                {
                    CPlane plane = new CPlane(origin.Item1, origin.Item2);
                    var referencePlaneAddedToViewerCLTReducedBonePreset = ImplantPlanningDefineReferencePlaneControl.CreateGeneralReferencePlane(plane.BasisVector0, plane.BasisVector1, origin.Item1, origin.Item2, 40d);
                    this.boneMaskPlanes.Add(referencePlaneAddedToViewerCLTReducedBonePreset);
                    referencePlaneAddedToViewerCLTReducedBonePreset.IsAddedToViewer = true;
                    referencePlaneAddedToViewerCLTReducedBonePreset.boneReductionPlaneUpper = true;
                    // The plane number is the 1-based position of the tuple in the list, so the
                    // third tuple formats "3" into the translated name. IndexOf returns the first
                    // equal entry.
                    referencePlaneAddedToViewerCLTReducedBonePreset.ReferencePlaneName = string.Format(ConfigBase.Translation["ImplantPositioningProcessor.ReducedBoneLevelUpper"], reductionPlanesOrigins.IndexOf(origin) + 1);
                    referencePlaneAddedToViewerCLTReducedBonePreset.NameShort = referencePlaneAddedToViewerCLTReducedBonePreset.ReferencePlaneName;
                    referencePlaneAddedToViewerCLTReducedBonePreset.ColorDiffuse = DentalData.Config.ColorParams.GetColor("ImplantPlanningBoneReductionPlaneColorDefault");
                    referencePlaneAddedToViewerCLTReducedBonePreset.Visible = false;
                }
                // Same construction for the lower jaw, with boneReductionPlaneUpper set to false
                // so the planes of the two jaws can be told apart later.
                reductionPlanesOrigins = ReductionProfileController.CreatePlaneInfosFromReductionMasks(this.GetScene(), this.GetJaw().ImplantPlanningData.LowerJawBoneReductionMasks, true);
                foreach (Tuple<Vec3, Vec3> origin in reductionPlanesOrigins)
                {
                    CPlane plane = new CPlane(origin.Item1, origin.Item2);
                    var referencePlaneAddedToViewerCLTReducedBonePreset = ImplantPlanningDefineReferencePlaneControl.CreateGeneralReferencePlane(plane.BasisVector0, plane.BasisVector1, origin.Item1, origin.Item2, 40d);
                    this.boneMaskPlanes.Add(referencePlaneAddedToViewerCLTReducedBonePreset);
                    referencePlaneAddedToViewerCLTReducedBonePreset.IsAddedToViewer = true;
                    referencePlaneAddedToViewerCLTReducedBonePreset.boneReductionPlaneUpper = false;
                    referencePlaneAddedToViewerCLTReducedBonePreset.ReferencePlaneName = string.Format(ConfigBase.Translation["ImplantPositioningProcessor.ReducedBoneLevelLower"], reductionPlanesOrigins.IndexOf(origin) + 1);
                    referencePlaneAddedToViewerCLTReducedBonePreset.NameShort = referencePlaneAddedToViewerCLTReducedBonePreset.ReferencePlaneName;
                    referencePlaneAddedToViewerCLTReducedBonePreset.ColorDiffuse = DentalData.Config.ColorParams.GetColor("ImplantPlanningBoneReductionPlaneColorDefault");
                    referencePlaneAddedToViewerCLTReducedBonePreset.Visible = false;
                }

                // Records each planned tooth's number with its current implant type as it was
                // before the processor started.
                foreach (Tooth toothOfJawThatIsCurrentlyPlannedOn in ImplantPlanningHelper.TeethOfJawThatIsCurrentlyPlannedOn)
                {
                    this.teethNumbersBeforeProcessorStart.Add(toothOfJawThatIsCurrentlyPlannedOn.ToothNumber, toothOfJawThatIsCurrentlyPlannedOn.ImplantType);
                }

                // These calls, and the event subscriptions that follow, run only after the helpers
                // and planes above exist, so any handlers they trigger find them ready.
                this.ResetSleeveWidgets(null);
                this.PopulateImplantMeshVisualizationComboBox();
                this.AddRemoveProcessorEventsForAllScenes(true);
                this.UpdateInactiveImplantButtonsGridVisibility();

                ImplantPlanningHelper.OpenImplantPlanningViewEvent += OnOpenImplantPlanningView;
                ImplantPlanningHelper.CloseImplantPlanningViewEvent += OnCloseImplantPlanningView;
                ImplantPlanningHelper.FocusedImplantChangedEvent += this.ImplantPlanningHelper_FocusedImplantChangedEvent;
                ImplantPlanningHelper.SetTeethThatMayBefocused(this.SelectableTeeth);
                ImplantPlanningHelper.ImplantTypeChangedEvent += ImplantPositioningProcessorControl_OnImplantTypeChanged;
                ImplantPlanningHelper.OnTemplateResetEvent += ImplantPlanningHelper_OnTemplateResetEvent;
                ImplantPlanningHelper.OnImplantPlanningViewSettingChangedEvent += OnImplantPlanningViewSettingChanged;

                GetJaw().OnToothPartChanged += ImplantPositioningProcessorControl_OnToothPartChanged;
                GetJaw().OnToothChanged += ImplantPositioningProcessorControl_OnToothChanged;
                undoRedoControl.OnUndoRedoAfter += undoRedoControl_OnUndoRedoAfter;
                // Density reference changes are watched only when the jaw has DICOM settings,
                // because the property can be null.
                if (GetJaw().DicomDataSettings != null)
                {
                    GetJaw().DicomDataSettings.DensityReferenceChanged += DicomDataSettings_DensityReferenceChanged;
                }

                // Wires up per-item handlers (true means add) for every applicable implant and
                // every existing anchor pin.
                this.m_processor.ApplicableImplants.ForEach(pi => this.AddRemoveImplantEventHandling(pi, true));
                ImplantPlanningHelper.AnchorPins.ForEach(pin => this.AddRemoveAnchorPinEventHandling(pin, true));

                // Both flags can be true when the tooth entries span both jaws.
                _isUpperJawCase = ToothEntries.Any(t => t.Tooth.IsUpper == true);
                _isLowerJawCase = ToothEntries.Any(t => t.Tooth.IsLower == true);
                // In locked mode the filter is switched to show teeth, and the selection filter is
                // refreshed to match.
                if (LockInvasivePartsModificationMode)
                {
                    this.TeethAnchorPinsFilter = TeethAnchorPinsFilterState.ShowTeeth;
                    this.UpdateToothSelectionFilter();
                }

                // The implant safety distance ranges from 1 to 5 and the anchor pin distance from
                // 0.1 to 5. Each stored value is assigned before its ValueChanged handler is
                // attached, so the initial assignment does not reach that handler.
                this.ImplantSafetyDistanceValueSlider.MinSlider = 1;
                this.ImplantSafetyDistanceValueSlider.MaxSlider = 5;
                this.ImplantSafetyDistanceValueSlider.Value = currentJaw.ImplantPlanningData.SafetyDistanceInvasiveParts;
                this.ImplantSafetyDistanceValueSlider.ValueChanged += this.ImplantSafetyDistanceValueSlider_Changed;

                this.AnchorPinSafetyDistanceValueSlider.MinSlider = 0.1;
                this.AnchorPinSafetyDistanceValueSlider.MaxSlider = 5;
                this.AnchorPinSafetyDistanceValueSlider.Value = currentJaw.ImplantPlanningData.SafetyDistanceAnchorPins;
                this.AnchorPinSafetyDistanceValueSlider.ValueChanged += this.AnchorPinSafetyDistanceValueSlider_Changed;

                this.SetBoneDensityThresholdOnFirstStartOfProcessor();

                if (!this.LockInvasivePartsModificationMode)
                {
                    // Context menu entries are offered only when invasive parts may be modified.
                    // The parallelization handler is added before the general one.
                    this.Scene.GetContextMenuStripContent += new GetContextMenuStripContentEvent(this.Scene_GetContextMenuStripContent_Parallelization);
                    this.Scene.GetContextMenuStripContent += new GetContextMenuStripContentEvent(this.Scene_GetContextMenuStripContent);
                }

                this.UpdateAllFiltersVisibility();

                var teethWithModels_Upper = this.GetJaw().UpperTeeth.Where(x => x.GetPartsOfTypes(ToothPartTypeCollection.ToothModelToothPartTypes).Count > 0).ToList();
                var teethWithModels_Lower = this.GetJaw().LowerTeeth.Where(x => x.GetPartsOfTypes(ToothPartTypeCollection.ToothModelToothPartTypes).Count > 0).ToList();
                // Tooth models are used for initial placement only if the setting is on, each jaw
                // has fewer than 12 modelled teeth, and at least one jaw has any. For example,
                // upper 4 and lower 0 gives true, while upper 14 and lower 0 gives false.
                this.UseToothModelsForImplantPlacement = ApplicationSettingsProviderImplantPlanning.Instance.UseInitialImplantPlacementUnderModelTeethByDefault && teethWithModels_Upper.Count < 12 && teethWithModels_Lower.Count < 12 && (teethWithModels_Lower.Count > 0 || teethWithModels_Upper.Count > 0);

                // Notifications are raised after the lock flag and the jaw flags are final, so
                // bindings re-read the settled values.
                this.RaisePropertyChanged(nameof(this.LockInvasivePartsModificationMode));
                this.RaisePropertyChanged(nameof(this.LockInvasivePartsTooltip));
                this.RaisePropertyChanged(nameof(this.ShowAddUpperAndLowerJawAnchorPinButton));
                this.RaisePropertyChanged(nameof(this.ShowAddLowerJawAnchorPinButton));
                this.RaisePropertyChanged(nameof(this.ShowAddUpperJawAnchorPinButton));

                // Tooth selection comes last, after all handlers and helpers are in place.
                this.SelectToothToWorkOn();
            }

        }

        /// <summary>
        /// Needs to be an async void method because this task cannot be awaited later
        /// </summary>
        private async void OnClickAddImplantLibrary()
        {
            // The settings backup lives for the whole download call and is disposed when the block
            // is left, whether the call completes or throws.
            using (var backup = new DentalHelperLib.IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(this.m_processor))
            {
                try
                {
                    // A UserBreakException ends the call quietly. Other exceptions leave the async
                    // void method and surface on the calling synchronization context.
                    await this.DownloadLibrariesService.ShowDownloadManagerOrWebsite(
                        this.LibraryDownloadURL, 
                        "ImplantLibraryForImplantPlanning", 
                        System.Windows.Application.Current.MainWindow as DentalCADWindow, 
                        this.AsyncAwaitHelper,
                        true);
                }
                catch (UserBreakException)
                {
                }
            }
        }

        #endregion
    }
}
