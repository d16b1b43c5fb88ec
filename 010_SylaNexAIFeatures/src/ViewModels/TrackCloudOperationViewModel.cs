/*
 * Shows a started or finished operation with its local start time and an estimated local finish
 * time that clears itself when reached. Each new expected finish time is re-evaluated. A future
 * estimate is published, and a one-shot timer is armed to reset it at that moment; the timer is
 * created on first use under a lock. A past or missing estimate clears the value. Disposal sets a
 * volatile flag, which both the event path and the timer callback check, then unsubscribes and
 * takes the timer out under the lock before stopping and disposing it.
 */
using System;
using System.Threading;
using SylaNex.AIFeatures.CloudOperations;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// Represents the visible state of a running or terminal cloud operation.
/// </summary>
internal class TrackCloudOperationViewModel : CloudOperationViewModel
{
    private Timer _timer;
    private volatile bool _disposed;
    private readonly object _timerLock = new();

    public TrackCloudOperationViewModel(Treatment treatment, ICloudOperation operation, ICloudOperationMonitor operationMonitor, IMessenger messenger)
        : base(treatment, operation, messenger, operationMonitor)
    {
        // Preparing operations are rejected; only running or terminal operations are accepted.
        if (operation.Status == CloudOperationStatus.Preparing)
            throw new ArgumentException("operation should be running or completed", nameof(operation));

        // Captured once; while it is null, SetTimer never publishes a finish time.
        OperationStartTime = Operation.StartTime?.ToLocalTime();
        SetTimer();
        operation.ExpectedFinishTimeChanged += Operation_ExpectedFinishTimeChanged;
    }

    /// <summary>Gets when operation was actually started.</summary>
    public DateTime? OperationStartTime { get; }
    /// <summary>Gets estimated time when design operations are expected to finish; null if unknown or not running.</summary>
    public DateTime? OperationFinishTime { get; private set; }

    /// <inheritdoc />
    public override void OnDispose()
    {
        // Set first so that a concurrent SetTimer call or timer callback sees it and does nothing.
        _disposed = true;
        Operation.ExpectedFinishTimeChanged -= Operation_ExpectedFinishTimeChanged;
        Timer timer;
        // Once the timer has been taken out here, SetTimer's locked recheck of _disposed stops a
        // new one from being created.
        lock (_timerLock)
        {
            timer = _timer;
            _timer = null;
        }
        // disable the timer timely but dispose when it's not in use by another thread
        timer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        timer?.Dispose();
        base.OnDispose();
    }

    /// <summary>
    /// Cancelling is possible only while the operation is Running.
    /// </summary>
    protected override bool CanCancel() => base.CanCancel() && OperationStatus is CloudOperationStatus.Running;

    protected override void OnOperationStatusChanged()
    {
        // Terminal statuses drop the estimate. An armed timer may still fire later, and it also
        // resets the value to null.
        if (OperationStatus is CloudOperationStatus.Completed or CloudOperationStatus.Cancelled)
        {
            ClearFinishTime();
        }
    }

    private void Operation_ExpectedFinishTimeChanged(object sender, EventArgs e)
    {
        SetTimer();
    }

    private void SetTimer()
    {
        if (_disposed) return;
        if (OperationStartTime is not null && Operation.ExpectedFinishTime is { } expectedFinishUtc)
        {
            var finishTime = expectedFinishUtc.ToLocalTime();
            // Example: an estimate 90 s ahead gives expiresIn = 90 s, which publishes the time and
            // arms the timer for 90 s. An estimate already past gives a non-positive span and
            // falls through to ClearFinishTime.
            var expiresIn = finishTime - DateTime.Now;
            if (expiresIn > TimeSpan.Zero)
            {
                OperationFinishTime = finishTime;
                RaisePropertyChanged(() => OperationFinishTime);
                Timer timer;
                lock (_timerLock)
                {
                    // Rechecked under the lock because OnDispose may have run since the first
                    // check.
                    if (_disposed) return;
                    // create this lazily in order to reduce the memory used
                    _timer ??= new Timer(_ =>
                    {
                        if (!_disposed)
                        {
                            // The default of DateTime? is null, so this matches ClearFinishTime;
                            // it runs on a thread-pool thread.
                            OperationFinishTime = default;
                            RaisePropertyChanged(() => OperationFinishTime);
                        }
                    }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                    timer = _timer;
                }

                // may throw if the timer was disposed concurrently between our check and here
                try
                {
                    // Each new estimate re-arms the same timer as a one-shot, replacing any
                    // earlier due time.
                    timer.Change(expiresIn, Timeout.InfiniteTimeSpan);
                }
                catch (ObjectDisposedException)
                {
                }

                return;
            }
            ClearFinishTime();
        }
        else if (OperationFinishTime is not null)
        {
            // Clears only when a value is showing, which avoids a needless change notification.
            ClearFinishTime();
        }
    }

    private void ClearFinishTime()
    {
        OperationFinishTime = null;
        RaisePropertyChanged(() => OperationFinishTime);
    }
}
