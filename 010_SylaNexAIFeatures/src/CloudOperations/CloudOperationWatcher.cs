/*
 * Polls one cloud operation of one treatment and hands it to a shared monitor once it is active
 * and its state is confirmed. StartAsync runs a loop that calls OnTickAsync. OnTickAsync reloads
 * the operation state under an optional shared limiter, recovers stale Starting jobs and may add
 * the full treatment to the monitor. The TimeSpan it returns sets the PeriodicTimer period for the
 * next wait, and an infinite value ends the loop. CancelAndStopSoon and Dispose stop a run from
 * outside, and StartAsync's finally block resets state so it can run again.
 */
using DentalConfig.Utils;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using Microsoft.Extensions.Logging;
using NHibernate;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.CloudOperations;

internal class CloudOperationWatcher : ICloudOperationWatcher, IDisposable
{
    private readonly IAITreatment _treatment;
    private readonly ICloudOperation _operation;
    private readonly ICloudOperationMonitor _monitor;
    private readonly CloudOperationWatcherOptions _options;
    /// <summary>
    /// Fallback used by TryAddToMonitorAsync when the treatment cannot supply its full Treatment
    /// itself; the first constructor fixes it to return the Treatment it was given.
    /// </summary>
    private readonly Func<IAITreatment, CancellationToken, Task<Treatment>> _fullTreatmentProvider;
    private readonly StaleJobStatusRecovery _staleJobStatusRecovery;
    private readonly ILogger _logger;
    /// <summary>
    /// Created per run in StartAsync and linked to the shared stop token, cancelled by
    /// CancelAndStopSoon, and disposed and nulled in StartAsync's finally block.
    /// </summary>
    private CancellationTokenSource _cts;
    private readonly CancellationToken _cancelAndStopEverythingToken;
    /// <summary>
    /// True only while _monitor.Add is awaited, so a tick that overlaps the add returns the running
    /// interval instead of reloading or adding again.
    /// </summary>
    private volatile bool _addPending;
    /// <summary>
    /// Stays true while the monitor holds the operation, letting ticks short-circuit; OnTickAsync
    /// clears it once the monitor no longer reports the operation.
    /// </summary>
    private volatile bool _addSucceeded;
    /// <summary>
    /// Created lazily after the first tick and kept in a field so CancelAndStopSoon can dispose it
    /// and end a pending wait.
    /// </summary>
    private PeriodicTimer _timer;
    private readonly GenericLimiter _cloudOperationWatcherTaskLimiter;

    public bool IsRunning { get; private set; }
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// Wraps an already loaded Treatment; its provider just returns that same instance.
    /// </summary>
    public CloudOperationWatcher(
        Treatment treatment,
        ICloudOperation operation,
        ICloudOperationMonitor monitor,
        StaleJobStatusRecovery staleJobStatusRecovery,
        ILogger logger,
        CloudOperationWatcherOptions options,
        GenericLimiter cloudOperationWatcherTaskLimiter,
        CancellationToken cancelAndStopEverythingToken)
        : this(
              treatment.AsAITreatment(),
              operation,
              monitor,
              (_, _) => Task.FromResult(treatment),
              staleJobStatusRecovery,
              logger,
              options,
              cloudOperationWatcherTaskLimiter,
              cancelAndStopEverythingToken)
    { }

    public CloudOperationWatcher(
        IAITreatment treatment,
        ICloudOperation operation,
        ICloudOperationMonitor monitor,
        Func<IAITreatment, CancellationToken, Task<Treatment>> fullTreatmentProvider,
        StaleJobStatusRecovery staleJobStatusRecovery,
        ILogger logger,
        CloudOperationWatcherOptions options,
        GenericLimiter cloudOperationWatcherTaskLimiter,
        CancellationToken cancelAndStopEverythingToken)
    {
        _treatment = treatment;
        _operation = operation;
        _monitor = monitor;
        _options = options;
        _cloudOperationWatcherTaskLimiter = cloudOperationWatcherTaskLimiter;
        _cancelAndStopEverythingToken = cancelAndStopEverythingToken;
        _fullTreatmentProvider = fullTreatmentProvider;
        _staleJobStatusRecovery = staleJobStatusRecovery;
        _logger = logger;
    }

    public async Task StartAsync()
    {
        if (IsDisposed) { throw new ObjectDisposedException(nameof(CloudOperationWatcher)); }
        // A second concurrent run is rejected; a non-null _timer also means an earlier loop has
        // not yet cleared it.
        if (IsRunning || _timer != null) { throw new InvalidOperationException(nameof(IsRunning)); }

        // Recreate the CTS for this run if there is none or the previous one was cancelled.
        if (_cts == null || _cts.IsCancellationRequested)
        {
            _cts = CancellationTokenSource.CreateLinkedTokenSource(_cancelAndStopEverythingToken);
        }
        CancellationToken runToken = _cts.Token;
        // This run disposes only its local copy; the later ReferenceEquals check tells whether
        // CancelAndStopSoon already nulled the field.
        PeriodicTimer timer = _timer;
        try
        {
            IsRunning = true;

            while (!IsDisposed)
            {
                runToken.ThrowIfCancellationRequested();

                // The first tick runs at once, before any timer exists.
                TimeSpan interval = await OnTickAsync(runToken).ConfigureAwait(false);
                // An infinite interval is OnTickAsync's signal to stop watching, for example when
                // the state is missing from the database.
                if (interval == Timeout.InfiniteTimeSpan || IsDisposed)
                {
                    break;
                }

                if (timer == null)
                {
                    if (_timer != null)
                    {
                        // Something else created the timer while we were checking
                        throw new OperationCanceledException($"{nameof(CloudOperationWatcher)} timer instance changed");
                    }
                    // The timer starts with the first returned interval, such as the Starting
                    // interval; a later Running interval changes Period in place instead of
                    // creating a new timer.
                    _timer = timer = new PeriodicTimer(interval);
                }
                else if (interval != timer.Period)
                {
                    timer.Period = interval;
                }

                // Returns false once the timer is disposed, for example by CancelAndStopSoon,
                // which ends the loop without an exception.
                if (!await timer.WaitForNextTickAsync(runToken).ConfigureAwait(false))
                {
                    break;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Normal stop path after cancellation.
        }
        catch (ObjectDisposedException)
        {
            // Timer or CTS may already be disposed after Stop/Dispose.
        }
        finally
        {
            // Dispose local timer only. _timer may have been nulled by CancelAndStopSoon.
            timer?.Dispose();
            // Clear the shared field only if it still refers to this run's timer.
            if (ReferenceEquals(_timer, timer))
            {
                _timer = null;
            }

            // Reset to false so StartAsync can be called again.
            IsRunning = false;

            // Dispose and null the CTS here. The next StartAsync call will create
            // a fresh one.
            _cts?.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// Can be called while StartAsync awaits. Cancelling makes the tick or the wait throw
    /// OperationCanceledException, and disposing the timer makes WaitForNextTickAsync return false.
    /// Exceptions from Cancel are swallowed, for example when the finally block already disposed
    /// the source.
    /// </summary>
    public void CancelAndStopSoon()
    {
        // Only cancel and dispose the timer here. The _cts is disposed in the
        // finally block of StartAsync when the loop exits.
        try
        {
            if (_cts?.IsCancellationRequested == false)
            {
                _cts?.Cancel();
            }
        }
        catch { }

        if (_timer != null)
        {
            try { _timer?.Dispose(); } catch { }
            _timer = null;
        }
    }

    /// <summary>
    /// Processes one poll iteration and returns the next delay between checks.
    /// </summary>
    public async Task<TimeSpan> OnTickAsync(CancellationToken cancellationToken)
    {
        // While an add is in flight, or after a successful add that the monitor still tracks, the
        // monitor owns progress, so no reload is done.
        if (_addPending ||
            (_addSucceeded && _monitor.TryGetOperation(_treatment.RecordId, _operation.Id) != null))
        {
            return IntervalFor(CloudOperationStatus.Running);
        }

        cancellationToken.ThrowIfCancellationRequested();
        // Reaching here after a success means the monitor dropped the operation, so the flag is
        // cleared and the state is checked again.
        _addSucceeded = false;

        CloudOperationStatus status = _operation.Status;

        // The first check uses the in-memory status without the limiter; only inactive operations
        // wait for a limited reload.
        if (status is CloudOperationStatus.Starting or CloudOperationStatus.Running)
        {
            return await HandleActiveOperationAsync(status);
        }

        IDisposable taskLimiterRelease = null;

        try
        {
            if (_cloudOperationWatcherTaskLimiter != null)
            {
                // The returned handle frees the limiter slot; the finally block disposes it even
                // when the reload throws or the tick returns early.
                taskLimiterRelease = await _cloudOperationWatcherTaskLimiter.WaitAsync(cancellationToken).ConfigureAwait(false);
            }

            // Reload from DB — another client may have updated this operation.
            await _operation.ReloadStateAsync(cancellationToken).ConfigureAwait(false);

            status = _operation.Status;

            if (status is CloudOperationStatus.Starting or CloudOperationStatus.Running)
            {
                return await HandleActiveOperationAsync(status);
            }
        }
        catch (Exception ex) when (ex.FindInnerExceptionOfType<ObjectNotFoundException>() is not null)
        {
            // State not found in DB
            _logger.LogWarning(ex, "{OperationId} state for Treatment {TreatmentId} not found. Stopping operation watching",
                _operation.Id,
                _treatment.RecordId);
            // Stop watching
            return Timeout.InfiniteTimeSpan;
        }
        finally
        {
            if (taskLimiterRelease != null)
            {
                try { taskLimiterRelease.Dispose(); } catch { }
            }
        }

        // Reached only for statuses other than Starting or Running after the reload, so
        // IntervalFor yields the idle interval.
        return IntervalFor(_operation.Status);

        // Shared by both status checks; it captures OnTickAsync's cancellationToken.
        async Task<TimeSpan> HandleActiveOperationAsync(CloudOperationStatus currentStatus)
        {
            if (_monitor.TryGetOperation(_treatment.RecordId, _operation.Id) != null)
            {
                _addSucceeded = true;
                return IntervalFor(CloudOperationStatus.Running);
            }

            // A Starting operation that is not yet in the monitor goes through stale job recovery
            // first; if that returns false, the same check repeats on the next tick.
            if (currentStatus == CloudOperationStatus.Starting &&
                !await _staleJobStatusRecovery.RecoverAsync(_treatment.RecordId, _operation.Id, true, cancellationToken).ConfigureAwait(false))
            {
                _logger.LogWarning("recovering state for {OperationId}  Treatment {TreatmentId} failed. Will retry on next tick",
                    _operation.Id,
                    _treatment.RecordId);
                return IntervalFor(_operation.Status);
            }

            try
            {
                // Reloads again so the add sees any state that recovery changed.
                await _operation.ReloadStateAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex.FindInnerExceptionOfType<ObjectNotFoundException>() is not null)
            {
                _logger.LogWarning(ex, "{OperationId} state for Treatment {TreatmentId} not found. Stopping operation watching",
                    _operation.Id,
                    _treatment.RecordId);
                return Timeout.InfiniteTimeSpan;
            }

            return await TryAddToMonitorAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task<TimeSpan> TryAddToMonitorAsync(CancellationToken cancellationToken)
    {
        bool isInitiator = string.Equals(_operation.SubmittedByUser, AIDesignFacade.CurrentUser, StringComparison.OrdinalIgnoreCase);
        // For example, with a RunningTimeout of 10 minutes and a StartTime 12 minutes ago this is
        // true; it is false if either value is missing.
        bool runningTimeoutExceeded = _options.RunningTimeout.HasValue &&
                                      _operation.StartTime.HasValue &&
                                      DateTime.UtcNow - _operation.StartTime.Value > _options.RunningTimeout.Value;

        // Only the submitting user, or any client once the timeout has passed, adds the operation;
        // other clients keep polling at the running interval.
        bool hasBeenLongerThanExpectefToAdd = isInitiator || runningTimeoutExceeded;

        if (hasBeenLongerThanExpectefToAdd)
        {
            using IDisposable _ = _operation.Status != CloudOperationStatus.Running
                ? _monitor.TrackPendingSubmission()
                : null;

            // The treatment's own full instance is preferred; the provider is awaited only when
            // that returns null.
            Treatment fullTreatment = _treatment.GetFullTreatment();
            fullTreatment ??= await _fullTreatmentProvider(_treatment, cancellationToken).ConfigureAwait(false);
            if (fullTreatment == null)
            {
                _logger.LogWarning("{OperationId} Treatment {TreatmentId} could not be resolved. Stopping operation watching",
                    _operation.Id,
                    _treatment.RecordId);
                return Timeout.InfiniteTimeSpan;
            }

            // Set just before Add and cleared in finally, so concurrent ticks treat the add as in
            // flight even if Add throws.
            _addPending = true;

            try
            {
                bool added = await _monitor.Add(fullTreatment, _operation).ConfigureAwait(false);
                _addSucceeded = added;
            }
            finally
            {
                _addPending = false;
            }

            // A rejected add leaves _addSucceeded false and returns the idle interval, so a later
            // tick retries.
            if (!_addSucceeded)
            {
                return _options.IdleInterval;
            }
        }

        // Returned both after a successful add and when this client is not the one to add.
        return IntervalFor(CloudOperationStatus.Running);
    }

    private TimeSpan IntervalFor(CloudOperationStatus status)
    {
        // Any status other than Starting or Running maps to the idle interval.
        return status switch
        {
            CloudOperationStatus.Starting => _options.StartingInterval,
            CloudOperationStatus.Running => _options.RunningInterval,
            _ => _options.IdleInterval
        };
    }

    public void Dispose()
    {
        // Setting the flag first makes the loop exit at its next check and makes StartAsync refuse
        // a restart.
        IsDisposed = true;
        CancelAndStopSoon();
    }
}
