/*
 * Limits how many callers may hold a slot at once, using a SemaphoreSlim sized to the limit.
 * WaitAsync can first delay, then waits for a slot while watching both the caller's token and
 * disposal. It returns a handle whose Dispose releases the slot. Counters for calls and waiters
 * feed trace messages, which are written only when the debug setting was on at construction.
 * Dispose runs its body once: it cancels pending waits and disposes the semaphore, after which the
 * count properties report 0.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils;

namespace SylaNex.AIFeatures.Utilities;

public sealed class GenericLimiter: IDisposable
{
    private readonly SemaphoreSlim _throttle;
    
    private readonly int _throttleLimit;

    private readonly string _nameOfLimiter;

    /// <summary>
    /// Incremented by each WaitAsync call that gets past the optional delay; it appears only in
    /// trace output.
    /// </summary>
    private long _concurrencyCallIndex = 0;

    private long _concurrencyWaitingCount = 0;

    /// <summary>
    /// Set from 0 to 1 once by Dispose through CompareExchange, and read with Volatile.Read by the
    /// other members.
    /// </summary>
    private int _isDisposing = 0;

    /// <summary>
    /// Cancelled by Dispose so that callers still waiting for a slot wake up instead of waiting on
    /// a disposed semaphore.
    /// </summary>
    private readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();

    public int ThrottleLimit => _throttleLimit;

    public int ConcurrentCount
    {
        get
        {
            try
            {
                if (Volatile.Read(ref _isDisposing) == 1)
                {
                    return 0;
                }

                // With a limit of 4 and a CurrentCount of 1, three slots are held.
                return (_throttleLimit - _throttle.CurrentCount);
            }
            catch(ObjectDisposedException)
            {
                return 0;
            }
        }
    }

    public int AvailableCount
    {
        get
        {
            try
            {
                if (Volatile.Read(ref _isDisposing) == 1)
                {
                    return 0;
                }

                return _throttle.CurrentCount;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
        }
    }

    public int ConcurrencyWaitingCount => (int)Interlocked.Read(ref _concurrencyWaitingCount);

    /// <summary>
    /// The setting is read once, when the instance is created; later changes to it do not affect
    /// this limiter.
    /// </summary>
    private bool DebugShowTaskLimiterOutput = Config.ApplicationSettings.DebugShowTaskLimiterOutput;


    public GenericLimiter(int maxConcurrency, string nameOfLimiter)
    {
        // Limits below 1 are raised to 1, so 0 or -5 still allow one holder.
        maxConcurrency = Math.Max(1, maxConcurrency);
        _throttleLimit = maxConcurrency;
        _throttle = new SemaphoreSlim(maxConcurrency, maxConcurrency);
        _nameOfLimiter = nameOfLimiter;
    }

    public async Task<IDisposable> WaitAsync(CancellationToken cancellationToken = default, TimeSpan initialDelayBeforeAcquiringLock = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The delay honors the token, so cancelling during the delay throws before any counters
        // change.
        if (initialDelayBeforeAcquiringLock > TimeSpan.Zero)
        {
            await Task.Delay(initialDelayBeforeAcquiringLock, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }

        Interlocked.Increment(ref _concurrencyCallIndex);

        bool showedWarning = false;

        // This snapshot decides only whether the waiting messages are traced; it does not affect
        // acquisition.
        if (_throttle.CurrentCount == 0)
        {
            showedWarning = true;

            if (DebugShowTaskLimiterOutput)
            {
                Trace.WriteLine($"GenericLimiter(WaitingLimitReachedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount})");
            }
        }

        try
        {
            Interlocked.Increment(ref _concurrencyWaitingCount);

            // Linking both tokens lets either caller cancellation or limiter disposal end the
            // wait.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposeCts.Token);

            await _throttle.WaitAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Disposal takes precedence: any failure while the limiter is being disposed is turned
            // into an OperationCanceledException.
            if (Volatile.Read(ref _isDisposing) == 1)
            {

                if (DebugShowTaskLimiterOutput)
                {
                    Trace.WriteLine($"GenericLimiterCancelWhileDisposed(WaitingLimitReachedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount}, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");
                }

                throw new OperationCanceledException("GenericLimiter.DisposedWhileWaitingWhichIsCancel");
            }

            if (cancellationToken.IsCancellationRequested)
            {
                if (DebugShowTaskLimiterOutput)
                {
                    Trace.WriteLine($"GenericLimiterCancelWhileWaitAsync(WaitingLimitReachedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount}, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");
                }

                // Rethrows as cancellation tied to the caller's token rather than the linked one.
                cancellationToken.ThrowIfCancellationRequested();
            }
            else
            {
                if (DebugShowTaskLimiterOutput)
                {
                    Trace.WriteLine($"GenericLimiterCancelWhileWaitAsyncUnexpectedException(WaitingLimitReachedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount}, Exception={ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex)})");
                }

                throw;
            }
        }
        finally
        {
            // The waiting count is decremented on both success and failure, so it counts only
            // callers currently blocked.
            Interlocked.Decrement(ref _concurrencyWaitingCount);
        }

        // If the caller cancelled just after a slot was granted, the slot is given back before
        // throwing, so no slot stays held without a handle to release it.
        if (cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Release can throw if the limiter was disposed meanwhile; that error is ignored.
                _throttle.Release();
            }
            catch { }

            cancellationToken.ThrowIfCancellationRequested();
        }

        if (showedWarning && DebugShowTaskLimiterOutput)
        {
            Trace.WriteLine($"GenericLimiter(WaitingLimitAndReachedAndResolvedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount})");
        }

        // Disposing the handle is the only way a granted slot is returned; release errors after
        // disposal are ignored.
        return new DisposableAction(() =>
        {
            try
            {
                _throttle.Release();
            }
            catch { }
        });
    }

    public void Dispose()
    {
        // Only the first call passes this exchange, so repeated Dispose calls do nothing.
        if (Interlocked.CompareExchange(ref _isDisposing, 1, 0) == 0)
        {
            if (DebugShowTaskLimiterOutput)
            {
                Trace.WriteLine($"GenericLimiterDisposing(WaitingLimitAndReachedAndResolvedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount})");

                try
                {
                    // Held or waiting slots at disposal are reported through ErrorReporting, but
                    // only when debug output is enabled.
                    int currentConcurrentCount = _throttleLimit - _throttle.CurrentCount;

                    int waitingCount = ConcurrencyWaitingCount;

                    if (currentConcurrentCount > 0 || waitingCount > 0)
                    {
                        Trace.WriteLine($"GenericLimiterDisposingWithConcurrentElements(WaitingLimitAndReachedAndResolvedFor={_nameOfLimiter}, Limit={_throttleLimit}, CallIndex={_concurrencyCallIndex}, WaitingCount={_concurrencyWaitingCount})");
                        ErrorReporting.HandleException(new Exception("GenericLimiter '" + _nameOfLimiter + "' is being disposed while there are still concurrent elements or waiting elements. This may indicate a bug in the code that uses the GenericLimiter."));
                    }
                }
                catch { }
            }

            // Cancelling before disposing the semaphore lets waiters leave through the linked
            // token.
            _disposeCts.Cancel();

            _throttle.Dispose();

        }
    }
}
