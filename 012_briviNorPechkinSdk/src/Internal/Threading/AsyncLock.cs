/*
 * Async mutual exclusion over a SemaphoreSlim with one slot; LockAsync returns a handle whose
 * Dispose releases the slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Threading
{
    [ExcludeFromCodeCoverage]
    internal sealed class AsyncLock : IDisposable
    {
        private readonly SemaphoreSlim _semaphore;

        public AsyncLock()
        {
            _semaphore = new SemaphoreSlim(1, 1);
        }

        public void Dispose()
        {
            _semaphore?.Dispose();
        }

        /// <summary>
        /// Cancellation while waiting throws OperationCanceledException without taking the slot;
        /// the handle is a DisposeAction, so disposing it twice releases only once.
        /// </summary>
        public async Task<IDisposable> LockAsync(CancellationToken token)
        {
            await _semaphore.WaitAsync(token).ConfigureAwait(false);

            return new DisposeAction(() => _semaphore.Release());
        }
    }
}
