using System;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Utils.Threading.Tasks;

namespace SylaNex.AIFeatures.Utilities;

/// <summary>
/// Represents a lease-based concurrency limiter that controls access by limiting
/// the number of concurrent operations, similar to Windows Azure Toolkit for Windows Phone 7
/// ClientThrottledRequest.
/// This utility is useful to guarantee that no workload is uploaded when there are not enough compute resources
/// available, even from different threads (jobs).
/// </summary>
internal class RateLimiter : IDisposable
{
	/// <summary>
	/// The semaphore counts free leases. The turnstile blocks new leases while it is suspended.
	/// </summary>
	private readonly SemaphoreSlim _semaphore;
	private readonly ManualResetEventSlim _turnstile;

	/// <param name="maxRate">Maximum allowed leases per interval.</param>
	public RateLimiter(int maxRate)
	{
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(maxRate);
		// All maxRate leases start free. Nothing refills them over time: a lease returns only when
		// its handle from WaitAsync is disposed.
		_semaphore = new(maxRate, maxRate);
		_turnstile = new(true);
	}

	/// <summary>
	/// Waits until the current operation reaches turnstile state and acquires a lease asynchronously
	/// using an await-based pattern.
	/// </summary>
	public async Task<IDisposable> WaitAsync(CancellationToken cancellationToken)
	{
		for (;;)
		{
			// Wait until reaching the turnstile state before retrying acquisition of new lease.
			await WaitTurnstileAsync(cancellationToken);

			// Acquire new lease and return an IDisposable object to release the aquired lease.
			await _semaphore.WaitAsync(cancellationToken);

			// IMPORTANT: Check cancellationToken early, otherwise we may be releasing a lease
			// that will never be acquired!
			if (cancellationToken.IsCancellationRequested)
			{
				_semaphore.Release();
				cancellationToken.ThrowIfCancellationRequested();
			}

			// IMPORTANT: We need to check the status of the turnstile before returning,
			// otherwise it is possible that the turnstile is in idle state and a lease
			// has been acquired. Therefore, both conditions concurring must trigger a new
			// attempt.
			if (_turnstile.IsSet)
			{
				// Dispose the handle exactly once. Releasing past maxRate makes SemaphoreSlim
				// throw SemaphoreFullException.
				return new DisposableAction(() =>
				{
					// Release acquired lease not depending on the lease limit.
					_semaphore.Release();
				});
			}

			// Only release semaphore, but don't dispose since turnstile state was idle.
			_semaphore.Release();
		}
	}

	/// <summary>
	/// Indicates the operations to signal the turnstile to return to idle/suspend state while blocked.
	/// </summary>
	public void SuspendLease() => _turnstile.Reset();

	/// <summary>
	/// Indicates the operations to signal the turnstile to return to executable/signaled state.
	/// </summary>
	public void ResumeLease() => _turnstile.Set();

	/// <summary>
	/// Dispose only after every lease is returned, because releasing into a disposed semaphore
	/// throws ObjectDisposedException.
	/// </summary>
	public void Dispose()
	{
		_semaphore.Dispose();
		_turnstile.Dispose();
	}

	private Task WaitTurnstileAsync(CancellationToken cancellationToken)
	{
		// While the turnstile is open, no wait is started.
		return _turnstile.IsSet
			? Task.CompletedTask
			: _turnstile.WaitHandle.WaitOneAsync(cancellationToken); // Task-based async blocking
	}
}
