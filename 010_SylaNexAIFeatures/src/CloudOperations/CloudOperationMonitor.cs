/*
 * Accepts (treatment, operation) pairs through an unbounded channel, and a single loop started in
 * the constructor turns each into an executing item keyed by treatment record id and operation id.
 * The loop starts the item's execution and an observer that reports the outcome and removes the
 * item when the execution ends. Add waits until the loop has acknowledged every submission and
 * counts the accepted ones. Cancellation goes through each item's TimedCancellation, which also
 * applies the optional execution timeout, and a rate limiter shared by all executions caps
 * parallel calculations. Disposal stops the loop, waits for running executions, then disposes the
 * limiter.
 */
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.AIFeatures.Messaging;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using welnodor.Maintenance;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Schedules execution of operations and triggers notifications on execution lifecycle.
/// Individual operations and their resulting statuses stay coupled to the respective operation
/// </summary>
internal class CloudOperationMonitor : ICloudOperationMonitor, IAsyncDisposable, IDisposable
{
    public CloudOperationMonitor(
      INotificationsFacility notifications,
      ILogger logger,
      CloudOperationMonitorOptions options,
      IMessenger messenger,
      JobCancellationContext cancellationContext,
      ICrownOperationPresubmitHook hooks)
    {
      _logger = logger;
      _messenger = messenger;
      _notifications = notifications;
      _cancellationContext = cancellationContext;
      _hooks = hooks;
      // Field initializers for the channel, dictionary and stopping token source run before the
      // constructor body, so the loop can read the channel as soon as it starts.
      _monitorCore = Task.Run(() => MonitorCore(_stoppingTokenSource.Token));
      // A missing timeout becomes InfiniteTimeSpan, so items then end only by cancellation,
      // completion or failure.
      _operationExecutionTimeout = options.OperationExecutionTimeout ?? Timeout.InfiniteTimeSpan;
      _calculationLimiter = new RateLimiter(options.MaxParallelCalculations);
    }

    /// <summary>
    /// Gets whether <see cref="DisposeAsync"/> has been called. Once <c>true</c>, the monitor is unusable and
    /// <see cref="TryCancelOperations"/> will throw.
    /// </summary>
    public bool IsDisposed => _disposeState != 0;

    /// <summary>
    /// A monitored operation fully tracks an operation and tolerates item removal on exception handling
    /// </summary>
    private record Item(ICloudOperation Operation, Treatment Treatment, Task ExecuteTask, TimedCancellation Cancellation)
    {
        /// <summary>
        /// Held as an int so Volatile can be used on it: 0 means not reported, 1 means reported.
        /// </summary>
        private int _cancellationReportedByTryCancelOperations;

        /// <summary>
        /// Gets whether <see cref="TryCancelOperations"/> observed this item's cancellation.
        /// Reads with <see cref="Volatile.Read(ref int)"/> so tasks that run cancellation
        /// continuations on pool threads always see the latest value written by the caller.
        /// </summary>
        public bool IsCancellationReportedByTryCancelOperations => Volatile.Read(in _cancellationReportedByTryCancelOperations) != 0;

        /// <summary>
        /// TryCancelOperations first sets this to true for every selected item, then overwrites it
        /// with whether that item actually ended cancelled.
        /// </summary>
        public void SetCancellationReportedByTryCancelOperations(bool reported)
            => Volatile.Write(ref _cancellationReportedByTryCancelOperations, reported ? 1 : 0);
    }

    /// <summary>
    /// This takes all operations to be executed. This one uses a channel for thread safety.
    /// </summary>
    private readonly Channel<(Treatment, ICloudOperation operation, TaskCompletionSource<bool> resultHandle)> _input
      = Channel.CreateUnbounded<(Treatment, ICloudOperation, TaskCompletionSource<bool>)>();

    /// <summary>
    /// The single reference to all executing items. Items are removed by <see cref="ObserveExecution"/>
    /// once their execution has ended.
    /// </summary>
    private readonly ConcurrentDictionary<(long, string operationId), Item> _executingItems = new();

    /// <summary>
    /// Internal job terminator, cancelled when the monitor is disposed.
    /// </summary>
    private readonly CancellationTokenSource _stoppingTokenSource = new CancellationTokenSource();

    private readonly Task _monitorCore;
    private readonly ILogger _logger;
    private readonly IMessenger _messenger;
    private readonly INotificationsFacility _notifications;
    private readonly JobCancellationContext _cancellationContext;
    private readonly TimeSpan _operationExecutionTimeout;
    private readonly ICrownOperationPresubmitHook _hooks;
    private readonly RateLimiter _calculationLimiter;


    // Guards the body of `DisposeAsync` so the cleanup runs exactly once.
    private int _disposeState;

  /// <inheritdoc />
  public bool MonitorsTreatment(long treatmentId)
  {
    // Each key is looked up again because the item may be removed between the scan and the lookup.
    // Items whose cancellation has been requested no longer count as monitored.
    return _executingItems.Keys
      .Where(x => x.Item1 == treatmentId)
      .Any(x => _executingItems.TryGetValue(x, out var item) && !item.Cancellation.Token.IsCancellationRequested);
  }

/// <inheritdoc />
public async Task<int> Add(IEnumerable<(Treatment treatment, ICloudOperation operation)> workItems)
  {
    // When the hook refuses, nothing is queued and the count of accepted items is 0.
    if (!await _hooks.CanExecute())
    {
      return 0;
    }
    
    var submitAcks = new List<Task<bool>>();
    var registrations = new List<CancellationTokenRegistration>();

    try
    {
      foreach (var (treatment, operation) in workItems)
      {
        // With asynchronous continuations, the loop's TrySetResult does not run the rest of Add
        // inline on the monitor loop.
        var ack = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // If the monitor stops before the loop reads this entry, the registration completes the
        // ack with false so Add cannot wait forever. All registrations are disposed in the finally
        // block.
        registrations.Add(_stoppingTokenSource.Token.Register(static s => ((TaskCompletionSource<bool>)s!).TrySetResult(false), ack));

        if (_input.Writer.TryWrite((treatment, operation, ack)))
        {
          submitAcks.Add(ack.Task);
          continue;
        }

        // Entries written before the failure stay queued and are still processed by the loop.
        throw new InvalidOperationException("failure writing input item");
      }

      // Example: three pairs where the second duplicates an executing item give [true, false,
      // true], so Add returns 2.
      var results = await Task.WhenAll(submitAcks);
      return results.Count(x => x);
    }
    finally
    {
      foreach (var registration in registrations)
      {
        registration.Dispose();
      }
    }
  }

  /// <inheritdoc />
  public ICloudOperation? TryGetOperation(long treatmentId, string operationId)
  {
    // Returns null both for unknown keys and for items already being cancelled.
    return _executingItems.TryGetValue((treatmentId, operationId), out var item) && !item.Cancellation.Token.IsCancellationRequested
      ? item.Operation
      : null;
  }
  
  /// <inheritdoc />
  public async Task<IReadOnlyCollection<OperationCancellationResult>> TryCancelOperations(Func<Treatment, ICloudOperation, bool> predicate, bool showCancelNotification, CancellationToken cancellationToken)
    {
      // Takes a snapshot of items not yet cancelling, so items that are added or removed later do
      // not affect this call.
      var items = _executingItems.Values
        .Where(x => !x.Cancellation.Token.IsCancellationRequested && predicate(x.Treatment, x.Operation))
        .ToList();

      // With no matches, an empty result is returned even after disposal, because the dispose
      // check is reached only when items match.
      if(items == null || items.Count <= 0)
      {
        ErrorReporting.AddSessionEvent($"{nameof(CloudOperationMonitor)} TryCancelOperations no matching items found. executing item count {_executingItems.Count}");
        return [];
      }
      else if (IsDisposed || _stoppingTokenSource.IsCancellationRequested)
      {
        ErrorReporting.AddSessionEvent("CloudOperationMonitor TryCancelOperations called but whole CloudOperationMonitor was already cancelled before start!");
        throw new ObjectDisposedException(nameof(CloudOperationMonitor), "CloudOperationMonitor.TryCancelOperations not possible after dispose");
      }

      SolverenAppInfo.StatisticsLogUsage("AIDesign.CancelOperations");
      SolverenAppInfo.StatisticsLogUsageWithCount("AIDesign.CancelOperations.Count", (uint)items.Count);
      // The linked token ends the wait either on the caller's request or when the monitor stops.
      using var stopCancellationTokenSourceNow = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _stoppingTokenSource.Token);
      {
        cancellationToken = stopCancellationTokenSourceNow.Token;
        cancellationToken.ThrowIfCancellationRequested();

        // reporting this early keeps the execution observer from
        // sending its own cancellation notification
        items.ForEach(x => x.SetCancellationReportedByTryCancelOperations(true));

        // Registers the selected operations with the job cancellation context for the duration of
        // the cancellation. The registration is disposed asynchronously at the end of the block.
        await using (_cancellationContext.Register(items.Select(x => x.Operation).ToList(), cancellationToken).ConfigureAwait(false))
        {
          try
          {
            var inProcessCancellations = new List<Task>();
            foreach (var item in items)
            {
              try
              {
                // The continuation logs real faults and swallows cancellation and disposal
                // exceptions. Because it never faults itself, the WhenAll over these tasks does
                // not throw because of them.
                var cancelTask = item.Cancellation.CancelAsync().ContinueWith(t =>
                {
                  if (t.IsFaulted && t.Exception is { } ex
                    && !ex.IsOperationCancelledExceptionOrSimilarCause()
                    && ex.FindInnerExceptionOfType<ObjectDisposedException>() is null)
                  {
                    ErrorReporting.HandleException(new Exception("CloudOperationMonitorCancelllationOnItem", ex), true);
                  }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                inProcessCancellations.Add(cancelTask);
              }
              catch (Exception e)
              {
                // Catches exceptions thrown synchronously by CancelAsync before a task is
                // returned, using the same filtering as the continuation.
                if (!(e.IsOperationCancelledExceptionOrSimilarCause() || e.FindInnerExceptionOfType<ObjectDisposedException>() is not null))
                {
                  ErrorReporting.HandleException(new Exception("CloudOperationMonitorCancelllationOnItem", e), true);
                }
              }
            }

            await Task.WhenAll(inProcessCancellations).ConfigureAwait(false);

            // observe the executing tasks to be finished before returning
            cancellationToken.ThrowIfCancellationRequested();
            // Any exception from an execution surfaces here and is caught below, so results are
            // still built for every item.
            await Task.WhenAll(items.Select(x => x.ExecuteTask)).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
          }
          catch (Exception e)
          {
            // Every exception is recorded as a session event, but only those that are neither
            // cancellation nor disposal are reported as errors.
            ErrorReporting.AddSessionEvent($"{nameof(CloudOperationMonitor)} encountered an exception while cancelling operations: {e}");
            if (!(e.IsOperationCancelledExceptionOrSimilarCause() || e.FindInnerExceptionOfType<ObjectDisposedException>() is not null))
            {
              ErrorReporting.HandleException(new Exception("CloudOperationMonitorCancelllationOnItems", e), true);
            }
          }
        }

        // An item counts as cancelled when its execution task is Canceled or faulted with a
        // cancellation-like exception. A success or another failure counts as not cancelled.
        var returned = items.Select(x => (Item: x, Outcome: new OperationCancellationResult(
          x.Treatment,
          x.Operation.Id,
          x.ExecuteTask.IsCanceled || x.ExecuteTask.Exception.IsOperationCancelledExceptionOrSimilarCause())
        )).ToList();

        // Items that did not end cancelled lose the flag, so ObserveExecution reports their
        // outcome itself.
        returned.ForEach(x => x.Item.SetCancellationReportedByTryCancelOperations(x.Outcome.IsCancelled));

        var cancelled = returned.Where(x => x.Outcome.IsCancelled).ToList();
        // A single cancelled item gets the singular notification, and several items share one
        // combined notification.
        if (cancelled.Count > 0 & showCancelNotification)
        {
          if (cancelled.Count == 1)
          {
            _notifications.OperationCancelled(cancelled[0].Outcome.OperationId, cancelled[0].Outcome.Treatment);
          }
          else
          {
            _notifications.OperationsCancelled(cancelled.Select(x => (x.Outcome.OperationId, x.Outcome.Treatment)).ToList());
          }
        }

        return returned.Select(x => x.Outcome).ToList();

      }
    }
  
  /// <inheritdoc />
  public void SuspendSubmissions()
  {
    // Delegates to the shared limiter, which all executions use for their leases.
    _calculationLimiter.SuspendLease();
  }

  /// <inheritdoc />
  public void ResumeSubmissions()
  {
    _calculationLimiter.ResumeLease();
  }

  // Balanced counter for in-flight cloud submissions. `Increment`/`Decrement`
  // are `Interlocked` and `Volatile.Read` covers the cross-thread read here.
  private int _pendingSubmissionCount;

  /// <inheritdoc />
  public bool HasPendingSubmissions => Volatile.Read(in _pendingSubmissionCount) > 0;

  /// <inheritdoc />
  public IDisposable TrackPendingSubmission()
  {
    // Each returned handle decrements the counter on dispose. Two undisposed handles keep
    // HasPendingSubmissions true until both are disposed.
    Interlocked.Increment(ref _pendingSubmissionCount);
    return new DisposableAction(() => Interlocked.Decrement(ref _pendingSubmissionCount));
  }

  /// <inheritdoc />
  public IReadOnlyCollection<ICloudOperation> SearchOperations(Func<Treatment, ICloudOperation, bool> predicate)
  {
    return _executingItems.Values.Where(x => !x.Cancellation.Token.IsCancellationRequested && predicate(x.Treatment, x.Operation)).Select(x => x.Operation).ToList();
  }

  private async Task MonitorCore(CancellationToken stoppingToken)
    {
      _logger.LogInformation("operation monitoring started");
      try
      {
        // The loop runs until the stopping token cancels ReadAllAsync. The
        // OperationCanceledException from that cancellation is caught by the filtered handler
        // below.
        await foreach (var (treatment, operation, resultHandle) in _input.Reader.ReadAllAsync(stoppingToken))
        {
          // Tracks whether this entry's ack has been completed, so the finally block can complete
          // it with false on any unexpected exception.
          var hasFinalizedResultHandle = false;
          try
          {
            var itemKey = (treatment.RecordId, operation.Id);
            // A key that is already executing is rejected and its ack is completed with false, so
            // it is not counted by Add.
            if (_executingItems.ContainsKey(itemKey))
            {
              _logger.LogWarning("duplicate treatment - {TreatmentId} {Operation} item skipped", treatment.RecordId, operation.Id);
              resultHandle.TrySetResult(false);
              hasFinalizedResultHandle = true;
              continue;
            }
  
            // Each item has its own TimedCancellation. It is cancelled by TryCancelOperations or
            // the fallback path, and timeout expiry is read back by ObserveExecution.
            var cancellation = new TimedCancellation(_operationExecutionTimeout);
            // ExecuteOperation starts here and runs synchronously up to its first await, so the
            // Queued message and the starting notification go out before the item is in the
            // dictionary.
            var item = new Item(operation, treatment, ExecuteOperation(treatment, operation, cancellation.Token, stoppingToken), cancellation);
            
            if (_executingItems.TryAdd(itemKey, item))
            {
              // The ack completes before the Added message is sent, and a throwing message handler
              // is only logged so that it cannot undo an accepted item.
              resultHandle.TrySetResult(true);
              hasFinalizedResultHandle = true;
              try
              {
                _messenger.Send(new OperationMonitoringChangeNotification(treatment.RecordId, operation.Id, OperationMonitoringChange.Added));
              }
              catch (Exception exception)
              {
                _logger.LogError(exception, "Added notification handler threw for {TreatmentId} {Operation}", treatment.RecordId, operation.Id);
              }
              // The observer is not awaited, so the loop continues with the next entry while the
              // execution runs.
              _ = ObserveExecution(item);
              continue;
            }

            // If TryAdd fails, the execution has already started, so it is cancelled and its
            // cancellation source is disposed only after it has ended.
            _logger.LogError("unexpected TryAdd failure for {TreatmentId} {Operation}", treatment.RecordId, operation.Id);
            cancellation.Cancel();
            _ = item.ExecuteTask.ContinueWith(t =>
            {
              try
              {
                if (t.IsFaulted && t.Exception is { } ex)
                {
                  _logger.LogError(ex, "TryAdd-fallback task faulted for {TreatmentId} {Operation}", treatment.RecordId, operation.Id);
                }
                else if (t.IsCanceled)
                {
                  _logger.LogWarning("TryAdd-fallback task was cancelled for {TreatmentId} {Operation}", treatment.RecordId, operation.Id);
                }
                else
                {
                  _logger.LogInformation("TryAdd-fallback task completed for {TreatmentId} {Operation}", treatment.RecordId, operation.Id);
                }
              }
              finally
              {
                cancellation.Dispose();
              }
            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            resultHandle.TrySetResult(false);
            hasFinalizedResultHandle = true;
          }
          finally
          {
            // Guarantees that every dequeued ack is completed, so no Add call is left waiting.
            if (!hasFinalizedResultHandle)
            {
              resultHandle.TrySetResult(false);
            }
          }
        }
      }
      catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
      {
      }
      finally
      {
        // Entries still queued when the loop ends are completed with false, which covers
        // submissions the stopping-token registration did not reach.
        while (_input.Reader.TryRead(out var pending))
        {
          pending.resultHandle.TrySetResult(false);
        }
      }
      _logger.LogInformation("operation monitoring stopped");
    }

  private async Task ObserveExecution(Item item)
  {
    // The project id is used only in log messages.
    var projectId = item.Treatment.GetProjectId();
    try
    {
      await item.ExecuteTask;
      _logger.LogInformation("{Operation} of treatment {Treatment} succeeded", item.Operation.Id, projectId);
      _notifications.OperationSucceeded(item.Operation.Id, item.Treatment);
    }
    catch (Exception e) when (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(e, false))
    {
      // A timeout is checked first, so a timed-out item gets the timeout notification even if it
      // was also cancelled by TryCancelOperations.
      if (item.Cancellation.IsTimedOut)
      {
        _logger.LogError(e, "{Operation} for treatment {Treatment} timed out", item.Operation.Id, projectId);
        _notifications.OperationTimedOut(item.Operation.Id, item.Treatment);
      }
      else if (item.IsCancellationReportedByTryCancelOperations)
      {
        // notification already sent in TryCancelOperations
        _logger.LogInformation(e, "{Operation} for treatment {Treatment} cancelled from TryCancelOperations", item.Operation.Id, projectId);
      }
      else
      {
        _logger.LogInformation(e, "{Operation} for treatment {Treatment} cancelled", item.Operation.Id, projectId);
        _notifications.OperationCancelled(item.Operation.Id, item.Treatment);
      }
    }
    catch (CloudOperationException mspe) when (mspe.FaultCode == CloudOperationFaultCode.StartRaceLost)
    {
      _logger.LogError(mspe, "{Operation} start race for treatment {Treatment} lost", item.Operation.Id, projectId);
      // A lost start race gets its own notification, which includes who submitted the operation.
      _notifications.OperationStartRaceLost(item.Operation.Id, item.Treatment, item.Operation.SubmittedByUser);
    }
    catch (Exception e)
    {
      _logger.LogError(e, "{Operation} for treatment {Treatment} failed", item.Operation.Id, projectId);
      _notifications.OperationFailed(item.Operation.Id, item.Treatment, e);
    }
    finally
    {
      // The key is removed before the Removed message, so handlers of that message already see the
      // item as no longer monitored.
      _executingItems.Remove((item.Treatment.RecordId, item.Operation.Id), out _);
      _messenger.Send(new OperationMonitoringChangeNotification(item.Treatment.RecordId, item.Operation.Id, OperationMonitoringChange.Removed));
      item.Cancellation.Dispose();
    }
  }

  /// <summary>
  ///   Stops all operations currently running and waits for them to stop.
  /// </summary>
  public async ValueTask DisposeAsync()
    {
      // `Interlocked.CompareExchange` guards against re-entry: cancelling the source, awaiting the monitor
      // core and draining the executing items are non-idempotent, so DisposeAsync must run them exactly once.
      // The compare-exchange sets `_disposeState` from 0 to 1 atomically, so a second caller
      // observes "already disposing/disposed" and returns immediately.
      if (Interlocked.CompareExchange(ref _disposeState, 1, 0) != 0)
        return;
      
      // Cancelling the stopping token ends the loop, completes pending acks with false and is
      // passed to each execution as its second token.
      _stoppingTokenSource.Cancel();
      // After the loop has ended, no new items can be added, so the snapshot taken below covers
      // every remaining execution.
      await _monitorCore.ConfigureAwait(false);
      try
      {
        // Faults and cancellations are ignored here. This wait only makes sure executions are
        // finished before the limiter they hold leases from is disposed.
        await Task.WhenAll(_executingItems.Values.Select(x => x.ExecuteTask)).ConfigureAwait(false);
      }
      catch (Exception)
      {
        // Cancelled or faulted outcomes are reported per item by ObserveExecution.
      }
      _calculationLimiter.Dispose();
    }

  public void Dispose()
   {
      // Does not block. DisposeAsync runs in the background, and any exception is reported through
      // a continuation.
      DisposeAsync().AsTask().ContinueWith(t =>
      {
        if (t.Exception is { } ex)
        {
          ErrorReporting.HandleException(ex, true);
        }
      }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

  /// <summary>
  /// The first token carries item cancellation and timeout, and the second is the monitor's
  /// stopping token, passed on to Start and Track for status updates in failure cases.
  /// </summary>
  private async Task ExecuteOperation(Treatment treatment, ICloudOperation operation, CancellationToken cancellationToken, CancellationToken cancellationTokenEvenForStatusUpdatesInFailureCases)
  {
    _messenger.Send(new OperationMonitoringChangeNotification(treatment.RecordId, operation.Id, OperationMonitoringChange.Queued));
    SolverenAppInfo.StatisticsLogUsage("AIDesign.ExecuteOperation");
    SolverenAppInfo.StatisticsLogUsage($"AIDesign.ExecuteOperationId_{operation.Id}");

    IDisposable? limiterLease;
    // An operation already Running is being resumed. It is not started again and only takes a
    // limiter slot, whereas a new operation gets its lease from Start.
    var startPending = operation.Status != CloudOperationStatus.Running;
    
    // Underlying operation is either submitted or started.
    if (startPending)
    {
      _notifications.OperationStarting(operation.Id, treatment);
      limiterLease = await operation.Start(treatment, _calculationLimiter, cancellationToken, cancellationTokenEvenForStatusUpdatesInFailureCases);
    }
    else
    {
      limiterLease = await _calculationLimiter.WaitAsync(cancellationToken);
    }

    // Underlying operation is running, hence is execution is the Track
    using(limiterLease)
    {
      // Started messages and notifications are sent only for operations this call started, and
      // resumed operations are only counted as resumed.
      if (startPending)
      {
        SolverenAppInfo.StatisticsLogUsage("AIDesign.ExecuteOperationStarted");
        SolverenAppInfo.StatisticsLogUsage($"AIDesign.ExecuteOperationStartedId_{operation.Id}");

        _messenger.Send(new OperationMonitoringChangeNotification(treatment.RecordId, operation.Id, OperationMonitoringChange.Started));
        _notifications.OperationStarted(operation.Id, treatment);
      }
      else
      {
        SolverenAppInfo.StatisticsLogUsage("AIDesign.ExecuteOperationResumed");
        SolverenAppInfo.StatisticsLogUsage($"AIDesign.ExecuteOperationResumedId_{operation.Id}");
      }
      // Track is awaited inside the lease's using block, so the limiter slot stays held until
      // tracking ends, whether it succeeds, fails or is cancelled.
      await operation.Track(treatment.AsAITreatment(), _cancellationContext, cancellationToken, cancellationTokenEvenForStatusUpdatesInFailureCases);
    }
  }
}
