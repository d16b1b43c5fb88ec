using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalNesting;
using DentalProcessors;
using DentalProcessors.ViewModels.Interface;
using DentalServices;


namespace DentalProcessorControls
{
    public partial class MultiToothSegmentationProcessorControl: DentalHelperLib.IProcessorControl, System.IAsyncDisposable
    {

		#region async Tasks

		/// <summary>
		/// Cancels the current run and waits for background tasks, blocking or awaiting depending
		/// on the flag.
		/// </summary>
		private async Task asyncCancelAutoDetectionTask(bool callingWithoutAsyncAwaitFromMainUIState)
		{
			if ( Processor == null )
			{
				return;
			}

			AsyncOperationWatchDog asyncOperationWatchDog;
			// Captured before cancelling so the final reset can compare against this same
			// instance.
			asyncOperationWatchDog = Processor.WatchDogOfAsyncAwaitHelperThatIsResponsibleForCurrentProcessorRun;
			asyncOperationWatchDog?.CancelAsync();

			if ( BackgroundTasksAreRunning )
			{
				Task taskWaitingForUserToClickOkButton = AsyncAwaitHelper?.cancelWaitInternal(
					waitForShutdown: true,
					showWaitCursor: false,
					forceShowNow: false,
					showWaitCursorAfter500ms: !callingWithoutAsyncAwaitFromMainUIState
				);
				if ( taskWaitingForUserToClickOkButton != null )
				{
					if ( callingWithoutAsyncAwaitFromMainUIState )
					{
						// This path cannot await, so it blocks the UI thread and polls once a
						// second, giving up after 10 tries (about 10 s, the same budget as the
						// awaited path).
						for ( int j = 0; j < 10; j++ )
						{
							if ( AsyncAwaitHelper == null || !AsyncAwaitHelper.IsRunning || taskWaitingForUserToClickOkButton.IsCompleted )
							{
								break;
							}
							ErrorReporting.AddSessionEvent( "MultiToothSegmentationCancelBackgroundTasksBlocksMainThread" );
							//we need to call an actual busy wait here, since that thread waitAndAllowOtherThreadToProcessANyMessageinDispatcher does not exist without asyncawait
#pragma warning disable VSTHRD002 // Avoid problematic blocking calls
							System.Threading.Thread.Sleep( 1000 ); //block 1000ms
#pragma warning restore VSTHRD002 // Avoid problematic blocking calls
						}

						// Still running after the last poll is reported as a possible main-thread
						// deadlock.
						if ( AsyncAwaitHelper == null || !AsyncAwaitHelper.IsRunning || taskWaitingForUserToClickOkButton.IsCompleted )
						{
							ErrorReporting.AddSessionEvent( "MultiToothSegmentationCancelBackgroundTasksBlocksMainThreadDone" );
						}
						else
						{
							ErrorReporting.HandleException( new Exception( "MultiToothSegmentationProcessorControl.CancelAutoDetectionTaskPossibleDeadlockInMainThread.AsyncAwaitHelper.Cancel" ), shutDownApplicationOtherWiseOnlyWarning: true );
						}
					}
					else
					{
						Task taskWithTimeoutT = Task.Delay( 10000 );
						// WhenAny never rethrows a faulted task's exception, so a failing task
						// just ends the wait.
						await Task.WhenAny( taskWaitingForUserToClickOkButton, taskWithTimeoutT );//ignore any errors no true await needed
						if ( taskWithTimeoutT.IsCompleted && !taskWaitingForUserToClickOkButton.IsCompleted )
						{
							ErrorReporting.HandleException( new Exception( "MultiToothSegmentationProcessorControl.CancelAutoDetectionTaskPossibleDeadlock.AsyncAwaitHelper.Cancel" ), shutDownApplicationOtherWiseOnlyWarning: true );
						}
					}
				}
			}

			// The running tasks are only awaited when awaiting is allowed, never from the blocking
			// path.
			if ( !callingWithoutAsyncAwaitFromMainUIState )
			{
				if ( AutoDetectionTask != null && !AutoDetectionTask.IsCompleted && !AutoDetectionTask.IsCanceled && !AutoDetectionTask.IsFaulted )
				{//Task.isfaulted implies done and cancelled works too

					Task taskWithTimeoutT = Task.Delay( 10000 );
					await Task.WhenAny( AutoDetectionTask, taskWithTimeoutT );//ignore any errors no true await needed
					if ( taskWithTimeoutT.IsCompleted && !AutoDetectionTask.IsCompleted )
					{
						ErrorReporting.HandleException( new Exception( "MultiToothSegmentationProcessorControl.CancelAutoDetectionTaskPossibleDeadlock.AutoDetectionTask" ), shutDownApplicationOtherWiseOnlyWarning: true );
					}
				}
				if ( AutoSegmentationTask != null && !AutoSegmentationTask.IsCompleted && !AutoSegmentationTask.IsCanceled && !AutoSegmentationTask.IsFaulted )
				{//Task.isfaulted implies done and cancelled works too

					Task taskWithTimeoutT = Task.Delay( 10000 );
					await Task.WhenAny( AutoSegmentationTask, taskWithTimeoutT );//ignore any errors no true await needed
					if ( taskWithTimeoutT.IsCompleted && !AutoSegmentationTask.IsCompleted )
					{
						ErrorReporting.HandleException( new Exception( "MultiToothSegmentationProcessorControl.CancelAutoDetectionTaskPossibleDeadlock.AutoSegmentationTask" ), shutDownApplicationOtherWiseOnlyWarning: true );
					}
				}
			}

			//when the user has clicked cancel, the watchdog is in cancel pending state but not completed, we need to reset it to false now and then
			//sometimes the second task does not throw a OCE because of timeout, so the watchdog stays cancel after the whole thing has been cancelled and future work is cancelled immediately
			//check if the watchdog is still in cancel state but nothing is left to cancel = watchdog is not cancel but canceled
			if ( asyncOperationWatchDog != null && AsyncAwaitHelper != null && (object)AsyncAwaitHelper.WatchDog == (object)asyncOperationWatchDog && AsyncAwaitHelper.WatchDog.CancellationPending && !AsyncAwaitHelper.IsAnyTaskRunningOrAboutToRunOrInAWaitingState )
			{
				// Reset only if the helper still holds the watchdog captured at the start, so a
				// watchdog of a newer run is never touched.
				AsyncAwaitHelper.ResetWatchDogNowAfterEverythingStoppedAfterCancellation();
			}
		}
		async void OcclusalAxisChangedByUserAsync( BasicEditInterface sender )
		{
			//only called by user when he moves the widget!

			//sender==occlusalaxiseditinterface
			if ( _processor == null )
			{
				return;
			}
			if ( !( sender.Tag is Tooth t ) )
			{
				return;
			}

			if ( !( sender is DirectionEditInterface dei ) )
			{
				return;
			}
			// A dragged widget must give a usable axis; NaN, infinite or zero vectors are ignored
			// rather than stored.
			if ( dei.Direction.isNaN_Or_Infinity )
			{
				return;
			}

			if ( dei.Direction.isZeroVector )
			{
				return;
			}


			if ( IsBusy )
			{
				// While busy, the change is queued at Background priority rather than dropped; the
				// processor is checked again because the control may be released by then.
				Dispatcher.BeginInvoke( new Action( () =>
				{
					if ( Processor == null )
					{
						return;
					}
					OnOcclusalAxisChangedByUser( sender );
				} ), DispatcherPriority.Background );

				return;
			}

			StatisticsLogUsage( "OcclusalAxisChangedByUser" );
			StatisticsLogUsage( "OcclusalAxisChangedByUser.Tooth_" + t.ToothNumber );

			_processor.SetDefinedOcclusalAxisOrNaNOrZero( t, dei.Direction );
			Vec3 occlusalaxis;
			occlusalaxis = _processor.GetDefinedOcclusalAxisOrNaNOrZero( t );
			// The stored axis must read back equal to the widget direction within single
			// precision.
			Trace.Assert( occlusalaxis.isAlmostEqual_SinglePrecision( dei.Direction ), "_processor.GetDefinedOcclusalAxisOrNaNOrZero(t).isAlmostEqual_SinglePrecision(_occlusalAxisEditInterface.Direction)" );
			ChangeToothAndSwitchCurrentLabelsIfRequired( CurrentTooth, false, false );
			// Read before MakeCurrentInputPartTransparent changes the view, so the tab selection
			// can be restored at the end.
			bool wasSelected = tiAdvancedOptions.IsSelected;
			MakeCurrentInputPartTransparent( false );//this also switches off input segmentation view BACK to original mesh
			ToothPart tp;
			tp = await AsyncAwaitHelper.callFuncAsync( () =>
			{
				using ( new DentalBaseDotNet.HourGlassHolder() )
				{
					// The axis is read back from the processor, the value just stored and checked.
					return _processor.CreateMeshFromSegmentation( _processor.GetDefinedOcclusalAxisOrNaNOrZero( t ), t );
				}
			} );
			OnMeshSegmentationFinished( tp, andShowInputView: true, andSelectAdvancedParametersSettingsView: wasSelected );
		}

		#endregion
	}
}
