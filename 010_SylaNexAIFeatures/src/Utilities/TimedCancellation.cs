using System;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.Utilities;

/// <summary>
/// Utility class to create a <see cref="CancellationToken"/> which gets triggered either by timeout or by manual cancellation.
/// </summary>
internal class TimedCancellation : IDisposable
{
	private readonly CancellationTokenSource _timedTokenSource;
	private readonly CancellationTokenSource _manualTokenSource;
	private readonly CancellationTokenSource _linkedTokenSource;
	/// <summary>
	/// 0 means not cancelled, 1 means manual and 2 means timeout. CompareExchange lets the first
	/// cause win, so a later timeout never overwrites a manual cancel.
	/// </summary>
	private int _cause;

	/// <summary>
	/// Initializes new instance of this class.
	/// </summary>
	public TimedCancellation(TimeSpan timeout)
	{
		// The timer starts at construction, not when Token is first read.
		_timedTokenSource = new CancellationTokenSource(timeout);
		_manualTokenSource = new CancellationTokenSource();

		_linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_timedTokenSource.Token, _manualTokenSource.Token);
		// If the timeout has already fired, for example with TimeSpan.Zero, Register runs the
		// callback immediately, so the cause is still recorded.
		_timedTokenSource.Token.Register(() => Interlocked.CompareExchange(ref _cause, 2, 0));
		_manualTokenSource.Token.Register(() => Interlocked.CompareExchange(ref _cause, 1, 0));
	}

	/// <summary>
	/// Returns linked timed <see cref="CancellationToken"/>.
	/// </summary>
	public CancellationToken Token => _linkedTokenSource.Token;

	/// <summary>
	/// Indicates if linked token source has been cancelled because the specified timeout elapsed.
	/// </summary>
	public bool IsTimedOut => _linkedTokenSource.IsCancellationRequested && _cause == 2;

	/// <summary>
	/// Requests cancellation of the linked <see cref="CancellationToken"/>.
	/// </summary>
	public void Cancel()
	{
		_manualTokenSource.Cancel();
	}

	/// <summary>
	/// Requests asynchronous cancellation of the linked <see cref="CancellationToken"/>.
	/// </summary>
	public Task CancelAsync()
	{
		return _manualTokenSource.CancelAsync();
	}

	/// <summary>
	/// Releases resources use by this class.
	/// </summary>
	public void Dispose()
	{
		_timedTokenSource.Dispose();
		_manualTokenSource.Dispose();
		_linkedTokenSource.Dispose();
	}
}
