/*
 * Drives the automatic registration step in which the user places left, right and additional
 * (middle) reference points on the scene. A mouse-down either grabs an existing point within the
 * distance threshold or adds a new one for the current selection mode. Mouse-over events then move
 * that point, and UpdatePointSelection finishes it and clears it. Once all correspondences are
 * set, an initial registration and then an auto registration run inside backup and hourglass
 * scopes. On success the processor is marked registered, the mode switches to Correction and the
 * device parts are shown. Every change of selection mode reorients the camera through UpdateScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Services;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.GothicArchTracer.Models;
using DentalProcessorControls.GothicArchTracer.Services;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice;
using DentalProcessors;
using EnumerableExtensions;

namespace DentalProcessorControls.GothicArchTracer.ViewModels
{
    public class GothicArchTracerAutoRegistrationViewModel : ViewModel
    {
        /// <summary>
        /// Services are internal settable properties with defaults, so they can be replaced before
        /// use.
        /// </summary>
        internal ITranslationProvider TranslationService { get; set; } = ConfigBase.Translation;
        internal ProstheticPlaneRegistrationDeviceModel ProstheticPlaneRegistrationDeviceModel { get; set; }
        internal IGothicArchTracerRegistrationService GothicArchTracerRegistrationService { get; set; } = new IVGothicArchTracerRegistrationService();
        internal IGothicArchTracerRegistrationConfigService GothicArchTracerRegistrationConfigServiceInstance { get; set; } =
            GothicArchTracerRegistrationConfigService.DefaultInstance;
        internal IGothicArchTracerModelLoadingService GothicArchTracerModelLoadingService { get; set; } =
            new GothicArchTracerModelLoadingService();
        internal IEstimatedForwardAxisMetaDataService EstimatedForwardAxisMetaDataServiceInstance { get; set; } =
            EstimatedForwardAxisMetaDataService.DefaultInstance;
        private readonly AsyncAwaitHelper _asyncAwaitHelper;
        /// <summary>
        /// A private copy of the parts list passed to the constructor, handed to every
        /// BackupUpcomingChangesSynchronizer created here.
        /// </summary>
        private readonly List<ToothPart> _partsForBackupSync = new();
        /// <summary>
        /// The point being placed or dragged. It is set on mouse-down, moved on mouse-over and
        /// reset to null by UpdatePointSelection, so a null value means nothing is being edited.
        /// </summary>
        private PointSelection _currentPointSelection;
        private GothicArchTracerAutoRegistrationModel _model;
        private IScene _scene;
        private IJaw _jaw;
        internal IScene Scene => _scene;
        internal IJaw Jaw => _jaw;
        private ICommand _optimizeRegistrationCommand;
        public ICommand OptimizeRegistrationCommand
        {
            // The command is created once and cached. It only reruns the auto registration; unlike
            // UpdatePointSelection it neither sets Registered nor raises property changes. A
            // UserBreakException from the watchdog is swallowed, so a cancelled run ends quietly.
            get => _optimizeRegistrationCommand ??= new RelayCommand(async (object o) =>
            {
                try
                {
                    using (new BackupUpcomingChangesSynchronizer(_partsForBackupSync))
                    using (new HourGlassHolder())
                    { 
                        await _asyncAwaitHelper.callFuncAsync(() =>
                        {
                            return GothicArchTracerRegistrationService.PerformAutoRegistration(_model, _asyncAwaitHelper.WatchDog);
                        });
                    }
                }
                catch(UserBreakException)
                {
                }
            });
        }
        /// <summary>
        /// Does nothing unless the config flag is on, the jaw has gothic arch tracer parts,
        /// forward-axis metadata loads for the first of them and a scene exists. The camera target
        /// is the origin. Up is Z in Correction mode and the metadata up axis otherwise. For
        /// example, with forward (0,1,0) and up (0,0,1), forward × up is (1,0,0), so Left views
        /// from +X and Right from -X.
        /// </summary>
        private void UpdateScene()
        {
            if (GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerAutoRegistrationUpdateViewEnabled && Jaw != null &&
                !Jaw.AllPartsOfType(ToothPartType.ProstheticGothicArchTracerParts).IsNullOrEmpty() &&
                EstimatedForwardAxisMetaDataServiceInstance?.Load(Jaw.AllPartsOfType(ToothPartType.ProstheticGothicArchTracerParts)[0]) is {} estimatedAxesMetaData && Scene != null)
            {
                Vec3 eye = Vec3.Zero;
                Vec3 up = _ReferencePointSelectionMode == GothicArchTracerRegistrationSelectionMode.Correction ? Vec3.AxisZ : estimatedAxesMetaData.UpAxis;
                Vec3 from = _ReferencePointSelectionMode switch
                {
                    GothicArchTracerRegistrationSelectionMode.Left => estimatedAxesMetaData.ForwardAxis.Cross(up),
                    GothicArchTracerRegistrationSelectionMode.Right => -estimatedAxesMetaData.ForwardAxis.Cross(up),
                    GothicArchTracerRegistrationSelectionMode.Middle => -estimatedAxesMetaData.ForwardAxis,
                    GothicArchTracerRegistrationSelectionMode.Correction => -Vec3.AxisY,
                    _ => Vec3.Zero
                };
                _scene.SetDefaultViewByAxes(eye, up, from);
                _scene.EnforceDrawNow();
            }
        }
        /// <summary>
        /// The parts are copied with AddRange, so later changes to the caller's list do not reach
        /// this instance. The scene and jaw set here are replaced by the model's in OnLoad.
        /// </summary>
        public GothicArchTracerAutoRegistrationViewModel(AsyncAwaitHelper asyncAwaitHelper, List<ToothPart> partsForBackupSync, 
            IScene scene, IJaw jaw)
        {
            _asyncAwaitHelper = asyncAwaitHelper;
            _partsForBackupSync.AddRange(partsForBackupSync);
            _scene = scene;
            _jaw = jaw;
        }

        private GothicArchTracerRegistrationSelectionMode _ReferencePointSelectionMode = GothicArchTracerRegistrationSelectionMode.Left;
        public GothicArchTracerRegistrationSelectionMode ReferencePointSelectionMode
        {
            get => _ReferencePointSelectionMode;
            // Acts only on a real change, raising the notification and then reorienting the
            // camera.
            set
            {
                if (_ReferencePointSelectionMode != value)
                {
                    _ReferencePointSelectionMode = value;
                    this.RaisePropertyChanged("ReferencePointSelectionMode");
                    UpdateScene();
                }
            }
        }

        public bool ApproximateAdditionalReferencePoint
        {
            get => GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationApproximateAdditionalReferencePointByDefault;
        }

        /// <summary>
        /// False until a model is loaded.
        /// </summary>
        public bool AllCorrespondencesSet
        {
            get => _model != null && _model.GothicArchTracerModel.RegistrationPoints.AllPointCorrespondencesSet();
        }

        /// <summary>
        /// True when a jaw part records use of GothicArchTracerRegistrationProcessor and has
        /// IsUnregistered explicitly false (null counts as unregistered), or when a part of the
        /// processor's modified types has a non-identity world matrix.
        /// </summary>
        public bool WasRegistrationDone { 
            get => CheckIfProcessorWasAlreadyUsed() || CheckIfRegistrationPerformedInThisStep(); 
        }

        protected override void OnLoad(object model)
        {
            _model = model as GothicArchTracerAutoRegistrationModel;
            _scene = _model.Scene;
            _jaw = _model.Jaw;

            ArgumentNullException.ThrowIfNull(_model);

            // Setting Left triggers UpdateScene only if the mode was different, which is why
            // UpdateScene is called again explicitly below.
            ReferencePointSelectionMode = GothicArchTracerRegistrationSelectionMode.Left;
            ShowRelevantRegistrationParts(WasRegistrationDone);
            UpdateScene();
        }

        /// <summary>
        /// Clears the placed correspondences so they do not carry over into the next load, then
        /// forces a redraw.
        /// </summary>
        protected override void OnUnload()
        {
            _model?.GothicArchTracerModel.RegistrationPoints?.ClearCorrespondeces();
            Scene?.EnforceDrawNow();
        }

        public void UpdatePointSelectionOnMouseOverObject(Vec3 pos)
        {
            // Non-finite positions are ignored, as is movement when no point is being edited.
            if (_currentPointSelection == null || pos.isNaN_Or_Infinity) return;

            _currentPointSelection.ApplyPosition(pos);
        }

        /// <summary>
        /// If every correspondence is set, the registration runs. If the auto step returns false,
        /// the mode and visibility stay unchanged. Otherwise the mode advances to whichever
        /// correspondence the service reports as next missing. The edited point is cleared in every
        /// path that gets past the first check.
        /// </summary>
        public async Task UpdatePointSelection()
        {
            if (_currentPointSelection == null)
                return;

            if (AllCorrespondencesSet)
            {
                using (new BackupUpcomingChangesSynchronizer(_partsForBackupSync))
                using (new HourGlassHolder())
                {
                    try
                    {
                        // The initial registration runs synchronously on the calling thread; only
                        // the auto step goes through the async helper.
                        GothicArchTracerRegistrationService.PerformInitialRegistration(_model);
                        if(await _asyncAwaitHelper.callFuncAsync(() =>
                        {
                            return GothicArchTracerRegistrationService.PerformAutoRegistration(_model, _asyncAwaitHelper.WatchDog);
                        }))
                        {
                            _model.Processor.Registered = true;
                            ReferencePointSelectionMode = GothicArchTracerRegistrationSelectionMode.Correction;
                            ShowRelevantRegistrationParts(true);

                            this.RaisePropertyChanged("AllCorrespondencesSet");
                            this.RaisePropertyChanged("WasRegistrationDone");
                        }
                    }
                    catch(UserBreakException)
                    {
                    }
                }
            }
            else
                ReferencePointSelectionMode = GothicArchTracerRegistrationService.GetNextCorrespondenceToSet(_model?.GothicArchTracerModel);

            _currentPointSelection = null;
        }

        public void UpdatePointSelectionOnMouseDownObject(Vec3 pos)
        {
            if (Scene == null || pos.isNaN_Or_Infinity)
                return;
            
            if (_model?.GothicArchTracerModel.RegistrationPoints == null)
                return;

            // A hit on an existing point comes first, so clicking near a placed point picks it up
            // for dragging instead of placing a new one. New points are added only while a
            // correspondence is still missing.
            if ((_currentPointSelection = CheckIfUserClickedAlreadyExistingPoint(pos)) != null)
                return;
            if (!AllCorrespondencesSet)
                _currentPointSelection = AddSelectedPoint(pos);
        }

        /// <summary>
        /// Returns null in Correction mode. The label stays empty unless the config flag is on, and
        /// the translation key is built from the mode name, e.g. "...PointSelection.Left". The new
        /// point is stored in the matching slot, replacing any previous one.
        /// </summary>
        private PointSelection AddSelectedPoint(Vec3 pos)
        {
            if (Scene == null || pos.isNaN_Or_Infinity)
                return null;

            if (ReferencePointSelectionMode == GothicArchTracerRegistrationSelectionMode.Correction)
                    return null;

            string description = "";
            if (GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationShowDescriptionForUserSelectedPoints)
                description = TranslationService[$"GothicArchTracerAutoRegistrationControl.PointSelection.{ReferencePointSelectionMode}"];
            switch (ReferencePointSelectionMode)
            {
                case GothicArchTracerRegistrationSelectionMode.Left:
                    return _model.GothicArchTracerModel.RegistrationPoints.LeftUserSelected = new PointSelection(Scene, pos, description);
                case GothicArchTracerRegistrationSelectionMode.Right:
                    return _model.GothicArchTracerModel.RegistrationPoints.RightUserSelected = new PointSelection(Scene, pos, description);
                case GothicArchTracerRegistrationSelectionMode.Middle:
                    return _model.GothicArchTracerModel.RegistrationPoints.AdditionalUserSelected = new PointSelection(Scene, pos, description);
                default: return null;
            }
        }

        /// <summary>
        /// Toggles the device's bite fork part, if a device model was provided, together with all
        /// of the jaw's gothic arch tracer parts.
        /// </summary>
        private void ShowRelevantRegistrationParts(bool show)
        {
            var devicePart = ProstheticPlaneRegistrationDeviceModel?.GetProstheticPlaneRegistrationDeviceModelPartOfType(ModelPartType.BiteFork);
            if(devicePart?.ToothPartObject != null)
                devicePart.ToothPartObject.Visible = show;
            Jaw.AllPartsOfTypes(ToothPartTypeCollection.ProstheticGothicArchTracerParts)?.ForEach(p => p.Visible = show);
        }

        /// <summary>
        /// Left, right and then additional points are tested in that order with a strict less-than
        /// threshold, so where points overlap the earlier slot wins.
        /// </summary>
        private PointSelection CheckIfUserClickedAlreadyExistingPoint(Vec3 pos)
        {
            if (_model?.GothicArchTracerModel.RegistrationPoints?.LeftUserSelected is { } pointDataFirst && 
                pointDataFirst.Position.distanceTo(pos) < GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationPointSelectionDistanceThreshold)
                return pointDataFirst;
            if (_model?.GothicArchTracerModel.RegistrationPoints?.RightUserSelected is { } pointDataSecond && 
                pointDataSecond.Position.distanceTo(pos) < GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationPointSelectionDistanceThreshold)
                return pointDataSecond;
            if (_model?.GothicArchTracerModel.RegistrationPoints?.AdditionalUserSelected is { } pointDataThird && 
                pointDataThird.Position.distanceTo(pos) < GothicArchTracerRegistrationConfigServiceInstance.GothicArchTracerRegistrationPointSelectionDistanceThreshold)
                return pointDataThird;

            return null;
        }

        /// <summary>
        /// After an undo or redo, all placed points are discarded. The parent passes true for the
        /// reset only while the auto panel is active.
        /// </summary>
        internal void UndoRedoActionSuccess(UndoRedoControlInformation sender, bool undo_otherwise_redo, bool resetReferencePointSelectionMode)
        {
            _model?.GothicArchTracerModel.RegistrationPoints?.ClearCorrespondeces();
            if (resetReferencePointSelectionMode)
                ReferencePointSelectionMode = GothicArchTracerRegistrationSelectionMode.Left;
        }
        private bool CheckIfProcessorWasAlreadyUsed()
        {
            if (Jaw != null && Jaw.AllParts.Any(tp => tp != null && tp.GetProcessorsUsed(typeof(GothicArchTracerRegistrationProcessor)) && !(tp.IsUnregistered ?? true)))
                return true;
            return false;
        }

        private bool CheckIfRegistrationPerformedInThisStep()
        {
            if (Jaw != null && Jaw.AllPartsOfTypes(_model?.Processor?.GetModifiedParts()).Any(tp => tp != null && !tp.MatrixToWorld.isIdentity))
                return true;

            return false;
        }
    }
}
