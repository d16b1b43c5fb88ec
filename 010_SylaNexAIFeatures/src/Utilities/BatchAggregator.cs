/*
 * Collects single requests into batches and runs one batch call for them, giving each caller the
 * response at its request's position. Process adds each request to a buffer while holding an async
 * lock. The first buffered request starts a one-shot timer of batchDelay. Reaching batchSize, or
 * the timer firing, flushes the buffer. FlushCore copies and clears the buffer, stops the timer
 * and runs the batch function on a pool task. That task then completes each caller's completion
 * source, or fails or cancels every one of them. DisposeAsync flushes whatever is left and makes
 * later Process calls throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.Utilities;

public class BatchAggregator<TRequest, TResponse> : IAsyncDisposable
{
    /// <summary>
    /// Pairs a request with the completion source its caller awaits and with the caller's token,
    /// which is used both for batch-level cancellation and for deciding whether a failed item ends
    /// as cancelled.
    /// </summary>
    private record BatchItem(
        TRequest Request,
        TaskCompletionSource<TResponse> Tcs,
        CancellationToken CancellationToken );

    private readonly int _batchSize;
    private readonly TimeSpan _batchDelay;
    private readonly Func<IReadOnlyList<TRequest>, CancellationToken, Task<IReadOnlyList<TResponse>>> _processBatch;
    private readonly List<BatchItem> _buffer = new(); // guarded by _lock
    private readonly Timer _timer;
    /// <summary>
    /// Used as an async mutex with one slot; it serializes buffer changes, timer re-arming and the
    /// disposed check across Process, the timer flush and DisposeAsync.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    private bool _disposed;

    public BatchAggregator(
        int batchSize,
        TimeSpan batchDelay,
        Func<IReadOnlyList<TRequest>, CancellationToken, Task<IReadOnlyList<TResponse>>> processBatch )
    {
        _batchSize = batchSize;
        _batchDelay = batchDelay;
        _processBatch = processBatch;

        // The timer is created without a schedule; only Process arms it. The callback discards the
        // Flush task.
        _timer = new Timer( _ => _ = Flush() );
    }

    public async Task<TResponse> Process( TRequest request, CancellationToken cancellationToken )
    {
        // Continuations run asynchronously, so completing one caller in the dispatch loop does not
        // run that caller's code inline and hold up the remaining results.
        var tcs = new TaskCompletionSource<TResponse>( TaskCreationOptions.RunContinuationsAsynchronously );
        // The caller's token only aborts waiting for the lock here. Once the request is buffered,
        // the await below does not observe the token by itself.
        await _lock.WaitAsync( cancellationToken );
        try
        {
            ObjectDisposedException.ThrowIf( _disposed, this );

            _buffer.Add( new BatchItem( request, tcs, cancellationToken ) ); // guarded

            // Only the first request arms the timer, so the delay counts from the oldest buffered
            // item. With a 50 ms delay, requests at 0 ms and 30 ms both flush at 50 ms unless the
            // size limit is hit first.
            if( _buffer.Count == 1 )
            {
                _ = _timer.Change( _batchDelay, Timeout.InfiniteTimeSpan );
            }

            if( _buffer.Count >= _batchSize )
            {
                // The returned task is not awaited here, so the lock is released while the batch
                // runs in the background.
                FlushCore();
            }
        }
        finally
        {
            _ = _lock.Release();
        }

        return await tcs.Task;
    }

    private async Task Flush()
    {
        await _lock.WaitAsync();
        try
        {
            // Here the batch task is awaited inside the lock, so a timer-triggered flush blocks
            // new Process calls until the batch function and dispatch finish.
            await FlushCore();
        }
        finally
        {
            _ = _lock.Release();
        }
    }

    private Task FlushCore()
    {
        if( _buffer.Count == 0 )
        {
            return Task.CompletedTask;
        }

        // The snapshot is taken before the buffer is cleared, so the background task owns its own
        // list while new requests fill the buffer.
        List<BatchItem> batch = [.. _buffer];

        // Stopping the timer keeps a pending tick from flushing the next batch early; the next
        // first request re-arms it.
        _ = _timer.Change( Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan );

        _buffer.Clear();

        return Task.Run( async () =>
        {
            using var cts = new CancellationTokenSource();

            // Link cancellation tokens
            List<CancellationToken> tokens = batch.All( b => b.CancellationToken.CanBeCanceled ) ? [.. batch.Select( b => b.CancellationToken ).Distinct()] : [];
            // The work is cancelled only after every distinct cancellable token fires. For
            // example, two requests on token A and one on B cancel only once both A and B fire.
            // With no cancellable tokens, or if any request's token cannot be cancelled, it never
            // cancels.
            int remainingActive = tokens.Count;

            List<CancellationTokenRegistration> registrations = tokens.ConvertAll( token =>
                token.Register( () =>
                {
                    if( Interlocked.Decrement( ref remainingActive ) == 0 )
                    {
                        // all requests are dead -> cancel the work
                        cts.Cancel();
                    }
                } ) );

            try
            {
                List<TRequest> requests = batch.ConvertAll( b => b.Request );

                IReadOnlyList<TResponse> responses = await _processBatch( requests, cts.Token );

                // Responses are matched to requests by index, so the batch function must return
                // exactly one response per request, in order. A mismatch fails every item through
                // the catch below.
                if( responses.Count != batch.Count )
                {
                    throw new InvalidOperationException( "Response count mismatch" );
                }

                // dispatch results
                for( int i = 0; i < batch.Count; i++ )
                {
                    _ = batch[i].Tcs.TrySetResult( responses[i] );
                }
            }
            catch( Exception ex )
            {
                foreach( var item in batch )
                {
                    // Each item ends as cancelled if its own token fired; otherwise it gets the
                    // batch's exception, whether or not that exception came from cancellation.
                    if( item.CancellationToken.IsCancellationRequested )
                    {
                        _ = item.Tcs.TrySetCanceled( item.CancellationToken );
                    }
                    else
                    {
                        _ = item.Tcs.TrySetException( ex ); // fail the batch
                    }
                }
            }
            finally
            {
                // clean up cancellation token registrations
                foreach( var registration in registrations )
                {
                    // Disposing the registrations stops a token that fires later from calling
                    // Cancel on the source that is disposed when this task ends.
                    registration.Dispose();
                }
            }

        } );
    }

    public async ValueTask DisposeAsync()
    {
        await _lock.WaitAsync().ConfigureAwait( false );
        try
        {

            if( _disposed )
            {
                return;
            }

            _disposed = true;

            // The remaining batch is awaited while the lock is held, and the timer is disposed
            // only afterwards.
            await FlushCore(); // process remaining

            _timer.Dispose();
        }
        finally
        {
            _lock.Release();
        }
    }
}
