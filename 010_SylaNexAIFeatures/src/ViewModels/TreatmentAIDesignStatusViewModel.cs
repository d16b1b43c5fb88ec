/*
 * Tracks the status of one treatment's AI design cloud operation and exposes it to a view,
 * together with commands to submit or cancel it. Initialize waits on a shared limiter, then
 * InitializeCore loads the treatment's tooth work, the combined operations availability and the
 * design operations, keeps the first one, subscribes to monitoring messages and operation events,
 * and creates a watcher. Status, tooltips and times are computed on each read from the kept
 * operation info, and the event handlers only raise change notifications and the interface events.
 * Disposal cancels the linked token, waits for a pending initialization, then unsubscribes and
 * disposes the watcher and token source, after which Initialize throws.
 */
using System.Collections.Concurrent;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Messaging;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using welnodor.Maintenance;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.ViewModels
{
    //Note: despite its name, this view model won't refresh with treatment changes,
    // as its operation information gets retrieved only upon initialization.
    internal class TreatmentAIDesignStatusViewModel : ViewModelBase, IAIDesignOperationStatusSource, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The tooltip translation key is this prefix followed by the status name, e.g. prefix +
        /// Running gives "AIDesign.OperationStatusToolTip.Running".
        /// </summary>
        private const string StatusToolTipKeywordPrefix = "AIDesign.OperationStatusToolTip.";

        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        private readonly IAIDesignProvider _designProvider;
        private readonly SharedOperationsAvailability _operationsAvailability;
        private readonly ITreatmentDao _treatmentDao;
        private readonly ICloudOperationMonitor _operationMonitor;
        private readonly StaleJobStatusRecovery _staleJobStatusRecovery;
        /// <summary>
        /// Shared with other instances and also handed to the watcher; Initialize waits on it, and
        /// whatever the wait returns is disposed only after InitializeCore ends, so it is held for
        /// the whole initialization.
        /// </summary>
        private readonly GenericLimiter _initializationLimiter;
        private readonly TimeSpan _initializationLimiterDelay;
        /// <summary>
        /// Called once initialization ends, with this instance, the outcome, and whether an
        /// operation info was kept.
        /// </summary>
        private readonly Action<TreatmentAIDesignStatusViewModel, AIDesignStatusInitializationOutcome, bool> _initializationDoneCallback;
        /// <summary>
        /// Takes the treatment record id; consulted once in InitializeCore, and only when an
        /// operation exists.
        /// </summary>
        private readonly Func<long, bool> _treatmentHasUnsavedChangesResolver;
        /// <summary>
        /// Null until InitializeCore finds design operations; afterwards replaced only by
        /// non-destructive copies when monitoring notifications toggle IsExecuting.
        /// </summary>
        private AIDesignOperationInfo _operationInfo = null;
        private CloudOperationWatcher _watcher;
        private readonly ICloudOperationWatcherManager _cloudOperationWatcherManager;
        /// <summary>
        /// Initialize writes this field directly rather than through IsBusy, so during
        /// initialization no IsBusy change or command refresh is raised, only the status
        /// notifications.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Guards both the creation of _initializing and the move out of the not-disposed state, so
        /// Initialize cannot start a new initialization once disposal has begun.
        /// </summary>
        private readonly object _initializeLock = new object();
        /// <summary>
        /// Holds the single initialization task; every later Initialize call returns this same
        /// task.
        /// </summary>
        private Task _initializing = null;
        /// <summary>
        /// Only ever moves from state_notDisposed to state_disposing, by CompareExchange, which
        /// makes the dispose paths run once.
        /// </summary>
        private int _disposeState = state_notDisposed;
        private const int state_notDisposed = 0;
        private const int state_disposing = 1;
        /// <summary>
        /// Cancelled by either dispose path or by the host token, and disposed at the end of
        /// DisposeAsyncCore.
        /// </summary>
        private readonly CancellationTokenSource _cancellation;
        /// <summary>
        /// When true, a Completed operation may be submitted again.
        /// </summary>
        private readonly bool _allowOperationsRestarts;
        /// <summary>
        /// Both events start with an empty handler so Invoke can be called without a null check.
        /// </summary>
        private event EventHandler<EventArgs> _statusChanged = delegate { };
        private event EventHandler<EventArgs> _expectedFinishTimeChanged = delegate { };
        /// <summary>
        /// Explicit interface events forward to the private events raised by RaiseStatusChanged and
        /// the expected-finish handler.
        /// </summary>
        event EventHandler<EventArgs> IAIDesignOperationStatusSource.StatusChanged
        {
            add { _statusChanged += value; }
            remove { _statusChanged -= value; }
        }
        event EventHandler<EventArgs> IAIDesignOperationStatusSource.ExpectedFinishTimeChanged
        {
            add { _expectedFinishTimeChanged += value; }
            remove { _expectedFinishTimeChanged -= value; }
        }

        /// <summary>
        /// Only stores dependencies, builds the commands and subscribes to the treatment; no
        /// operation data is fetched until Initialize is called.
        /// </summary>
        public TreatmentAIDesignStatusViewModel(
            TreatmentDescription treatment,
            IMessenger messenger,
            IAIDesignProvider designProvider,
            SharedOperationsAvailability operationsAvailability,
            ITreatmentDao treatmentDao,
            ICloudOperationMonitor operationMonitor,
            StaleJobStatusRecovery staleJobStatusRecovery,
            ILogger logger,
            Func<long, bool> treatmentHasUnsavedChangesResolver,
            bool allowOperationsRestarts,
            GenericLimiter initializationLimiter,
            TimeSpan initializationLimiterDelay,
            Action<TreatmentAIDesignStatusViewModel, AIDesignStatusInitializationOutcome, bool> initializationDoneCallback,
            ICloudOperationWatcherManager cloudOperationWatcherManager,
            CancellationToken cancelAndStopEverythingToken)
        {
            Treatment = treatment;
            _messenger = messenger;
            _treatmentDao = treatmentDao;
            _designProvider = designProvider;
            _operationsAvailability = operationsAvailability;
            _operationMonitor = operationMonitor;
            _staleJobStatusRecovery = staleJobStatusRecovery;
            _logger = logger;
            // Linked so that cancelling it on dispose stops this instance's work without
            // cancelling the host token, while the host token still cancels it.
            _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancelAndStopEverythingToken);
            _cloudOperationWatcherManager = cloudOperationWatcherManager;
    
            _treatmentHasUnsavedChangesResolver = treatmentHasUnsavedChangesResolver;
            _allowOperationsRestarts = allowOperationsRestarts;
            _initializationLimiter = initializationLimiter;
            _initializationLimiterDelay = initializationLimiterDelay;
            _initializationDoneCallback = initializationDoneCallback;

            // Both commands run async methods whose exceptions are caught inside them
            // (CancelTreatment after its null check), and their CanExecute predicates are
            // re-evaluated through RaiseCommandsChanged.
            _submitTreatmentCommand = new RelayCommand(
                async () => await SubmitTreatment(),
                CanSubmitTreatment);
            _cancelTreatmentCommand = new RelayCommand(
                async () => await CancelTreatment(),
                CanCancelTreatment);

            // Track changes to the treatment object as not everything is sent
            // via the operation monitoring messenger events
            Treatment.PropertyChanged += OnTreatmentPropertyChanged;
        }

        public long TreatmentRecordId => Treatment.RecordId;
        /// <summary>
        /// True only for a non-null manager that is the very instance passed to the constructor.
        /// </summary>
        public bool RegistersWatchersWith(ICloudOperationWatcherManager watcherManager) =>
            watcherManager != null && ReferenceEquals(_cloudOperationWatcherManager, watcherManager);

        #region Initialization
        /// <summary>
        /// The first call starts the limiter wait and chains the initialization onto it; Unwrap
        /// makes the returned task complete only after the async continuation has finished, and
        /// failures inside InitializeCore are reported and passed to the callback as an outcome.
        /// </summary>
        public Task Initialize()
        {
            lock (_initializeLock)
            {
                // Checked under the same lock the dispose paths use to change the state, so no
                // initialization starts after disposal has begun.
                if (Volatile.Read(ref _disposeState) != state_notDisposed)
                {
                    _logger.LogWarning($"attempt to access disposed {nameof(TreatmentAIDesignStatusViewModel)} detected");
                    throw new ObjectDisposedException(nameof(TreatmentAIDesignStatusViewModel));
                }
                // The null-coalescing assignment under the lock makes concurrent first calls share
                // one task; ContinueWith with an async lambda yields a task of a task, hence the
                // Unwrap.
                return _initializing ??= _initializationLimiter.WaitAsync(_cancellation.Token, _initializationLimiterDelay)
                    .ContinueWith(async (t) =>
                {
                    var cancellationToken = _cancellation.Token;
                    // A faulted limiter wait counts as Cancelled when caused by cancellation or
                    // teardown, otherwise it is reported as Failed; either way hasOperations is
                    // false and nothing is fetched.
                    if (t.Exception != null)
                    {
                        AIDesignStatusInitializationOutcome failureType = AIDesignStatusInitializationOutcome.Cancelled; // ... if it's a cancellation
                        if (!IsCancellationOrTeardownCause(t.Exception, cancellationToken))
                        {
                            failureType = AIDesignStatusInitializationOutcome.Failed;
                            ErrorReporting.HandleException(new Exception("InitializationLimiterError", t.Exception), true);
                        }
                        ReportInitializationDone(failureType, false, cancellationToken);
                        return;
                    }
                    // A cancelled wait carries no exception, so it is checked separately and also
                    // ends as Cancelled.
                    if (t.IsCanceled)
                    {
                        ReportInitializationDone(AIDesignStatusInitializationOutcome.Cancelled, false, cancellationToken);
                        return;
                    }
                    // Set before the first notification so Status, with no operation info yet,
                    // reports CheckingForQualification while initialization runs.
                    _isBusy = true;
                    AIDesignStatusInitializationOutcome initalizationOutcome = AIDesignStatusInitializationOutcome.Completed;
                    try
                    {
                        try 
                        { 
                            // Stops here if disposal or the host cancelled during the limiter
                            // wait, before any status is raised.
                            cancellationToken.ThrowIfCancellationRequested();

                            // Notify the UI thread as we already set IsBusy to true, and may have changed status (depending on the configuration).
                            RaiseStatusChanged();

                            await InitializeCore(cancellationToken);
                        }
                        catch (Exception ex)
                        {
                            // Cancellation or teardown ends quietly as Cancelled; anything else is
                            // reported and ends as Failed.
                            if (IsCancellationOrTeardownCause(ex, cancellationToken))
                            {
                                initalizationOutcome = AIDesignStatusInitializationOutcome.Cancelled;
                            }
                            else
                            {
                                initalizationOutcome = AIDesignStatusInitializationOutcome.Failed;
                                ErrorReporting.HandleException(new Exception("InitializationLimiterError", ex));
                            }
                        }
                    }
                    finally
                    {
                        // Disposes what the limiter wait returned, ignoring it if already
                        // disposed; reached only when the wait succeeded, since the other paths
                        // return earlier.
                        try { t.Result?.Dispose(); } catch (ObjectDisposedException) { /*OK*/}
                        
                        // Cleared before the final notification so Status leaves
                        // CheckingForQualification and reflects the kept operation info, or
                        // Unknown if none.
                        _isBusy = false;

                        RaiseStatusChanged();
                        // hasOperations is true whenever an operation info was kept, even one with
                        // no Operation.
                        ReportInitializationDone(initalizationOutcome, _operationInfo != null, cancellationToken);
                    }

                }).Unwrap();
            }
        }

        /// <summary>
        /// Invokes the initialization-completed callback, swallowing — and routing through the error
        /// reporter — any non-cancellation exception it throws. We never want a misbehaving callback
        /// to bring the VM down: the callback is the host's notification path, not part of the VM's contract.
        /// </summary>
        private void ReportInitializationDone(
            AIDesignStatusInitializationOutcome outcome,
            bool hasOperations,
            CancellationToken cancellationToken)
        {
            try
            {
                _initializationDoneCallback?.Invoke(this, outcome, hasOperations);
            }
            catch (Exception ex)
            {
                // Cancellation-like exceptions from the callback are dropped without reporting.
                if (!IsCancellationOrTeardownCause(ex, cancellationToken))
                {
                    // Routed to the central welnodor error facility rather than written directly to a log:
                    // this way it shows up in the same error stream as every other unhandled exception, and
                    // to all of its consumers.
                    ErrorReporting.HandleException(new Exception("AIDesignStatusInitializationDoneCallbackError", ex), true);
                }
            }
        }

        /// <summary>
        /// The token passed is this instance's linked token, so the ObjectDisposedException branch
        /// only applies once this instance or its host has cancelled.
        /// </summary>
        private static bool IsCancellationOrTeardownCause(
            Exception exc,
            CancellationToken cancellationToken) =>
            ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(exc) ||
            // When the dispose has cancelled our token, anything we later do on the already-disposed
            // cancellation source surfaces as an ObjectDisposedException (typically wrapped, e.g. in a
            // TaskCanceledException) instead of an OperationCanceledException. Treat it as teardown noise,
            // not a failure, rather than reporting it as one.
            (cancellationToken.IsCancellationRequested && ExceptionHelper.FindInnerExceptionOfType<ObjectDisposedException>(exc) != null);

        #endregion

        /// <summary>
        /// Set once in the constructor; only its Moonlighting changes are observed.
        /// </summary>
        public TreatmentDescription Treatment { get; }

        /// <summary>
        /// Null until InitializeCore finds an operation, and when the kept info records only a lack
        /// reason.
        /// </summary>
        public ICloudOperation Operation => _operationInfo?.Operation;
        public DateTime? ExpectedFinishTime
        {
            get => Operation?.ExpectedFinishTime;
        }
        public DateTime? OperationStartTime
        {
            // Converted to local time; ExpectedFinishTime above is returned as stored.
            get => Operation?.StartTime?.ToLocalTime();
        }
        public DateTime? OperationFinishTime
        {
            // Non-null only while DurationDisplay.RemainingUntil gives a value for the expected
            // finish time, and then the local-time form of that time.
            get => DurationDisplay.RemainingUntil(ExpectedFinishTime) != null ? ExpectedFinishTime?.ToLocalTime() : null;
        }
        /// <summary>
        /// Determined from AIDesignOperationInfo if initialized,
        /// and displays background operations with submission for
        /// a little while.
        /// </summary>
        public AIDesignOperationStatus Status
        {
            get
            {
                // Read once into a local so every check in this call sees the same record even if
                // a notification replaces the field.
                var operationInfo = _operationInfo;
                if (operationInfo != null)
                {
                    if (operationInfo.Operation != null)
                    {
                        // Operation statuses not listed here fall out of the switch and end as
                        // Unknown.
                        switch (operationInfo.Operation.Status)
                        {
                            case CloudOperationStatus.Starting:
                                return AIDesignOperationStatus.Starting;
                            // This occurs if a job is in the submission queue and welnodor wasn't closed/opened
                            // since. Therefore, jobs with this status will be tracked as if they were starting.
                            case CloudOperationStatus.Running:
                                return AIDesignOperationStatus.Running;
                            // This occurs if a job is in the submission queue at or since the last VM
                            // initialization. Therefore, jobs with this status will be tracked as if
                            // they were starting.
                            case CloudOperationStatus.CheckingEligibility:
                                return AIDesignOperationStatus.CheckingForQualification;
                            case CloudOperationStatus.None:
                                // IsExecuting, set by an Added monitoring notification, makes
                                // None, Completed and Failed show as UploadPending; e.g. Completed
                                // with IsExecuting true shows UploadPending, and after Removed it
                                // shows Completed again.
                                return operationInfo.IsExecuting ? AIDesignOperationStatus.UploadPending : AIDesignOperationStatus.Available;
                            case CloudOperationStatus.Completed:
                                return operationInfo.IsExecuting ? AIDesignOperationStatus.UploadPending : AIDesignOperationStatus.Completed;
                            case CloudOperationStatus.Failed:
                                if (operationInfo.IsExecuting)
                                    return AIDesignOperationStatus.UploadPending; // display this even if failed
                                // A failure with the QuotaExceeded fault code shows as
                                // FailedNoCredits, any other failure as Failed.
                                if (operationInfo.Operation.FaultCode == CloudOperationFaultCode.QuotaExceeded)
                                    return AIDesignOperationStatus.FailedNoCredits;
                                return AIDesignOperationStatus.Failed; // should not happen as failed operations should not be set as shared operation
                        }
                    }
                    else //AIDesignOperationInfo exists only if operation exists or can be generated
                    {
                        // Only NotAllowed and Unavailable map to Unavailable; any other lack
                        // reason ends as Unknown.
                        switch(operationInfo.LackReason)
                        {
                            case CloudOperationLackReason.NotAllowed:
                            case CloudOperationLackReason.Unavailable:
                                return AIDesignOperationStatus.Unavailable;
                        }
                    }
                }
                else if (_initializing != null && _isBusy)
                {
                    return AIDesignOperationStatus.CheckingForQualification;
                }
                return AIDesignOperationStatus.Unknown;
            }
        }
        /// <summary>
        /// Null until RefreshEstimatedRemainingDuration first computes a value; only that method
        /// changes it.
        /// </summary>
        public TimeSpan? EstimatedRemainingDuration { get; private set; }

        public string StatusToolTipText
        {
            get
            {
                var status = Status;
                // Unknown has no tooltip; Running adds the formatted remaining duration; the final
                // states add the formatted status time; every other status uses the plain
                // translated text.
                switch (status)
                {
                    case AIDesignOperationStatus.Unknown:
                        return null;
                    case AIDesignOperationStatus.Running:
                        return ConfigBase.Translation.StringFormat(
                            StatusToolTipKeywordPrefix + AIDesignOperationStatus.Running,
                             DurationDisplay.FormatDuration(EstimatedRemainingDuration));
                    case AIDesignOperationStatus.Completed:
                    case AIDesignOperationStatus.Failed:
                    case AIDesignOperationStatus.FailedNoCredits:
                        return ConfigBase.Translation.StringFormat(
                            StatusToolTipKeywordPrefix + Status,
                             DurationDisplay.FormatTimestamp(Operation?.StatusTime));
                    default:
                        return ConfigBase.Translation[StatusToolTipKeywordPrefix + status];
                }
            }
        }
        /// <summary>
        /// Hidden while the treatment has unsaved changes, since submission is then blocked.
        /// </summary>
        public string StatusSymbolToolTipText => TreatmentHasUnsavedChanges ? null : StatusToolTipText;

        /// <summary>
        /// Recomputes the remaining time from ExpectedFinishTime and notifies only when it differs
        /// from the stored value, so repeated calls with the same result raise nothing.
        /// </summary>
        public void RefreshEstimatedRemainingDuration()
        {
            var remainingUntil = DurationDisplay.RemainingUntil(ExpectedFinishTime);
            if (remainingUntil != EstimatedRemainingDuration)
            {
                EstimatedRemainingDuration = remainingUntil;
                RaisePropertyChanged(() => EstimatedRemainingDuration);
                RaisePropertyChanged(() => StatusToolTipText);
                RaisePropertyChanged(() => StatusSymbolToolTipText);
            }
        }

        /// <summary>
        /// Deletion is read from Moonlighting being 1; any other value counts as not deleted.
        /// </summary>
        public bool IsTreatmentDeleted => Treatment.Moonlighting == 1;
        /// <summary>
        /// Set once in InitializeCore and only when an operation exists; otherwise it stays false.
        /// </summary>
        public bool TreatmentHasUnsavedChanges { get; private set; }

        #region Treatment operations
        private readonly RelayCommand _submitTreatmentCommand;
        public RelayCommand SubmitTreatmentCommand { get { return _submitTreatmentCommand; } }

        private readonly RelayCommand _cancelTreatmentCommand;
        public RelayCommand CancelTreatmentCommand { get { return _cancelTreatmentCommand; } }

        /// <summary>
        /// Computed on each read; RaiseCommandsChanged raises its change notification.
        /// </summary>
        public bool IsCancellable { get { return this.CanCancelTreatment(); } }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Set returns true only on an actual change, and both command predicates test
                // IsBusy, so their availability is re-evaluated then.
                if (Set(() => this.IsBusy, ref _isBusy, value))
                {
                    RaiseCommandsChanged();
                }
            }
        }
        #endregion

        #region Disposal

        /// <summary>
        /// Synchronous disposal facilitates using this through a mix of sync and async code, however,
        /// depending on the running scenario, this can result in a "fire and forget" (e.g. non-awaited),
        /// async disposal - which is why it is recommended to use and await <see cref="DisposeAsync"/> instead,
        /// e.g. "await vm.DisposeAsync();".
        /// </summary>
        public void Dispose()
        {
            // Avoid running the actual dispose code multiple times
            bool alreadyDisposed;
            // Same lock as Initialize, so a concurrent Initialize either created its task first,
            // which DisposeAsyncCore then waits for, or sees the new state and throws.
            lock (_initializeLock)
            {
                alreadyDisposed = Interlocked.CompareExchange(ref _disposeState, state_disposing, state_notDisposed) != state_notDisposed;
            }
            if (alreadyDisposed) return;

            // Cancelled first so a running initialization stops before DisposeAsyncCore waits for
            // it.
            _cancellation.Cancel();
            // Dispose does not wait for cleanup; the continuation runs only when cleanup faulted,
            // and reports that exception.
            Task asyncDispose = DisposeAsyncCore().AsTask()
                .ContinueWith(
                    static t => ErrorReporting.HandleException(t.Exception, true),
                    CancellationToken.None,
                    TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default); // always run on the thread pool
        }

        public async ValueTask DisposeAsync()
        {
            // Avoid running the actual dispose code multiple times
            bool alreadyDisposed;
            lock (_initializeLock)
            {
                alreadyDisposed = Interlocked.CompareExchange(ref _disposeState, state_disposing, state_notDisposed) != state_notDisposed;
            }
            if (alreadyDisposed) return;

            // Same guard as Dispose; unlike Dispose, cancellation here tolerates an already
            // disposed token source.
            try
            {
                _cancellation.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // ignore disposed exceptions if multiple calls were scheduled
            }
            await DisposeAsyncCore().ConfigureAwait(false);
        }

        private async ValueTask DisposeAsyncCore()
        {
            // Only a still-running initialization is cancelled and awaited; a finished, faulted or
            // cancelled one is left as is.
            if (_initializing != null && !_initializing.IsCanceled && 
                !_initializing.IsCompleted && !_initializing.IsFaulted)
            {
                try
                {
                    _cancellation.Cancel();
                }
                catch
                {
                    // ignore
                }
                try
                {
                    // Waiting here lets the initialization's finally block and callback complete
                    // before handlers and the token source are torn down; cancellation-like
                    // failures are ignored, others only logged.
                    await _initializing.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
                        _logger.LogWarning(ex, $"{nameof(TreatmentAIDesignStatusViewModel)} initializing failed during {nameof(DisposeAsyncCore)}");
                }
            }
            try
            {
                try
                {
                    // Unsubscribes every handler this instance registered, so no further
                    // notifications reach it.
                    _messenger.Unregister(this);
                    Treatment.PropertyChanged -= OnTreatmentPropertyChanged;
                    if (_operationInfo?.Operation != null)
                    {
                        _operationInfo.Operation.StatusChanged -= OnOperationStatusChanged;
                        _operationInfo.Operation.ExpectedFinishTimeChanged -= OnOperationExpectedFinishTimeChanged;
                    }
                    // Null when no operation was found, and then nothing is disposed.
                    _watcher?.Dispose();
                }
                catch
                {
                    // ignore failed disposal handler cleanups
                }
            }
            finally
            {
                // In a finally so the token source is disposed even if a cleanup step throws.
                _cancellation.Dispose();        
            }
        }

        #endregion

        /// <summary>
        /// Runs once from Initialize under the limiter; with no design operations it returns and
        /// leaves _operationInfo null, so Status ends Unknown and the callback gets hasOperations
        /// false.
        /// </summary>
        private async Task InitializeCore(CancellationToken cancellationToken)
        {
            // Fetch project from database
            IList<ToothWorkReduced> listToothWork = await _treatmentDao.GetToothWorkReducedList(Treatment.RecordId, cancellationToken).ConfigureAwait(false);
            // The tooth work loaded above is part of the AI treatment passed to the design
            // provider.
            IAITreatment aiTreatment = Treatment.AsAITreatment(listToothWork);

            // Reconstruct (combined) operations availability
            IOperationsAvailability operationsAvailability = await _operationsAvailability.GetAsync(cancellationToken).ConfigureAwait(false);

            // Get AIDesignOperationInfo services
            IReadOnlyCollection<AIDesignOperationInfo> designOperations = await _designProvider.GetDesignOperations(operationsAvailability, aiTreatment, cancellationToken).ConfigureAwait(false);
            if (designOperations.Count == 0)
                return; // no operation infos at all - exit quietly

            // Only the first operation info is used; any others are ignored.
            _operationInfo = designOperations.First(); // atm the only supported AIDesignOperationInfo

            // An info without an Operation carries only a lack reason, so nothing is subscribed or
            // watched.
            if (_operationInfo.Operation != null)
            {
                // Operation will no be tracked, only update local env: subscribe to monitoring changes, and react adequately

                _messenger.Register<OperationMonitoringChangeNotification>(this, OnOperationMonitoringChangeNotification);
                // Subscribed before the watcher is created and started, so status changes from its
                // first sync reach these handlers.
                _operationInfo.Operation.StatusChanged += OnOperationStatusChanged;
                _operationInfo.Operation.ExpectedFinishTimeChanged += OnOperationExpectedFinishTimeChanged;

                // Update the operation's status, so that it syncs with the backend

                _watcher = new CloudOperationWatcher(
                    Treatment.AsAITreatment(),
                    _operationInfo.Operation,
                    _operationMonitor,
                    async (t, ct) => await _treatmentDao.Load(t.RecordId, true, ct).ConfigureAwait(false),
                    _staleJobStatusRecovery,
                    _logger,
                    CloudOperationWatcherOptions.FromConfiguration(),
                    _initializationLimiter,
                    cancellationToken);
                // With a manager the watcher is handed to it; otherwise it is started here without
                // awaiting.
                if (_cloudOperationWatcherManager != null)
                    _cloudOperationWatcherManager.Register(_watcher);
                else
                    _watcher.StartAsync().Forget(nameof(TreatmentAIDesignStatusViewModel));

                // Determine whether the treatment has unsaved changes
                TreatmentHasUnsavedChanges = _treatmentHasUnsavedChangesResolver(Treatment.RecordId);
                // Update command availability once that effect is known
                if (TreatmentHasUnsavedChanges)
                {
                    RaisePropertyChanged(() => TreatmentHasUnsavedChanges);
                    RaisePropertyChanged(() => StatusSymbolToolTipText);
                    SubmitTreatmentCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Only messages for this operation and this treatment change the kept info; command
        /// availability is re-evaluated on every message, including unrelated ones.
        /// </summary>
        private void OnOperationMonitoringChangeNotification(OperationMonitoringChangeNotification message)
        {
            // Only refresh view if the given message relates to our operation
            if ((_operationInfo?.Operation != null) &&
                (message.OperationId == _operationInfo.Operation.Id) &&
                (message.TreatmentId == Treatment.RecordId))
            {
                switch (message.Change)
                {
                    case OperationMonitoringChange.Added:
                        // The info is replaced by a copy rather than changed in place, and Status
                        // reads the field once per call.
                        _operationInfo = _operationInfo with { IsExecuting = true };
                        break;
                    case OperationMonitoringChange.Removed:
                        _operationInfo = _operationInfo with { IsExecuting = false };
                        break;
                }
                // Other change kinds leave IsExecuting as is but still refresh the status.
                RaiseStatusChanged();
            }
            RaiseCommandsChanged();
        }
        private void OnOperationStatusChanged(object sender, EventArgs args)
        {
            RaiseStatusChanged();
            RaiseCommandsChanged();
        }
        private void OnOperationExpectedFinishTimeChanged(object sender, EventArgs args)
        {
            // Handled on the UI dispatcher when the helper can queue it there; otherwise handled
            // on the current thread.
            if (!DispatcherHelper.TryBeginInvokeOnUiDispatcher(
                    OnOperationExpectedFinishTimeChangedOnUiThread,
                    System.Windows.Threading.DispatcherPriority.Normal))
            {
                OnOperationExpectedFinishTimeChangedOnUiThread();
            }
        }

        /// <summary>
        /// Times and remaining duration are refreshed before the interface event, so its listeners
        /// read updated values.
        /// </summary>
        private void OnOperationExpectedFinishTimeChangedOnUiThread()
        {
            RaiseOperationTimesChanged();
            RefreshEstimatedRemainingDuration();
            _expectedFinishTimeChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Without an operation it only records a session event and returns.
        /// </summary>
        private async Task CancelTreatment()
        {
            var operation = _operationInfo?.Operation;
            if (operation == null)
            {
                ErrorReporting.AddSessionEvent($"LoadDialog_AIDesign.CancelTreatment ProjectGUID={Treatment.ProjectGUID}, Operation not set");
                return;
            }

            // Busy disables both commands for the duration of the request.
            IsBusy = true;
            try
            {
                SolverenAppInfo.StatisticsLogUsage("AIDesign.CancelTreatment");
                ErrorReporting.AddSessionEvent($"LoadDialog_AIDesign.CancelTreatment ProjectGUID={Treatment.ProjectGUID}, OperationId={_operationInfo?.Operation?.Id ?? "<null>"}, Requesting cancel");
                // The monitor's own cancel notification is suppressed because this method shows
                // OperationCancelled itself on success.
                var cancelResult = await _operationMonitor.TryCancelOperation(Treatment.AsAITreatment(), operation, showCancelNotification: false);
                // A null result and an unsuccessful one are both treated as a failed cancel.
                if (cancelResult?.IsCancelled == true)
                {
                    NotificationsFacility.Instance.OperationCancelled(cancelResult.OperationId, cancelResult.Treatment);
                    ErrorReporting.AddSessionEvent($"LoadDialog_AIDesign.CancelTreatment ProjectGUID={Treatment.ProjectGUID}, OperationId={_operationInfo?.Operation?.Id ?? "<null>"}, Cancelled successfully");
                    SolverenAppInfo.StatisticsLogUsage("AIDesign.CancelTreatment_Succeeded");
                }
                else
                {
                    ErrorReporting.AddSessionEvent($"LoadDialog_AIDesign.CancelTreatment ProjectGUID={Treatment.ProjectGUID}, OperationId={_operationInfo?.Operation?.Id ?? "<null>"}, Cancel failed. result is not emtpy: {cancelResult != null}");
                    SolverenAppInfo.StatisticsLogUsage("AIDesign.CancelTreatment_Failed");
                }
            }
            catch (Exception ex)
            {
                SolverenAppInfo.StatisticsLogUsage("AIDesign.CancelTreatment_Failed");
                ErrorReporting.AddSessionEvent($"LoadDialog_AIDesign.CancelTreatment ProjectGUID={Treatment.ProjectGUID}, OperationId={_operationInfo?.Operation?.Id ?? "<null>"}, Cancelled crashed");
                // Reported as non-fatal; IsBusy is still cleared in finally.
                ErrorReporting.HandleException(ex, false);
            }
            finally
            {
                IsBusy = false;
                //Note: no refresh of status or commands needed, as results of _operationMonitor.TryCancelOperation will arrive asynchronously via OnOperationMonitoringChangeNotification
            }
        }

        /// <summary>
        /// The command's guard only allows statuses that need a non-null Operation, so
        /// _operationInfo.Operation is set when this runs through the command.
        /// </summary>
        private async Task SubmitTreatment()
        {
                IsBusy = true;
                try
                {
                    SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment");
                    // After this, toolbar buttons will have updated status / be available 
                    if (await SubmitTreatmentCore(Treatment, _operationInfo.Operation, CancellationToken.None))
                    {
                        SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment_Submitted");
                        NotificationsFacility.Instance.TreatmentForAIDesignSubmitted();
                    }
                    else
                    {
                        SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment_Discarded");
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex, false);
                }
                finally
                {
                    IsBusy = false;
                }
        }

        /// <summary>
        /// Returns false if treatment was not submitted
        /// </summary>
        private async Task<bool> SubmitTreatmentCore(TreatmentDescription treatmentDescription, ICloudOperation operation, CancellationToken cancelToken)
        {
            // The pending-submission tracker is disposed when the method returns, so it covers the
            // load, the credit check and the Add.
            using var pendingSubmission = _operationMonitor.TrackPendingSubmission();
            {
                SolverenAppInfo.StatisticsLogUsage("AIDesign.LoadTreatmentForSubmit");
                Treatment treatment = await _treatmentDao.Load(treatmentDescription.RecordId, false, cancelToken);
                // A deleted treatment is not submitted; the eligibility-failure notification
                // reports it.
                if (treatment == null)
                {
                    var ex = new CloudOperationException(operation.Id, $"Treatment {treatmentDescription.RecordId} could not be loaded, it no longer exists");
                    _logger.LogWarning(ex, $"Not submitting treatment {{ProjectDuid}} for AI design because Treatment {{TreatmentRecordId}} could not be loaded", treatmentDescription.ProjectGUID, treatmentDescription.RecordId);
                    NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(treatmentDescription, ex);
                    return false;
                }

                //Pre-check - with the user owning the lab being logged in - whether she has sufficient funds
                //for the operation. Unfortunately this cannot be checked any earlier, as welnodor tasks such as crown lab
                //design, model creation or occlusion analysis can be executed even without a user session.
                var userTotalCredits = await WebPortalAccessor.Instance.GetUserTotalCreditsWithFailureSentinelAsync(cancelToken);
                // Checked only when both values are known; e.g. credits 5 and cost 8 prompts the
                // user, while credits 8 and cost 8 proceed without asking.
                if (userTotalCredits.HasValue && operation.EstimatedCost.HasValue && (userTotalCredits.Value < operation.EstimatedCost.Value))
                {
                    _logger.LogWarning("Not submitting treatment {ProjectDuid} for AI design because of insufficient credits. TotalCredits: {TotalCredits}, EstimatedCost: {EstimatedCost}", treatmentDescription.ProjectGUID, userTotalCredits.Value, operation.EstimatedCost.Value);
                    // Any answer other than Yes stops the submission and returns false.
                    if (NotificationsFacility.Instance.PromptForConfirmationOnInsufficientFunds() != System.Windows.MessageBoxResult.Yes)
                        return false;
                }

                // The monitor's result decides whether this counts as submitted.
                return await _operationMonitor.Add(treatment, operation);
            }
        }

        #region Commands
        /// <summary>
        /// E.g. not busy, not deleted, saved and Completed: allowed only when restarts are enabled;
        /// UploadPending or Running are never submittable.
        /// </summary>
        private bool CanSubmitTreatment() =>
            !IsBusy &&
            !IsTreatmentDeleted &&
            !TreatmentHasUnsavedChanges &&
            (// any of the statuses in this check must match AIDesignOperationStatus.IsSubmittable
             Status == AIDesignOperationStatus.Available ||
             Status == AIDesignOperationStatus.Failed ||
             Status == AIDesignOperationStatus.FailedNoCredits ||
             (Status == AIDesignOperationStatus.Completed && _allowOperationsRestarts) // allow submission only for complete state but in demo situation
            );

        /// <summary>
        /// Requires the monitor to be tracking this treatment as well as a non-final status, so a
        /// Running status alone is not enough.
        /// </summary>
        private bool CanCancelTreatment() =>
            !IsBusy &&
            !IsTreatmentDeleted &&
            // will not allow to see for example existing background process that was not accompanied with welnodor state} (more reliable would be if _operationMonitor can query curent operations that we monitor is empty)
            // it is also used to say if operation is not in the end state
            _operationMonitor.MonitorsTreatment(Treatment.RecordId) &&
            (// any of the statuses in this check must match AIDesignOperationStatus.IsCancellable
             Status == AIDesignOperationStatus.UploadPending ||
             Status == AIDesignOperationStatus.Starting ||
             Status == AIDesignOperationStatus.Running
            );

        /// <summary>
        /// Only Moonlighting matters here, since it drives IsTreatmentDeleted and both command
        /// predicates.
        /// </summary>
        private void OnTreatmentPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Treatment.Moonlighting))
            {
                RaiseCommandsChanged();
                RaisePropertyChanged(() => IsTreatmentDeleted);
            }
        }

        /// <summary>
        /// Both predicates are re-evaluated together, and IsCancellable is notified because it is
        /// derived from CanCancelTreatment.
        /// </summary>
        private void RaiseCommandsChanged()
        {
            _submitTreatmentCommand.RaiseCanExecuteChanged();
            _cancelTreatmentCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(() => IsCancellable);
        }

        /// <summary>
        /// Status and both tooltips derive from the kept operation info, so they are notified
        /// together, followed by the times and then the interface event.
        /// </summary>
        private void RaiseStatusChanged()
        {
            RaisePropertyChanged(() => Status);
            RaisePropertyChanged(() => StatusToolTipText);
            RaisePropertyChanged(() => StatusSymbolToolTipText);
            RaiseOperationTimesChanged();
            _statusChanged.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both times derive from the operation, so they are refreshed together.
        /// </summary>
        private void RaiseOperationTimesChanged()
        {
            RaisePropertyChanged(() => OperationStartTime);
            RaisePropertyChanged(() => OperationFinishTime);
        }
        #endregion
    }
}
