/*
 * Decides whether a dynamic occlusion imprint can be offered for the current library tooth part,
 * and drives one invisible automatic articulator processor and its control to build that imprint.
 * LoadAsync binds to the tooth part and listens on the jaw for results saved by a non-automatic
 * articulator. It then starts RerunArticulatorIfNecesarry, either awaited or posted to the
 * dispatcher. A rerun compares the tooth's current world matrix with the matrix the shown imprint
 * was made with; past configured thresholds, InitAutoArticulatorIfRequired_GenerateVirtualImprints
 * rebuilds the control, runs the articulator and stores a combined result on the jaw. Two
 * AsyncAwaitHelper instances, this view model's own and the control's, gate all work; while either
 * is busy the code subscribes to OnIsRunningChanged and retries later. Finalize or Reject ends the
 * session, and Unload calls Reject when Finalize has not completed.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.ComponentModel;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.Models.Interface.Services;
using DentalProcessors.ViewModels.Interface;
using DentalProcessors.ViewModels.Interface.Articulator;
using DentalProcessors.ViewModels.Interface.MinThickness;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace DentalProcessors.ViewModels.Articulator
{
    /// <summary>
    /// Holds the articulator session state for one loaded tooth part and raises change
    /// notifications for the derived occlusion properties, which several setters refresh together.
    /// </summary>
    internal class AutoArticulatorViewModel : NotifyPropertyChangedBase, IAutoArticulatorViewModel
    {
        /// <summary>
        /// Injected collaborators, assigned only in the constructor and never replaced afterwards.
        /// </summary>
        IMinThicknessSpecialHandlingViewModel _MinThicknessSpecialHandlingViewModel;
        IArticulatorAutoRegistrationConfigService _AutoArticulatorConfigService;
        IArticulatorAutoRegistrationService _AutoRegistrationService;
        IDentalProcessorFactoryService _ProcessorFactoryService;
        IArticulatorImprintGenerationService _ArticulatorImprintGenerationService;
        IProcessorApplicableCheckerService _ProcessorApplicableCheckerService;
        ITranslationProvider _Translation;

        /// <summary>
        /// True from the start of LoadAsync until Unload; the long generation path checks it after
        /// each await and abandons its work if Unload ran in the meantime.
        /// </summary>
        bool _isLoaded;
        /// <summary>
        /// Set when the model carries a non-blank external reason; while set,
        /// RerunArticulatorIfNecesarry returns without doing anything for the rest of this load.
        /// </summary>
        bool _notPossibleForExternalReasons;
        string _dynamicOcclusionCurrentlyNotPossibleReason;
        /// <summary>
        /// Raw flag only; the DynamicOcclusionCurrentlyPossible getter also takes manual results
        /// and the error reason into account.
        /// </summary>
        bool _dynamicOcclusionCurrentlyPossible;
        bool _articulatorImpintChanged;
        /// <summary>
        /// Set to true only after the articulator produced a combined result; Finalize reads it to
        /// decide between accepting the tilt project and disposing the control.
        /// </summary>
        bool _autoArtiImprintExists; // Did the auto articulator deliver results?

        /// <summary>
        /// The articulator control's helper, published so bindings and the min-thickness view model
        /// can also wait on the articulator's work.
        /// </summary>
        AsyncAwaitHelperBase _autoArticulatorAsyncAwaitHelper;
        IAutoArticulatorProcessor _processorThatAppliedTiltProject;

        /// <summary>
        /// True only while Finalize runs, which lets ArticulatorImprintChanged apply at once even
        /// though Finalize holds the own helper in its running state.
        /// </summary>
        private bool _isFinalising;
        /// <summary>
        /// Set by Finalize; Unload rejects only when it is false, and the deferred imprint handler
        /// ignores events once it is true.
        /// </summary>
        private bool _isFinalized;
        /// <summary>
        /// Keeps a forced rerun request alive across early returns that wait for a busy helper, so
        /// the next attempt still regenerates.
        /// </summary>
        private bool _forcedArticulatorRerunPending;
        /// <summary>
        /// Source of Jaw and CurrentTooth; null before LoadAsync and after Unload, which makes most
        /// guards in this class return early.
        /// </summary>
        private ToothPart _currentLibTP;
        /// <summary>
        /// Processor handed in by the model; Finalize and Reject let the control dispose a
        /// processor only if it is a different one.
        /// </summary>
        IAutoArticulatorProcessor _processorFromLoadAsync;
        /// <summary>
        /// Replaced by the model's helper in LoadAsync when the model supplies one of type
        /// AsyncAwaitHelper.
        /// </summary>
        AsyncAwaitHelper _asyncAwaitHelper;
        /// <summary>
        /// World matrix of the tooth (initial matrix times MatrixToWorld) at the time the shown
        /// imprint was produced; null means no imprint yet and forces a rerun.
        /// </summary>
        Matrix4? _virtualImprintWasGeneratedWithThisMatrix;
        /// <summary>
        /// World matrix captured at the start of the latest articulator run; the
        /// ArticulatorImprintChanged setter copies it into
        /// _virtualImprintWasGeneratedWithThisMatrix.
        /// </summary>
        Matrix4? _lastArticulatorRunWithThisMatrix;
        private IArticulatorProcessorControl _articulatorProcessorControl;

        /// <summary>
        /// Only stores the services and creates a fallback helper; no articulator work starts
        /// before LoadAsync.
        /// </summary>
        public AutoArticulatorViewModel(IMinThicknessSpecialHandlingViewModel MinThicknessSpecialHandlingViewModel,
            IArticulatorAutoRegistrationConfigService AutoArticulatorConfigService,
            IArticulatorAutoRegistrationService AutoRegistrationService,
            IDentalProcessorFactoryService ProcessorFactoryService,
            IArticulatorImprintGenerationService ArticulatorImprintGenerationService,
            IProcessorApplicableCheckerService ProcessorApplicableCheckerService,
            ITranslationProvider Translation)
        {
            _MinThicknessSpecialHandlingViewModel = MinThicknessSpecialHandlingViewModel;
            _AutoArticulatorConfigService = AutoArticulatorConfigService;
            _AutoRegistrationService = AutoRegistrationService;
            _ProcessorFactoryService = ProcessorFactoryService;
            _ArticulatorImprintGenerationService = ArticulatorImprintGenerationService;
            _ProcessorApplicableCheckerService = ProcessorApplicableCheckerService;
            _Translation = Translation;
            _asyncAwaitHelper = new AsyncAwaitHelper();
        }

        /// <summary>
        /// Returns true on both of its exit paths; problems are reported through
        /// DynamicOcclusionCurrentlyNotPossibleReason instead of the return value.
        /// </summary>
        public async Task<bool> LoadAsync(AutoArticulatorModel model)
        {
            if (model.AsyncAwaitHelper is AsyncAwaitHelper pAsyncAwaitHelper)
                _asyncAwaitHelper = pAsyncAwaitHelper;

            // Must be set before InitAutoArticulator runs, because AutoArticulatorInUse depends on
            // DynamicOcclusionPossible, which returns false while this flag is unset.
            _isLoaded = true;
            // Unhooks from the previous jaw before _currentLibTP is replaced, because Jaw is read
            // through the tooth part and would then point at the new jaw.
            if (Jaw != null)
                Jaw.OnArticulatorSaveResultsToJawCompleted -= OnArticulatorResultChanged;
            // Jaw and CurrentTooth derive from this field, so it has to be assigned before
            // InitAutoArticulator can find a jaw.
            _currentLibTP = model.CurrentLibraryPart;
            _processorFromLoadAsync = model.UsedAutoArticulator;
            InitAutoArticulator(model.UsedAutoArticulator);

            ConfigBase.GetXmlSerializer(typeof(ArticulatorSettings));

            // A non-blank external reason disables dynamic occlusion: the translated text becomes
            // the error reason, both dependent properties are refreshed and the load ends early.
            _notPossibleForExternalReasons = !string.IsNullOrWhiteSpace(model.ExternalNotPossibleReason);
            if (_notPossibleForExternalReasons)
            {
                _notPossibleForExternalReasons = true;
                DynamicOcclusionCurrentlyNotPossibleReason = _Translation[model.ExternalNotPossibleReason];
                DynamicOcclusionCurrentlyPossible = false;
                OnPropertyChanged("DynamicOcclusionPossible");
                OnPropertyChanged("DynamicOcclusionCurrentlyPossible");
                return true;
            }

            if (Jaw != null)
            {
                // With manual articulator results in use, the jaw's save event lets later manual
                // results produce a combined imprint through OnArticulatorResultChanged; removing
                // before adding keeps a single subscription.
                if (!AutoArticulatorInUse)
                {
                    Jaw.OnArticulatorSaveResultsToJawCompleted -= OnArticulatorResultChanged;
                    Jaw.OnArticulatorSaveResultsToJawCompleted += OnArticulatorResultChanged;

                    // Builds the combined imprint right away only when manual results exist, they
                    // are not a jaw motion recording and no combined result exists yet; for a
                    // lower tooth, IsUpper false, the side argument becomes true.
                    if (NonAutoArticulatorResultsAvailable && !IsJawMotionImprint && !NonAutoArticulatorCombinedResultsExists && CurrentTooth != null)
                    {
                        await _asyncAwaitHelper.callFuncAsync(() =>
                        {
                            return _ArticulatorImprintGenerationService.GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(Jaw,
                                !CurrentTooth.IsUpper.GetValueOrDefault(), true, true, false, _asyncAwaitHelper.WatchDog, false);
                        });
                        // Marks the imprint as changed after the generation call returns, whatever
                        // that call returned.
                        ArticulatorImprintChanged = true;
                    }
                }
            }


            if (AutoArticulatorInUse)
            {
                // If the caller has not already dispatched the first run, it is awaited here;
                // isInitialRun is true while no imprint matrix exists, which lets the run proceed
                // even while the own helper is busy.
                if (!model.InitialArticulatorDispatched)
                {
                    try
                    {
                        await RerunArticulatorIfNecesarry(force: false, isInitialRun: !_virtualImprintWasGeneratedWithThisMatrix.HasValue);
                    }
                    catch (UserBreakException)
                    {
                    }
                }
                else
                {
                    // Otherwise the rerun is posted to the dispatcher at Input priority and
                    // LoadAsync returns without waiting for it.
                    RerunArticulatorIfNecesarryDispatched();
                }
            }

            OnPropertyChanged("DynamicOcclusionPossible");
            OnPropertyChanged("DynamicOcclusionCurrentlyPossible");
            return true;
        }

        /// <summary>
        /// Copies the error state into the jaw's scan-data intersection flag before detaching, then
        /// rejects an unfinished session; clearing the tooth part makes any pending async steps
        /// stop at their next _isLoaded or Jaw check.
        /// </summary>
        public void Unload()
        {
            if (Jaw != null)
            {
                Jaw.CheckScandataIntersectionsInEditMeshs = DynamicOcclusionHasError;
                Jaw.OnArticulatorSaveResultsToJawCompleted -= OnArticulatorResultChanged;
            }
            if (!_isFinalized)
                Reject();
            _currentLibTP = null;
            _isLoaded = false;
        }

        public AsyncAwaitHelperBase AsyncAwaitHelperBase => _asyncAwaitHelper;

        /// <summary>
        /// Any non-empty reason counts as an error, so assigning null or an empty string clears the
        /// error state.
        /// </summary>
        public bool DynamicOcclusionHasError => !string.IsNullOrEmpty(DynamicOcclusionCurrentlyNotPossibleReason);
        public string DynamicOcclusionCurrentlyNotPossibleReason
        {
            get
            {
                return _dynamicOcclusionCurrentlyNotPossibleReason;
            }
            set
            {
                // Also raises notifications for HasError and CurrentlyPossible, since both getters
                // read this reason.
                _dynamicOcclusionCurrentlyNotPossibleReason = value;
                OnPropertyChanged("DynamicOcclusionCurrentlyNotPossibleReason");
                OnPropertyChanged("DynamicOcclusionHasError");
                OnPropertyChanged("DynamicOcclusionCurrentlyPossible");
            }
        }
        public bool DynamicOcclusionCurrentlyPossible
        {
            get
            {        
                // && binds tighter than ||, so manual results alone make this true; otherwise the
                // stored flag must be set and no reason present. For example, with manual results
                // present and the flag false, the getter still returns true.
                return NonAutoArticulatorResultsAvailable || _dynamicOcclusionCurrentlyPossible && !DynamicOcclusionHasError;
            }
            set
            {
                _dynamicOcclusionCurrentlyPossible = value;
                OnPropertyChanged("DynamicOcclusionCurrentlyPossible");
            }
        }
        public bool NonAutoArticulatorResultsAvailable
        {
            get
            {
                // Only the first entry's CreatedByAutoArticulator is checked: if it is set, the
                // whole collection is treated as automatic, and an empty collection yields a null
                // Value and false.
                if (Jaw == null || CurrentTooth == null)
                    return false;
                var results = Jaw.ArticulatorResults;
                if (results == null)
                    return false;

                var r = results.FirstOrDefault().Value;
                if (r == null)
                    return false;

                if (r.CreatedByAutoArticulator)
                {
                    return false;
                }

                // True for a lower tooth, so results must be flagged as imprints of the upper jaw;
                // an entry whose flag is null defaults to the opposite value and therefore never
                // matches.
                bool forUpperJawOrLowerJaw = !CurrentTooth.IsUpper.GetValueOrDefault(false);
                return results.Any(ar => ar.Value.MovementTransformations != null
                    && ar.Value.MovementTransformations.Count > 0
                    && ar.Value.IsDynamicImprintRangeImageOfUpperJaw.GetValueOrDefault(!forUpperJawOrLowerJaw) == forUpperJawOrLowerJaw);
            }
        }
        public bool DynamicOcclusionPossible
        {
            get
            {
                // Global settings and load state are checked first; manual results with an
                // antagonist scan then enable occlusion even when automatic runs are switched off.
                if (!Config.ApplicationSettings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion
                    || Config.ApplicationSettings.ImplantPlanningMode
                    || !_isLoaded || Jaw == null)
                {
                    return false;
                }

                if (NonAutoArticulatorResultsAvailable && Jaw.HasAntagonistScan(true))
                    return true;

                if (!Config.ApplicationSettings.ArticulatorAutoRun)
                    return false;

                if (!_ProcessorApplicableCheckerService.IsApplicableProcessor<IAutoArticulatorProcessor>(Jaw.Teeth))
                    return false;

                // Automatic runs additionally need an applicable articulator processor for the
                // jaw's teeth and either an assumed data alignment or a possible automatic
                // registration.
                return Jaw.IsArticulatorDataAlignmentAssumed(Jaw.ModelBuilderSettings) || _AutoRegistrationService.AutoRegistrationPossible(Jaw);
            }
        }
        public bool ArticulatorImprintChanged
        {
            get
            {
                return _articulatorImpintChanged;
            }
            set
            {
                // Assigning the current value does nothing, so raising the change again needs a
                // reset to false first, as the deferred handler does.
                if (_articulatorImpintChanged == value)
                    return;
                _articulatorImpintChanged = value;

                // When the own helper is idle, or Finalize is running, the change is applied now:
                // occlusion becomes possible and the last run's matrix, or identity if there was
                // none, is recorded as the imprint's matrix.
                if (!_asyncAwaitHelper.IsRunningGUIState || _isFinalising)
                {
                    DynamicOcclusionCurrentlyPossible = true;
                    _virtualImprintWasGeneratedWithThisMatrix = _lastArticulatorRunWithThisMatrix ?? Matrix4.Identity;
                    OnPropertyChanged(nameof(ArticulatorImprintChanged));
                }
                else
                {
                    // Our async awaiting is still running. Wait a little while to complete our work.
                    _asyncAwaitHelper.OnIsRunningChanged -= PendingOnTheFlyUpdateAfter_AsyncAwaitHelper_OnIsRunningChanged;
                    _asyncAwaitHelper.OnIsRunningChanged += PendingOnTheFlyUpdateAfter_AsyncAwaitHelper_OnIsRunningChanged;
                }
            }
        }

        /// <summary>
        /// True when a chewing-movements result exists for the side opposite the current tooth,
        /// using the same null-flag rule as NonAutoArticulatorResultsAvailable.
        /// </summary>
        bool NonAutoArticulatorCombinedResultsExists
        {
            get
            {
                if (!NonAutoArticulatorResultsAvailable 
                    || CurrentTooth == null
                    || Jaw == null)
                {
                    return false;
                }

                bool forUpperJawOrLowerJaw = !CurrentTooth.IsUpper.GetValueOrDefault(false);
                return Jaw.ArticulatorResults.Any(ar => ar.Key == ArticulatorMovementType.AllChewingMovements
                    && ar.Value.IsDynamicImprintRangeImageOfUpperJaw.GetValueOrDefault(!forUpperJawOrLowerJaw) == forUpperJawOrLowerJaw);
            }
        }
        public bool IsJawMotionImprint
        {
            get
            {
                // Jaw motion entries are detected by movement type alone, without looking at which
                // jaw side they belong to.
                if (!NonAutoArticulatorResultsAvailable || Jaw == null)
                    return false;
                return Jaw.ArticulatorResults.Any(ar => ar.Key == ArticulatorMovementType.ProtrusiveTwoPointMotion || ar.Key == ArticulatorMovementType.LaterotrusionMotion);
            }
        }
        public bool AutoArticulatorInUse
        {
            get
            {
                // Requires automatic runs, no manual results and DynamicOcclusionPossible, so it
                // is false whenever the view model is not loaded.
                return Config.ApplicationSettings.ArticulatorAutoRun
                    && !NonAutoArticulatorResultsAvailable
                   && DynamicOcclusionPossible;
            }
        }
        public bool AutoArtiImprintExists
        {
            get
            {
                return _autoArtiImprintExists;
            }
            set
            {
                // Equal assignments are ignored, so no notification is raised for them.
                if (_autoArtiImprintExists == value)
                    return;
                _autoArtiImprintExists = value;
                OnPropertyChanged("AutoArtiImprintExists");
            }
        }
        public AsyncAwaitHelperBase AutoArticulatorAsyncAwaitHelper
        {
            get { return _autoArticulatorAsyncAwaitHelper; }
            // Private so only InitAutoArticulator replaces the helper; the notification lets
            // bindings follow the new helper.
            private set
            {
                _autoArticulatorAsyncAwaitHelper = value;
                OnPropertyChanged("AutoArticulatorAsyncAwaitHelper");
            }
        }

        public IAutoArticulatorProcessor ProcessorThatAppliedTiltProject
        {
            get
            {
                return _processorThatAppliedTiltProject;
            }
            private set
            {
                // Equal assignments are ignored, so the notification fires only when the processor
                // actually changes.
                if (_processorThatAppliedTiltProject == value)
                    return;
                _processorThatAppliedTiltProject = value;
                OnPropertyChanged(nameof(ProcessorThatAppliedTiltProject));
            }
        }

     
        /// <summary>
        /// Waits for a running articulator, then either accepts its tilt project and keeps the
        /// processor or disposes the control. Returns false if the articulator was cancelled or
        /// rejected while waiting, and throws UserBreakException if the own helper was rejected.
        /// </summary>
        public async Task<bool> Finalize()
        {
            _isFinalising = true;
            // The DisposableAction resets _isFinalising on every exit, including the early returns
            // and the thrown UserBreakException.
            using (var _cleanupFlag = new DisposableAction(() => _isFinalising = false))
            {
                // Wait for the articulator result to be available
                if (_articulatorProcessorControl is IArticulatorProcessorControl acontrol
                    && acontrol.AsyncAwaitHelperBase is AsyncAwaitHelper awaitHelper)
                {
                    if (awaitHelper.IsRunning)
                    {
                        // Marks the own helper as running for the duration of the wait, so work
                        // gated on it stays deferred until the articulator has finished.
                        using (_asyncAwaitHelper.CreateTemporarySetRunning())
                        {
                            // The articulator may take a while. We need to run without segmentation dialog, so don't register the task in the wait helper.
                            // That does mean, that the articulator will only receive the reject, after we have accepted the restauration.
                            // We enter a busy loop til the articulator has finished now.
                            await awaitHelper.DelayUntilCompletion();
                            if (_asyncAwaitHelper == null || _asyncAwaitHelper.Rejected)
                                throw new UserBreakException();
                            if (awaitHelper.Rejected || awaitHelper.CancellationPending)
                                return false;
                        }
                    }
                }

                if (_articulatorProcessorControl != null)
                {
                    // Acceptance needs both a still-possible occlusion and an imprint that the
                    // articulator actually delivered in this session.
                    if (DynamicOcclusionPossible && _autoArtiImprintExists)
                    {
                        if (Jaw != null)
                        {
                            // We were able to run the articulator to remove the antagonist from the imprint. Apply our state in the artiuclator to the lower jaw.
                            if (_articulatorProcessorControl.IArticulatorProcessor is IAutoArticulatorProcessor autoArticulatorProcessor)
                            {
                                // We have to call this to ensure the tilt project is overtaken to the model
                                _articulatorProcessorControl.Accept();
                                // The processor must outlive the control, since it is handed on
                                // through ProcessorThatAppliedTiltProject and added to the last
                                // wizard's history.
                                _articulatorProcessorControl.AutoDisposeProcessorOnControlDispose = false;
                                ProcessorThatAppliedTiltProject = autoArticulatorProcessor;
                                WizardManager.LastCreatedInstance?.SecretlyAddIntoWizardHistory(autoArticulatorProcessor as IProcessor);
                                _isFinalized = true;
                                return true;
                            }
                        }
                    }

                    // A processor that came from LoadAsync belongs to the caller, so the control
                    // disposes only a processor it created itself.
                    if (_articulatorProcessorControl.IArticulatorProcessor is IAutoArticulatorProcessor)
                    {
                        _articulatorProcessorControl.AutoDisposeProcessorOnControlDispose =
                            _processorFromLoadAsync != _articulatorProcessorControl.IArticulatorProcessor;
                    }
                    _articulatorProcessorControl?.Dispose();
                    _articulatorProcessorControl = null;
                }

                _isFinalized = true;
                return true;
            }

        }

        /// <summary>
        /// Cancels a running articulator, discards results built on an unapplied tilt project and
        /// disposes the control under the same ownership rule as Finalize.
        /// </summary>
        public void Reject()
        {
            if (_articulatorProcessorControl != null)
            {
                if (_articulatorProcessorControl.AsyncAwaitHelperBase is AsyncAwaitHelper awaitHelper)
                {
                    if (awaitHelper.IsRunning)
                        awaitHelper.cancelWait(true, true);
                }
            }

            if (_articulatorProcessorControl?.IArticulatorProcessor is IAutoArticulatorProcessor autoArticulatorProcessor)
            {
                if (autoArticulatorProcessor.UnappliedTiltProjectMatrix != null)
                {
                    // We live within a set of processors and change parts inside wizard history. Before we can changed any
                    //shader channels, we save the backup of changed meshs in wizard history for undo.
                    // This forces us to clear Results and shaders now (on Next) for every selection change.
                    Jaw?.ClearArticulatorResults();
                }

                // Leaves the model's own processor alive and disposes only a processor that was
                // created here.
                _articulatorProcessorControl.AutoDisposeProcessorOnControlDispose =
                    _processorFromLoadAsync != autoArticulatorProcessor;
                _articulatorProcessorControl.Dispose();
                _articulatorProcessorControl = null;
            }
        }

        /// <summary>
        /// Posts the rerun to the UI dispatcher at Input priority; a UserBreakException from
        /// cancellation ends the attempt quietly instead of escaping the posted delegate.
        /// </summary>
        private void RerunArticulatorIfNecesarryDispatched()
        {
            Dispatcher.BeginInvoke(async () =>
            {
                try
                {
                    await RerunArticulatorIfNecesarry();
                }
                catch (UserBreakException)
                {
                }
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// Public entry point; it never counts as an initial run, so it waits whenever the own
        /// helper is busy.
        /// </summary>
        public async Task RerunArticulatorIfNecesarry(bool force=false) => await RerunArticulatorIfNecesarry(force, false);


        /// <summary>
        /// Exits at once unless a loaded tooth part, possible occlusion, no manual results, an
        /// existing control and no external block are all present.
        /// </summary>
        private async Task RerunArticulatorIfNecesarry(bool force,bool isInitialRun)
        {
            if (_currentLibTP == null
                || !DynamicOcclusionPossible
                || NonAutoArticulatorResultsAvailable
                || _articulatorProcessorControl == null
                || !_isLoaded
                || _notPossibleForExternalReasons)
            {
                return;
            }

            // A forced call hides the current imprint and records a pending request that survives
            // the waiting branches below.
            if (force)
            {
                DynamicOcclusionCurrentlyPossible = false;
                _forcedArticulatorRerunPending = true;
            }

            if (_articulatorProcessorControl.AsyncAwaitHelperBase is AsyncAwaitHelper awaitHelper)
            {
                // After a rejection on either helper no rerun starts and nothing gets subscribed.
                if (awaitHelper.Rejected || _asyncAwaitHelper.Rejected)
                    return;

                // If the articulator itself is busy, this method waits for its running state to
                // change and is called again from that handler.
                if (awaitHelper.IsRunningGUIState)
                {
                    awaitHelper.OnIsRunningChanged -= ArticulatorAsyncAwaitHelper_OnIsRunningChanged;
                    awaitHelper.OnIsRunningChanged += ArticulatorAsyncAwaitHelper_OnIsRunningChanged;
                    return;
                }

                if (_asyncAwaitHelper.IsRunningGUIState && !isInitialRun)
                {
                    // Our async awaiting is still running. Wait a little while to complete our work.
                    _asyncAwaitHelper.OnIsRunningChanged -= ArticulatorAsyncAwaitHelper_OnIsRunningChanged;
                    _asyncAwaitHelper.OnIsRunningChanged += ArticulatorAsyncAwaitHelper_OnIsRunningChanged;
                    return;
                }

                // Reruns unconditionally without an imprint matrix, while occlusion is marked
                // impossible or when forced; otherwise only if the tooth moved past the silent
                // thresholds.
                bool forceRerun = !_virtualImprintWasGeneratedWithThisMatrix.HasValue
                    || !DynamicOcclusionCurrentlyPossible
                    || _forcedArticulatorRerunPending;
                double rotationAngle = 0;
                double translationLength = 0;
                if (!forceRerun)
                {
                    forceRerun = ToothMovedSignificantSinceThisMatrix(_virtualImprintWasGeneratedWithThisMatrix.Value, out rotationAngle, out translationLength);
                }

                if (!_autoArtiImprintExists | forceRerun || !DynamicOcclusionCurrentlyPossible || _forcedArticulatorRerunPending)
                {
                    // Larger movements also hide the imprint during the run. With, for example, a
                    // silent limit of 0.5 mm and a disable limit of 2 mm, a 1 mm move reruns with
                    // the old imprint still shown, and a 3 mm move hides it until the new one
                    // arrives.
                    if (!DynamicOcclusionCurrentlyPossible
                        || _forcedArticulatorRerunPending
                        || rotationAngle > Conversions.DegToRad(Config.ApplicationSettings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateAndDisableIfRotatedDegrees)
                        || translationLength > Config.ApplicationSettings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateAndDisableIfMovedMilimeters)                        
                    {
                        DynamicOcclusionCurrentlyPossible = false;
                    }

                    SolverenAppInfo.StatisticsLogUsage("SingleToothPlacemeRerunArticulatorIfNecesarry");
                    // The forced request is consumed before the run, so a failed generation does
                    // not repeat it on the next call.
                    _forcedArticulatorRerunPending = false;
                    if (await InitAutoArticulatorIfRequired_GenerateVirtualImprints())
                    {
                        // Unload during the await wins; no state is changed for a session that has
                        // ended.
                        if (!_isLoaded)
                        {
                            return;
                        }

                        DynamicOcclusionCurrentlyPossible = true;
                        // Through its setter this also records _lastArticulatorRunWithThisMatrix
                        // as the matrix of the imprint now on display.
                        ArticulatorImprintChanged = true;
                    }
                }
                else
                {
                    // The tooth stayed within the silent thresholds, so the existing imprint
                    // remains valid and is marked possible again.
                    DynamicOcclusionCurrentlyPossible = true;
                }
            }
        }



        /// <summary>
        /// The application's UI dispatcher; every retry is posted through it.
        /// </summary>
        public Dispatcher Dispatcher => Application.Current.Dispatcher;
        /// <summary>
        /// Both are null once _currentLibTP is cleared, which is how callers detect an unloaded
        /// state.
        /// </summary>
        private Tooth CurrentTooth => _currentLibTP?.Tooth;
        private Jaw Jaw => _currentLibTP?.Jaw;

        /// <summary>
        /// Runs when a watched helper toggles its running state. It stops when a rejection happened
        /// or no control exists, detaches from the articulator's helper and posts a new rerun,
        /// which subscribes again if a helper is still busy.
        /// </summary>
        void ArticulatorAsyncAwaitHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            if (_asyncAwaitHelper.Rejected || _articulatorProcessorControl == null)
                return;

            if (!(_articulatorProcessorControl.AsyncAwaitHelperBase is AsyncAwaitHelper articulatorAwaitHelper) || articulatorAwaitHelper.Rejected)
                return;

            articulatorAwaitHelper.OnIsRunningChanged -= ArticulatorAsyncAwaitHelper_OnIsRunningChanged;
            Dispatcher.BeginInvoke(async () =>
            {
                try
                {
                    await RerunArticulatorIfNecesarry();
                }
                catch (UserBreakException)
                {
                }
            }, System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// async void handler for the jaw's save event; it acts only for manual results while
        /// automatic runs are off, and skips jaw motion recordings and sides that already have a
        /// combined result.
        /// </summary>
        async void OnArticulatorResultChanged(object sender, EventArgs e)
        {
            if (!DynamicOcclusionPossible
                || !NonAutoArticulatorResultsAvailable
                || AutoArticulatorInUse
                || Jaw == null
                || CurrentTooth == null)
            {
                return;
            }

            if (IsJawMotionImprint || NonAutoArticulatorCombinedResultsExists)
                return;

            // Generates the combined result for the side opposite the current tooth; a null result
            // leaves every property unchanged.
            var result = await _asyncAwaitHelper.callFuncAsync(() =>
            {
                return _ArticulatorImprintGenerationService.GenerateArticulatorCombinedResultsFromExistingArticulatorPathes(Jaw,
                    !CurrentTooth.IsUpper.GetValueOrDefault(false), true, false, false, _asyncAwaitHelper.WatchDog, false);
            });
            if (result == null)
                return;

            // Signals the new imprint and refreshes the properties that read the jaw's articulator
            // results.
            ArticulatorImprintChanged = true;
            OnPropertyChanged("DynamicOcclusionPossible");
            OnPropertyChanged("DynamicOcclusionCurrentlyPossible");
            OnPropertyChanged("NonAutoArticulatorResultsAvailable");
            OnPropertyChanged("IsJawMotionImprint");
        }

        /// <summary>
        /// Builds the current world matrix the same way the run records it, then takes the delta
        /// from Q; an unmoved tooth gives identity, angle 0, length 0 and false. The out values are
        /// filled even when false, because callers compare them with the larger disable limits.
        /// </summary>
        bool ToothMovedSignificantSinceThisMatrix(Matrix4 Q, out double rotationAngle, out double translationLength)
        {
            if (_currentLibTP == null)
            {
                rotationAngle = 0;
                translationLength = 0;
                return false;
            }
            var l = _currentLibTP.GetMeshData_Matrix4("ToothModelInitialMatrix") ?? Matrix4.Identity;
            var O = l * _currentLibTP.MatrixToWorld;

            // The rotation angle and translation length are both read from this delta, Q times the
            // inverse of the current world matrix.
            var delta = Q * O.Inverse();

            delta.GetTransform(out Vec3 translationStart, out Vec3 l1, out rotationAngle, out Vec3 l2, out Vec3 l3, out double l4);

            translationLength = translationStart.Length;

            // The rotation limit is configured in degrees and converted to radians, matching the
            // angle returned by GetTransform.
            return Math.Abs(rotationAngle) > Conversions.DegToRad(Config.ApplicationSettings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateSilentIfRotatedDegrees)
                || translationLength > Config.ApplicationSettings.SingleToothPlacementOnTheFlyHelperAllowDynamicOcclusion_RearticulateSilentIfMovedMilimeters;
        }

        /// <summary>
        /// Decides whether the tooth position of the latest run is closer to the current position
        /// than the position of the shown imprint; missing matrices count as better.
        /// </summary>
        bool IsArticulatorResultBetterForCurrentPosition()
        {
            if (_currentLibTP == null)
                return false;
            if (!_virtualImprintWasGeneratedWithThisMatrix.HasValue || !_lastArticulatorRunWithThisMatrix.HasValue)
                return true;
            double rotationAngleArt, translationLengthArt;
            ToothMovedSignificantSinceThisMatrix(_lastArticulatorRunWithThisMatrix.Value, out rotationAngleArt, out translationLengthArt);
            double rotationAngleVirt, translationLengthVirt;
            ToothMovedSignificantSinceThisMatrix(_virtualImprintWasGeneratedWithThisMatrix.Value, out rotationAngleVirt, out translationLengthVirt);
            // If the run's rotation is no larger than the imprint's, its translation must not be
            // larger either; otherwise a translation up to 5 larger is still accepted. For
            // example, with rotations 0.1 and 0.05 and translations 4 and 1, the check 4 <= 6
            // returns true.
            if (Math.Abs(rotationAngleArt) <= Math.Abs(rotationAngleVirt))
                return translationLengthArt <= (translationLengthVirt);

            return translationLengthArt <= (translationLengthVirt + 5);
        }
        /// <summary>
        /// Throws when no tooth part is loaded; a tooth without a preparation part never counts as
        /// too far away.
        /// </summary>
        bool IsTooFarAwayFromPreparationForArticulator()
        {
            ArgumentNullException.ThrowIfNull(_currentLibTP, "_currentLibTP");
            var tPrep = CurrentTooth?.GetPartByType(ToothPartTypeCollection.Preparations);
            if (tPrep == null)
                return false;
            // Compares the centers of the library part and the preparation, and more than 8 apart
            // counts as too far.
            return _currentLibTP.GetCenter().distanceTo(tPrep.GetCenter()) > 8;
        }

        /// <summary>
        /// Returns true once a usable control exists. An existing idle control is kept unless
        /// _forceRecreate is set, and a busy control or one with an unexpected helper type makes it
        /// return false.
        /// </summary>
        bool InitAutoArticulator(IAutoArticulatorProcessor oldProcessor = null, bool _forceRecreate = false)
        {
            // Without a processor from the caller, a control is built only when automatic runs are
            // in use.
            if (oldProcessor == null && !AutoArticulatorInUse)
                return false;
            if (Jaw == null)
                return false;

            if (_articulatorProcessorControl != null)
            {
                if (_articulatorProcessorControl.AsyncAwaitHelperBase is not AsyncAwaitHelper awaitHelper || awaitHelper?.IsRunningGUIState == true)
                    return false;

                // Republishes the helper, so the min-thickness view model also waits on the kept
                // control.
                if (_MinThicknessSpecialHandlingViewModel != null)
                    _MinThicknessSpecialHandlingViewModel.OptionalSecondAwaitHelper = AutoArticulatorAsyncAwaitHelper;

                if (!_forceRecreate)
                    return true;
            }

            // A disposed processor from the model cannot be reused, so a new one is taken from the
            // old control or from the factory.
            if (oldProcessor != null)
            {
                if (oldProcessor.WasDisposed)
                    oldProcessor = null;
            }

            var processor = (oldProcessor ?? _articulatorProcessorControl?.IArticulatorProcessor) as IAutoArticulatorProcessor;

            // The part copies are detached before the old control is disposed, and they go back
            // onto the processor only on a forced recreate.
            var restore = processor?.PartCopiesForAutoArticulator;
            if (processor != null)
            {
                processor.PartCopiesForAutoArticulator = null;
            }

            DisposeCurrentArticulatorProcessor();

            ProcessorFactory _ProcessorFactory = new ProcessorFactory(Application.Current.MainWindow);
            // The factory creates a processor only when none can be reused; in every case it
            // creates a new control for the processor.
            var _articulatorProcessor = processor ?? _ProcessorFactory.CreateProcessor(_ProcessorFactoryService.GetConcreteTypeOfProcessor<IAutoArticulatorProcessor>(), Jaw.Teeth, null) as IAutoArticulatorProcessor;
            if (_articulatorProcessor == null)
                return false;
            // Set before the control is created from the processor, since the control type is
            // requested by this name.
            _articulatorProcessor.ControlTypeName = "DentalProcessorControls.ArticulatorProcessorControl";

            _articulatorProcessorControl = _ProcessorFactory.CreateControlForExistingProcessor(
                _articulatorProcessor as IProcessor, null, false) as IArticulatorProcessorControl;
            if (_articulatorProcessorControl == null)
                return false;

            if (_articulatorProcessor == null)
                return false;
            _articulatorProcessor.AutoArticulatorMode = true;
            if (CurrentTooth != null)
            {
                // A tooth whose IsUpper is null leaves the processor's side setting unchanged.
                if (CurrentTooth.IsUpper.HasValue)
                    _articulatorProcessor.AssumeRestorationsOnUpperJawOnInitialization = CurrentTooth.IsUpper.Value;
            }

            // Disposing this control leaves the processor alive; Finalize and Reject later decide
            // its ownership.
            _articulatorProcessorControl.AutoDisposeProcessorOnControlDispose = false;

            if (restore != null && _forceRecreate)
            {
                _articulatorProcessor.PartCopiesForAutoArticulator = restore;
            }

            SolverenAppInfo.StatisticsLogUsage(
                _articulatorProcessor.isAdaptRestorationsOnUpper() ? "SingleToothPlacementAutoArticulatorPreparedForUpper" : "SingleToothPlacementAutoArticulatorPreparedForLower");
            // We are creating this processor within an wizard an need this behaviour or might change meshes from
            // wizard history without knowing 
            _articulatorProcessor.IsTemporaryProcessorSoDontStoreBackupsAtAll = true;
            // Together with the previous line, this keeps the processor from writing backups and
            // hides it from the user.
            _articulatorProcessor.InvisibleMode = true;

            AutoArticulatorAsyncAwaitHelper = _articulatorProcessorControl.AsyncAwaitHelperBase;
            if (_MinThicknessSpecialHandlingViewModel != null)
                _MinThicknessSpecialHandlingViewModel.OptionalSecondAwaitHelper = AutoArticulatorAsyncAwaitHelper;

            return true;
        }
        /// <summary>
        /// Whether the processor goes with the control depends on
        /// AutoDisposeProcessorOnControlDispose.
        /// </summary>
        private void DisposeCurrentArticulatorProcessor()
        {
            if (_articulatorProcessorControl != null)
            {
                _articulatorProcessorControl.Dispose();
                _articulatorProcessorControl = null;
            }
        }
        /// <summary>
        /// Returns true when a new combined result was stored, when manual results exist, or when a
        /// result was made but the older imprint fit better. Every other outcome returns false,
        /// mostly with a reason set.
        /// </summary>
        async Task<bool> InitAutoArticulatorIfRequired_GenerateVirtualImprints()
        {
            if (!DynamicOcclusionPossible || _articulatorProcessorControl == null)
            {
                return false;
            }

            if (NonAutoArticulatorResultsAvailable)
            {
                return true;
            }

            {
                // Clears the old reason first, so only failures from this attempt are shown.
                DynamicOcclusionCurrentlyNotPossibleReason = null;
                // Always rebuilds the control, so every run starts from a fresh processor state.
                if (!InitAutoArticulator(null, true))
                {
                    return false;
                }

                if (!(_articulatorProcessorControl.AsyncAwaitHelperBase is AsyncAwaitHelper awaitHelper))
                {
                    return false;
                }
                var iArticulatorProcessor = _articulatorProcessorControl.IArticulatorProcessor;

                if (awaitHelper.IsRunningGUIState)
                {
                    return false;
                }

                // A library part placed too far from the preparation gets a translated reason and
                // no articulator run.
                if (IsTooFarAwayFromPreparationForArticulator())
                {
                    DynamicOcclusionCurrentlyNotPossibleReason = ConfigBase.Translation["LoadSingleToothmodelProcessorNew.DynamicOcclusionsFailed.TooFarAway"];
                    return false;
                }

                Stopwatch watch = new Stopwatch();
                watch.Start();

                awaitHelper.UseSmallHourglass = null;
                // The helper stays marked as running for the whole block, so other reruns defer
                // through OnIsRunningChanged instead of overlapping this one.
                using (awaitHelper.CreateTemporarySetRunning())
                {
                    if (!_isLoaded)
                    {
                        return false;
                    }

                    if (null == Jaw || _currentLibTP == null || null == iArticulatorProcessor)
                    {
                        return false;
                    }

                    // Records the tooth position this run is based on;
                    // IsArticulatorResultBetterForCurrentPosition and the
                    // ArticulatorImprintChanged setter later compare against it.
                    _lastArticulatorRunWithThisMatrix = (_currentLibTP.GetMeshData_Matrix4("ToothModelInitialMatrix") ?? Matrix4.Identity) * _currentLibTP.MatrixToWorld;
                    _currentLibTP.SetMeshData_Matrix4("LoadSingleTooth_MatrixUsedForArticulator", _currentLibTP.MatrixToWorld);

                    // A tilt project is estimated when data alignment is not assumed or when the
                    // jaw was already processed by the automatic articulator.
                    if (!Jaw.IsArticulatorDataAlignmentAssumed(Jaw.ModelBuilderSettings) || Jaw.AutoArticulatorWasUsed == true)
                    {
                        var tiltProject = await awaitHelper.callFuncAsync(() => _AutoRegistrationService.EstimateTransformationToArticulatorCoordinateSystem(Jaw, _AutoArticulatorConfigService.TransformationToArticulatorPlaneArtex, true));

                        iArticulatorProcessor.UnappliedTiltProjectMatrix = tiltProject?.Matrix;

                        // --- Rebuild Axis Occlusal for each ToothPart wie im AutoArticulator geplant ---
                        if (tiltProject?.Matrix is Matrix4 projectionMatrix)
                        {
                            // The inverse of the projection maps the articulator's vertical axis
                            // back into jaw coordinates, once upward and once downward.
                            var invertedMatrix = projectionMatrix.Inverse();
                            var projectedToUpperJaw = invertedMatrix.MultDirMatrix(Vec3.AxisZ);
                            var projectedToLowerJaw = invertedMatrix.MultDirMatrix(-Vec3.AxisZ);

                            bool hasAntagonist = Jaw.AntagonistType != AntagonistType.None && Jaw.AntagonistType != AntagonistType.Invalid;

                            foreach (var part in Jaw.AllParts)
                            {
                                // Jaw-defining scans are always updated; other scan data only when
                                // it already has a finite, non-zero occlusal axis.
                                bool hasValidAxisOcclusal = !part.AxisOcclusal.isNaN_Or_Infinity && !part.AxisOcclusal.isZeroVector;

                                // Only apply this logic for "defining" scans or preparations used by the articulator logic
                                if (ToothPartTypeCollection.ScanTypesThatDefineJaws.Contains(part.PartType) ||
                                    (hasValidAxisOcclusal && (ToothPartTypeCollection.ScanData.Contains(part.PartType))))
                                {
                                    // Upper parts get the mapped downward axis and all other parts
                                    // the upward one.
                                    var projectToUpperJaw = part.IsUpper.GetValueOrDefault(false) ? projectedToLowerJaw : projectedToUpperJaw;

                                    // Preparations on a jaw without a valid antagonist get the
                                    // reversed direction.
                                    part.AxisOcclusal = (part.PartType == ToothPartType.Preparation && !hasAntagonist) 
                                        ? -projectToUpperJaw 
                                        : projectToUpperJaw;
                                    
                                }
                            }
                        }
                    }
                    if (!_isLoaded)
                    {
                        return false;
                    }

                    await _articulatorProcessorControl.PrepareControlActionAsync();

                    if (!_isLoaded)
                    {
                        return false;
                    }

                    // Without an assumed alignment or a tilt project nothing runs; control falls
                    // through to the trace below and the method returns false.
                    if (Jaw.IsArticulatorDataAlignmentAssumed(Jaw.ModelBuilderSettings) || iArticulatorProcessor.UnappliedTiltProjectMatrix != null)
                    {
                        await _articulatorProcessorControl.UpdateArticulatorFromSelection(this);

                        if (!_isLoaded)
                        {
                            return false;
                        }

                        // A failed articulator load shows an error box and also sets a translated
                        // reason.
                        if (!iArticulatorProcessor.IsArticulatorLoaded)
                        {
                            SolverenMessageBox.Show(ConfigBase.Translation["DentalProcessors.AutoArticulatorProcessorControl.ErrorLoadingArticulator"], ConfigBase.Translation["DentalProcessors.AutoArticulatorProcessorControl.ErrorLoadingArticulator.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
                            DynamicOcclusionCurrentlyNotPossibleReason = ConfigBase.Translation["LoadSingleToothmodelProcessorNew.DynamicOcclusionsFailed.ArticulatorLoadError"];
                            SolverenAppInfo.StatisticsLogUsage("SingleToothPlacementAutoArticulatorError");
                            return false;
                        }

                        if (!_articulatorProcessorControl.isInitialized)
                        {
                            SolverenAppInfo.StatisticsLogUsage("SingleToothPlacementAutoArticulatorFailed");
                            // A negative jaw gap is reported as scan-data intersections, with the
                            // translated mesh-edit name filled into the message.
                            if (iArticulatorProcessor.JawGap < 0)
                            {
                                DynamicOcclusionCurrentlyNotPossibleReason = ConfigBase.Translation.StringFormat(
                                    "LoadSingleToothmodelProcessorNew.DynamicOcclusionsFailed.ScandataIntersections",
                                    ConfigBase.Translation["DentalProcessors.MeshEditProcessor.MenuEntry.Plural"]);
                            }
                            else
                            {
                                DynamicOcclusionCurrentlyNotPossibleReason = ConfigBase.Translation["LoadSingleToothmodelProcessorNew.DynamicOcclusionsFailed.ArticulatorNotInitialized"];
                            }
                            return false;
                        }

                        SolverenAppInfo.StatisticsLogUsage("SingleToothPlacementAutoArticulatorRunAndGenerate");
                        Stopwatch articulatorRunWatch = new Stopwatch();
                        articulatorRunWatch.Start();

                        await _articulatorProcessorControl.Run();
                        if (!_isLoaded)
                        {
                            return false;
                        }

                        Trace.WriteLine("articulator run took" + articulatorRunWatch.ElapsedMilliseconds + "ms");

                        // Checked again after generation at the next check, since the tooth can
                        // move while the result is being built; here a worse run keeps the old
                        // imprint and returns false.
                        if (!IsArticulatorResultBetterForCurrentPosition())
                        {
                            SolverenAppInfo.StatisticsLogUsage("SingleToothPlacementAutoArticulatorKeepOldA");
                            return false;
                        }


                        // True for a lower tooth, which selects the virtual-antagonist imprint; an
                        // upper tooth is stored as all chewing movements.
                        var forUpperJawOrLowerJaw = !_currentLibTP.Tooth.IsUpper.GetValueOrDefault(false);
                        var r = await awaitHelper.callFuncAsync(() => iArticulatorProcessor.GenerateArticulatorCombindedResultFromTempResult(forUpperJawOrLowerJaw, false, true, false, _asyncAwaitHelper.WatchDog, true));

                        if (!_isLoaded)
                        {
                            return false;
                        }
                        if (r == null)
                        {
                            DynamicOcclusionCurrentlyNotPossibleReason = ConfigBase.Translation["LoadSingleToothmodelProcessorNew.DynamicOcclusionsFailed.ArticulatorSimulationFailed"];
                            return false;
                        }

                        _autoArtiImprintExists = true;
                        // At this point the imprint exists but is not stored when the earlier
                        // position fits better; true is still returned, so the caller raises
                        // ArticulatorImprintChanged.
                        if (!IsArticulatorResultBetterForCurrentPosition())
                        {
                            SolverenAppInfo.StatisticsLogUsage("SingleToothPlacementAutoArticulatorKeepOldB");
                            return true;
                        }
                        var movementType = forUpperJawOrLowerJaw ? ArticulatorMovementType.VirtualDynamicImprint_VirtualAntagonist : ArticulatorMovementType.AllChewingMovements;
                        Jaw.SetArticulatorResult(movementType, r);

                        // Writes the processor's part copies back into the original meshes only
                        // after the result has been stored on the jaw.
                        iArticulatorProcessor.ApplyPartCopyToOriginalMeshs();
                        SolverenAppInfo.StatisticsLogUsage("SingleToothPlacementAutoArticulatorOnTheFlyDynamic");

                        return true;
                    }
                }
                // Reached only when the run was skipped for lack of alignment and tilt project.
                Trace.WriteLine("articulator update took" + watch.ElapsedMilliseconds + "ms");
                return false;
            }
        }

        /// <summary>
        /// Runs when the own helper toggles after ArticulatorImprintChanged was deferred. After
        /// unload or finalize it returns at once and stays subscribed.
        /// </summary>
        void PendingOnTheFlyUpdateAfter_AsyncAwaitHelper_OnIsRunningChanged(object sender, AsyncAwaitHelper.AsyncToggledEventArgs e)
        {
            if (!_isLoaded || _isFinalized)
                return;
            _asyncAwaitHelper.OnIsRunningChanged -= PendingOnTheFlyUpdateAfter_AsyncAwaitHelper_OnIsRunningChanged;
            // We need refresh right now
            DynamicOcclusionCurrentlyPossible = true;
            // Resetting the backing field first keeps the setter's equality check from swallowing
            // the true; the setter checks the helper state again and defers once more if it is
            // still busy.
            _articulatorImpintChanged = false;
            ArticulatorImprintChanged = true;
        }
    }
}
