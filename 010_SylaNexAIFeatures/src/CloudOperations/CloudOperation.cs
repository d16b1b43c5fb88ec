/*
 * Runs one cloud job for a treatment and keeps its lifecycle in a CloudOperationState record that
 * is saved through ICloudOperationStateDao. Start claims the record by moving it to Starting,
 * retrying lost races. It then has the subclass create the job through StartCore, writes the job
 * to a JSON file and moves the record to Running. Track follows a Running job through TrackCore
 * until the job ends, then verifies it, marks it Completed and can download results. Every status
 * change goes through UpdateOperationStateAsync, which checks the allowed source statuses, changes
 * the record under _stateLocker, writes it, reloads it on conflict and raises the change events.
 * _executionLocker lets only one of Start, Track or ReloadStateAsync run at a time on an instance.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using DentalConfig;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.DAO;
using SylaNex.DataAccess.Model.Treatment;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// TJob is the subclass's job description; its Id becomes the stored JobId, and the whole object is
/// serialized to the job file.
/// </summary>
abstract class CloudOperation<TJob> : ICloudOperation where TJob : IJobId
{
    private readonly Uri _backendAddress;
    private readonly CloudOperationState _operationState;
    private readonly ICloudOperationStateDao _operationStateDao;
    private readonly ILogger _logger;
    /// <summary>
    /// Guards in-memory reads and writes of _operationState; it is held only in short synchronous
    /// sections and never across an await.
    /// </summary>
    private readonly object _stateLocker = new();
    /// <summary>
    /// Async mutex with one slot, so Start, Track and ReloadStateAsync never overlap on the same
    /// instance.
    /// </summary>
    private readonly SemaphoreSlim _executionLocker = new (1, 1);
    /// <summary>
    /// When true, Track downloads results after it has itself moved the record from Running to
    /// Completed.
    /// </summary>
    private readonly bool _downloadOperationResults;

    /// <summary>
    /// Initialized with an empty delegate so the events can be raised without a null check.
    /// </summary>
    public event EventHandler<EventArgs> StatusChanged = delegate { };
    public event EventHandler<EventArgs> ExpectedFinishTimeChanged = delegate { };
    public event EventHandler<ProgressEventArgs> Progress = delegate { };
    public abstract string Id { get; }
    /// <summary>
    /// Returns the created job and an optional disposable; on success Start hands the disposable to
    /// its caller, and on any failure Start disposes it.
    /// </summary>
    protected abstract Task<(JobInfo, IDisposable?)> StartCore(SylaNex.DataAccess.Model.Treatment.Treatment treatment, CancellationToken cancellationToken, IProgress<CloudOperationProgress>? progress, RateLimiter calculationLimiter);
    /// <summary>
    /// Yields a JobInfo for each reported job change; Track treats the end of the enumeration as
    /// the job having finished successfully.
    /// </summary>
    protected abstract IAsyncEnumerable<JobInfo> TrackCore(string jobId, IAITreatment treatment, CancellationToken cancellationToken);
    /// <summary>
    /// Called whenever a job is passed to UpdateOperationStateAsync, and its result replaces
    /// ExtraData, which GetDesignPreviews needs to be non-empty.
    /// </summary>
    protected abstract string? ExtractExtraData(TJob job);
    protected abstract Task DownloadOperationResults(IAITreatment treatment, TJob job, CancellationToken cancellationToken);

    public CloudOperation(Uri backendAddress, CloudOperationState operationState, ICloudOperationStateDao operationStateDao, ILogger logger, bool downloadOperationsResults)
    {
        // Id is read through a virtual call before the derived constructor body runs, so a
        // subclass must return it without relying on fields set in its own constructor.
        if (operationState.OperationId != Id)
            throw new ArgumentException($"the state's operationid doesn't match operation id", nameof(operationState));
        // An unavailable operation is still accepted while its record is Starting or Running, so a
        // job already in flight can be followed.
        if (!operationState.IsOperationAvailable && operationState.JobStatus is not (int)CloudOperationStatus.Running and not (int)CloudOperationStatus.Starting)
            throw new ArgumentException($"{operationState.OperationId} operation is not available", nameof(operationState));
        _backendAddress = backendAddress;
        _operationState = operationState;
        _operationStateDao = operationStateDao;
        _logger = logger;
        _downloadOperationResults = downloadOperationsResults;
    }

    /// <summary>
    /// Non-null only while the record is Running, as computed by GetExpectedFinishTime.
    /// </summary>
    public DateTime? ExpectedFinishTime { get { lock (_stateLocker) return GetExpectedFinishTime(_operationState); } }
    public string? AvailabilityHash { get { lock (_stateLocker) return _operationState.AvailabilityCheckHash; } }
    public double? EstimatedCost { get { lock (_stateLocker) return _operationState.EstimatedCost; } }
    public string? JobId { get { lock (_stateLocker) return _operationState.JobId; } }
    public string? UseCaseId { get { lock (_stateLocker) return _operationState.UseCaseId; } }
    public CloudOperationStatus Status { get { lock (_stateLocker) return (CloudOperationStatus)_operationState.JobStatus; } }
    public CloudOperationFaultCode FaultCode { get { lock (_stateLocker) return (CloudOperationFaultCode)_operationState.JobFaultCode; } }
    public string? FaultDescription { get { lock (_stateLocker) return _operationState.JobFaultDescription; } }
    /// <summary>
    /// Running-to-Running updates do not touch JobStatusTime unless a refresh is requested, so this
    /// stays the time the job entered Running.
    /// </summary>
    public DateTime? StartTime { get { lock (_stateLocker) return _operationState.JobStatus != (int)CloudOperationStatus.Running ? null : _operationState.JobStatusTime; } }
    public DateTime? StatusTime { get { lock (_stateLocker) return _operationState.JobStatusTime; } }
    public string? SubmittedByUser { get { lock (_stateLocker) return _operationState.SubmittedByUser; } }
    public DateTime? SubmissionTime { get { lock (_stateLocker) return _operationState.SubmissionTime; } }

    /// <summary>
    /// The caller owns the returned disposable. The second token applies only to the failure-status
    /// writes, so a failure can still be recorded after the main token is cancelled.
    /// </summary>
    public async Task<IDisposable> Start(SylaNex.DataAccess.Model.Treatment.Treatment treatment, RateLimiter calculationLimiter, CancellationToken cancellationToken = default, CancellationToken cancellationTokenEvenForStatusUpdatesInFailureCases = default)
    {
        ArgumentNullException.ThrowIfNull(treatment, nameof(treatment));

        await _executionLocker.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Both tokens are checked again after the mutex is acquired, because the wait may have
            // been long.
            cancellationToken.ThrowIfCancellationRequested();
            cancellationTokenEvenForStatusUpdatesInFailureCases.ThrowIfCancellationRequested();
            // Each start gets a fresh use-case id, which is stored with the Starting transition
            // and tags the logging scope.
            var useCaseId = RequestMetadata.NewUseCaseId(Id);
            using var scope = _logger.BeginScope(treatment, Id, useCaseId);

            // Runs outside the inner try, so a lost start race throws without the catches below
            // writing a Failed status over the winner's record.
            await TransitionToStartingWithRetryAsync(useCaseId, cancellationToken).ConfigureAwait(false);

            IDisposable? operationDisposable = null;
            try
            {
                // Progress<T> captures the current SynchronizationContext, so the Progress event
                // raised from StartCore reports may run on that context.
                var progress = new Progress<CloudOperationProgress>(OnOperationProgress);
                var (jobInfo, disposable) = await StartCore(treatment, cancellationToken, progress, calculationLimiter).ConfigureAwait(false);
                var (job, estimatedDuration) = jobInfo;
                operationDisposable = disposable;

                // The job file is written before the Running transition, so a created job is on
                // disk even if that state write is lost.
                SaveOperationJob(treatment.AsAITreatment(), job);

                // The only allowed source is Starting. A lost race returns false and becomes a
                // StartRaceLost exception, which the CloudOperationException catch then handles;
                // its Failed write finds the reloaded status no longer Starting and only logs a
                // warning.
                if (!await UpdateOperationStateAsync(CloudOperationStatus.Running, [CloudOperationStatus.Starting], job, expectedDuration: estimatedDuration, relaxRaceCondition: true, cancellationToken: cancellationToken).ConfigureAwait(false))
                {
                    Logger.LogError("operation state race lost transitioning to Running after job {JobId} was created - job is orphaned",
                        job.Id);
                    throw new CloudOperationException(Id, $"operation state race lost transitioning to Running after job {job.Id} was created") { FaultCode = CloudOperationFaultCode.StartRaceLost, UseCaseId = useCaseId };
                }

                // If cancellation arrives here, the record is already Running. The cancel catch's
                // write from Starting then returns false, and the disposable is disposed.
                cancellationTokenEvenForStatusUpdatesInFailureCases.ThrowIfCancellationRequested();

                // Nulling the local hands ownership to the caller, so the finally below does not
                // dispose it.
                var result = operationDisposable;
                operationDisposable = null;
                return result;
            }
            catch (AuthenticationException ex)
            {
                Logger.LogError(ex, $"operation authentication error processing treatment");
                // An authentication fault code of 0 or Unspecified is reported as
                // AuthenticationFail; any other code is kept.
                var reportedFaultCode = ex.FaultCode is 0 or CloudOperationFaultCode.Unspecified ? CloudOperationFaultCode.AuthenticationFail : ex.FaultCode;
                if (!await UpdateOperationStateAsync(CloudOperationStatus.Failed, [CloudOperationStatus.Starting], faultCode: reportedFaultCode, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false))
                    Logger.LogWarning("operation state race lost while recording Failed status after authentication error");
                throw;
            }
            catch (CloudOperationException ex)
            {
                Logger.LogError(ex, $"operation error processing treatment");
                if (!await UpdateOperationStateAsync(CloudOperationStatus.Failed, [CloudOperationStatus.Starting], faultCode: ex.FaultCode, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false))
                    Logger.LogWarning("operation state race lost while recording Failed status after operation error");
                throw;
            }
            catch (OperationCanceledException ex)
            {
                Logger.LogWarning(ex, "operation has been cancelled");
                // Cancellation records None rather than Failed, and None is a valid source for a
                // later Starting transition.
                if (!await UpdateOperationStateAsync(CloudOperationStatus.None, [CloudOperationStatus.Starting], faultCode: CloudOperationFaultCode.Cancelled, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false))
                    Logger.LogWarning("operation state race lost while recording cancellation");
                throw;
            }
            catch (Exception ex)
            {
                // The catch order matters: the specific exceptions are rethrown as they are, while
                // anything else is recorded as ToBeClassified and wrapped.
                Logger.LogError(ex, $"operation error processing treatment");
                if (!await UpdateOperationStateAsync(CloudOperationStatus.Failed, [CloudOperationStatus.Starting], faultCode: CloudOperationFaultCode.ToBeClassified, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false))
                    Logger.LogWarning("operation state race lost while recording Failed status after unexpected error");
                throw new CloudOperationException(Id, "error processing treatment", ex) { UseCaseId = UseCaseId };
            }
            finally
            {
                // Disposes only when ownership was not handed to the caller, which means on every
                // exception path.
                operationDisposable?.Dispose();
            }
        }
        finally
        {
            _executionLocker.Release();
        }
    }

    private async Task TransitionToStartingWithRetryAsync(string useCaseId, CancellationToken cancellationToken)
    {
        // At least one attempt is made, even if the setting is zero or negative.
        var maxAttempts = Math.Max(1, Config.ApplicationSettings.AIDesignStartOperationMaxRaceRetryAttempts);
        // Starting can be entered only from a status with no job in progress.
        var startingValidFrom = new[] { CloudOperationStatus.None, CloudOperationStatus.Completed, CloudOperationStatus.Failed };

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            if (await UpdateOperationStateAsync(CloudOperationStatus.Starting, startingValidFrom, useCaseId: useCaseId, relaxRaceCondition: true, cancellationToken: cancellationToken).ConfigureAwait(false))
                return;

            // After a conflict the record has been reloaded, so Status shows the stored winner. A
            // winner left in None, Completed or Failed is worth another try, while Starting or
            // Running ends the loop. For example, with 3 attempts, a first conflict that shows
            // Failed retries, but one that shows Running breaks at attempt 1.
            var transientFailure = startingValidFrom.Contains(Status);
            if (!transientFailure || attempt == maxAttempts)
                break;

            Logger.LogWarning("CloudOperation start race lost transiently (status now {Status}) - retrying start transition ({Attempt}/{MaxAttempts})", Status, attempt + 1, maxAttempts);
        }

        // Raised explicitly because a failed update returns before raising events, even when the
        // reload changed the status.
        StatusChanged(this, EventArgs.Empty);
        Logger.LogError("CloudOperation start race lost - the project was already submitted by: {SubmittedByUser}", SubmittedByUser);
        throw new CloudOperationException(Id, "CloudOperation start race lost - the project was already submitted by: " + SubmittedByUser) { FaultCode = CloudOperationFaultCode.StartRaceLost, UseCaseId = useCaseId };
    }

    // returns true if heartbeat was updated; false if status is no longer Starting (another actor finalized)
    protected async Task<bool> RefreshStartingHeartbeatAsync(CancellationToken cancellationToken) =>
        await UpdateOperationStateAsync(
            CloudOperationStatus.Starting,
            [CloudOperationStatus.Starting],
            refreshStatusTime: true,
            relaxRaceCondition: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// The Running precondition is checked before waiting on the mutex, so a wrong-state call fails
    /// immediately.
    /// </summary>
    public async Task Track(IAITreatment treatment, IJobCancellationContext cancellationContext, CancellationToken cancellationToken = default, CancellationToken cancellationTokenEvenForStatusUpdatesInFailureCases = default)
    {
        CloudOperationStatus status;
        lock (_stateLocker)
        {
            status = (CloudOperationStatus)_operationState.JobStatus;
            if (status is not CloudOperationStatus.Running)
                throw new InvalidOperationException($"{status} status is invalid. {Id} tracking failed. ");
        }

        await _executionLocker.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            cancellationTokenEvenForStatusUpdatesInFailureCases.ThrowIfCancellationRequested();

            // A Running-to-Running write claims tracking: SubmittedByUser becomes the current
            // user, and a conflict means another instance changed the record. StatusChanged is
            // raised here because the helper raises it only when the status value differs.
            if (await UpdateOperationStateAsync(CloudOperationStatus.Running, [CloudOperationStatus.Running], relaxRaceCondition: true, cancellationToken: cancellationToken).ConfigureAwait(false))
                StatusChanged(this, EventArgs.Empty);
            else
            {
                Logger.LogWarning("CloudOperation track race lost - the project is being tracked by {AnotherInstance}", SubmittedByUser);
                // Losing the tracking race returns without an exception and leaves the record to
                // the other instance.
                return;
            }

            // Disposed by hand in the finally below because BeginScope may return null.
            var scope = _logger.BeginScope(treatment, Id, UseCaseId);
            try
            {
                // keep tracking operation via gRPC operation until it changes to terminal state, iterate on all changes reported
                TJob job = default;
                try
                {
                    await foreach (var (job2, estimatedDuration) in TrackCore(_operationState.JobId, treatment, cancellationToken).ConfigureAwait(false))
                    {
                        // The last yielded job is kept for the final status write and the job
                        // file.
                        job = job2;

                        // An ETA write is attempted only when a duration is reported, and its
                        // failures are logged but never stop tracking.
                        if (estimatedDuration is not null)
                        {
                            try
                            {
                                // on each reported change receive and save estimated duration (ETA can change dynamically)
                                if (!await UpdateOperationStateAsync(CloudOperationStatus.Running, [CloudOperationStatus.Running], expectedDuration: estimatedDuration, relaxRaceCondition: true, cancellationToken: cancellationToken).ConfigureAwait(false))
                                    Logger.LogWarning("updating job {JobId} ETA in database failed", job.Id);
                            }
                            catch (Exception ex)
                            {
                                Logger.LogWarning(ex, "error updating job {JobId} ETA in database", job.Id);
                            }
                        }

                        // signal progress on each job status received
                        OnOperationProgress(new(Id, 0, 0, ""));
                    }

                    // ok, operation completed - verify if everything is fine with results, download results if needed etc
                    await VerifyOperationsResults(treatment, job, cancellationToken).ConfigureAwait(false);

                    try
                    {
                        // Completed can be entered only from Running, and results are downloaded
                        // only when this instance made that transition.
                        var verifyTransitioned = await UpdateOperationStateAsync(CloudOperationStatus.Completed, [CloudOperationStatus.Running], job: job, relaxRaceCondition: true, cancellationToken: cancellationToken).ConfigureAwait(false);
                        if (verifyTransitioned && _downloadOperationResults)
                            await DownloadOperationResults(treatment, job, cancellationToken).ConfigureAwait(false);
                    }
                    catch (DataAccessException ex)
                    {
                        Logger.LogWarning(ex, "error saving completed job {JobId} status into database", job.Id);
                    }
                }
                catch (CloudOperationException ex)
                {
                    Logger.LogError(ex, $"operation error processing treatment");
                    var faultCode = ex.FaultCode;
                    // A Cancelled fault records None, and any other fault records Failed. The last
                    // job is passed so JobId and ExtraData are stored with the fault.
                    await UpdateOperationStateAsync(faultCode == CloudOperationFaultCode.Cancelled ? CloudOperationStatus.None : CloudOperationStatus.Failed, [CloudOperationStatus.Running], job: job, faultCode: faultCode, faultDescription: ex.FaultDescription, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false);
                    throw;

                }
                catch (OperationCanceledException ex)
                {
                    Logger.LogWarning(ex, "operation has been cancelled");
                    // The operation is enlisted in the cancellation context before the None status
                    // is written.
                    cancellationContext.Enlist(this);
                    await UpdateOperationStateAsync(CloudOperationStatus.None, [CloudOperationStatus.Running], job: job, faultCode: CloudOperationFaultCode.Cancelled, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false);
                    // Unlike Start, Track turns cancellation into a CloudOperationException
                    // carrying the Cancelled fault code.
                    throw new CloudOperationException(Id, "operation has been cancelled", ex) { UseCaseId = UseCaseId, FaultCode = CloudOperationFaultCode.Cancelled };
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, $"operation error processing treatment");
                    await UpdateOperationStateAsync(CloudOperationStatus.Failed, [CloudOperationStatus.Running], job: job, faultCode: CloudOperationFaultCode.ToBeClassified, cancellationToken: cancellationTokenEvenForStatusUpdatesInFailureCases, relaxRaceCondition: true).ConfigureAwait(false);
                    throw new CloudOperationException(Id, "error processing treatment", ex) { UseCaseId = UseCaseId };
                }
                finally
                {
                    // save every operation details on any return path if operation signaled it
                    if (job is not null)
                        SaveOperationJob(treatment, job);
                }
            }
            finally
            {
                scope?.Dispose();
            }
        }
        finally
        {
            _executionLocker.Release();
        }
    }

    public async Task<AIDesignPreviewResult> GetDesignPreviews(CancellationToken cancellationToken)
    {
        using var scope = _logger.BeginScope((SylaNex.DataAccess.Model.Treatment.Treatment?)null, Id, UseCaseId);
        // Previews need a Completed record and non-empty ExtraData; a missing ExtraData returns
        // Unavailable instead of throwing.
        if (Status != CloudOperationStatus.Completed)
        {
            Logger.LogWarning("attempt to get DesignPreviews in not completed state");
            throw new InvalidOperationException("CloudOperation should be completed to get DesignPreviews");
        }

        if (string.IsNullOrEmpty(_operationState.ExtraData))
        {
            Logger.LogWarning("attempt to get DesignPreviews while ExtraData is missing");
            return AIDesignPreviewResult.Unavailable;
        }

        try
        {
            Logger.LogInformation("checking for DesignPreviews");
            // A fresh authentication context is built per call from the backend address and the
            // stored use-case id.
            var authentication = AuthenticationContext.WebPortalJwtRelay(_backendAddress, new RequestMetadata(UseCaseId), null);
            return await GetDesignPreviewsCore(_operationState.ExtraData!, authentication, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "error checking for DesignPreviews");
            throw new CloudOperationException(Id, "error checking for DesignPreviews", ex) { UseCaseId = UseCaseId };
        }
    }

    public async Task ReloadStateAsync(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The non-blocking Wait(0) returns without reloading or raising events while Start or
        // Track holds the mutex.
        if (!_executionLocker.Wait(0))
            // track or start running, we can finish calling this method early
            return;

        bool statusChanged;
        bool expectedFinishTimeChanged;
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            int originalStatus;
            DateTime? originalExpectedFinishTime;
            lock (_stateLocker)
            {
                originalStatus = _operationState.JobStatus;
                originalExpectedFinishTime = GetExpectedFinishTime(_operationState);
            }

            // Replaces the in-memory record with the stored one; the snapshot above is what the
            // change detection compares against.
            await _operationStateDao.ReloadAsync(_operationState, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            lock (_stateLocker)
            {
                statusChanged = _operationState.JobStatus != originalStatus;
                var expectedFinishTime = GetExpectedFinishTime(_operationState);

                // Compares nullable times: a change is reported if both exist and differ, or if
                // only one exists. For example, Running with finish 10:05 reloaded as Completed
                // gives null, which counts as a change.
                expectedFinishTimeChanged = expectedFinishTime.HasValue && originalExpectedFinishTime.HasValue
                    ? expectedFinishTime.Value != originalExpectedFinishTime.Value
                    : expectedFinishTime.HasValue != originalExpectedFinishTime.HasValue;
            }
        }
        finally
        {
            _executionLocker.Release();
        }

        // Events fire only after the mutex is released and no lock is held.
        if (statusChanged)
            StatusChanged(this, EventArgs.Empty);
        if (expectedFinishTimeChanged)
            ExpectedFinishTimeChanged(this, EventArgs.Empty);
    }


    /// <summary>
    /// Deconstructed in Start and Track into the job and an optional estimated duration.
    /// </summary>
    protected record JobInfo(TJob Job, TimeSpan? EstimatedDuration);

    protected ILogger Logger => _logger;
    protected Uri BackendAddress => _backendAddress;

    /// <summary>
    /// By default every finished job is accepted.
    /// </summary>
    protected virtual Task VerifyOperationsResults(IAITreatment treatment, TJob job, CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Subclasses without preview support report Unavailable.
    /// </summary>
    protected virtual Task<AIDesignPreviewResult> GetDesignPreviewsCore(string extraData, AuthenticationContext authentication, CancellationToken cancellationToken) => Task.FromResult<AIDesignPreviewResult>(AIDesignPreviewResult.Unavailable);

    /// <summary>
    /// Overwrites the treatment's job file for this operation id with exclusive access, retried by
    /// the helper. If every attempt fails, the first error is wrapped in a CloudOperationException.
    /// </summary>
    protected virtual void SaveOperationJob(IAITreatment treatment, TJob job)
    {
        var result = DentalConfig.Utils.DelegateHelper.ExecuteActionUntilCompleteOrTriesExceeded(() =>
        {
            using var stream = File.Open(treatment.GetCloudOperationJobPath(Id), FileMode.Create, FileAccess.Write, FileShare.None);
            JsonSerializer.Serialize(stream, job);
        }, "SaveOperationJob", 5, 200);

        if (!result.Success)
            throw new CloudOperationException(Id, "failure persisting cloud operation job", result.Errors.FirstOrDefault()) { UseCaseId = UseCaseId };
    }

    private void OnOperationProgress(CloudOperationProgress progress) => Progress(this, new ProgressEventArgs(progress));

    /// <summary>
    /// Returns true when the write succeeded. With relaxRaceCondition, an invalid source status or
    /// a store conflict returns false; without it, both throw InvalidOperationException.
    /// </summary>
    private async Task<bool> UpdateOperationStateAsync(CloudOperationStatus newStatus, IReadOnlyCollection<CloudOperationStatus> validFrom, TJob? job = default, string? useCaseId = null, CloudOperationFaultCode faultCode = CloudOperationFaultCode.None, string? faultDescription = null, TimeSpan? expectedDuration = default, bool relaxRaceCondition = false, bool refreshStatusTime = false, CancellationToken cancellationToken = default)
    {
        CloudOperationStatus originalStatus;
        DateTime? originalExpectedFinishTime;
        bool updateStatusTime, heartbeatTime;
        bool statusChanged, expectedFinishTimeChanged;
        DateTime expectedFinishTime;

        lock (_stateLocker)
        {
            originalStatus = (CloudOperationStatus)_operationState.JobStatus;
            originalExpectedFinishTime = GetExpectedFinishTime(_operationState);
            // The source status is checked in memory before anything is changed or written.
            if (!validFrom.Contains(originalStatus))
            {
                _logger.LogWarning("{OperationId}: invalid transition from {SourceStatus} to {TargetStatus} detected", Id, originalStatus, newStatus);
                if (relaxRaceCondition)
                    return false;
                throw new InvalidOperationException($"{Id}: invalid transition from {originalStatus} to {newStatus}");
            }

            _operationState.JobStatus = (int)newStatus;
            // JobStatusTime moves only on a real status change or a heartbeat refresh, which keeps
            // Running's start time stable across ETA updates.
            if (originalStatus != newStatus || refreshStatusTime)
                _operationState.JobStatusTime = DateTime.UtcNow;
            // The fault fields are always overwritten, so any call without a fault code resets it
            // to None and clears the description.
            _operationState.JobFaultCode = (int)faultCode;
            _operationState.JobFaultDescription = faultCode == CloudOperationFaultCode.None ? "" : faultDescription ?? "";
            if (!string.IsNullOrEmpty(useCaseId))
                _operationState.UseCaseId = useCaseId;

            if (job != null)
            {
                _operationState.JobId = job.Id;
                _operationState.ExtraData = ExtractExtraData(job);
            }

            // Entering Starting sets SubmittedByUser and SubmissionTime, but a Starting heartbeat
            // or a Running-to-Running claim sets only the user. For example, None to Starting sets
            // both, while Starting to Starting sets the user alone.
            updateStatusTime = newStatus == CloudOperationStatus.Running && originalStatus == CloudOperationStatus.Running;
            heartbeatTime = newStatus == CloudOperationStatus.Starting && originalStatus == CloudOperationStatus.Starting;
            if (newStatus == CloudOperationStatus.Starting || updateStatusTime)
            {
                _operationState.SubmittedByUser = AIDesignFacade.CurrentUser;

                if (!updateStatusTime && !heartbeatTime)
                    _operationState.SubmissionTime = DateTime.UtcNow;
            }

            if (expectedDuration is not null)
            {
                var now = DateTime.UtcNow;
                expectedFinishTime = now.Add(expectedDuration.Value);
                // Stored relative to JobStatusTime rather than now, so JobStatusTime plus the
                // duration reproduces now plus expectedDuration. For example, a status time of
                // 10:00, now 10:20 and 15 minutes expected give 10:35, stored as 35 minutes.
                _operationState.ExpectedDurationInMilliseconds = (long)(expectedFinishTime - _operationState.JobStatusTime!.Value).TotalMilliseconds;
            }
        }

        // The status read before the change goes to UpdateAsync, and a false result is treated as
        // a conflict.
        var success = await _operationStateDao.UpdateAsync(_operationState, (int)originalStatus, cancellationToken).ConfigureAwait(false);
        // On a conflict the in-memory state is replaced with the stored state of the winner.
        if (!success)
            await _operationStateDao.ReloadAsync(_operationState, cancellationToken).ConfigureAwait(false);

        lock (_stateLocker)
        {
            if (!success)
            {
                _logger.LogWarning("conflict updating {OperationId} operation state", Id);
                if (relaxRaceCondition)
                    return false;
                throw new InvalidOperationException($"conflict updating {Id} operation state");
            }

            // Events are compared here but raised after the lock is released.
            statusChanged = originalStatus != newStatus;

            var currentExpectedFinishTime = GetExpectedFinishTime(_operationState);
            expectedFinishTimeChanged = currentExpectedFinishTime.HasValue && originalExpectedFinishTime.HasValue
                ? currentExpectedFinishTime.Value != originalExpectedFinishTime.Value
                : currentExpectedFinishTime.HasValue != originalExpectedFinishTime.HasValue;
        }

        if (statusChanged)
            StatusChanged(this, EventArgs.Empty);
        if (expectedFinishTimeChanged)
            ExpectedFinishTimeChanged(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Null unless the record is Running and has a status time; Running plus 10:00 plus 300000 ms
    /// gives 10:05.
    /// </summary>
    private static DateTime? GetExpectedFinishTime(CloudOperationState state) =>
        state.JobStatus == (int)CloudOperationStatus.Running && state.JobStatusTime.HasValue
            ? state.JobStatusTime.Value.AddMilliseconds(state.ExpectedDurationInMilliseconds)
            : null;
}
