/*
 * Runs on-the-fly morphing for a set of tooth parts. It keeps the acting parts from a loaded model
 * and creates a helper on first use through a factory. It turns UI toggles and slider values into
 * helper option calls, each followed by a deformation update. Most option values are not kept in
 * fields: they are stored through the undo/redo sync service, keyed by property name, in a lazily
 * created sync object. Changes reported back by that service run UndoRedoSyncedValueChanged, which
 * pushes options and abrasion to the helper again. Callers load with LoadAsync, may ReloadAsync,
 * pair StartFreeformUpdate with EndFreeformUpdate while dragging, call Finalize at the end, and
 * call Unload to detach handlers, clear backup ids and dispose the helper and sync object.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalConfig.MathUtils;
using DentalConfig.Services.UI;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.MinThickness;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.Models.Interface.ToothPlacement;
using DentalProcessors.Models.Interface.ToothPlacement.Services;
using DentalProcessors.ViewModels.Interface.MinThickness;
using DentalProcessors.ViewModels.Interface.ToothPlacement;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DentalProcessors.ViewModels.Interface.Articulator;
using welnodor.Maintenance;
using OnTheFlyMode_ToothFeatureFreeform = HelperOnTheFlyFreeforming.OnTheFlyMode_ToothFeatureFreeform;
using OnTheFlyMode_Scaling = HelperOnTheFlyFreeforming.OnTheFlyMode_Scaling;
using OnTheFlyAntagonistInfoType = HelperOnTheFlyFreeforming.OnTheFlyAntagonistInfoType;
using OnTheFlyMode_DynamicAntagonistType = HelperOnTheFlyFreeforming.OnTheFlyMode_DynamicAntagonistType;

namespace DentalProcessors.ViewModels.ToothPlacement
{
    internal abstract partial class InstantAnatomicToothMorphingViewModel : NotifyPropertyChangedBase, IInstantAnatomicToothMorphingViewModel
    {
        /// <summary>
        /// Service dependencies, assigned from the constructor arguments and used by the properties
        /// and helpers below.
        /// </summary>
        private ICrownGenerationToothPartInformationService _crownGenerationToothPartInformationService;
        private IIInstantAnatomicToothMorphingHelperFactoryService _onTheFlyHelperFactory;
        private IInstantAnatomicToothMorphingService _onTheFlyFreeformingService;
        private IUndoRedoSyncedMetadataService _undoRedoSyncService;
        private IUIMessagingService _uiMessaging;
        private IJawModelingService _jawModelingService;

        /// <summary>
        /// Backing field for OnTheFlyHelper. Unload sets it back to null, so the next access after
        /// unloading builds a new helper through the factory.
        /// </summary>
        private IInstantAnatomicToothMorphingHelper _onTheFlyHelper;
        /// <summary>
        /// Backup id per acting part that OptionsCurrentlyEnabled restores when options are
        /// switched off. The setter reads it with the indexer, so every acting part needs an entry
        /// before options are disabled. Unload clears it.
        /// </summary>
        private Dictionary<ToothPart, int> _initialBackupIds;
        /// <summary>
        /// Backup id of each part at the moment options were switched off, so switching them back
        /// on restores exactly that state rather than the initial one.
        /// </summary>
        private Dictionary<ToothPart, int> _backupIdsBeforeDisable;
        /// <summary>
        /// The tooth parts being morphed. LoadAsync replaces its contents and Unload empties it.
        /// Jaw, IsUppder, IsLoaded, OptionsEnabled and the one-jaw check are all computed from it
        /// on each read.
        /// </summary>
        private List<ToothPart> _actingParts;
        /// <summary>
        /// Set by ActivateAbrasionFacets once facets have been switched on under the "actuated by
        /// default" config. After that, ReActivateDynamicOnTheFly no longer turns facets on by
        /// default.
        /// </summary>
        private bool _onTheFlyAbrasionFacetsAlreadyActuatedOnStart;
        /// <summary>
        /// True from a StartFreeformUpdate that moved other grouped parts until the matching
        /// EndFreeformUpdate. While it is set, later drag steps do not increment the usage counter
        /// again, and EndFreeformUpdate knows it has work to do.
        /// </summary>
        private bool _updateDeformationAllPending;
        /// <summary>
        /// Last front and posterior ratios actually sent to the helper by
        /// UpdateAbrasionAfterRatioChangeNow. Null means nothing has been applied yet and is
        /// treated as 0, because only differences are sent.
        /// </summary>
        private double? _appliedFrontValue;
        private double? _appliedPosteriorValue;
        /// <summary>
        /// Slider value last handled by UpdateAbrasionFacetsNow. It is compared with the new value
        /// to detect a move onto or off the "off" sentinel. It starts at 0.0.
        /// </summary>
        private double _appliedAbrasionFacetsStaticOffset;
        /// <summary>
        /// Lower end of the real facet offset range. It is taken from the helper's average static
        /// distance to the antagonist when the UI is updated after initialisation, and stays 0
        /// until then.
        /// </summary>
        private double minAbrasionFacetsSliderRange;
        /// <summary>
        /// Forces the first virtual-imprint update after construction or Unload to run even when no
        /// changed imprint is reported. It is cleared once an update gets past the reinit step.
        /// </summary>
        private bool _imprintsNeverInitialized;

        #region ctor

        /// <summary>
        /// Stores the dependencies and starts with options enabled, part interaction allowed and
        /// freeform transform as the selected tool. Nothing is loaded until LoadAsync fills the
        /// acting parts, so IsLoaded is false until then.
        /// </summary>
        protected InstantAnatomicToothMorphingViewModel(
            ICrownGenerationToothPartInformationService CrownGenerationToothPartInformation,
            IInstantAnatomicToothMorphingViewModelConfigService _configService,
            IIInstantAnatomicToothMorphingHelperFactoryService OnTheFlyHelperFactory,
            IInstantAnatomicToothMorphingService OnTheFlyFreeformingService,
            IUndoRedoSyncedMetadataService UndoRedoSyncService,
            IMinThicknessSpecialHandlingViewModel _minThicknessSpecialViewModel,
            IAutoArticulatorViewModel _autoArticulatorViewModel,
            IUIMessagingService UIMessagingService,
            IJawModelingService JawModelingService)
        {
            _crownGenerationToothPartInformationService = CrownGenerationToothPartInformation;
            _onTheFlyHelperFactory = OnTheFlyHelperFactory;
            _onTheFlyFreeformingService = OnTheFlyFreeformingService;
            _undoRedoSyncService = UndoRedoSyncService;
            _uiMessaging = UIMessagingService;
            _jawModelingService = JawModelingService;
            MinThicknessSpecialHandlingViewModel = _minThicknessSpecialViewModel;
            AutoArticulatorViewModel = _autoArticulatorViewModel;
            ConfigService = _configService;

            _initialBackupIds = new Dictionary<ToothPart, int>();
            _backupIdsBeforeDisable = new Dictionary<ToothPart, int>();
            _optionsCurrentlyEnabled = true;
            _partInteractionCurrentlyAllowed = true;
            _freeformTransformActive = true;

            // Default helper; LoadAsync replaces it when the model carries a concrete
            // AsyncAwaitHelper.
            AwaitHelper = new AsyncAwaitHelper();

            _actingParts = new List<ToothPart>();
            _imprintsNeverInitialized = true;
        }

        #endregion ctor

        public IMinThicknessSpecialHandlingViewModel MinThicknessSpecialHandlingViewModel { get; }
        public IAutoArticulatorViewModel AutoArticulatorViewModel { get; }

        public IInstantAnatomicToothMorphingViewModelConfigService ConfigService { get; }

        /// <summary>
        /// Created on first access by calling the factory with null. Many getters read this
        /// property, so even evaluating an Enabled flag before loading creates the helper.
        /// </summary>
        public IInstantAnatomicToothMorphingHelper OnTheFlyHelper => _onTheFlyHelper ?? (_onTheFlyHelper = _onTheFlyHelperFactory.Create(null));

        #region IGenericAsyncViewModel implementation

        /// <summary>
        /// Teardown that undoes what loading set up. It is skipped when no jaw is loaded.
        /// </summary>
        public void Unload()
        {
            if (!IsLoaded)
                return;

            // Pending timed slider synchronisation is ended first, while the helper and the sync
            // object still exist.
            EndCurrentTimedUpdate();

            MinThicknessSpecialHandlingViewModel.MinThicknessChanged -= MinThicknessSpecialHandlingViewModel_MinThicknessChanged;
            MinThicknessSpecialHandlingViewModel.Unload();

            AutoArticulatorViewModel.PropertyChanged -= AutoArticulatorViewModel_PropertyChanged;
            AutoArticulatorViewModel.Unload();
            _initialBackupIds.Clear();
            _backupIdsBeforeDisable.Clear();
            // Each acting part is unbound from its native undo/redo handlers and loses the
            // before-backup handler, which is the handler LoadAsync also removes from old parts.
            foreach (var toothPart in _actingParts)
            {
                var toothPartToothPart = (ViewerObject)toothPart;
                toothPartToothPart.Backup_BindUndoRedoEventHandlersToNativeObject3D(false);
                toothPartToothPart.Backup_OnBackupStoreDataBeforeEvent -= ToothPart_OnBackupStoreDataBeforeEvent;
            }
            _actingParts.Clear();

            // The helper is told its tools tab is no longer selected before it is disposed and
            // dropped.
            _onTheFlyHelper?.OnTheFlyHelperToolsTabSelected(false);
            _onTheFlyHelper?.Dispose();
            _onTheFlyHelper = null;

            // The sync object is disposed; the next SyncModel access creates a new one through the
            // sync service.
            _syncModel?.Dispose();
            _syncModel = null;

            // Makes the next load initialise virtual imprints again, whatever the articulator
            // reports.
            _imprintsNeverInitialized = true;

            // The parts list is already empty at this point, so Jaw is null and IsLoaded reads
            // false for listeners.
            OnPropertyChanged(nameof(IsLoaded));
        }

        #endregion IGenericAsyncViewModel implementation

        #region Options

        /// <summary>
        /// Requires the config switch, a jaw on the first acting part, and at least one acting
        /// part. With an empty list, Jaw is already null.
        /// </summary>
        public bool OptionsEnabled =>
            ConfigService.EnabledAtAll
            && Jaw != null
            && _actingParts.Count > 0;

        private bool _optionsCurrentlyEnabled;
        /// <summary>
        /// Switching options off keeps each part's current state and shows its initial backup.
        /// Switching them back on restores the kept state. Example: a part with BackupCurrentID 7
        /// has 7 remembered and its initial id restored; re-enabling restores 7.
        /// </summary>
        public bool OptionsCurrentlyEnabled
        {
            get => _optionsCurrentlyEnabled;
            set
            {
                // Repeating the same value returns before any backup work, so an off-then-off
                // sequence cannot overwrite the remembered ids with the initial state.
                if (OptionsCurrentlyEnabled == value)
                    return;

                _optionsCurrentlyEnabled = value;

                foreach (var tp in _actingParts)
                {
                    if (!_optionsCurrentlyEnabled)
                    {
                        // A negative id means the part has no current backup yet, so one is stored
                        // first to have something to return to.
                        if (tp.BackupCurrentID < 0)
                            tp.Backup_StoreData();
                        _backupIdsBeforeDisable[tp] = tp.BackupCurrentID;
                        tp.Backup_RestoreData(_initialBackupIds[tp]);
                    }
                    else
                        tp.Backup_RestoreData(_backupIdsBeforeDisable[tp]);
                }

                // The helper's tool state is recomputed because PartInteractionCurrentlyAllowed
                // depends on this value.
                OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();

                OnPropertyChanged(nameof(PartInteractionCurrentlyAllowed));
                OnPropertyChanged(nameof(OptionsCurrentlyEnabled));
            }
        }

        private bool _partInteractionCurrentlyAllowed;
        public bool PartInteractionCurrentlyAllowed
        {
            // Interaction is reported as allowed only while options are also enabled, whatever was
            // set here.
            get => _partInteractionCurrentlyAllowed && OptionsCurrentlyEnabled;
            // The setter has no equality check: every assignment pushes tool state to the helper
            // and raises a notification.
            set
            {
                _partInteractionCurrentlyAllowed = value;

                OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();

                OnPropertyChanged(nameof(PartInteractionCurrentlyAllowed));
            }
        }

        /// <summary>
        /// The "no deformation" choice is offered only when at least one kind of deformation exists
        /// to turn off.
        /// </summary>
        public bool DeactivateAnyDeformationCurrentlyEnabled =>
            OnTheFlyAntagonistAdaptationPossible ||
            DeformWithMinThicknessEnabled;

        /// <summary>
        /// The front and posterior variants differ only in the boolean passed to the service, true
        /// for the front check. Both also need the config flag and the helper's abrasion module.
        /// </summary>
        public bool ToothAbrasionFrontEnabled =>
            ConfigService.AbtrasionEnabled &&
            OnTheFlyHelper.OnTheFlyModuleActive_Abrasion &&
            _onTheFlyFreeformingService.AnyTeethAs(true, _actingParts);

        public bool ToothAbrasionPosteriorEnabled =>
            ConfigService.AbtrasionEnabled &&
            OnTheFlyHelper.OnTheFlyModuleActive_Abrasion &&
            _onTheFlyFreeformingService.AnyTeethAs(false, _actingParts);

        /// <summary>
        /// The CurrentlyEnabled variants ask the helper whether any tooth currently has abrasion
        /// active for that region, instead of whether such teeth exist at all.
        /// </summary>
        public bool ToothAbrasionPosteriorCurrentlyEnabled =>
            ConfigService.AbtrasionEnabled &&
            OnTheFlyHelper.AnyTeethWithActive_Abrasion(false);

        public bool ToothAbrasionFrontCurrentlyEnabled =>
            ConfigService.AbtrasionEnabled &&
            OnTheFlyHelper.AnyTeethWithActive_Abrasion(true);

        /// <summary>
        /// Facets can be offered only when the UI shows them and the articulator reports that
        /// dynamic occlusion is possible.
        /// </summary>
        public bool AbrasionFacetsEnabled =>
            ConfigService.AbrasionFacetsUIVisible &&
            AutoArticulatorViewModel.DynamicOcclusionPossible;

        /// <summary>
        /// Facets are live only with dynamic adaptation on and DefWithAntagonist chosen;
        /// CutWithAntagonist alone does not enable them.
        /// </summary>
        public bool AbrasionFacetsCurrentlyEnabled =>
            AbrasionFacetsEnabled &&
            DynamicOcclusionCurrentlyPossible &&
            DynamicAdaptationActive &&
            DefWithAntagonist;

        /// <summary>
        /// IsUpper is nullable. Parts with null count on the non-upper side, so a mix of null and
        /// false passes. An empty list also returns true, because All holds on empty input.
        /// </summary>
        private bool ActingPartsAllFromOneJaw =>
            _actingParts.All(tp => tp.IsUpper != true) ||
            _actingParts.All(tp => tp.IsUpper == true);

        /// <summary>
        /// Dynamic occlusion needs every acting part in one jaw plus either an auto-articulator
        /// imprint or non-auto articulator results.
        /// </summary>
        public bool DynamicOcclusionCurrentlyPossible =>
            ActingPartsAllFromOneJaw && (
                AutoArticulatorViewModel.AutoArtiImprintExists ||
                AutoArticulatorViewModel.NonAutoArticulatorResultsAvailable);

        /// <summary>
        /// True when options are enabled and the helper has any tooth set up to deform with an
        /// antagonist in either jaw.
        /// </summary>
        public bool OnTheFlyAntagonistAdaptationPossible =>
            OptionsEnabled &&
            (OnTheFlyHelper.AnyTeethWithActive_DeformWithAntagonist2(JawType.Upper) ||
             OnTheFlyHelper.AnyTeethWithActive_DeformWithAntagonist2(JawType.Lower));

        /// <summary>
        /// Needs the config switch, min-thickness data applicable to some tooth, and a helper tooth
        /// set up for min-thickness deformation in either jaw.
        /// </summary>
        public bool DeformWithMinThicknessEnabled =>
            ConfigService.DefWithMinThicknessEnabled &&
            MinThicknessSpecialHandlingViewModel.ApplicableForAnyTooth &&
            (OnTheFlyHelper.AnyTeethWithActive_DeformWithMinThickness(JawType.Upper) ||
             OnTheFlyHelper.AnyTeethWithActive_DeformWithMinThickness(JawType.Lower));

        public bool FreeformingROIOrPartsEnabled =>
            OnTheFlyHelper.AnyTeethWithActive_FeatureDeformation();

        public string ExpanderGroupName
            => ConfigService.ExpanderGroupName;

        /// <summary>
        /// DefWithAntagonist, CutWithAntagonist and DeactivateAnyDeformation act as one choice.
        /// Each takes its default from the config, and setting one to true clears the other two
        /// through the call without synchronizer. Setting one to false clears nothing, so all three
        /// can end up false.
        /// </summary>
        public bool DefWithAntagonist
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, ConfigService.DefaultAdaptationOptionIsMorph, nameof(DefWithAntagonist));
            set
            {
                // When the sync service returns no scope, the setter stops without logging,
                // updating or notifying. Otherwise the helper update and notification run before
                // the scope is disposed.
                using (var scope = _undoRedoSyncService.SetSyncedValue(SyncModel, value, nameof(DefWithAntagonist)))
                {
                    if (scope == null)
                        return;

                    if (value)
                    {
                        _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, false, nameof(CutWithAntagonist));
                        _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, false, nameof(DeactivateAnyDeformation));
                    }
                    SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonWithAntagonist");

                    // Pushes the new choice to both jaws and recomputes abrasion and deformation.
                    UpdateOnTheFlyHelper_UpdateAdaptation();

                    OnPropertyChanged(nameof(DefWithAntagonist));
                }
            }
        }

        /// <summary>
        /// Same pattern as DefWithAntagonist. OnTheFlySetOptionsFromViewModel passes "deform" as
        /// true for cut as well and sets the separate cut flag.
        /// </summary>
        public bool CutWithAntagonist
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, ConfigService.DefaultAdaptationOptionIsCut, nameof(CutWithAntagonist));
            set
            {
                using (var scope = _undoRedoSyncService.SetSyncedValue(SyncModel, value, nameof(CutWithAntagonist)))
                {
                    if (scope == null)
                        return;

                    if (value)
                    {
                        _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, false, nameof(DefWithAntagonist));
                        _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, false, nameof(DeactivateAnyDeformation));
                    }
                    SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonCutWithAntagonist");

                    UpdateOnTheFlyHelper_UpdateAdaptation();

                    OnPropertyChanged(nameof(CutWithAntagonist));
                }
            }
        }

        /// <summary>
        /// Same pattern. When this is the only true choice, the helper receives false for both
        /// deform and cut.
        /// </summary>
        public bool DeactivateAnyDeformation
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, ConfigService.DefaultAdaptationOptionIsNone, nameof(DeactivateAnyDeformation));
            set
            {
                using (var scope = _undoRedoSyncService.SetSyncedValue(SyncModel, value, nameof(DeactivateAnyDeformation)))
                {
                    if (scope == null)
                        return;

                    if (value)
                    {
                        _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, false, nameof(CutWithAntagonist));
                        _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, false, nameof(DefWithAntagonist));
                    }
                    SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonDeactivateAnyDef");

                    UpdateOnTheFlyHelper_UpdateAdaptation();

                    OnPropertyChanged(nameof(DeactivateAnyDeformation));
                }
            }
        }

        /// <summary>
        /// Stored independently of the three-way adaptation choice; it defaults to true.
        /// </summary>
        public bool DefWithMinThickness
        {
            // Read-only check against the synced store, falling back to the literal default when
            // no value has been stored.
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, true, nameof(DefWithMinThickness));
            set
            {
                using (var scope = _undoRedoSyncService.SetSyncedValue(SyncModel, value, nameof(DefWithMinThickness)))
                {
                    if (scope == null)
                        return;

                    SolverenAppInfo.StatisticsLogUsage(
                        value
                            ? "SingleToothPlacemeOnTheFlyButtonDefWithMinThickness"
                            : "SingleToothPlacemeOnTheFlyButtonDefWithMinThicknessDeactivated");

                    UpdateOnTheFlyHelper_UpdateAdaptation();

                    OnPropertyChanged(nameof(DefWithMinThickness));
                }
            }
        }

        /// <summary>
        /// The value is not stored directly. StartOrUpdateAbrasion_AllTeeth stores it on a timer
        /// that waits for manual finalisation, and EndCurrentTimedUpdate then ends that
        /// synchronisation in the same call. The finally block keeps both the end call and the
        /// notification even when the update throws.
        /// </summary>
        public double ToothAbrasionRatioFront
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0.0, nameof(ToothAbrasionRatioFront));
            set
            {
                try
                {
                    StartOrUpdateAbrasion_AllTeeth(value, true, true);
                }
                finally
                {
                    EndCurrentTimedUpdate();
                    OnPropertyChanged(nameof(ToothAbrasionRatioFront));
                }
            }
        }

        /// <summary>
        /// Posterior counterpart of ToothAbrasionRatioFront, using false to select the posterior
        /// teeth.
        /// </summary>
        public double ToothAbrasionRatioPosterior
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0.0, nameof(ToothAbrasionRatioPosterior));
            set
            {
                try
                {
                    StartOrUpdateAbrasion_AllTeeth(value, false, true);
                }
                finally
                {
                    EndCurrentTimedUpdate();
                    OnPropertyChanged(nameof(ToothAbrasionRatioPosterior));
                }
            }
        }

        /// <summary>
        /// The facet slider spans 0 to 1. The "off" value lies just below that range as a sentinel
        /// that IsAbrasionFacetInactive compares for exact equality. When converted to an offset it
        /// clamps to 0, which is the range minimum.
        /// </summary>
        private const double _abrasionFacetsMax = 1.0;
        private const double _abrasionFacetsMin = 0.0;
        private const double _abrasionFacetsOff = -0.02;

        public double AbrasionFacetsMin => _abrasionFacetsMin;
        public double AbrasionFacetsMax => _abrasionFacetsMax;
        public double AbrasionFacetsOff => _abrasionFacetsOff;

        /// <summary>
        /// Same timed pattern as the abrasion ratios. The stored value is read back by
        /// UpdateAbrasionFacetsNow.
        /// </summary>
        public double AbrasionFacetsStaticOffset
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0.0, nameof(AbrasionFacetsStaticOffset));
            set
            {
                try
                {
                    StartOrUpdateAbrasionFacets(value, true);
                }
                finally
                {
                    EndCurrentTimedUpdate();
                    OnPropertyChanged(nameof(AbrasionFacetsStaticOffset));
                }
            }
        }


        /// <summary>
        /// Defaults to true, but the getter is also gated by DynamicOcclusionCurrentlyPossible. A
        /// false read therefore does not mean that false was stored.
        /// </summary>
        public bool DynamicAdaptationActive
        {
            get => _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, true, nameof(DynamicAdaptationActive)) &&
                   DynamicOcclusionCurrentlyPossible;
            set
            {
                using (var scope = _undoRedoSyncService.SetSyncedValue(SyncModel, value, nameof(DynamicAdaptationActive)))
                {
                    if (scope == null)
                        return;

                    SolverenAppInfo.StatisticsLogUsage(
                        value
                            ? "SingleToothPlacemeOnTheFlyButtonDynamicAdaptationChecked"
                            : "SingleToothPlacemeOnTheFlyButtonDynamicAdaptationUnchecked");

                    // Turning adaptation on re-initialises imprints and switches the antagonist to
                    // the dynamic surface. Turning it off switches facets off and resets the
                    // antagonist to static.
                    if (value)
                        ReActivateDynamicOnTheFly();
                    else
                        UpdateOnTheFlyHelper_DisableDynamic();

                    OnPropertyChanged(nameof(DynamicAdaptationActive));
                }
            }
        }


        private bool _freeformTransformActive;
        /// <summary>
        /// The transform tool and the three freeforming tools form a group in which only one is
        /// selected. Selecting one writes false into the others' backing fields directly, so their
        /// own notifications and usage logs are not raised. Deselecting changes no other flag and
        /// does not touch the helper.
        /// </summary>
        public bool FreeformTransformActive
        {
            get => _freeformTransformActive;
            set
            {
                if (_freeformTransformActive == value)
                    return;

                _freeformTransformActive = value;

                SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonTransform");
                if (value)
                {
                    _freeformingROISmallActive = false;
                    _freeformingROILargeActive = false;
                    _freeformingPartsActive = false;
                    OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();
                }

                OnPropertyChanged(nameof(FreeformTransformMultipleCurrentlyPossible));
                OnPropertyChanged(nameof(FreeformTransformActive));
            }
        }

        /// <summary>
        /// True when at least two parts have group id 0, or when the ids contain more than one
        /// distinct value. Examples: {0,0} is true by the first test, {0,3} true by the distinct
        /// count, {3,3} false, and a single part false.
        /// </summary>
        public bool FreeformTransformMultiplePossible
        {
            get
            {
                if (ActingParts.Select(tp => tp.FreeformMovementGroupId).Where(id => id == 0).Count() > 1)
                    return true;

                return ActingParts.Select(tp => tp.FreeformMovementGroupId).Distinct().Count() > 1;
            }
        }

        /// <summary>
        /// Moving several parts together is offered only while the transform tool is selected.
        /// </summary>
        public bool FreeformTransformMultipleCurrentlyPossible => FreeformTransformActive && FreeformTransformMultiplePossible;

        private bool _freeformTransformMultipleActive;
        public bool FreeformTransformMultipleActive
        {
            // The stored choice counts only while moving several parts is currently possible, so
            // switching to another tool hides it without clearing it.
            get => _freeformTransformMultipleActive && FreeformTransformMultipleCurrentlyPossible;
            set
            {
                if (_freeformTransformMultipleActive == value)
                    return;

                _freeformTransformMultipleActive = value;

                OnPropertyChanged(nameof(FreeformTransformMultipleActive));
            }
        }

        private bool _freeformingROISmallActive;
        /// <summary>
        /// Same exclusive-tool pattern as FreeformTransformActive. Usage is logged for both
        /// selection and deselection.
        /// </summary>
        public bool FreeformingROISmallActive
        {
            get => _freeformingROISmallActive;
            set
            {
                if (_freeformingROISmallActive == value)
                    return;

                SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonROISmall");

                _freeformingROISmallActive = value;
                if (value)
                {
                    _freeformingROILargeActive = false;
                    _freeformingPartsActive = false;
                    _freeformTransformActive = false;
                    OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();
                }

                OnPropertyChanged(nameof(FreeformTransformMultipleCurrentlyPossible));
                OnPropertyChanged(nameof(FreeformingROISmallActive));
            }
        }

        private bool _freeformingROILargeActive;
        /// <summary>
        /// Large-region counterpart of FreeformingROISmallActive. Here the helper gets only the
        /// mode, with no region size.
        /// </summary>
        public bool FreeformingROILargeActive
        {
            get => _freeformingROILargeActive;
            set
            {
                if (_freeformingROILargeActive == value)
                    return;

                SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonROILarge");

                _freeformingROILargeActive = value;
                if (value)
                {
                    _freeformingROISmallActive = false;
                    _freeformingPartsActive = false;
                    _freeformTransformActive = false;
                    OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();
                }

                OnPropertyChanged(nameof(FreeformTransformMultipleCurrentlyPossible));
                OnPropertyChanged(nameof(FreeformingROILargeActive));
            }
        }

        private bool _freeformingPartsActive;
        /// <summary>
        /// Feature-freeform counterpart. It logs after storing the value, whereas the region tools
        /// log before.
        /// </summary>
        public bool FreeformingPartsActive
        {
            get => _freeformingPartsActive;
            set
            {
                if (_freeformingPartsActive == value)
                    return;

                _freeformingPartsActive = value;

                SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyButtonFeatureFreeform");
                if (value)
                {
                    _freeformingROISmallActive = false;
                    _freeformingROILargeActive = false;
                    _freeformTransformActive = false;
                    OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI();
                }

                OnPropertyChanged(nameof(FreeformTransformMultipleCurrentlyPossible));
                OnPropertyChanged(nameof(FreeformingPartsActive));
            }
        }

        /// <summary>
        /// Loaded means the first acting part has a jaw.
        /// </summary>
        public bool IsLoaded => Jaw != null;

        #region SyncModel

        private IUndoRedoSyncMetadataModel _syncModel;
        /// <summary>
        /// Created on first access with a fresh undo/redo information object and
        /// UndoRedoSyncedValueChanged as its change callback. LoadAsync may then switch it to the
        /// model's undo/redo information.
        /// </summary>
        private IUndoRedoSyncMetadataModel SyncModel => _syncModel ??= _undoRedoSyncService.CreateSyncObject(new UndoRedoControlInformation(), UndoRedoSyncedValueChanged);

        /// <summary>
        /// Callback from the sync service for a changed tag. It marks undo/redo on the helper,
        /// sends the options for both jaws again, and sends the full stored abrasion ratios with
        /// false. UpdateAbrasionAfterRatioChangeNow, by contrast, sends differences with true.
        /// </summary>
        void UndoRedoSyncedValueChanged(string tag)
        {
            OnTheFlyHelper.OnTheFly_MarkUndoRedoDone();

            OnTheFlySetOptionsFromViewModel();

            if (OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
            {
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioFront, true, false);
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioPosterior, false, false);
            }

            // The changed tag itself is re-notified so bound controls read the synced value.
            OnPropertyChanged(tag);

            // Facet availability depends on these two values, so it is notified as well.
            if (tag == nameof(DefWithAntagonist) || tag == nameof(DynamicAdaptationActive))
                OnPropertyChanged(nameof(AbrasionFacetsCurrentlyEnabled));
        }
        #endregion SyncModel

        private AsyncAwaitHelperBase AwaitHelper { get; set; }

        /// <summary>
        /// Whether the first acting part is upper; null or an empty list gives false. Callers use
        /// it to pick the opposite jaw as the antagonist.
        /// </summary>
        private bool IsUppder => _actingParts.Select(tp => tp.IsUpper ?? false).FirstOrDefault();
        public IList<ToothPart> ActingParts => _actingParts;
        /// <summary>
        /// Jaw of the first acting part, or null when there are none.
        /// </summary>
        private Jaw Jaw => _actingParts.Select(tp => tp.Jaw).FirstOrDefault();

        /// <summary>
        /// Records session events, adopts the model's await helper and undo/redo information, swaps
        /// in the model's parts, and then initialises the helper. It returns false without
        /// initialising when options are not enabled for the new parts.
        /// </summary>
        public async Task<bool> LoadAsync(InstantAnatomicToothMorphingModel model)
        {
            using (var _ = new BenchmarkToken(nameof(InstantAnatomicToothMorphingViewModel) + "." + nameof(LoadAsync)))
            {
                ErrorReporting.AddSessionEvent(
                    "LoadInstantAnatomicToothMorphing." +
                    $"{nameof(LoadAsync)}" +
                    $"(Parts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(model.AllTPs.ToList())}\", UsedAutoArticulatorProcessor={model.UsedAutoArticulatorProcessor})");

                // The model's helper is taken only when it is a concrete AsyncAwaitHelper;
                // otherwise the current one stays.
                if (model.AsyncAwaitHelper is AsyncAwaitHelper asyncAwaitHelper)
                    AwaitHelper = asyncAwaitHelper;

                // Moves the sync object onto the model's undo/redo information, so synced values
                // follow that context.
                if (model.UndoRedo is UndoRedoControlInformation undoRedoControlInformation)
                    _undoRedoSyncService.SwitchUndoRedoControlInformation(SyncModel, undoRedoControlInformation);

                // Ends any pending timed update before the parts it acts on are replaced.
                EndCurrentTimedUpdate();

                // The old parts lose the before-backup handler before the list is replaced, so
                // they no longer trigger metadata storing.
                foreach (var tp in _actingParts)
                    tp.Backup_OnBackupStoreDataBeforeEvent -= ToothPart_OnBackupStoreDataBeforeEvent;
                _actingParts.Clear();
                _actingParts.AddRange(model.AllTPs);

                // Listeners learn that options are unavailable for the new parts before the method
                // returns false.
                if (!OptionsEnabled
                    || Jaw == null
                    || _actingParts.Count == 0)
                {
                    OnPropertyChanged(nameof(OptionsEnabled));
                    return false;
                }

                // Initialisation is passed the articulator processor used by the model.
                var result = await OnTheFlyInstantMorphingHelper_InitAndActuate(model.UsedAutoArticulatorProcessor);

                ErrorReporting.AddSessionEvent(
                    "LoadInstantAnatomicToothMorphing." +
                    "LoadAsyncFinished" +
                    $"(Result={result}, Parts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(model.AllTPs.ToList())}\", UsedAutoArticulatorProcessor={model.UsedAutoArticulatorProcessor})");

                return result;
            }
        }

        /// <summary>
        /// Initialises again for the current parts without a processor. It returns false when
        /// nothing is loaded.
        /// </summary>
        public async Task<bool> ReloadAsync()
        {
            if (!IsLoaded)
                return false;

            using (var _ = new BenchmarkToken(nameof(InstantAnatomicToothMorphingViewModel) + "." + nameof(ReloadAsync)))
            {
                ErrorReporting.AddSessionEvent(
                    "LoadInstantAnatomicToothMorphing." +
                    $"{nameof(ReloadAsync)}" +
                    $"(Parts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(_actingParts.ToList())}\")");

                var result = await OnTheFlyInstantMorphingHelper_InitAndActuate(null);

                ErrorReporting.AddSessionEvent(
                    "LoadInstantAnatomicToothMorphing." +
                    "ReloadAsyncFinished" +
                    $"(Result={result}, Parts=\"{ToothPart.GenerateSessionInfoConsolidatedStringForListOfToothParts(_actingParts.ToList())}\")");

                return result;
            }
        }

        /// <summary>
        /// End-of-step check that returns false when any stage declines.
        /// </summary>
        public async Task<bool> Finalize()
        {
            if (ConfigService.MinThicknessSpecialHandlingEnabled)
            {
                // The min-thickness handler is detached while the intersection check and dialog
                // run, so changes made there do not start a reinit mid-check. It is attached again
                // right after.
                MinThicknessSpecialHandlingViewModel.MinThicknessChanged -= MinThicknessSpecialHandlingViewModel_MinThicknessChanged;
                var (continueResult, requestReapply) = await MinThicknessSpecialHandlingViewModel.CheckAntagonistIntersectionsAndAskUserToCut();
                MinThicknessSpecialHandlingViewModel.MinThicknessChanged += MinThicknessSpecialHandlingViewModel_MinThicknessChanged;
                // A requested reapply runs the min-thickness handling once directly, and before
                // the continue result is checked.
                if (requestReapply)
                    HandleMinThicknessSpecialHandlingChanged();
                if (!continueResult)
                    return false;
            }

            // A declined articulator finalisation stops here, before any reload.
            var articulatorResult = await AutoArticulatorViewModel.Finalize();
            if (!articulatorResult)
                return false;

            // A changed imprint needs a full reload followed by re-activating dynamic adaptation
            // on the new data.
            if (AutoArticulatorViewModel.ArticulatorImprintChanged)
            {
                await ReloadAsync();
                ReActivateDynamicOnTheFly();
            }

            return true;
        }

        /// <summary>
        /// Moves the dragged part through the helper, which receives the relative matrix by ref.
        /// Other acting parts then follow: those in the same group with an id above 0, or, while
        /// moving several parts is active, the other id-0 parts. Example: ids A=2, B=2, C=0;
        /// dragging A moves B, and dragging C with multiple off moves nothing. It returns whether a
        /// grouped move is pending.
        /// </summary>
        public bool StartFreeformUpdate(ViewerObject viewerObject, DentalBaseDotNet.Matrix4 relativeMatrix)
        {
            // The usage counter is raised only when no grouped move is pending, so a drag counts
            // once rather than once per step.
            if (!_updateDeformationAllPending)
            {
                var applyFreeformUpdateUsedCount = _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0, "ApplyFreeformUpdateUsedCount") + 1;
                _undoRedoSyncService.SetSyncedValueWithoutSynchronizer(SyncModel, applyFreeformUpdateUsedCount, "ApplyFreeformUpdateUsedCount");
            }

            OnTheFlyHelper.FreeformTP(viewerObject, ref relativeMatrix);

            foreach (var tp in ActingParts.Where(tp =>
                     tp != viewerObject &&
                     tp.FreeformMovementGroupId == viewerObject.FreeformMovementGroupId &&
                     (tp.FreeformMovementGroupId > 0 ||
                      FreeformTransformMultipleActive)))
            {
                // Followers get the relative matrix after any change made by the helper, applied
                // on the right of their own world matrix.
                tp.MatrixToWorld = tp.MatrixToWorld * relativeMatrix;
                _updateDeformationAllPending = true;
            }

            return _updateDeformationAllPending;
        }

        /// <summary>
        /// Finishes a grouped drag: drops each part's current backup, recomputes deformation, and
        /// stores a new synchronised backup for all of them. It does nothing when
        /// StartFreeformUpdate moved no other part.
        /// </summary>
        public void EndFreeformUpdate()
        {
            if (!_updateDeformationAllPending) return;

            _updateDeformationAllPending = false;

            // The parts come from the sync object's undo/redo information when that is an
            // UndoRedoControlInformation with a parts list. Otherwise the acting parts are used.
            var allViewerObjects = (SyncModel.UndoRedo as UndoRedoControlInformation)?.Parts
                                   ?? ActingParts.OfType<ViewerObject>().ToList();

            foreach (var viewerObject in allViewerObjects)
            {
                viewerObject.Backup_RemoveCurrent();
            }

            OnTheFlyHelper.UpdateDeformation_AllTPs();

            ViewerObject.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(allViewerObjects);
        }

        /// <summary>
        /// Stores a front or posterior ratio with a timer whose callback applies it. Usage is
        /// logged only when no timed update is already pending for that tag, so one slider drag
        /// logs once. When onlyFinalizeManually is false, 1000 is passed to the service next to
        /// 200. It is a no-op without the abrasion module.
        /// </summary>
        public void StartOrUpdateAbrasion_AllTeeth(double value, bool frontOrPremolar, bool onlyFinalizeManually)
        {
            if (!OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
                return;

            if (!_undoRedoSyncService.IsTimedUpdatePendingForTag(SyncModel, frontOrPremolar
                    ? nameof(ToothAbrasionRatioFront)
                    : nameof(ToothAbrasionRatioPosterior)))
            {
                SolverenAppInfo.StatisticsLogUsage(
                    frontOrPremolar ?
                        "SingleToothPlacemeOnTheFlyAbrasionFrontSlider" :
                        "SingleToothPlacemeOnTheFlyAbrasionPosteriorSlider");
            }

            if (!_undoRedoSyncService
                    .SetSyncedValueWithTimer(SyncModel,
                                             value,
                                             UpdateAbrasionAfterRatioChangeNow,
                                             frontOrPremolar ? nameof(ToothAbrasionRatioFront) : nameof(ToothAbrasionRatioPosterior),
                                             200,
                                             onlyFinalizeManually ? null : 1000))
            {
                // When the sync service refuses the value, no change notification is raised.
                return;
            }

            OnPropertyChanged(frontOrPremolar ? nameof(ToothAbrasionRatioFront) : nameof(ToothAbrasionRatioPosterior));
        }

        /// <summary>
        /// Timer callback. It sends the helper only the change since the last applied ratio, and
        /// only when that change exceeds 0.001. Example: applied front 0.3 and new 0.5 sends 0.2
        /// and records 0.5. A later 0.5004 gives 0.0004, so nothing is sent and 0.5 stays recorded.
        /// The scene is then redrawn under an hourglass.
        /// </summary>
        private void UpdateAbrasionAfterRatioChangeNow()
        {
            using (new DentalBaseDotNet.HourGlassHolder())
            {
                double frontDifference = ToothAbrasionRatioFront - (_appliedFrontValue ?? 0);
                if (Math.Abs(frontDifference) > 0.001) // Some Weird Double Behaviour prevents actual zero difference!
                {
                    OnTheFlyHelper.UpdateAbrasion_AllTeeth(frontDifference, true, true);
                    _appliedFrontValue = ToothAbrasionRatioFront;
                }

                double posteriorDifference = ToothAbrasionRatioPosterior - (_appliedPosteriorValue ?? 0);
                if (Math.Abs(posteriorDifference) > 0.001) // Some Weird Double Behaviour prevents actual zero difference!
                {
                    OnTheFlyHelper.UpdateAbrasion_AllTeeth(posteriorDifference, false, true);
                    _appliedPosteriorValue = ToothAbrasionRatioPosterior;
                }

                ActingParts.FirstOrDefault()?.Scene?.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Same timed pattern as abrasion ratios, but the service result is ignored, so the
        /// notification is always raised.
        /// </summary>
        public void StartOrUpdateAbrasionFacets(double value, bool onlyFinalizeManually)
        {
            if (!_undoRedoSyncService.IsTimedUpdatePendingForTag(SyncModel, nameof(AbrasionFacetsStaticOffset)))
            {
                SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeOnTheFlyAbrasionStaticOffsetSlider");
            }

            _undoRedoSyncService
                .SetSyncedValueWithTimer(SyncModel,
                                         value,
                                         UpdateAbrasionFacetsNow,
                                         nameof(AbrasionFacetsStaticOffset),
                                         200,
                                         onlyFinalizeManually ? null : 1000);

            OnPropertyChanged(nameof(AbrasionFacetsStaticOffset));
        }

        /// <summary>
        /// Timer callback for the facet slider. It only works with the deform-with-antagonist
        /// module.
        /// </summary>
        private void UpdateAbrasionFacetsNow()
        {
            if (!OnTheFlyHelper.OnTheFlyModuleActive_DeformWithAntagonist)
                return;

            // Crossing the "off" sentinel in either direction switches facets on or off. Example:
            // applied -0.02 and new 0.4 activates facets, which compute their own offset; applied
            // 0.4 and new 0.6 only moves the static offset.
            if (IsAbrasionFacetInactiveChangedWithValueChange(_appliedAbrasionFacetsStaticOffset, AbrasionFacetsStaticOffset))
            {
                if (!IsAbrasionFacetInactive(AbrasionFacetsStaticOffset))
                    ActivateAbrasionFacets();
                else
                    DeactivateAbrasionFacets();

                _appliedAbrasionFacetsStaticOffset = AbrasionFacetsStaticOffset;
            }
            else
            {
                // Maps the slider to a real offset between the captured minimum and the configured
                // maximum, then recomputes deformation and redraws.
                double offset = GetRealOffsetFromAbrasionFacetsSlider(minAbrasionFacetsSliderRange, MaxAbrasionFacetsSliderRange, AbrasionFacetsStaticOffset);
                OnTheFlyHelper.AbrasionFacets_OffsetAntagonist_Static(offset);
                OnTheFlyHelper.UpdateDeformation_AllTPs();

                _appliedAbrasionFacetsStaticOffset = AbrasionFacetsStaticOffset;

                ActingParts.FirstOrDefault()?.Scene?.EnforceDrawNow();
            }
        }

        /// <summary>
        /// Ends whatever timed synchronisation is pending on the sync object.
        /// </summary>
        public void EndCurrentTimedUpdate()
            => _undoRedoSyncService.EndCurrentTimedSynchronization(SyncModel);

        #endregion Options

        #region EventHandlers

        /// <summary>
        /// Forwards dynamic-occlusion changes from the articulator. It reacts further only when
        /// ArticulatorImprintChanged is reported and is true.
        /// </summary>
        private void AutoArticulatorViewModel_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AutoArticulatorViewModel.DynamicOcclusionPossible) ||
                e.PropertyName == nameof(AutoArticulatorViewModel.DynamicOcclusionCurrentlyPossible))
            {
                OnPropertyChanged(nameof(DynamicOcclusionCurrentlyPossible));
            }

            if (e.PropertyName != nameof(AutoArticulatorViewModel.ArticulatorImprintChanged) ||
                AutoArticulatorViewModel.ArticulatorImprintChanged != true) return;

            // A counter is raised under a synced scope, so the imprint refresh and the
            // reactivation run inside one synced change.
            using (_undoRedoSyncService.SetSyncedValue(SyncModel, _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0, "UpdateAfterImprintChangedCount") + 1, "UpdateAfterImprintChangedCount"))
            {
                OnTheFlyInstantMorphingHelper_VirtualImprints_Update();
                OnPropertyChanged(nameof(OptionsCurrentlyEnabled));
                OnPropertyChanged(nameof(DynamicAdaptationActive));
                // Reactivation is skipped when adaptation is off or dynamic occlusion has become
                // impossible, because the getter checks both.
                if (DynamicAdaptationActive)
                    ReActivateDynamicOnTheFly();
            }
        }

        private void MinThicknessSpecialHandlingViewModel_MinThicknessChanged(
            object sender,
            EventArgs e)
        {
            // Same counter-under-scope pattern, grouping the min-thickness reinit into one synced
            // change.
            using (_undoRedoSyncService.SetSyncedValue(SyncModel, _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0, "UpdateAfterMinThicknessSpecialChangedCount") + 1, "UpdateAfterMinThicknessSpecialChangedCount"))
            {
                HandleMinThicknessSpecialHandlingChanged();
            }
        }

        /// <summary>
        /// Before any tooth part stores a backup, the helper stores metadata for every acting part,
        /// not only the one being backed up. The ref flags are left as they are, so the backup is
        /// neither cancelled nor restricted.
        /// </summary>
        private void ToothPart_OnBackupStoreDataBeforeEvent(
            ViewerObject vObj,
            ref bool cancel,
            ref bool
                forbidMatrix4BackupOnly)
        {
            if (vObj is not ToothPart)
                return;

            foreach (var tp in _actingParts)
                OnTheFlyHelper.OnTheFly_OnBeforeBackup_StoreMetaData(tp);
        }

        #endregion EventHandlers

        #region Helpers

        /// <summary>
        /// Upper end of the real facet offset, read from the config on each access.
        /// </summary>
        private double MaxAbrasionFacetsSliderRange => ConfigService.AbrasionFacetsMaxOffset;

        /// <summary>
        /// Clamps the slider to 0..1 and interpolates linearly; null counts as 0. Example: min 0.1,
        /// max 0.5 and slider 0.25 give 0.1 + 0.25 × 0.4 = 0.2. The "off" value -0.02 clamps to 0
        /// and gives 0.1.
        /// </summary>
        private double GetRealOffsetFromAbrasionFacetsSlider(double minAbrasionFacetsSliderRange, double maxAbrasionFacetsSliderRange, double? sliderValue)
        {
            double value_01 = (sliderValue ?? 0.0).Clamp(0.0, 1.0);
            return (minAbrasionFacetsSliderRange + ((value_01) * (maxAbrasionFacetsSliderRange - minAbrasionFacetsSliderRange)));
        }

        /// <summary>
        /// Refreshes the UI after initialisation. The sliders go back to 0 through their setters,
        /// and therefore through the timed path, only where that abrasion region is offered. It
        /// also captures the facet minimum and warns when antagonist or min-thickness deformation
        /// is unavailable.
        /// </summary>
        private void OnTheFlyInstantMorphingHelper_Update_UI_AccordingToInit(List<ToothPart> appTPs)
        {
            OnPropertyChanged(nameof(ToothAbrasionFrontEnabled));
            if (ToothAbrasionFrontEnabled)
            {
                ToothAbrasionRatioFront = 0.0;
                OnPropertyChanged(nameof(ToothAbrasionFrontCurrentlyEnabled));
            }

            OnPropertyChanged(nameof(ToothAbrasionPosteriorEnabled));
            if (ToothAbrasionPosteriorEnabled)
            {
                ToothAbrasionRatioPosterior = 0.0;
                OnPropertyChanged(nameof(ToothAbrasionPosteriorCurrentlyEnabled));
            }

            // Taken from the helper at this point, after initialisation, so the facet range starts
            // at the average static antagonist distance.
            minAbrasionFacetsSliderRange = OnTheFlyHelper.OnTheFly_AverageConstructionParamStaticDistanceToAntagonist;

            if (!OnTheFlyAntagonistAdaptationPossible)
                _uiMessaging.SolverenNotificationShow("OnTheFly.DeformationWithAntagonist.NoAntagonistPresent",
                                                 "OnTheFly.DeformationWithAntagonist.NoAntagonistPresent.Title",
                                                 PromptImage.PromptImageWarning,
                                                 false);

            if (!DeformWithMinThicknessEnabled)
                _uiMessaging.SolverenNotificationShow("OnTheFly.DeformationWithMinThickness.NoMinThicknessPresent",
                                                 "OnTheFly.DeformationWithMinThickness.NoMinThicknessPresent.Title",
                                                 PromptImage.PromptImageWarning,
                                                 true);

            OnPropertyChanged(nameof(FreeformingROIOrPartsEnabled));
            OnPropertyChanged(nameof(OnTheFlyAntagonistAdaptationPossible));
            OnPropertyChanged(nameof(DeformWithMinThicknessEnabled));
            OnPropertyChanged(nameof(DeactivateAnyDeformationCurrentlyEnabled));
        }

        /// <summary>
        /// Pushes the selected tool to the helper. Without part interaction, feature deformation
        /// and scaling are switched off.
        /// </summary>
        private void OnTheFlyInstantMorphingHelper_UpdateInternals_AccordingToUI()
        {
            if (!PartInteractionCurrentlyAllowed)
            {
                OnTheFlyHelper.OnTheFly_FeatureDeformation_Actuated = false;
                OnTheFlyHelper.OnTheFly_ToothFeatureFreeform_Mode = OnTheFlyMode_ToothFeatureFreeform.Off;
                OnTheFlyHelper.SpecialScaling = OnTheFlyMode_Scaling.Off;
                return;
            }

            // A freeforming tool is selected: feature deformation is actuated with the matching
            // mode, and special scaling is off. Only the small region also sets a size from the
            // config.
            if (FreeformingROISmallActive || FreeformingROILargeActive || FreeformingPartsActive)
            {
                if (OnTheFlyHelper.OnTheFlyModuleActive_FeatureDeformation)
                {
                    OnTheFlyHelper.OnTheFly_FeatureDeformation_Actuated = true;
                    if (FreeformingROISmallActive)
                    {
                        OnTheFlyHelper.OnTheFly_ToothFeatureFreeform_Mode = OnTheFlyMode_ToothFeatureFreeform.ROI;
                        OnTheFlyHelper.OnTheFly_ToothFeatureFreeform_ROI_Size =
                            ConfigService.FreeformingROI_small;
                    }
                    if (FreeformingROILargeActive)
                        OnTheFlyHelper.OnTheFly_ToothFeatureFreeform_Mode = OnTheFlyMode_ToothFeatureFreeform.ROILarge;
                    if (FreeformingPartsActive)
                        OnTheFlyHelper.OnTheFly_ToothFeatureFreeform_Mode = OnTheFlyMode_ToothFeatureFreeform.Feature;
                }
                if (OnTheFlyHelper.OnTheFlyModuleActive_SpecialScaling)
                    OnTheFlyHelper.SpecialScaling = OnTheFlyMode_Scaling.Off;
            }
            else
            {
                if (OnTheFlyHelper.OnTheFlyModuleActive_FeatureDeformation)
                {
                    OnTheFlyHelper.OnTheFly_FeatureDeformation_Actuated = false;
                    OnTheFlyHelper.OnTheFly_ToothFeatureFreeform_Mode = OnTheFlyMode_ToothFeatureFreeform.Off;
                }
                if (OnTheFlyHelper.OnTheFlyModuleActive_SpecialScaling)
                    OnTheFlyHelper.SpecialScaling = OnTheFlyMode_Scaling.ScalingActive;
                UpdateOnTheFlyHelper_UpdateAdaptation();
            }
        }

        /// <summary>
        /// Facets count as applied only when the slider is not on "off" and facets are currently
        /// enabled.
        /// </summary>
        private bool OnTheFlyInstantMorphingHelper_ShouldAbrasionFacetsBeApplied() =>
            AbrasionFacetsStaticOffset != AbrasionFacetsOff &&
            AbrasionFacetsCurrentlyEnabled;

        /// <summary>
        /// Sends the same options to both jaws. Deform is true for either DefWithAntagonist or
        /// CutWithAntagonist, and the cut flag is passed separately.
        /// </summary>
        private void OnTheFlySetOptionsFromViewModel()
        {
            OnTheFlyHelper.SetOptions(
                JawType.Upper, DefWithAntagonist || CutWithAntagonist,
                CutWithAntagonist,
                DefWithMinThickness,
                OnTheFlyInstantMorphingHelper_ShouldAbrasionFacetsBeApplied());
            OnTheFlyHelper.SetOptions(
                JawType.Lower, DefWithAntagonist || CutWithAntagonist,
                CutWithAntagonist,
                DefWithMinThickness,
                OnTheFlyInstantMorphingHelper_ShouldAbrasionFacetsBeApplied());
        }

        /// <summary>
        /// No-op unless the deform-with-antagonist module is active. Otherwise it sends options,
        /// reapplies full abrasion ratios when that module exists, recomputes deformation, and
        /// notifies facet availability.
        /// </summary>
        private void UpdateOnTheFlyHelper_UpdateAdaptation()
        {
            if (!OnTheFlyHelper.OnTheFlyModuleActive_DeformWithAntagonist)
                return;

            OnTheFlySetOptionsFromViewModel();

            if (OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
            {
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioFront, true, false);
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioPosterior, false, false);
            }
            OnTheFlyHelper.UpdateDeformation_AllTPs();

            OnPropertyChanged(nameof(AbrasionFacetsCurrentlyEnabled));
        }

        /// <summary>
        /// Switches facets off and resets the antagonist of the jaw opposite the acting parts to
        /// the static type. Example: when IsUppder is true, the lower jaw is reset.
        /// </summary>
        private void UpdateOnTheFlyHelper_DisableDynamic()
        {
            OnPropertyChanged(nameof(AbrasionFacetsCurrentlyEnabled));

            ToggleAbrasionFacetsMode(false);

            OnTheFlyHelper.TPIs_ResetAntagonistToType(IsUppder ? JawType.Lower : JawType.Upper,
                                                      OnTheFlyAntagonistInfoType.Static);
            OnTheFlyHelper.UpdateDeformation_AllTPs();
        }

        /// <summary>
        /// Refreshes dynamic imprints for the loaded parts. It is skipped when options are on, the
        /// imprint has not changed and imprints were already initialised.
        /// </summary>
        private void OnTheFlyInstantMorphingHelper_VirtualImprints_Update()
        {
            if (!IsLoaded)
                return;

            if (OptionsCurrentlyEnabled &&
                !AutoArticulatorViewModel.ArticulatorImprintChanged &&
                !_imprintsNeverInitialized)
            {
                return;
            }

            // Reinit runs only with a changed imprint or non-auto articulator results. Otherwise
            // the state is just marked initialised.
            if (AutoArticulatorViewModel.ArticulatorImprintChanged == true ||
                AutoArticulatorViewModel.NonAutoArticulatorResultsAvailable)
            {
                // On a failed reinit, dynamic adaptation is disabled and the user is informed. The
                // flags are left set, so a later call tries again.
                if (!OnTheFlyInstantMorphingHelper_VirtualImprints_Reinit())
                {
                    UpdateOnTheFlyHelper_DisableDynamic();

                    _uiMessaging.SolverenNotificationShow("LoadSingleToothmodelProcessorNew.OnTheFly.DynamicVirtualImprint",
                                                     "LoadSingleToothmodelProcessorNew.OnTheFly.DynamicVirtualImprint.Title",
                                                     PromptImage.PromptImageInformation,
                                                     true);
                    return;
                }
            }
            // Reached after a successful reinit or when there was nothing to reinit. The change
            // flag on the articulator is then cleared.
            _imprintsNeverInitialized = false;

            AutoArticulatorViewModel.ArticulatorImprintChanged = false;
        }

        /// <summary>
        /// Re-enables dynamic adaptation when loaded and antagonist adaptation is possible. It
        /// refreshes imprints, then either switches to the dynamic antagonist or falls back to
        /// static.
        /// </summary>
        private void ReActivateDynamicOnTheFly()
        {
            if (!IsLoaded ||
                !OnTheFlyAntagonistAdaptationPossible)
                return;

            // The counter under a synced scope groups the steps below into one synced change.
            using (_undoRedoSyncService.SetSyncedValue(SyncModel, _undoRedoSyncService.GetSyncedValueOrDefault(SyncModel, 0, "ReActivateDynamicOnTheFlyCount") + 1, "ReActivateDynamicOnTheFlyCount"))
            {
                OnTheFlyInstantMorphingHelper_VirtualImprints_Update();
                if (OptionsCurrentlyEnabled)
                {
                    OnTheFlyInstantMorphingHelper_VirtualImprints_SetDynamicSurfaceAsAntagonistForAdaptation();
                    OnTheFlyHelper.UpdateDeformation_AllTPs();

                    // auto enable abrasion facets on dynamic mode
                    bool shouldEnableAbrasionFacets = (ConfigService.AbrasionFacetsActuatedByDefault && !_onTheFlyAbrasionFacetsAlreadyActuatedOnStart) || (AbrasionFacetsCurrentlyEnabled && !IsAbrasionFacetInactive());
                    // Facets turn on the first time when the config actuates them by default, or
                    // whenever they are currently enabled with the slider not on "off".
                    if (shouldEnableAbrasionFacets)
                        ActivateAbrasionFacets();
                }
                else
                {
                    // With options off, dynamic adaptation is disabled. The user is informed only
                    // when the auto articulator is not in use yet dynamic occlusion is possible.
                    UpdateOnTheFlyHelper_DisableDynamic();
                    if (!AutoArticulatorViewModel.AutoArticulatorInUse &&
                        AutoArticulatorViewModel.DynamicOcclusionPossible)
                        _uiMessaging.SolverenNotificationShow("LoadSingleToothmodelProcessorNew.OnTheFly.DynamicVirtualImprint",
                                                         "LoadSingleToothmodelProcessorNew.OnTheFly.DynamicVirtualImprint.Title",
                                                         PromptImage.PromptImageInformation,
                                                         true);
                }

                OnPropertyChanged(nameof(OptionsCurrentlyEnabled));
                OnPropertyChanged(nameof(DynamicOcclusionCurrentlyPossible));
            }
        }

        /// <summary>
        /// Assigns through the property setter, so the "off" value goes through the timed sync path
        /// and UpdateAbrasionFacetsNow.
        /// </summary>
        private void SetAbrasionSliderInactive()
        {
            AbrasionFacetsStaticOffset = _abrasionFacetsOff;
        }

        /// <summary>
        /// Turns facets on. When not loaded, or when options stay off after an imprint refresh, it
        /// sets the slider to "off" instead and, in the second case, informs the user.
        /// </summary>
        private void ActivateAbrasionFacets()
        {
            if (!IsLoaded)
            {
                SetAbrasionSliderInactive();
                return;
            }
            
            OnTheFlyInstantMorphingHelper_VirtualImprints_Update();
            if (!OptionsCurrentlyEnabled)
            {
                _uiMessaging.SolverenNotificationShow("LoadSingleToothmodelProcessorNew.OnTheFly.DynamicVirtualImprint",
                                                 "LoadSingleToothmodelProcessorNew.OnTheFly.DynamicVirtualImprint.Title",
                                                 PromptImage.PromptImageInformation,
                                                 true);
                SetAbrasionSliderInactive();
                return;
            }

            // Records that the default actuation has happened, so ReActivateDynamicOnTheFly does
            // not force it again.
            if (ConfigService.AbrasionFacetsActuatedByDefault && !_onTheFlyAbrasionFacetsAlreadyActuatedOnStart)
                _onTheFlyAbrasionFacetsAlreadyActuatedOnStart = true;

            ToggleAbrasionFacetsMode(true);

            // Abrasion is sent again after the facet flag changes, with full ratios for front and
            // posterior.
            if (OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioFront, true, false);

            if (OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioPosterior, false, false);

            // The static antagonist offset follows the slider, while the dynamic offset uses the
            // range minimum. Deformation is then recomputed.
            double offset = GetRealOffsetFromAbrasionFacetsSlider(minAbrasionFacetsSliderRange, MaxAbrasionFacetsSliderRange, AbrasionFacetsStaticOffset);
            OnTheFlyHelper.AbrasionFacets_OffsetAntagonist_Static(offset);
            OnTheFlyHelper.AbrasionFacets_OffsetAntagonist_Dynamic(minAbrasionFacetsSliderRange);

            OnTheFlyHelper.UpdateDeformation_AllTPs();
            OnPropertyChanged(nameof(OptionsCurrentlyEnabled));
            OnPropertyChanged(nameof(DynamicOcclusionCurrentlyPossible));
            OnPropertyChanged(nameof(AbrasionFacetsCurrentlyEnabled));
        }

        /// <summary>
        /// Mirror of ActivateAbrasionFacets without the checks: facet flag off, full abrasion
        /// resent, deformation recomputed.
        /// </summary>
        private void DeactivateAbrasionFacets()
        {
            ToggleAbrasionFacetsMode(false);

            if (OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioFront, true, false);

            if (OnTheFlyHelper.OnTheFlyModuleActive_Abrasion)
                OnTheFlyHelper.UpdateAbrasion_AllTeeth(ToothAbrasionRatioPosterior, false, false);

            OnTheFlyHelper.UpdateDeformation_AllTPs();
        }

        /// <summary>
        /// Same option call as OnTheFlySetOptionsFromViewModel for both jaws, but with the facet
        /// flag given explicitly.
        /// </summary>
        private void ToggleAbrasionFacetsMode(bool active)
        {
            OnTheFlyHelper.SetOptions(
                JawType.Upper, DefWithAntagonist || CutWithAntagonist,
                CutWithAntagonist, 
                DefWithMinThickness,
                active);
            OnTheFlyHelper.SetOptions(
                JawType.Lower, DefWithAntagonist || CutWithAntagonist,
                CutWithAntagonist, 
                DefWithMinThickness,
                active);
        }

        /// <summary>
        /// Exact double equality holds because "off" is always assigned from the same constant.
        /// </summary>
        private bool IsAbrasionFacetInactive(double value) =>
                        value == _abrasionFacetsOff;
        private bool IsAbrasionFacetInactive() =>
            IsAbrasionFacetInactive(AbrasionFacetsStaticOffset);

        /// <summary>
        /// True only when one value is "off" and the other is not.
        /// </summary>
        private bool IsAbrasionFacetInactiveChangedWithValueChange(double oldValue, double newValue) =>
            IsAbrasionFacetInactive(oldValue) != IsAbrasionFacetInactive(newValue);

        /// <summary>
        /// Makes the opposite jaw's dynamic surface the antagonist. It returns false without the
        /// deform-with-antagonist module.
        /// </summary>
        private bool OnTheFlyInstantMorphingHelper_VirtualImprints_SetDynamicSurfaceAsAntagonistForAdaptation()
        {
            if (!OnTheFlyHelper.OnTheFlyModuleActive_DeformWithAntagonist)
                return false;

            OnTheFlyHelper.TPIs_ResetAntagonistToType(IsUppder ? JawType.Lower : JawType.Upper, OnTheFlyAntagonistInfoType.DynamicSurface);

            return true;
        }

        /// <summary>
        /// The antagonist type follows whether the imprint comes from jaw motion. The imprint is
        /// cut to a bounding box only when the config allows it and exactly one part is acting.
        /// ShowImprint is passed for both of the last two arguments.
        /// </summary>
        private bool OnTheFlyInstantMorphingHelper_VirtualImprints_Reinit() =>
            OnTheFlyHelper.Reinit_Dynamic_Antagonists(AutoArticulatorViewModel.IsJawMotionImprint
                                                          ? OnTheFlyMode_DynamicAntagonistType.JawMotionArticulator
                                                          : OnTheFlyMode_DynamicAntagonistType.ProjectedOcclusionArticulator,
                                                      ConfigService.CutImprintBoundingBoxForSingleTeeth &&
                                                      ActingParts.Count == 1,
                                                      ConfigService.ShowImprint,
                                                      ConfigService.ShowImprint);

        /// <summary>
        /// Fills missing per-part metadata before morphing. It returns false for a null or empty
        /// list. The order matters: the directions are set first, because the initial matrix reads
        /// them with Value.
        /// </summary>
        private bool OnTheFlyInstantMorphingHelper_CheckUpdateMetadataToBeValid(List<ToothPart> allTPs)
        {
            if (allTPs == null || allTPs.Count == 0) return false;

            foreach (var tp in allTPs)
            {
                if (tp.GetMeshData_Direction("OcclusalDirection", true) is null)
                {
                    // A missing direction falls back to the stored tooth-model axis, then to the
                    // tooth's own axis, and is written both as mesh data and as the part's axis
                    // property.
                    var occlusal = tp.GetMeshData_Direction("ToothModelAxisOcclusal", true) ??
                                   tp.Tooth.AxisOcclusal;
                    tp.SetMeshData_Direction("OcclusalDirection", occlusal);
                    tp.AxisOcclusal = occlusal;
                }
                if (tp.GetMeshData_Direction("MesialDirection", true) is null)
                {
                    var mesial = tp.GetMeshData_Direction("ToothModelAxisMesial", true) ??
                                 tp.Tooth.AxisMesial;
                    tp.SetMeshData_Direction("MesialDirection", mesial);
                    tp.AxisMesial = mesial;
                }
                if (tp.GetMeshData_Matrix4("ToothModelInitialMatrix") is null)
                {
                    // The initial matrix uses the mesial and occlusal directions with a zero
                    // vector, and the part centre mapped into the part's local space through
                    // MatrixFromWorld.
                    var m4 = DentalBaseDotNet.Matrix4.TransformationToCoordinateSystem(
                        tp.GetMeshData_Direction("MesialDirection", false).Value,
                        DentalBaseDotNet.Vec3.Zero,
                        tp.GetMeshData_Direction("OcclusalDirection", false).Value,
                        tp.MatrixFromWorld * tp.GetCenter());
                    tp.SetMeshData_Matrix4("ToothModelInitialMatrix", m4);
                }

                tp?.Refresh(true, false, false, false);
            }

            // After the per-part fixes, the service runs its own metadata check, and the backups
            // of all parts are stored and synchronised together.
            _onTheFlyFreeformingService.OnTheFly_CheckAndUpdateMetaDataToBeValid(allTPs);

            DentalData.ToothPart.Backup_StoreData_And_Synchronize(allTPs);

            return true;
        }

        /// <summary>
        /// Reacts to changed min-thickness data while options are enabled. It reinitialises the
        /// helper's data and recomputes deformation, and falls back to a full reload when the
        /// reinit reports failure.
        /// </summary>
        private async void HandleMinThicknessSpecialHandlingChanged()
        {
            if (!OptionsEnabled)
                return;

            bool result = OnTheFlyHelper.Reinit_MinThicknessData();
            OnTheFlyHelper.UpdateDeformation_AllTPs();

            if (!result)
                await ReloadAsync();
        }

        #endregion Helpers
    }
}
