/*
 * Polls a cloud operation's state while its view is visible. The timer is created stopped. OnShow
 * starts it at once with the poll interval as its period, and OnHide stops it. Each tick reloads
 * the operation state using a token that disposal cancels. A tick that arrives while a reload is
 * still in progress is skipped. OnDispose cancels that token, waits for the timer disposal signal
 * and then runs base disposal.
 */
using System;
using System.Threading;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using DentalConfig;
using DentalConfig.Utils;
using GalaSoft.MvvmLight.Messaging;

namespace SylaNex.AIFeatures.ViewModels;

internal class WatchCloudOperationViewModel : CloudOperationViewModel, IVisibleAware
{
    private readonly Timer _timer;
    private readonly TimeSpan _pollInterval;
    private CancellationTokenSource _cancellationTokenSource = new();
    private bool disposing = false;
    private bool _timerIsRunning;

    public WatchCloudOperationViewModel( Treatment treatment, ICloudOperation operation, ICloudOperationMonitor operationMonitor, IMessenger messenger, TimeSpan pollInterval ) : base( treatment,operation,messenger, operationMonitor )
    {
        _pollInterval = pollInterval;
        _timer = new Timer( OnTimerTick );
        _timer.Change( Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan );
    }

    /// <summary>
    /// Because this is async void, every exception is caught below; an escaping one would not reach
    /// any caller.
    /// </summary>
    private async void OnTimerTick( object status )
    {
        // Note: this is an async void method so exceptions must not escape
        if( Operation == null || disposing || _cancellationTokenSource.IsCancellationRequested )
        {
            return;
        }

        // Overlap protection
        if( _timerIsRunning )
        {
            return;
        }

        try
        {
            _timerIsRunning = true;
            await Operation.ReloadStateAsync( _cancellationTokenSource.Token );
        }
        catch( Exception ex )
        {
            // Cancellation, including cancellation caused by disposal, ends quietly; any other
            // failure is reported, wrapped with a fixed message.
            if( ex.IsOperationCancelledExceptionOrSimilarCause( logWarningIfNotWholeExceptionIsCancellation: false ) )
            {
                return;
            }
            ErrorReporting.HandleException(new Exception("WatchCloudOperationViewModelTimerCrash", ex));
        }
        finally
        {
            _timerIsRunning = false;
        }
    }

    public override void OnDispose()
    {
        disposing = true;
        _cancellationTokenSource.Cancel();
        using( var cancelledEvent = new ManualResetEvent( false ) )
        {
            // The event is signaled by the timer once its disposal completes. An async tick counts
            // as returned at its first await, so a reload can still be finishing after this wait.
            _timer.Dispose( cancelledEvent );
            cancelledEvent.WaitOne();
            base.OnDispose();
        }
    }

    public void OnHide()
    {
        _timer.Change( Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan );
    }

    public void OnShow()
    {
        // A zero due time makes the first poll run immediately when the view becomes visible.
        _timer.Change( TimeSpan.Zero, _pollInterval );
    }
}
