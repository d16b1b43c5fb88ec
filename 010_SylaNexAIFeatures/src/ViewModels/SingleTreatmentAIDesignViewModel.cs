/*
 * Chooses and maintains the AI design panel shown for one treatment. DesignIfEligible tears down
 * any earlier check, then runs a background check that fetches the treatment's single design
 * operation. The panel (Watch, Start, Track or Pending) is derived from that operation's status
 * and whether it is executing. Operation status events, messenger monitoring notifications and a
 * debounced watcher on the project folder feed back into UpdateContent or start a fresh
 * DesignIfEligible. RequestDesign submits separately, and its task is kept so that a concurrent
 * check can wait for it first. State about the running check is guarded by _checkingLocker, and
 * each check's own CancellationTokenSource instance serves as its ownership token.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static SylaNex.Config;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.Messaging;
using SylaNex.DataAccess.Model.Treatment;
using SylaNex.AIFeatures.Utilities;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Dispose must be called to undo the messenger registration, the operation subscription and both
/// watchers set up here.
/// </summary>
internal class SingleTreatmentAIDesignViewModel : AIDesignControllerViewModel, ISingleTreatmentAIDesignViewModel
{
    public SingleTreatmentAIDesignViewModel(
        IAIDesignProvider designProvider, 
        ICloudOperationMonitor operationMonitor,
        ICloudOperationSubmitter operationSubmitter,
        StaleJobStatusRecovery staleJobStatusRecovery,
        IMessenger messenger,
        ILogger logger,
        ITreatmentUnsavedChangesProvider treatmentUnsavedChangesProvider)
    {
        _designProvider = designProvider;
        _operationMonitor = operationMonitor;
        _operationSubmitter = operationSubmitter;
        _staleJobStatusRecovery = staleJobStatusRecovery;
        _logger = logger;
        _messenger = messenger;
        _treatmentUnsavedChangesProvider = treatmentUnsavedChangesProvider;
        // Pairs with _messenger.Unregister(this) in Dispose; notifications for other operations
        // are filtered inside the handler.
        _messenger.Register<OperationMonitoringChangeNotification>(this, OnOperationMonitoringChangeNotification);

        // Clearing content here does not cancel a running check, so a later check that still owns
        // the state can set content again.
        CloseCommand = new RelayCommand(() => SetContent(null));

        // The interval is read in milliseconds; the debounced callback re-runs DesignIfEligible
        // for the treatment last recorded by OnProjectFileChanged.
        _projectDirectoryChangeDebouncer = new Debouncer(
            TimeSpan.FromMilliseconds(Config.ApplicationSettings.AIDesignProjectDirectoryChangesDebounceIntervalMillis),
            OnProjectDirectoryChangeDebounced);
    }

    public RelayCommand CloseCommand { get; }

    /// <summary>
    /// Re-targets the folder watcher, then under the lock cancels the previous check, drops its
    /// subscription and operation watcher, and starts a new check; a null treatment only clears
    /// everything.
    /// </summary>
    public void DesignIfEligible(Treatment treatment)
    {
        SetContentEnabled(false);
        UpdateProjectFolderWatcher(treatment);

        lock (_checkingLocker)
        {
            // Replacing _checkingCancellation makes the old check's ownership tests fail, so its
            // late results and error notifications are discarded.
            if (_checkingCancellation != null)
            {
                _checkingCancellation?.Cancel();
                _checkingCancellation?.Dispose();
                _checkingCancellation = null;
            }

            if (_checkingTask != null)
            {
                // The previous task is not awaited; clearing the field leaves only the new check
                // tracked.
                _checkingTask.Forget(nameof(SingleTreatmentAIDesignViewModel)); // still running
                _checkingTask = null;
            }

            // Unsubscribing before _currentOperationInfo is cleared keeps the old operation's
            // status events from redrawing the panel for a different treatment.
            if (_currentOperationInfo?.Operation != null)
                _currentOperationInfo.Operation.StatusChanged -= OnCurrentOperationStatusChanged;

            _operationWatcher?.Dispose();
            _operationWatcher = null;

            _currentOperationInfo = null;
            _currentTreatment = null;
            // Nothing is started for null; the folder watcher was already stopped by
            // UpdateProjectFolderWatcher.
            if (treatment == null)
            {
                SetContent(null);
                return;
            }

            // The local variable is captured so the async body can compare it against
            // _checkingCancellation later, whatever the field holds by then.
            CancellationTokenSource ownCancellation = new CancellationTokenSource();
            _checkingCancellation = ownCancellation;
            _checkingTask = Task.Run(async () => await DesignIfEligibleAsync(ownCancellation).ConfigureAwait(false));
        }

        async Task DesignIfEligibleAsync(CancellationTokenSource ownCancellation)
        {
            using var scope = Utilities.LoggerExtensions.BeginScope(_logger, treatment);

            // True only while no later DesignIfEligible or Dispose has replaced or cleared
            // _checkingCancellation.
            bool isStillOwner()
            {
                lock (_checkingLocker)
                {
                    return _checkingCancellation == ownCancellation;
                }
            }

            try
            {
                using CancellationTokenSource timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(ownCancellation.Token);

                // An existing panel is left in place; the placeholder view model gets the timeout
                // source so it shares the check's cancellation.
                if (isStillOwner() && Content == null)
                    SetContent(new CheckTreatmentEligibilityViewModel(timeoutCancellation));

                // Waits for an in-flight RequestDesign so the fetched operation reflects its
                // submission; the wait is bounded by the timeout, and cancellation still goes to
                // the OperationCanceledException handler.
                Task pendingSubmission = GetPendingRequestDesignTask();
                if (pendingSubmission != null)
                {
                    try
                    {
                        await pendingSubmission.WaitAsync(
                            TimeSpan.FromMilliseconds(ApplicationSettings.AIDesignCheckingEligibilityTimeoutMillis),
                            ownCancellation.Token).ConfigureAwait(false);
                    }
                    catch (TimeoutException)
                    {
                        // Submission is still running; continue the eligibility check anyway.
                        _logger.LogWarning("RequestDesign submission still pending after timeout; proceeding with eligibility check anyway");
                    }
                }

                // Give the eligibility check a fresh budget once a pending design submission completes.
                timeoutCancellation.CancelAfter(ApplicationSettings.AIDesignCheckingEligibilityTimeoutMillis);

                // The timeout restarts after the wait, so with a setting of 10000 the check can
                // take up to 10 s waiting for a submission plus 10 s fetching the operation.
                AIDesignOperationInfo operationInfo = await TryGetDesignOperation(treatment, timeoutCancellation.Token).ConfigureAwait(false);

                // The watcher is created under the lock but started after it, so StartAsync never
                // runs while _checkingLocker is held.
                CloudOperationWatcher operationWatcherToStart = null;
                bool isOwner;

                // Ownership is re-checked and the result published in one locked step, so a
                // superseded check can never overwrite the newer one's state.
                lock (_checkingLocker)
                {
                    isOwner = _checkingCancellation == ownCancellation;
                    if (isOwner)
                    {
                        _currentOperationInfo = operationInfo;
                        _currentTreatment = treatment;

                        ICloudOperation operation = operationInfo?.Operation;
                        if (operation != null)
                        {
                            operation.StatusChanged += OnCurrentOperationStatusChanged;
                            // Created with CancellationToken.None; its lifetime ends when the next
                            // DesignIfEligible or Dispose disposes _operationWatcher.
                            _operationWatcher = operationWatcherToStart = new CloudOperationWatcher(treatment, operation, _operationMonitor, _staleJobStatusRecovery, _logger, CloudOperationWatcherOptions.FromConfiguration(), null, CancellationToken.None);
                        }
                    }
                }

                // The pattern skips both null and a watcher already disposed by a DesignIfEligible
                // call that ran between the lock release and here.
                if (operationWatcherToStart is { IsDisposed: false })
                    operationWatcherToStart.StartAsync().Forget(nameof(SingleTreatmentAIDesignViewModel));

                if (isOwner)
                {
                    _logger.LogInformation("checking for AI design eligibility run to completion");
                    UpdateContent();
                }
            }
            catch (OperationCanceledException ex)
            {
                // A superseded or disposed check is no longer owner, so cancellation reported here
                // while still owner comes from the timeout or the placeholder's source.
                _logger.LogInformation("checking for AI design eligibility cancelled");
                if (isStillOwner())
                {
                    SetContent(null);
                    NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(treatment, ex);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "error checking AI design eligibility for treatment");

                if (isStillOwner())
                {
                    SetContent(null);
                    NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(treatment, ex);
                }
            }
            finally
            {
                // Only the owner disposes its source; when superseded, DesignIfEligible or Dispose
                // has already cancelled and disposed it.
                lock (_checkingLocker)
                {
                    if (_checkingCancellation == ownCancellation)
                    {
                        _checkingCancellation.Dispose();
                        _checkingCancellation = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every status change of the current operation re-evaluates which panel fits.
    /// </summary>
    private void OnCurrentOperationStatusChanged(object sender, EventArgs e)
    {
        UpdateContent();
    }

    /// <summary>
    /// Latest RequestDesign task, or null once it finishes; read by GetPendingRequestDesignTask.
    /// </summary>
    private Task _requestDesignTask;
    private readonly object _requestDesignLocker = new ();

    /// <summary>
    /// Stores the submission task under the lock and returns it; eligibility is re-checked before
    /// submitting, and failures are logged and notified rather than thrown to the caller.
    /// </summary>
    public Task RequestDesign(Treatment treatment)
    {
        Task task = null;

        lock (_requestDesignLocker)
            _requestDesignTask = task = RequestDesign();

        return task;

        async Task RequestDesign()
        {
            using var scope = Utilities.LoggerExtensions.BeginScope(_logger, treatment);

            try
            {
                // Yielding makes the local function return its task at once, so `task` is assigned
                // before the finally block compares it with _requestDesignTask.
                await Task.Yield();

                ICloudOperation operation;

                try
                {
                    using CancellationTokenSource cancellation = new CancellationTokenSource(ApplicationSettings.AIDesignCheckingEligibilityTimeoutMillis);
                    // Uses its own timeout; a null result (no operation) ends the request quietly
                    // apart from a log entry.
                    operation = (await TryGetDesignOperation(treatment, cancellation.Token).ConfigureAwait(false))?.Operation;
                    if (operation == null)
                    {
                        _logger.LogInformation("RequestDesign: no AI design operation available for treatment");
                        return;
                    }
                    // Uses the same restart setting as the Start panel, so both paths agree on
                    // whether a finished operation may run again.
                    if (!CloudOperationSubmissionEligibility.CanSubmit(
                            treatment,
                            operation,
                            _operationMonitor,
                            _treatmentUnsavedChangesProvider,
                            ApplicationSettings.AIDesignAllowCloudOperationRestarts))
                    {
                        _logger.LogInformation("RequestDesign: treatment/operation is not currently submittable");
                        NotificationsFacility.Instance.AIDesignSubmissionNotEligible(treatment);
                        return;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // The cancellation here can only come from this request's timeout source.
                    _logger.LogInformation("RequestDesign eligibility check timed out for treatment");
                    NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(treatment, ex);
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "RequestDesign eligibility check failed for treatment");
                    NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(treatment, ex);
                    return;
                }

                try
                {
                    // Not bounded by the eligibility timeout; a failure goes to ErrorReporting
                    // instead of the eligibility-failed notification.
                    await _operationSubmitter.SubmitAsync(
                            treatment,
                            operation,
                            null,
                            CancellationToken.None)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "RequestDesign submission failed for treatment");
                    ErrorReporting.HandleException(ex, false);
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handlers let through, including failures in
                // ErrorReporting itself.
                _logger.LogError(ex, "RequestDesign failed for treatment");
                NotificationsFacility.Instance.AIDesignEligibilityCheckFailed(treatment, ex);
            }
            finally
            {
                lock (_requestDesignLocker)
                {
                    // Cleared only if no newer RequestDesign has replaced the field, so a later
                    // submission is still seen as pending.
                    if (_requestDesignTask == task)
                        _requestDesignTask = null;
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no submission is running, which DesignIfEligibleAsync treats as nothing to
    /// wait for.
    /// </summary>
    private Task GetPendingRequestDesignTask()
    {
        lock (_requestDesignLocker)
            return _requestDesignTask;
    }

    private StartCloudOperationViewModel CreateStartCloudOperationViewModel(Treatment treatment, ICloudOperation operation)
    {
        return new StartCloudOperationViewModel(treatment, operation, _operationMonitor, _messenger, _operationSubmitter, _treatmentUnsavedChangesProvider)
        {
            AllowOperationRestarts = ApplicationSettings.AIDesignAllowCloudOperationRestarts,
        };
    }

    private TrackCloudOperationViewModel CreateTrackCloudOperationViewModel(Treatment treatment, ICloudOperation operation)
    {
        return new (treatment, operation, _operationMonitor, _messenger);
    }

    private PendingCloudOperationViewModel CreatePendingOperationViewModel(Treatment treatment, ICloudOperation operation)
    {
        return new PendingCloudOperationViewModel(treatment, operation, _operationMonitor, _messenger);
    }

    private WatchCloudOperationViewModel CreateWatchCloudOperationViewModel(Treatment treatment, ICloudOperation operation)
    {
        // The watch panel polls at the configured interval, given in seconds.
        return new WatchCloudOperationViewModel(treatment, operation, _operationMonitor, _messenger, TimeSpan.FromSeconds(ApplicationSettings.AIDesignOperationWatchingPollIntervalInSeconds));
    }

    /// <summary>
    /// Returns null when the provider yields no operation with a non-null Operation, the single one
    /// when exactly one remains, and throws NotSupportedException for more; a provider result of [A
    /// with null Operation, B] yields B.
    /// </summary>
    private async Task<AIDesignOperationInfo> TryGetDesignOperation(Treatment treatment, CancellationToken cancellationToken)
    {
        AIDesignOperationInfo operationInfo = null;

        _logger.LogInformation("checking for available operations for treatment {ProjectId}", treatment.GetProjectId());
        
        // multiple operations may be returned, but only one is handled because the UI has no support for multiple
        List<AIDesignOperationInfo> operationInfos = 
            (await _designProvider.GetDesignOperations(treatment.AsAITreatment(), cancellationToken).ConfigureAwait(false))
                                  .Where(x => x.Operation != null).ToList(); // filter out null operations (not available)

        if (operationInfos.Count > 0)
        {
            _logger.LogInformation("{AvailableOperationCount} AI features available for treatment", operationInfos.Count);
        
            if (operationInfos.Count == 1)
                operationInfo = operationInfos[0];
            else if (operationInfos.Count > 1) // shouldn't happen
            {
                _logger.LogError("multiple AI design operations for single treatment are not currently supported");
                // Propagates to the check's general catch, which clears content and reports
                // eligibility failure.
                throw new NotSupportedException("multiple AI design operations for single treatment are not currently supported");
            }
        }
        else
        {
            _logger.LogInformation("no AI features available for treatment");
        }

        return operationInfo;
    }

    private AIDesignOperationInfo _currentOperationInfo;
    private Treatment _currentTreatment;

    /// <summary>
    /// Keeps the current content when it already shows the same operation in the wanted kind,
    /// otherwise builds new content; Running while executing gives Track, and a later Removed
    /// message turns it into Watch with a fresh view model.
    /// </summary>
    private void UpdateContent()
    {
        ContentKind targetContentKind = GetTargetContentKind();
        // The operation is only read when the kind is not None, because _currentOperationInfo may
        // be null then.
        ICloudOperation operation = targetContentKind == ContentKind.None ? null : _currentOperationInfo.Operation;

        object content = targetContentKind == ContentKind.None ? null : Content is CloudOperationViewModel cloudOperationViewModel && cloudOperationViewModel.Operation == operation && GetContentKind(cloudOperationViewModel) == targetContentKind
                             ? Content
                             : CreateContent(targetContentKind, _currentTreatment, operation);
              
        SetContent(content);
    }

    /// <summary>
    /// Case order matters: for each status the guarded IsExecuting case must come before the
    /// unguarded one, or the guard would never be reached.
    /// </summary>
    private ContentKind GetTargetContentKind()
    {
        switch (_currentOperationInfo)
        {
            case null:
                return ContentKind.None;
            case { Operation: null }:
                return ContentKind.None;

            case { Operation.Status: CloudOperationStatus.Starting } when !_currentOperationInfo.IsExecuting:
                return ContentKind.Watch;
            case { Operation.Status: CloudOperationStatus.Starting }:
                return ContentKind.Start;
            
            case { Operation.Status: CloudOperationStatus.Running } when !_currentOperationInfo.IsExecuting:
                return ContentKind.Watch;
            case { Operation.Status: CloudOperationStatus.Running }:
                return ContentKind.Track;

            case { Operation.Status: CloudOperationStatus.None } when _currentOperationInfo.IsExecuting:
            case { Operation.Status: CloudOperationStatus.Completed } when _currentOperationInfo.IsExecuting:
            case { Operation.Status: CloudOperationStatus.Failed } when _currentOperationInfo.IsExecuting:
                return ContentKind.Pending;
            case { Operation.Status: CloudOperationStatus.None }:
            case { Operation.Status: CloudOperationStatus.Completed }:
            case { Operation.Status: CloudOperationStatus.Failed }:
                return ContentKind.Start;

            default:
                // Any status value outside the five handled ones ends here.
                throw new Exception("should never get here");
        }
    }

    /// <summary>
    /// Unrecognized content, such as the eligibility placeholder, maps to None, which never equals
    /// a non-None target, forcing new content.
    /// </summary>
    private static ContentKind GetContentKind(object content)
    {
        switch (content)
        {
            case WatchCloudOperationViewModel:
                return ContentKind.Watch;
            case StartCloudOperationViewModel:
                return ContentKind.Start;
            case TrackCloudOperationViewModel:
                return ContentKind.Track;
            case PendingCloudOperationViewModel:
                return ContentKind.Pending;
            default:
                return ContentKind.None;
        }
    }

    /// <summary>
    /// Only called with non-None kinds; None would reach the default and throw.
    /// </summary>
    private object CreateContent(ContentKind kind, Treatment treatment, ICloudOperation operation)
    {
        object content;

        switch (kind)
        {
            case ContentKind.Watch:
                content = CreateWatchCloudOperationViewModel(treatment, operation);
                break;

            case ContentKind.Start:
                content = CreateStartCloudOperationViewModel(treatment, operation);
                break;

            case ContentKind.Track:
                content = CreateTrackCloudOperationViewModel(treatment, operation);
                break;
            
            case ContentKind.Pending:
                content = CreatePendingOperationViewModel(treatment, operation);
                break;

            default:
                throw new Exception("should never get here");
        }

        return content;
    }

    /// <summary>
    /// Acts only for the current operation and treatment; Added and Removed toggle IsExecuting, and
    /// any change value still triggers UpdateContent.
    /// </summary>
    private void OnOperationMonitoringChangeNotification(OperationMonitoringChangeNotification message)
    {
        if (_currentOperationInfo?.Operation != null
            && message.OperationId == _currentOperationInfo.Operation.Id
            && message.TreatmentId == _currentTreatment?.RecordId) 
        {
            switch (message.Change)
            {
                case OperationMonitoringChange.Added:
                    // can this be null at this point? nope! then we wouldn't be here!
                    _currentOperationInfo = _currentOperationInfo with { IsExecuting = true };
                    break;
                case OperationMonitoringChange.Removed:
                    // can this be null at this point? nope! then we wouldn't be here!
                    _currentOperationInfo = _currentOperationInfo with { IsExecuting = false };
                    break;
            }

            UpdateContent();
        }
    }
    
    /// <summary>
    /// Watches only the top level of the project folder for name and write changes; a null
    /// treatment, empty path or missing directory leaves no watcher.
    /// </summary>
    private void UpdateProjectFolderWatcher(Treatment treatment)
    {
        StopProjectFolderWatcher();

        if (treatment == null)
            return;

        string projectAbsolutePath = treatment.GetProjectAbsolutePath();

        if (string.IsNullOrEmpty(projectAbsolutePath) || !Directory.Exists(projectAbsolutePath))
            return;

        FileSystemWatcher watcher = new FileSystemWatcher(projectAbsolutePath)
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite,
            IncludeSubdirectories = false,
            EnableRaisingEvents = true,
        };

        watcher.Created += (_, e) => OnProjectFileChanged(e.FullPath, treatment);
        watcher.Deleted += (_, e) => OnProjectFileChanged(e.FullPath, treatment);
        watcher.Changed += (_, e) => OnProjectFileChanged(e.FullPath, treatment);
        // Both old and new names are checked, so renaming a file to or from a mesh extension
        // counts as a change.
        watcher.Renamed += (_, e) =>
        {
            OnProjectFileChanged(e.OldFullPath, treatment);
            OnProjectFileChanged(e.FullPath, treatment);
        };
        watcher.Error += (_, e) =>
        {
            _logger.LogError(e.GetException(), "project folder watcher error for {ProjectId}", treatment.GetProjectId());

            // stay on same treatment rather than stopping everything
            Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (_watchedTreatment == treatment)
                    UpdateProjectFolderWatcher(treatment);
            }));
        };

        _projectFolderWatcher = watcher;
        _watchedTreatment = treatment;
    }

    /// <summary>
    /// Clearing _watchedTreatment makes callbacks already queued for the old watcher return without
    /// effect.
    /// </summary>
    private void StopProjectFolderWatcher()
    {
        if (_projectFolderWatcher == null)
            return;
        
        _projectFolderWatcher.EnableRaisingEvents = false;
        _projectFolderWatcher.Dispose();
        _projectFolderWatcher = null;
        _watchedTreatment = null;
    }

    /// <summary>
    /// Cancels the check under the same lock DesignIfEligible uses; the running task then fails its
    /// ownership test and sets no content.
    /// </summary>
    public void Dispose()
    {
        lock (_checkingLocker)
        {
            if (_currentOperationInfo?.Operation != null)
                _currentOperationInfo.Operation.StatusChanged -= OnCurrentOperationStatusChanged;

            _checkingCancellation?.Cancel();
            _checkingCancellation?.Dispose();
            _checkingCancellation = null;
        }
        
        _messenger.Unregister(this);

        _operationWatcher?.Dispose();
        _operationWatcher = null;

        StopProjectFolderWatcher();
        _projectDirectoryChangeDebouncer.Dispose();
    }

    /// <summary>
    /// The extension comparison ignores case; matching events are moved to the UI dispatcher and
    /// re-checked against _watchedTreatment, since the watcher may have been replaced meanwhile.
    /// </summary>
    private void OnProjectFileChanged(string fullPath, Treatment treatment)
    {
        if (!_meshExtensions.Value.Contains(Path.GetExtension(fullPath), StringComparer.OrdinalIgnoreCase))
            return;

        Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
        {
            if (_watchedTreatment != treatment)
                return;

            try
            {
                // always schedule a debounced re-check (prevents cases when mesh file
                // already exists but project was not yet saved (and thus still looks unchanged))
                _pendingDesignEligibilityTreatment = treatment;
                _projectDirectoryChangeDebouncer.Fire();
            }
            catch (ObjectDisposedException)
            {
            }
        }));
    }

    /// <summary>
    /// Runs DesignIfEligible on the UI dispatcher for the last recorded treatment, so a burst of
    /// file events ends in one re-check.
    /// </summary>
    private void OnProjectDirectoryChangeDebounced()
    {
        DispatcherHelper.TryBeginInvokeOnUiDispatcher(() => DesignIfEligible(_pendingDesignEligibilityTreatment), System.Windows.Threading.DispatcherPriority.Normal);
    }
    
    /// <summary>
    /// Built once on first use and shared by all instances.
    /// </summary>
    private static readonly Lazy<IReadOnlyCollection<string>> _meshExtensions = new(() =>
    {
        var extensions = new List<string>();
        extensions.AddRange(ExtensionManager.GetExtensionsForScanMeshes());
        return extensions.AsReadOnly();
    });

    private readonly IAIDesignProvider _designProvider;
    private readonly ICloudOperationMonitor _operationMonitor;
    private readonly ICloudOperationSubmitter _operationSubmitter;
    private readonly StaleJobStatusRecovery _staleJobStatusRecovery;
    private readonly IMessenger _messenger;
    private readonly ILogger _logger;
    private readonly ITreatmentUnsavedChangesProvider _treatmentUnsavedChangesProvider;
    private Task _checkingTask;
    /// <summary>
    /// Ownership token of the running check; null when no check owns the state.
    /// </summary>
    private CancellationTokenSource _checkingCancellation;
    private readonly object _checkingLocker = new object();
    private CloudOperationWatcher _operationWatcher;
    private FileSystemWatcher _projectFolderWatcher;
    /// <summary>
    /// Volatile so that reads of these treatments on other threads see the latest assignment.
    /// </summary>
    private volatile Treatment _watchedTreatment;
    private volatile Treatment _pendingDesignEligibilityTreatment;
    private readonly Debouncer _projectDirectoryChangeDebouncer;

    /// <summary>
    /// None means no panel; the others match the four cloud operation view models.
    /// </summary>
    private enum ContentKind
    {
        None,
        Watch,
        Start,
        Track,
        Pending
    }
}
