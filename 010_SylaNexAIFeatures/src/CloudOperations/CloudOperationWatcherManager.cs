using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Utilities;
using SylaNex.AIFeatures.ViewModels;
using welnodor.Maintenance;


namespace SylaNex.AIFeatures.CloudOperations
{
  internal class CloudOperationWatcherManager : ICloudOperationWatcherManager, IDisposable
  {
    // ========================================================================
    // Supervisor
    // ========================================================================

    /// <summary>
    /// Upper bound on any configured interval. Anything past this is certainly a configuration mistake.
    /// </summary>
    private static readonly TimeSpan MaxAllowedSleep = TimeSpan.FromDays(1);

    /// <summary>Smallest wait handed to the wake-up semaphore.</summary>
    private static readonly TimeSpan MinWait = TimeSpan.FromMilliseconds(1);

    /// <summary>Job states whose treatments are restored at startup.</summary>
    private static readonly int[] ActiveJobStatuses = { 1, 2 };

    /// <summary>Validates an interval and rejects what would be a configuration mistake.</summary>
    private static TimeSpan RequireInterval(TimeSpan value, string settingName, bool zeroAllowed)
    {
      const string owner = nameof(CloudOperationWatcherManager);

      // Example: an initial delay of zero is allowed and lets a new watcher tick on the next pass.
      // The sleep and every backoff must be above zero.
      if ((zeroAllowed ? value < TimeSpan.Zero : value <= TimeSpan.Zero)
          || value > MaxAllowedSleep)
        throw new ArgumentOutOfRangeException(settingName, value,
          $"ApplicationSettings.{settingName} is {value} but must be {(zeroAllowed ? "zero or more" : "greater than zero")} and at most {MaxAllowedSleep}. " +
          $"Correct it in the application settings - {owner} has no default to " +
          $"substitute, deliberately, so that what runs is always what is configured.");

      return value;
    }

    private readonly TimeSpan _minRescheduleInterval;
    private readonly TimeSpan _unexpectedErrorBackoff;
    private readonly TimeSpan _initialDelay;
    private readonly TimeSpan _maxSleep;
    private readonly TimeSpan _limiterSaturationWait;
    private readonly TimeSpan _limiterSaturationBackoff;
    private readonly TimeSpan _comeBackOnlineDelay;
    private readonly Func<bool> _isOnlineCheckFastCacheRead;
    /// <summary>
    /// Read and written only by the loop, including its finally.
    /// </summary>
    private IDisposable? _offlinePauseHolder;

    /// <summary>
    /// State of the lifecycle statistic, moved from started to shutdown-recorded with a single
    /// <see cref="Interlocked.CompareExchange(ref int,int,int)"/>, so that the shutdown is counted once and only
    /// for a loop that was started.
    /// </summary>
    private const int LifecycleStarted = 1;
    private const int LifecycleShutdownRecorded = 2;
    private int _lifecycleStatisticState;

    /// <summary>
    /// Status sources to initialize, set by <see cref="StartAsync"/> and consumed with an atomic
    /// <see cref="Interlocked.Exchange{T}(ref T, T)"/> by <see cref="InitializeActiveOperationsAsync"/> - or dropped
    /// the same way by <see cref="ReleaseAllWatcherReferences"/> when the manager shuts down first.
    /// </summary>
    private IReadOnlyList<IAIDesignOperationStatusSource>? _pendingStatusSources;
    private readonly TimeSpan _drainTimeout;
    private readonly int _maxParallelWatcherConcurrency;
    private readonly GenericLimiter _subtaskLimiter;
    private readonly ICloudOperationStateDao _cloudOperationStateDao;

    private readonly object _scheduleLocker = new();
    /// <summary>
    /// Every watcher that may still tick. An entry in the schedule or in the loop-owned set only
    /// counts while its watcher is also in here.
    /// </summary>
    private readonly HashSet<ICloudOperationWatcher> _registeredWatchers = new();

    /// <summary>
    /// Every watcher the dispatch loop currently owns - dequeued and not yet rescheduled or given back. Such a
    /// watcher is in neither the schedule nor any other collection this class keeps, so this set is what keeps
    /// <see cref="Register"/> from putting it into the schedule a second time while its tick is still running.
    ///
    /// Always read and written under <see cref="_scheduleLocker"/>, alongside <see cref="_registeredWatchers"/> and <see cref="_schedule"/>.
    /// </summary>
    private readonly HashSet<ICloudOperationWatcher> _loopOwnedWatchers = new();
    /// <summary>
    /// Ordered by due time. The order among equal due times is not specified.
    /// </summary>
    private readonly PriorityQueue<ICloudOperationWatcher, DateTimeOffset> _schedule = new();

    /// <summary>
    /// Number of registered watchers, written under <see cref="_scheduleLocker"/> and read for tracing without it.
    /// </summary>
    private volatile int _registeredCount;

    /// <summary>
    /// Tick tasks started by the dispatch loop and not yet pruned. Written only by the dispatch loop and, once the
    /// loop has ended, by the drain. Read through <see cref="SnapshotBounds"/>.
    /// </summary>
    private readonly Queue<Task> _inFlightTicks = new();
    /// <summary>
    /// Changed by the tick tasks themselves with Interlocked, and used only for tracing.
    /// </summary>
    private int _inFlightTickCount;
    private long _tickIndex;
    private long _loopIterations;

    /// <summary>
    /// Read and written under _startLocker.
    /// </summary>
    private Task? _running;
    private readonly object _startLocker = new();
    private int _unexpectedErrorReported;
    private int _foreignStatusSourcesReported;
    private int _pauseHolderCount;

    private readonly CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Starts with no permit and never holds more than one.
    /// </summary>
    private readonly SemaphoreSlim _scheduleChanged = new(0, 1);
    private readonly object _signalLocker = new();
    private bool _signalPending;

    private bool IsPaused => Volatile.Read(ref _pauseHolderCount) > 0;

    private static bool DebugShowTaskLimiterOutput => Config.ApplicationSettings.DebugShowTaskLimiterOutput;

    public CloudOperationWatcherManager(
        int maxParallelWatcherConcurrency,
        GenericLimiter? subtaskLimiter,
        Func<bool> isOnlineCheckFastCacheRead,
        ICloudOperationStateDao cloudOperationStateDao,
        CancellationToken cancelAndStopEverythingToken)
    {
      _cloudOperationStateDao = cloudOperationStateDao ?? throw new ArgumentNullException(nameof(cloudOperationStateDao));
      _isOnlineCheckFastCacheRead = isOnlineCheckFastCacheRead ?? throw new ArgumentNullException(nameof(isOnlineCheckFastCacheRead));

      if (maxParallelWatcherConcurrency < 1)
        throw new ArgumentOutOfRangeException(nameof(maxParallelWatcherConcurrency), maxParallelWatcherConcurrency,
          "maxParallelWatcherConcurrency must be at least 1. Zero means \"do not use the shared loop at all\" and is handled by the caller, which then does not construct this manager.");

      _maxParallelWatcherConcurrency = maxParallelWatcherConcurrency;
      // May be null, and then the limiter headroom counts as unlimited.
      _subtaskLimiter = subtaskLimiter;
      // Linked, so Dispose can cancel this manager without cancelling the caller's token.
      _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancelAndStopEverythingToken);

      // Every interval comes from the application settings. The MaxAllowedSleep guard rejects a value that
      // parsed fine but is nonsense.
      var applicationSettings = Config.ApplicationSettings;

      _initialDelay = RequireInterval(applicationSettings.AIDesignStatusWatcherMaxConcurrencyInitialDelay,
        nameof(applicationSettings.AIDesignStatusWatcherMaxConcurrencyInitialDelay), zeroAllowed: true);

      _maxSleep = RequireInterval(applicationSettings.AIDesignStatusWatcherMaxConcurrencySleep,
        nameof(applicationSettings.AIDesignStatusWatcherMaxConcurrencySleep), zeroAllowed: false);

      // Floor on the reschedule interval - so one watcher cannot tick with a collapsed delay.
      _minRescheduleInterval = RequireInterval(applicationSettings.AIDesignStatusWatcherMinRescheduleInterval,
        nameof(applicationSettings.AIDesignStatusWatcherMinRescheduleInterval), zeroAllowed: false);

      // The backoff a misbehaving watcher is pushed back by and the
      // pause the loop takes before moving on after an error it cannot act on itself.
      _unexpectedErrorBackoff = RequireInterval(applicationSettings.AIDesignStatusWatcherUnexpectedErrorBackoff,
        nameof(applicationSettings.AIDesignStatusWatcherUnexpectedErrorBackoff), zeroAllowed: false);

      _limiterSaturationWait = RequireInterval(applicationSettings.AIDesignStatusWatcherLimiterSaturationWait,
        nameof(applicationSettings.AIDesignStatusWatcherLimiterSaturationWait), zeroAllowed: false);

      _limiterSaturationBackoff = RequireInterval(applicationSettings.AIDesignStatusWatcherLimiterSaturationBackoff,
        nameof(applicationSettings.AIDesignStatusWatcherLimiterSaturationBackoff), zeroAllowed: false);

      // A shutdown must not wait on in-flight ticks or the restore longer than this.
      _drainTimeout = RequireInterval(applicationSettings.AIDesignStatusWatcherShutdownDrainTimeout,
        nameof(applicationSettings.AIDesignStatusWatcherShutdownDrainTimeout), zeroAllowed: false);

      // How long the loop waits between online checks while offline and before leaving the offline pause.
      _comeBackOnlineDelay = RequireInterval(applicationSettings.AIDesignStatusWatcherComeBackOnlineDelay,
        nameof(applicationSettings.AIDesignStatusWatcherComeBackOnlineDelay), zeroAllowed: false);

    }

    // ========================================================================
    // Registration
    // ========================================================================

    /// <summary>
    /// Add a watcher to the schedule.
    /// Returns <c>false</c> when not added because the manager has been shut down or the watcher has already disposed.
    /// </summary>
    public bool Register(ICloudOperationWatcher watcher)
    {
      if (watcher == null) return false;

      // Once the token is cancelled the loop exits and nothing will ever tick this. Refusing here lets the caller dispose it rather than leak it.
      if (_cancellationTokenSource.IsCancellationRequested) return false;

      // IsDisposed is the watcher's own code and could throw - so it is read before taking the lock.
      if (IsDisposedSafe(watcher, out _)) return false;

      // Computed before the lock, from the configured initial delay.
      var initialDelayTime = DateTimeOffset.UtcNow + _initialDelay;
      lock (_scheduleLocker)
      {
        // A duplicate registration changes nothing and returns false.
        if (!_registeredWatchers.Add(watcher)) return false; // already registered -> no-op
        _registeredCount = _registeredWatchers.Count;

        // A watcher the dispatch loop currently owns - dequeued, not yet rescheduled or given back - is added to
        // _registeredWatchers here, but is deliberately not put in the schedule as well: doing so would mean the
        // same watcher in the queue twice, because the tick will itself Reschedule it when it finishes.
        if (_loopOwnedWatchers.Contains(watcher) is false)
        {
            _schedule.Enqueue(watcher, initialDelayTime);
        }
      }

      TraceDebug($"Registered(Registered={_registeredCount})");
      SignalScheduleChanged();
      return true;
    }

    /// <summary>Remove a watcher from the schedule (watcher dispose). Returns false if it was not registered.</summary>
    public bool Unregister(ICloudOperationWatcher watcher)
    {
      return UnregisterCore(watcher, releaseLoopOwnership: false);
    }

    /// <summary>
    /// Removes a watcher from the set and the schedule, and signals the loop only when it really
    /// was registered.
    /// </summary>
    private bool UnregisterCore(ICloudOperationWatcher watcher, bool releaseLoopOwnership)
    {
      if (watcher == null) return false;

      bool removed;
      lock (_scheduleLocker)
      {
        // Only the loop side passes true. A public Unregister during a tick leaves ownership
        // alone, and the tick's own Reschedule then finds the watcher unregistered, drops it and
        // clears ownership.
        if (releaseLoopOwnership) _loopOwnedWatchers.Remove(watcher);
        removed = _registeredWatchers.Remove(watcher);
        if (removed) _registeredCount = _registeredWatchers.Count;

        // Removes the entry if present. A loop-owned watcher is not in the schedule, so there is
        // nothing to remove for it.
        _schedule.Remove(watcher, out _, out _);
      }

      if (removed) SignalScheduleChanged();
      return removed;
    }

    /// <summary>Whether the watcher is still known. Read by a tick task, when unregistering could have happened meanwhile.</summary>
    private bool IsRegistered(ICloudOperationWatcher watcher)
    {
      lock (_scheduleLocker) return _registeredWatchers.Contains(watcher);
    }


    /// <summary>
    /// Returns a hold that pauses the loop: while at least one hold is outstanding no watcher ticks are dispatched.
    /// Disposing the hold gives the pause back.
    /// </summary>
    /// <remarks>
    /// The holds are ref-counted, so any number of them can overlap freely; the loop is paused exactly
    /// while at least one is outstanding.
    /// </remarks>
    public IDisposable PauseFurtherTasksHolder()
    {
      // Ticks already running are not interrupted. A watcher popped but not yet ticked is
      // rescheduled by TickWatcherAsync.
      var count = Interlocked.Increment(ref _pauseHolderCount);
      TraceDebug($"Paused(Holders={count}, Registered={_registeredCount})");
      return new PauseHolder(this);
    }

    private void ReleasePauseHolder()
    {
      var count = Interlocked.Decrement(ref _pauseHolderCount);
      TraceDebug($"Resumed(Holders={count}, Registered={_registeredCount})");
      // Only the release of the last hold wakes the loop. Earlier releases leave it in its
      // infinite wait.
      if (count <= 0) SignalScheduleChanged();
    }

    // ========================================================================
    // Start / Dispose
    // ========================================================================

    /// <summary>
    /// Start the shared loop. Only the first call does anything; further calls return the same, already running, task.
    /// </summary>
    public Task StartAsync(IEnumerable<IAIDesignOperationStatusSource>? statusSourcesToInitialize = null)
    {
      // Sources are filtered before taking the lock: each is asked whether it registers with this manager.

      IReadOnlyList<IAIDesignOperationStatusSource>? validSources = null;
      // Null and an empty list both lead to no restore task.
      if (statusSourcesToInitialize is not null)
      {
        var accepted = new List<IAIDesignOperationStatusSource>();
        var foreign = 0;
        var nullCount = 0;

        foreach (var source in statusSourcesToInitialize)
        {
          if (source is null)
          {
            nullCount++;
          }
          else if (IsRegisteringWithThisManagerSafe(source))
          {
            accepted.Add(source);
          }
          else
          {
            foreign++;
          }
        }

        if (nullCount > 0)
          TraceDebug($"StartAsyncNullStatusSourcesDropped(Count={nullCount}, Accepted={accepted.Count})");

        if (foreign > 0)
          ReportForeignStatusSources(foreign, accepted.Count);

        validSources = accepted;
      }

      Task running;
      lock (_startLocker)
      {
        if (_running is not null)
        {
          if (validSources is not null)
            TraceDebug("StartAsyncActiveOperationsIgnored(Reason=AlreadyStarted)");
          // The sources of a later call are ignored, since the restore runs only once.
          return _running;
        }

        if (_cancellationTokenSource.IsCancellationRequested)
        {
          TraceDebug("StartAsyncIgnored(Reason=AlreadyCancelled)");
          // _running stays null here, so Dispose disposes the token and the semaphore itself.
          return Task.CompletedTask;
        }

        // Set under the lock before the loop starts, so StartActiveOperationsTask reads it.
        _pendingStatusSources = validSources;

        // CancellationToken.None makes sure the task is never cancelled before it starts. The
        // loop's finally, with the drain, the release and the offline hold, therefore always runs,
        // and the disposing continuation only follows it.
        _running = Task.Run(() => LoopInBackgroundThread(_cancellationTokenSource.Token), System.Threading.CancellationToken.None);
        // Written under the lock right after _running, so a shutdown recorded later is only
        // counted for a loop that really started.
        Volatile.Write(ref _lifecycleStatisticState, LifecycleStarted);
        // TaskContinuationOptions.None runs the continuation on success, fault and cancellation
        // alike. The static lambda takes the manager through state.
        _running.ContinueWith(static (finished, state) =>
        {
          var manager = (CloudOperationWatcherManager)state!;
          if (finished.IsFaulted) manager.ReportUnexpected(nameof(LoopInBackgroundThread), finished.Exception!);
          // Both are only used by the loop, so from the moment the loop has ended nothing is left that could use them.
          try { manager._cancellationTokenSource.Dispose(); } catch { /* Nothing to do. */ }
          try { manager._scheduleChanged.Dispose(); } catch { /* as the token */ }
        }, this, System.Threading.CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);

        running = _running;
      }

      LogStatistic("AIDesign.CloudOperationWatcherManager.Started");
      return running;
    }

    /// <summary>
    /// Body of the shared loop task. Whatever way the loop ends, the finally drains, releases
    /// references and gives back the offline hold.
    /// </summary>
    private async Task LoopInBackgroundThread(CancellationToken cancellationToken)
    {
      // The restore of active operations runs beside the loop and shares its cancellation.
      Task? activeOperationsTask = null;
      try
      {
        // Not awaited here. It runs beside the loop and is waited for in the finally.
        activeOperationsTask = StartActiveOperationsTask(cancellationToken);
        await RunLoopAsync(cancellationToken).ConfigureAwait(false);
      }
      finally
      {
        // In-flight ticks and the restore are awaited, each within the drain timeout, before the references are released.
        await Task.WhenAll(DrainInFlightTicksAsync(), 
                           AwaitActiveOperationsAsync(activeOperationsTask)).ConfigureAwait(false);
              
        // Runs after the drain, so ticks that finished during the drain have already gone through
        // Reschedule.
        ReleaseAllWatcherReferences();

        // If the manager is shutting down while it was never able to leave the offline mode, the hold would
        // stay counted forever and everything still registered would keep waiting on a loop that can no longer leave.
        _offlinePauseHolder?.Dispose();
        _offlinePauseHolder = null;
      }
    }

    /// <summary>
    /// Runs until cancellation. Each pass checks the offline state first, then pauses, then either
    /// dispatches due watchers or sleeps until the next due time or a signal.
    /// </summary>
    private async Task RunLoopAsync(CancellationToken cancellationToken)
    {
      while (!cancellationToken.IsCancellationRequested)
      {
        Interlocked.Increment(ref _loopIterations);

        try
        {
          if (await HandleOfflineStateAsync(cancellationToken).ConfigureAwait(false))
            continue; // Re-evaluate the online state before anything else.

          // While any hold is outstanding the loop does not touch the queue at all. Releasing the last hold
          // signals the wait.
          if (this.IsPaused)
          {
            TraceDebug($"PausedWaiting(Holders={Volatile.Read(ref _pauseHolderCount)}, Registered={_registeredCount})");
            // Only a signal or cancellation ends this wait. The last released hold, Register and
            // Dispose all signal.
            await WaitForScheduleChangeAsync(Timeout.InfiniteTimeSpan, cancellationToken).ConfigureAwait(false);
            continue;
          }

          var dueWatchers = PopDueWatchers(cancellationToken, out var waitTime);

          if (dueWatchers.Count > 0)
          {
            // Awaited, so no further watchers are popped while the dispatch waits for capacity.
            await DispatchDueWatchersAsync(dueWatchers, cancellationToken).ConfigureAwait(false);
          }
          else
          {
            if (DebugShowTaskLimiterOutput)
              TraceDebug($"Sleeping(WaitMs={ToMs(waitTime)}, Registered={_registeredCount})");
            var wokeUp = await WaitForScheduleChangeAsync(waitTime, cancellationToken).ConfigureAwait(false);
            if (DebugShowTaskLimiterOutput)
              TraceDebug($"WokeUp(Reason={(wokeUp ? "Signalled" : "Timeout")}, Registered={_registeredCount})");
          }
        }
        catch (OperationCanceledException) { break; }
        catch (ObjectDisposedException) { TraceDebug("LoopEnded(Reason=ObjectDisposed)"); break; } // a racing shutdown can finish the manager out from under the loop.
        catch (Exception ex)
        {
          ReportUnexpected(nameof(LoopInBackgroundThread), ex);
          // Without this delay, an error that repeats on every iteration would spin the loop.
          try { await Task.Delay(_unexpectedErrorBackoff, cancellationToken).ConfigureAwait(false); }
          catch (OperationCanceledException) { break; }
        }
      }
    }

    /// <summary>
    /// Maintains the single offline-mode pause hold and reports whether the current iteration must re-evaluate
    /// before dispatching anything. The online state is asked again after the come-back delay before the hold is
    /// released, so a short flicker back online does not end the pause.
    /// </summary>
    /// <returns>
    /// <c>true</c> - offline, or still offline after the come-back delay: the loop must re-evaluate.
    /// <c>false</c> - online (no hold, or the hold has just been released):
    /// fall through to the normal pause/dispatch handling.
    /// </returns>
    private async Task<bool> HandleOfflineStateAsync(CancellationToken cancellationToken)
    {
      var isOnlineNow = ReadIsOnlineSafe();
      if (!isOnlineNow)
      {
        // At most one offline hold exists, so repeated offline iterations do not stack holds.
        if (_offlinePauseHolder is null)
        {
          _offlinePauseHolder = PauseFurtherTasksHolder();
          TraceDebug($"OfflineModeEntered(Registered={_registeredCount})");
        }
        // Throws OperationCanceledException on shutdown, which ends RunLoopAsync.
        await Task.Delay(_comeBackOnlineDelay, cancellationToken).ConfigureAwait(false);
        return true; // Re-evaluate after the delay rather than dispatching while offline.
      }

      if (_offlinePauseHolder is null)
        return false; // Online and no offline hold to clear.

      await Task.Delay(_comeBackOnlineDelay, cancellationToken).ConfigureAwait(false); // Wait before coming back online.
      if (!ReadIsOnlineSafe())
        return true; // Still offline: keep the offline hold and re-evaluate.

      _offlinePauseHolder.Dispose();
      _offlinePauseHolder = null;
      TraceDebug($"OfflineModeLeft(Registered={_registeredCount})");
      return false;
    }

    /// <remarks>Wrapped like <see cref="IsDisposedSafe"/> because it is someone else's code and must not be able to take the loop down. It is read once per iteration rather than cached, because the answer can change.</remarks>
    private bool ReadIsOnlineSafe()
    {
      try { return _isOnlineCheckFastCacheRead(); }
      catch (Exception ex) { ReportUnexpected(nameof(ReadIsOnlineSafe), ex); return true; /* read as online */ }
    }

    /// <summary>
    /// Takes the watchers that are due off the schedule, at most as many as the parallel limit and the limiter's
    /// free slots allow (but at least one), and reports how long to sleep when none is due.
    /// </summary>
    /// <remarks>
    /// Every watcher returned is loop-owned until it is rescheduled, dropped or given back.
    /// </remarks>
    private List<ICloudOperationWatcher> PopDueWatchers(CancellationToken cancellationToken, out TimeSpan waitTime)
    {
      var now = DateTimeOffset.UtcNow;
      var dueWatchers = new List<ICloudOperationWatcher>();
      List<string>? dropReasons = null;

      waitTime = Timeout.InfiniteTimeSpan;

      // How many this iteration may pop at once: no more than the parallel limit and the limiter's free slots,
      // but at least one.
      var maxThisRound = Math.Max(1, Math.Min(_maxParallelWatcherConcurrency, LimiterHeadroomForNewTicks()));

      while (!cancellationToken.IsCancellationRequested)
      {
        if (dueWatchers.Count >= maxThisRound) break;

        var stop = false;
        ICloudOperationWatcher? popped = null;

        lock (_scheduleLocker)
        {
          ICloudOperationWatcher? candidate;
          DateTimeOffset dueTime;

          if (!_schedule.TryPeek(out candidate, out dueTime) || candidate is null)
          {
            waitTime = Timeout.InfiniteTimeSpan;
            stop = true;
          }
          else if (dueTime > now)
          {
            // Sleep until the earliest watcher is due - but never longer than _maxSleep, so an implausibly large
            // requested interval cannot end up as a sleep of that same implausible interval.
            var remaining = dueTime - now;
            if (remaining > _maxSleep) remaining = _maxSleep;

            // A sub-millisecond remainder, say 0.3 ms, is raised to 1 ms, so the semaphore wait is
            // never zero-length and the loop does not spin.
            waitTime = remaining < MinWait ? MinWait : remaining;

            stop = true;
          }
          else
          {
            _schedule.Dequeue();

            if (!_registeredWatchers.Contains(candidate))
            {
              // Unregistered while waiting in the schedule.
              (dropReasons ??= new List<string>()).Add("Unregistered");
              // The candidate is already dequeued and is never marked loop-owned, so nothing has
              // to be given back. popped stays null and the next iteration peeks again.
              continue;
            }

            // The watcher is the loop's from this point until it is rescheduled or given back, so a Register in
            // between does not put it into the schedule a second time.
            _loopOwnedWatchers.Add(candidate);
            popped = candidate;
          }
        }

        if (stop)
        {
          break;
        }

        if (popped is not null)
        {
          if (IsDisposedSafe(popped, out bool isDisposedCheckThrew))
          {
            // Dropped here, at dequeue - a disposed watcher never occupies a limiter slot and is
            // never handed to a tick task just to find out that was pointless.
            UnregisterCore(popped, releaseLoopOwnership: true);
            (dropReasons ??= new List<string>()).Add(isDisposedCheckThrew ? "IsDisposedThrew" : "Disposed");
          }
          else
          {
            dueWatchers.Add(popped);
          }
        }
      }

      if (dropReasons is not null)
        foreach (var reason in dropReasons)
          TraceDropped(reason);

      if (dueWatchers.Count > 0 && DebugShowTaskLimiterOutput)
        TraceDebug($"Due(Count={dueWatchers.Count}, MaxThisRound={maxThisRound}, Registered={_registeredCount}, MaxParallel={_maxParallelWatcherConcurrency})");

      return dueWatchers;
    }

    /// <summary>
    /// Dispatches the popped set one at a time, in schedule order, stopping at the first entry the capacity gate
    /// refuses and returning everything from that entry on to the schedule.
    /// </summary>
    /// <remarks>
    /// Everything from a refused or unreached entry on is loop-owned and is given back by whatever ends the walk -
    /// a saturated limiter, cancellation or an exception.
    /// </remarks>
    private async Task DispatchDueWatchersAsync(List<ICloudOperationWatcher> dueWatchers, CancellationToken cancellationToken)
    {
      var firstUnclaimed = 0;
      try
      {
        for (var i = 0; i < dueWatchers.Count; i++)
        {
          firstUnclaimed = i;
          // An early return leaves firstUnclaimed at i, so the finally gives back this entry and
          // every one after it.
          if (cancellationToken.IsCancellationRequested) return;

          bool capacityAvailable;
          try
          {
            capacityAvailable = await WaitForTickCapacityAsync(cancellationToken).ConfigureAwait(false);
          }
          catch (OperationCanceledException) { return; }

          if (!capacityAvailable)
          {
            // Capacity did not come within the saturation wait. Everything from here on was
            // never ticked, so returning them is the whole answer - and the delay is the backoff, so the
            // loop does not re-pop the same entries straight away. Deliberately _limiterSaturationBackoff, not
            // _unexpectedErrorBackoff: nothing failed, a saturated limiter is a normal state of the limiter.
            GiveRemainingWatchersBack(dueWatchers, i, _limiterSaturationBackoff, "LimiterSaturated");
            // Everything was already given back with the saturation backoff, so the finally must
            // not give it back again with the error backoff.
            firstUnclaimed = dueWatchers.Count;
            return;
          }

          if (cancellationToken.IsCancellationRequested) return;

          var tick = TickWatcherAsync(dueWatchers[i], cancellationToken);

          // The watcher belongs to that tick now.
          firstUnclaimed = i + 1;
          _inFlightTicks.Enqueue(tick);
        }

        firstUnclaimed = dueWatchers.Count;
      }
      finally
      {
        // However the walk ended, every entry from `firstUnclaimed` on was never ticked and is given back here.
        if (firstUnclaimed < dueWatchers.Count)
          GiveRemainingWatchersBack(dueWatchers, firstUnclaimed, _unexpectedErrorBackoff, "DispatchInterrupted");
      }
    }

    /// <param name="delay">How soon to look at the returned watchers again.</param>
    private void GiveRemainingWatchersBack(List<ICloudOperationWatcher> dueWatchers, int firstIndex, TimeSpan delay, string reason)
    {
      for (var i = firstIndex; i < dueWatchers.Count; i++)
      {
        var watcher = dueWatchers[i];
        try
        {
          Reschedule(watcher, delay);
        }
        catch (Exception ex)
        {
          ReportUnexpected("GiveRemainingWatchersBack.Reschedule", ex);
          try { UnregisterCore(watcher, releaseLoopOwnership: true); }
          catch (Exception ex2) { ReportUnexpected("GiveRemainingWatchersBack.UnregisterCore", ex2); }
        }
      }

      TraceDebug($"DispatchDeferred(Count={dueWatchers.Count - firstIndex}, DelayMs={ToMs(delay)}, Reason={reason})");
    }

    /// <remarks>
    /// Free slots of the shared limiter, read live so that a finishing tick is reflected immediately;
    /// unlimited when there is no limiter.
    /// </remarks>
    private int LimiterHeadroomForNewTicks() => _subtaskLimiter?.AvailableCount ?? int.MaxValue;

    /// <summary>
    /// Waits until there is a free parallel slot and, while ticks are in flight, a free limiter slot to run one more tick.
    /// Returns <c>false</c> when the limiter stayed saturated for the whole saturation wait.
    /// </summary>
    /// <remarks>
    /// With the parallel limit reached, the wait for a finishing tick has no time-out. With only the limiter
    /// saturated, the wait is bounded by <see cref="_limiterSaturationWait"/>, since the slots may be held by
    /// work this loop did not start.
    /// </remarks>
    private async Task<bool> WaitForTickCapacityAsync(CancellationToken cancellationToken)
    {
      bool overMeanwhileCompleted;
      while (true)
      {
        PruneCompletedTicks();
        var isParallelLimitReached = _inFlightTicks.Count >= _maxParallelWatcherConcurrency;
        // The limiter only counts as full while at least one tick of this loop is in flight. Both
        // wait branches below need a tick to wait for, because Task.WhenAny throws on an empty
        // set. A reached parallel limit already implies at least one, since the limit is at least
        // 1.
        var isSubtaskLimiterAtCapacity = _inFlightTicks.Count > 0 && LimiterHeadroomForNewTicks() == 0;

        if (!isParallelLimitReached && !isSubtaskLimiterAtCapacity)
          return true;

        if (DebugShowTaskLimiterOutput)
          TraceDebug($"WaitingForTickCapacity(InFlight={_inFlightTicks.Count}/{_maxParallelWatcherConcurrency}, LimiterFree={LimiterHeadroomForNewTicks()})");

        var anyInFlightTickCompleted = Task.WhenAny(_inFlightTicks);

        if (isParallelLimitReached)
        {
          // Every parallel slot is taken: wait for one of the ticks to finish.
          await anyInFlightTickCompleted.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        else
        {
          // Limiter saturated while ticks are in flight: wait for one of them to finish, but only for so long.
          try
          {
            // On timeout only this wait ends. The ticks keep running.
            await anyInFlightTickCompleted.WaitAsync(_limiterSaturationWait, cancellationToken).ConfigureAwait(false);
          }
          catch (TimeoutException)
          {
            overMeanwhileCompleted = false;
            break;
          }
        }
      }
      return overMeanwhileCompleted;
    }

    /// <remarks>Drops finished tick tasks from the in-flight queue, keeping the order of the rest.</remarks>
    private void PruneCompletedTicks()
    {
      // The count is captured once, so tasks put back are not looked at again. Example: three
      // ticks with the middle one finished leaves two, in their original order.
      for (int i = _inFlightTicks.Count, k = 0; k < i; k++)
      {
        var tickTask = _inFlightTicks.Dequeue();
        if (!tickTask.IsCompleted) _inFlightTicks.Enqueue(tickTask);
      }
    }

    /// <remarks>
    /// Waits for the in-flight ticks within the drain timeout - and is never cancelled, so a tick can always run to
    /// the end in its own `finally`.
    /// </remarks>
    private async Task DrainInFlightTicksAsync()
    {
      try
      {
        PruneCompletedTicks();
        if (_inFlightTicks.Count == 0) return;

        TraceDebug($"DrainingTicks(InFlight={_inFlightTicks.Count})");

        var ticks = _inFlightTicks.ToArray();
        // WaitAsync without a token: the timeout only ends this wait, and the ticks themselves
        // keep running.
        await Task.WhenAll(ticks).WaitAsync(_drainTimeout).ConfigureAwait(false);
      }
      catch (TimeoutException)
      {
        TraceDebug($"DrainingTicksTimedOut"
                 + $"(InFlight={_inFlightTicks.Count},"
                 + $" AfterMs={(long)_drainTimeout.TotalMilliseconds})");
      }
      catch (OperationCanceledException) { }
      catch (Exception ex) { ReportUnexpected(nameof(DrainInFlightTicksAsync), ex); }
      finally
      {
            // Cleared whatever happened. After a timeout, ticks that are still running are simply
            // no longer tracked.
            _inFlightTicks.Clear();
      }
    }

    /// <summary>
    /// Starts the one-off initialization of active treatments, off the loop. Returns <c>null</c> when there is
    /// nothing to initialize.
    /// </summary>
    private Task? StartActiveOperationsTask(CancellationToken cancellationToken)
    {
      var statusSourcesToInitialize = Volatile.Read(ref _pendingStatusSources);
      if (statusSourcesToInitialize is null || statusSourcesToInitialize.Count <= 0) return null;

      try
      {
        TraceDebug($"StartActiveOperationsTaskBegins()");
        // If the token is already cancelled, this task is cancelled without running, and
        // AwaitActiveOperationsAsync treats that as cancellation.
        return Task.Run(async () =>
        {
          try
          {
            cancellationToken.ThrowIfCancellationRequested();
            await InitializeActiveOperationsAsync(cancellationToken).ConfigureAwait(false);
          }
          catch (Exception ex) when (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex) || ExceptionHelper.FindInnerExceptionOfType<ObjectDisposedException>(ex) is not null)
          {
            // Shutdown or a disposed data access: there is nothing to restore.
          }
          catch (Exception ex)
          {
            ReportUnexpected(nameof(InitializeActiveOperationsAsync), ex);
          }
        }, cancellationToken);
      }
      catch (Exception ex) { ReportUnexpected(nameof(StartActiveOperationsTask), ex); return null; }

    }

    /// <summary>
    /// Queries the active treatments once and starts Initialize on each pending source whose
    /// treatment is among them.
    /// </summary>
    private async Task InitializeActiveOperationsAsync(CancellationToken cancellationToken)
    {
      // One query for all treatments with an active job, instead of one per source.
      var activeTreatmentIds = new HashSet<long>((await _cloudOperationStateDao.GetTreatmentIdsWithJobStatusAsync(ActiveJobStatuses, cancellationToken).ConfigureAwait(false))
                                               ?? new List<long>());
      cancellationToken.ThrowIfCancellationRequested();
      if (activeTreatmentIds.Count > 0)
      {
        TraceDebug($"StartActiveOperationsTaskFoundActiveTreatmentIds(Active={activeTreatmentIds.Count})");
        LogStatistic("AIDesign.CloudOperationWatcherManager.StartedWithActiveCases");
        LogStatisticWithCount("AIDesign.CloudOperationWatcherManager.StartedWithActiveCasesCount", activeTreatmentIds.Count);
      }
      else
      {
        TraceDebug("StartActiveOperationsTaskFoundNoActiveTreatmentIds()");
        LogStatistic("AIDesign.CloudOperationWatcherManager.StartedWithoutActiveCases");
      }

      // Exactly one of this method and ReleaseAllWatcherReferences gets the list. The other sees
      // null.
      var statusSourcesToInitialize = Interlocked.Exchange(ref _pendingStatusSources, null);
      if (statusSourcesToInitialize is null)
      {
        // ReleaseAllWatcherReferences got there first: shutdown started while this task was still pending.
        TraceDebug("StartActiveOperationsTaskDone(Reason=SourcesReleased)");
        return;
      }

      var initialized = 0;
      foreach (var source in statusSourcesToInitialize)
      {
        if (cancellationToken.IsCancellationRequested) break;

        // Sources whose treatment has no active job are not initialized.
        if (activeTreatmentIds.Contains(source.TreatmentRecordId))
        {
          try
          {
            // Not awaited; a failure is reported when the task completes.
            source.Initialize().Forget("InitializeActiveOperationsAsync");
            initialized++;
          }
          catch (ObjectDisposedException)
          {
            // A source can be disposed between the query above and here.
          }
          catch (Exception ex) when (!ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
          {
            ErrorReporting.HandleException(ex, true);
          }
        }
      }

      TraceDebug($"StartActiveOperationsTaskDone(Active={activeTreatmentIds.Count}, Initialized={initialized})");
      ErrorReporting.AddSessionEvent($"AIDesignActiveCloudOperations(Active={activeTreatmentIds.Count}, Initialized={initialized}, Sources={statusSourcesToInitialize.Count})");
    }

    /// <summary>Waits - within <see cref="_drainTimeout"/> - for the restore to finish, so the references are released after it rather than while it is still running.</summary>
    private async Task AwaitActiveOperationsAsync(Task? activeOperationsTask)
    {
      if (activeOperationsTask is null) return;
      try
      {
        // The check only decides whether to trace. The wait below is bounded either way.
        if (activeOperationsTask.IsCompleted is false)
        {
          TraceDebug($"DrainingActiveOperations()");
        }
        await activeOperationsTask.WaitAsync(_drainTimeout).ConfigureAwait(false);
      }
      catch (TimeoutException) { TraceDebug($"DrainingActiveOperationsTimedOut(AfterMs={(long)_drainTimeout.TotalMilliseconds})"); }
      catch (Exception ex) when (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex)) { TraceDebug($"ActiveOperationsCancelled()"); }
      catch (Exception ex) { ReportUnexpected(nameof(AwaitActiveOperationsAsync), ex); }
    }

    /// <summary>
    /// Runs one tick of a watcher on its own task and reschedules it from the result, or drops it when it has no further
    /// reason to be ticked at all.
    /// </summary>
    private async Task TickWatcherAsync(ICloudOperationWatcher watcher, CancellationToken cancellationToken)
    {
      try
      {
        if (cancellationToken.IsCancellationRequested) return;

        if (IsDisposedSafe(watcher, out bool isDisposedCheckThrew))
        {
          UnregisterCore(watcher, releaseLoopOwnership: true);
          TraceDropped(isDisposedCheckThrew ? "IsDisposedThrew" : "Disposed");
          return;
        }

        // Covers an Unregister between the pop and the start of this task.
        if (!IsRegistered(watcher))
        {
          UnregisterCore(watcher, releaseLoopOwnership: true);
          TraceDropped("UnregisteredBeforeDispatch");
          return;
        }

        if (this.IsPaused)
        {
          // Paused after the watcher was popped: it is looked at again after the minimum interval.
          Reschedule(watcher, _minRescheduleInterval);
          TraceDebug($"TickSkippedWhilePaused(Holders={Volatile.Read(ref _pauseHolderCount)})");
          return;
        }

        var tickIndex = Interlocked.Increment(ref _tickIndex);
        var rescheduleTime = await TickWatcherAsyncNoException(watcher, tickIndex, cancellationToken);
        // Null means cancelled or dropped. A watcher cancelled mid-tick stays loop-owned until
        // ReleaseAllWatcherReferences clears every set.
        if (rescheduleTime is null) return;

        // Timeout.InfiniteTimeSpan (-1 ms) is the watcher saying it is done. Any other value below
        // the floor is raised to the floor in Reschedule, so -5 s becomes the minimum interval.
        if (rescheduleTime.Value == Timeout.InfiniteTimeSpan)
        {
          // No further ticks
          UnregisterCore(watcher, releaseLoopOwnership: true);
          TraceDropped("InfiniteTimeSpan");
          return;
        }

        Reschedule(watcher, rescheduleTime.Value);
      }
      catch (Exception ex)
      {
        ReportUnexpected(nameof(TickWatcherAsync), ex);
        try
        {
          Reschedule(watcher, _unexpectedErrorBackoff);
        }
        catch (Exception ex2)
        {
          ReportUnexpected($"{nameof(TickWatcherAsync)}.{nameof(Reschedule)}", ex2);
          // Last resort, so that a watcher that cannot be rescheduled does not stay loop-owned and
          // registered without ever ticking again.
          try { UnregisterCore(watcher, releaseLoopOwnership: true); } catch (Exception ex3) { ReportUnexpected($"{nameof(TickWatcherAsync)}.{nameof(UnregisterCore)}", ex3); }
        }
      }
    }

    /// <summary>Runs the watcher's tick. Returns <c>null</c> when the tick was cancelled or failed and nothing is left to do.</summary>
    private async Task<TimeSpan?> TickWatcherAsyncNoException(ICloudOperationWatcher watcher, long tickIndex, CancellationToken cancellationToken)
    {
        var tickStopwatch = Stopwatch.GetTimestamp();
        TimeSpan rescheduleTime;
        var inFlight = Interlocked.Increment(ref _inFlightTickCount);
        try
        {
          if (DebugShowTaskLimiterOutput)
            TraceDebug($"TickStarted(TickIndex={tickIndex}, InFlight={inFlight}/{_maxParallelWatcherConcurrency}, Registered={_registeredCount})");

          // Returns the interval until the next tick, or Timeout.InfiniteTimeSpan when no further
          // tick is wanted.
          rescheduleTime = await watcher.OnTickAsync(cancellationToken).ConfigureAwait(false);      
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
          // Cancellation is a lifecycle signal, not a failed tick.
          return null;
        }
        catch (Exception ex)
        {
          // A watcher that throws from `OnTickAsync` would otherwise be rescheduled unchanged and keep throwing,
          // so it is dropped from the loop instead.
          UnregisterCore(watcher, releaseLoopOwnership: true);
          if (DebugShowTaskLimiterOutput)
            TraceDebug($"TickFailed(TickIndex={tickIndex}, Dropped=true, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");
          TraceDropped("TickFailed");
          return null;
        }
        finally
        {
          // The count is decremented on every exit of the tick.
          Interlocked.Decrement(ref _inFlightTickCount);
        }

        if (DebugShowTaskLimiterOutput)
        {
          long elapsedMs = (long)Stopwatch.GetElapsedTime(tickStopwatch).TotalMilliseconds;
          TraceDebug($"TickFinished(TickIndex={tickIndex}, ElapsedMs={elapsedMs}, NextMs={ToMs(rescheduleTime)}, InFlight={Volatile.Read(ref _inFlightTickCount)}/{_maxParallelWatcherConcurrency})");
        }

        return rescheduleTime;
    }

    /// <summary>
    /// Puts a watcher back into the schedule a given <see cref="TimeSpan"/> from now, but no sooner than the minimum
    /// reschedule interval. A watcher that is disposed or no longer registered is dropped instead.
    /// </summary>
    private void Reschedule(ICloudOperationWatcher watcher, TimeSpan delay)
    {
      // After cancellation nothing goes back into the schedule. The watcher stays in the sets
      // until ReleaseAllWatcherReferences clears them.
      if (_cancellationTokenSource.IsCancellationRequested) return;

      // Example: with a 2 s floor, a requested 500 ms becomes 2 s.
      if (delay < _minRescheduleInterval) delay = _minRescheduleInterval;

      // Saturate rather than overflow: a large reschedule interval added to 'DateTimeOffset.UtcNow'
      // would otherwise throw 'ArgumentOutOfRangeException'.
      var now = DateTimeOffset.UtcNow;
      var dueTime = delay < DateTimeOffset.MaxValue - now ? now + delay : DateTimeOffset.MaxValue;

      // Read outside the lock: IsDisposed is the watcher's own code.
      var isDisposed = IsDisposedSafe(watcher, out _);
      lock (_scheduleLocker)
      {
        // Whatever comes of it, this loop no longer owns the watcher as of this point.
        _loopOwnedWatchers.Remove(watcher);
        // Unregistered while its tick ran, or disposed meanwhile: it is dropped here instead of
        // being enqueued.
        if (isDisposed || !_registeredWatchers.Contains(watcher))
        {
          if (_registeredWatchers.Remove(watcher))
            _registeredCount = _registeredWatchers.Count;
          return;
        }
        _schedule.Enqueue(watcher, dueTime);
      }

      SignalScheduleChanged();
    }

    // ========================================================================
    // Internals
    // ========================================================================

    /// <summary>Wakes the loop (idempotent). Only one permit ever exists, so a burst of signals collapses to one iteration.</summary>
    private void SignalScheduleChanged()
    {
      lock (_signalLocker)
      {
        // The semaphore's maximum count is 1, so a second Release would throw
        // SemaphoreFullException. The flag keeps at most one permit outstanding until a successful
        // wait clears it.
        if (_signalPending) return;
        _signalPending = true;

        try
        {
          _scheduleChanged.Release();
        }
        catch (Exception)
        {
          // The release failed (for example after dispose); a later signal may try again.
          _signalPending = false;
        }
      }
    }

    /// <summary>Waits for a schedule signal or the given time - whichever comes first. Returns <c>true</c> when signalled.</summary>
    private async Task<bool> WaitForScheduleChangeAsync(TimeSpan waitTime, CancellationToken cancellationToken)
    {
      // Throws OperationCanceledException on cancellation. An infinite waitTime is allowed.
      bool signalled = await _scheduleChanged.WaitAsync(waitTime, cancellationToken).ConfigureAwait(false);

      if (signalled)
      {
        // Cleared so that the next change can signal again.
        lock (_signalLocker) _signalPending = false;
      }

      return signalled;
    }

    /// <summary>
    /// Reads <see cref="ICloudOperationWatcher.IsDisposed"/>, which is someone else's code and could throw.
    /// A watcher whose check throws is treated as disposed; <paramref name="threw"/> tells which case it was.
    /// </summary>
    private bool IsDisposedSafe(ICloudOperationWatcher watcher, out bool threw)
    {
      try
      {
        threw = false;
        return watcher.IsDisposed;
      }
      catch (Exception ex)
      {
        threw = true;
        ReportUnexpected($"{nameof(ICloudOperationWatcher)}.{nameof(ICloudOperationWatcher.IsDisposed)}", ex);
        return true; // treat as disposed
      }
    }

    /// <summary>
    /// Number of times the loop has woken up to consider the schedule.
    /// Exposed so a test can assert the loop is idle and does not spin.
    /// </summary>
    internal long LoopIterationCount => Volatile.Read(ref _loopIterations);

    /// <summary>Number of registered watchers. Testing only.</summary>
    internal int RegisteredWatcherCount { get { lock (_scheduleLocker) return _registeredWatchers.Count; } }

    /// <summary>Number of watchers waiting in the schedule. Testing only.</summary>
    internal int ScheduledWatcherCount { get { lock (_scheduleLocker) return _schedule.Count; } }

    /// <summary>Number of watchers the loop currently owns (dequeued and not yet rescheduled or given back) - a watcher being ticked is in neither other count. Testing only.</summary>
    internal int LoopOwnedWatcherCount { get { lock (_scheduleLocker) return _loopOwnedWatchers.Count; } }

    /// <summary>All counts in one critical section. Testing only: a test that reads them one at a time can interleave against
    /// the loop and see a combination that never existed.
    /// </summary>
    internal (int Registered, int Scheduled, int LoopOwned, int LoopOwnedAndRegistered, int LoopOwnedUnregistered) SnapshotCounts()
    {
      lock (_scheduleLocker)
      {
        var loopOwnedAndRegistered = 0;
        foreach (var watcher in _loopOwnedWatchers)
          if (_registeredWatchers.Contains(watcher)) loopOwnedAndRegistered++;

        return (_registeredWatchers.Count, _schedule.Count, _loopOwnedWatchers.Count, loopOwnedAndRegistered, _loopOwnedWatchers.Count - loopOwnedAndRegistered);
      }
    }

    /// <summary>
    /// The configured degree of parallelism, which the in-flight tick count is asserted against. Testing only.
    /// </summary>
    internal int MaxParallelWatcherConcurrency => _maxParallelWatcherConcurrency;

    /// <summary>The in-flight tick count, the parallel limit and the bound a test asserts against, in one read. Testing only.</summary>
    internal (int InFlightWatchers, int ParallelLimit, int Bound) SnapshotBounds() => (_inFlightTicks.Count, _maxParallelWatcherConcurrency, _maxParallelWatcherConcurrency * 2);

    /// <summary>Ticks currently queued and not yet claimed by <see cref="DrainInFlightTicksAsync"/>. Testing only.</summary>
    internal int InFlightTickQueueLength => _inFlightTicks.Count;

    // ========================================================================
    // Diagnostics
    // ========================================================================
    private static long ToMs(TimeSpan value) => value == Timeout.InfiniteTimeSpan ? -1 : (long)value.TotalMilliseconds;

    private static void TraceDebug(string message)
    {
      try
      {
        // Read from the settings on every call, so switching it takes effect at once.
        if (DebugShowTaskLimiterOutput)
          Trace.WriteLine($"{nameof(CloudOperationWatcherManager)}.{message}");
      }
      catch { /* Tracing must never break the work it is observing. */ }
    }

    private void TraceDropped(string reason) => TraceDebug($"Dropped(Reason={reason}, Registered={_registeredCount})");

    /// <summary>
    /// Reports, once, that sources were passed to <see cref="StartAsync"/> which do not register their watchers with this manager.
    /// </summary>
    private void ReportForeignStatusSources(int foreign, int accepted)
    {
      try
      {
        TraceDebug($"StartAsyncForeignStatusSourcesDropped(Count={foreign}, Accepted={accepted})");

        // Once per manager. Later calls only trace.
        if (Interlocked.Exchange(ref _foreignStatusSourcesReported, 1) is 0)
          ErrorReporting.HandleException(new InvalidOperationException(
            $"{foreign} status source(s) passed to {nameof(StartAsync)} of {nameof(CloudOperationWatcherManager)} " +
            $"do not register their watchers with this manager, so initializing them here would not put them under " +
            $"its control. They were ignored - pass sources that were constructed with this manager."), true);
      }
      catch { /* Reporting must never break the start. */ }
    }

    /// <summary>Asks a source whether it actually points at this manager. Someone else's code: an implementation that throws counts as a foreign one.</summary>
    private bool IsRegisteringWithThisManagerSafe(IAIDesignOperationStatusSource source)
    {
      try
      {
        return source.RegistersWatchersWith(this);
      }
      catch (Exception ex)
      {
        ReportUnexpected(nameof(IAIDesignOperationStatusSource.RegistersWatchersWith), ex);
        return false;
      }
    }

    /// <summary>
    /// Counts a lifecycle event the same way the rest of the application counts usage, rather than only on the
    /// <see cref="Trace"/>, which nobody gathers from a customer's machine.
    /// </summary>
    private static void LogStatistic(string name)
    {
      try
      {
        SolverenAppInfo.StatisticsLogUsage(name);
      }
      catch { /* Statistics must never break the caller. */ }
    }

    /// <summary>
    /// Records a count with the usage statistics; negative counts are recorded as zero.
    /// </summary>
    private static void LogStatisticWithCount(string name, int count)
    {
      try
      {
        // The cast to uint would turn -1 into 4294967295. Max records it as 0 instead.
        SolverenAppInfo.StatisticsLogUsageWithCount(name, (uint)Math.Max(0, count));
      }
      catch { /* as above */ }
    }

    private void ReportUnexpected(string where, Exception ex)
    {
      try
      {
        TraceDebug($"UnexpectedError(Where={where}, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");

        // Only the first one - a broken listener would otherwise ring once per iteration or once per watcher.
        if (Interlocked.Exchange(ref _unexpectedErrorReported, 1) is 0)
          ErrorReporting.HandleException(new Exception($"{nameof(CloudOperationWatcherManager)}.{where}", ex), true);
      }
      catch { /* Reporting must never break the work it is observing. */ }
    }

    /// <summary>
    /// Releases every watcher this manager still holds, and the status sources not yet initialized.
    /// </summary>
    private void ReleaseAllWatcherReferences()
    {
      // Pending sources will never be consumed now.
      Interlocked.Exchange(ref _pendingStatusSources, null);

      lock (_scheduleLocker)
      {
        _registeredWatchers.Clear();
        _loopOwnedWatchers.Clear();
        _schedule.Clear();
        _registeredCount = 0;
      }

      // Shutdown statistic: counted once, and only if the loop was started.
      if (Interlocked.CompareExchange(ref _lifecycleStatisticState, LifecycleShutdownRecorded, LifecycleStarted) is LifecycleStarted)
        LogStatistic("AIDesign.CloudOperationWatcherManager.Shutdown");
    }

    public void Dispose()
    {
      // Cancel on an already disposed source throws, for example on a Dispose after the loop's
      // continuation has run.
      try { _cancellationTokenSource.Cancel(); } catch { }

      // Don't wait out the rest of the schedule: the loop sees the flag when the wait ends.
      SignalScheduleChanged();
      // Released at once without waiting for the loop. The loop's finally calls it again, and that
      // second call finds nothing left.
      ReleaseAllWatcherReferences();

      // Dispose the token and the semaphore here only when the loop never started; otherwise its continuation does.
      bool neverStarted;
      // Read under the start lock so that it is consistent with StartAsync.
      lock (_startLocker) { neverStarted = _running is null; }

      if (neverStarted)
      {
        try { _cancellationTokenSource.Dispose(); } catch { /* Nothing else can be done. */ }
        try { _scheduleChanged.Dispose(); } catch { }
      }
    }

    /// <summary>
    /// The bracket around a pause that a caller (or this class itself, while offline) holds for its own lifetime.
    /// The manager goes back to ticking only when the last one of these is disposed.
    /// </summary>
    /// <remarks>
    /// Idempotent: a second Dispose cannot give back a pause that a different holder still has.
    /// </remarks>
    private sealed class PauseHolder : IDisposable
    {
      private CloudOperationWatcherManager? _owner;

      public PauseHolder(CloudOperationWatcherManager owner) => _owner = owner;

      /// <summary>
      /// The exchange makes a second Dispose a no-op, so it cannot decrement the count on behalf of
      /// another holder.
      /// </summary>
      public void Dispose() => Interlocked.Exchange(ref _owner, null)?.ReleasePauseHolder();
    }
  }
}
