// Stand-in for the CAD host's DentalHelperLib.AsyncAwaitHelper: runs work off the GUI thread and reports while it runs.
using System.Windows.Threading;

namespace DentalHelperLib
{
    public class AsyncAwaitHelper : DentalConfig.AsyncAwaitHelperBase, IDisposable
    {
        public DentalBaseDotNet.AsyncOperationWatchDog _watchDog => WatchDog;

        // No hour glass window here: the text it would show is kept.
        public string HourGlassText { get; private set; }

        public void ShowHourGlass(System.Windows.Window owner, bool show, string text, bool canCancel = false, bool showProgress = false, bool topmost = false, bool closePossible = false)
        {
            HourGlassText = show ? text : null;
        }

        // The hour glass with a status text and a cancel button that cancels the given source.
        public void ShowHourGlass(System.Windows.Window taskbarOwner, bool checkCanceled, string statusText, bool noProgress, bool hideDetailText, bool showCancelButtonIfCancelIsSupported, CancellationTokenSource cancellationTokenSource)
        {
            HourGlassText = statusText;
        }

        // The hour glass with the cancel button shown by the host's default when not given.
        public void ShowHourGlass(System.Windows.Window taskbarOwner, bool checkCanceled, string statusText, bool noProgress, bool hideDetailText, bool? showCancelButtonIfCancelIsSupported, CancellationTokenSource cancellationTokenSource)
        {
            HourGlassText = statusText;
        }

        // The text the hour glass shows.
        public string DisplayString
        {
            get => HourGlassText;
            set => HourGlassText = value;
        }

        public void HideHourGlass()
        {
            HourGlassText = null;
        }

        public void Dispose()
        {
            HourGlassText = null;
        }

        private bool _isRunning;

        public AsyncAwaitHelper(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public AsyncAwaitHelper()
            : this(null)
        {
        }

        public Dispatcher Dispatcher { get; }

        // How runs of this helper behave (set by the view that owns it).
        public IProcessor.ProcessorAsyncSettings AsyncSettings { get; set; } = new IProcessor.ProcessorAsyncSettings();

        // Shown while a run is active.
        public BusyControl BusyControl { get; } = new BusyControl();

        public class AsyncToggledEventArgs : EventArgs
        {
            public AsyncToggledEventArgs(bool isRunning)
            {
                IsRunning = isRunning;
            }

            public AsyncToggledEventArgs()
            {
            }

            public bool IsRunning { get; set; }
        }

        public event EventHandler<AsyncToggledEventArgs> OnIsRunningChanged;

        private List<System.Windows.FrameworkElement> _disabled, _hidden, _shown;
        private System.Windows.FrameworkElement _helperControl;
        private bool _hasControls;

        public List<System.Windows.FrameworkElement> DisableTheseControlsWhileRunning
        {
            get { return _disabled; }
            set { _disabled = value; _hasControls = true; }
        }

        public List<System.Windows.FrameworkElement> HideTheseControlsWhileRunning
        {
            get { return _hidden; }
            set { _hidden = value; _hasControls = true; }
        }

        public List<System.Windows.FrameworkElement> ShowTheseControlsWhileRunning
        {
            get { return _shown; }
            set { _shown = value; _hasControls = true; }
        }

        // Shown while a run is active (e.g. its cancel button).
        public System.Windows.FrameworkElement HelperControl
        {
            get { return _helperControl; }
            set
            {
                if (_helperControl is AsyncAwaitHelperControl oldControl)
                    oldControl.Canceled -= OnHelperControlCanceled;
                _helperControl = value;
                _hasControls = true;
                if (value is AsyncAwaitHelperControl control)
                    control.Canceled += OnHelperControlCanceled;
            }
        }

        // Raised (with this helper as sender) when the user cancels the run with the helper control's button.
        public event System.Windows.RoutedEventHandler CancelButtonClickedByInHelperControlUser;

        private void OnHelperControlCanceled(object sender, System.Windows.RoutedEventArgs e)
        {
            cancelWait(true);
            CancelButtonClickedByInHelperControlUser?.Invoke(this, e);
        }

        // Cancelled when the user breaks the run.
        public DentalBaseDotNet.AsyncOperationWatchDog WatchDog { get; private set; } = new DentalBaseDotNet.AsyncOperationWatchDog();

        public void cancelWait(bool returnBecauseUserClicked)
        {
            WatchDog.Cancel();
        }

        public void cancelWait(bool returnBecauseUserClicked, bool canceledByReject)
        {
            Rejected |= canceledByReject;
            WatchDog.Cancel();
        }

        public bool CancellationPending => WatchDog.IsCancellationRequested;

        public bool IsAnyTaskRunningOrAboutToRunOrInAWaitingState => IsRunning;

        // After a cancelled run has stopped, a fresh watchdog takes the place of the cancelled one.
        public void ResetWatchDogNowAfterEverythingStoppedAfterCancellation() => WatchDog = new DentalBaseDotNet.AsyncOperationWatchDog();

        // Cancels the running work; the task ends once it has stopped (or at once when nothing runs).
        public async Task cancelWaitInternal(bool waitForShutdown, bool showWaitCursor, bool forceShowNow, bool showWaitCursorAfter500ms)
        {
            WatchDog.CancelAsync();
            while (waitForShutdown && IsRunning)
                await Task.Delay(50);
        }

        // A pending cancellation is taken (a new watchdog follows) and reported as a user break.
        public void CheckCancellationPending()
        {
            if (!CancellationPending)
                return;
            WatchDog = new DentalBaseDotNet.AsyncOperationWatchDog();
            throw new DentalBaseDotNet.UserBreakException();
        }

        // Whether the window shows the run as running (no separate GUI state is kept here).
        public bool IsRunningGUIState => IsRunning;

        // The size of the hourglass shown while running; null leaves the choice to the helper.
        public bool? UseSmallHourglass { get; set; }

        // Completes once the tasks the helper runs have ended.
        public Task AwaitForRunningTasks() => DelayUntilCompletion();

        // Completes once the helper is no longer running.
        public Task DelayUntilCompletion()
        {
            if (!IsRunning)
                return Task.CompletedTask;
            var completion = new TaskCompletionSource();
            EventHandler<AsyncToggledEventArgs> handler = null;
            handler = (s, e) =>
            {
                if (e.IsRunning)
                    return;
                OnIsRunningChanged -= handler;
                completion.TrySetResult();
            };
            OnIsRunningChanged += handler;
            if (!IsRunning)
                completion.TrySetResult();
            return completion.Task;
        }

        public class ExternalTaskInfo
        {
            public ExternalTaskInfo(Task task)
            {
                Task = task;
            }

            public Task Task { get; }
        }

        // Cancels the run and waits until the given tasks have ended.
        public async Task cancelWaitAsync(bool returnBecauseUserClicked, bool canceledByReject, bool waitForRunEnd, IEnumerable<ExternalTaskInfo> externalTasks)
        {
            Rejected |= canceledByReject;
            WatchDog.Cancel();
            await Task.WhenAll(externalTasks.Select(t => t.Task));
        }

        // Set once the run was cancelled because the step was rejected.
        public bool Rejected { get; private set; }

        // False runs the work on the calling thread.
        public bool AsyncEnabled { get; set; } = true;

        // Turns running off the calling thread off while held.
        public class TemporaryDisableAsyncEnabled : IDisposable
        {
            private readonly AsyncAwaitHelper _helper;
            private readonly bool _wasEnabled;

            public TemporaryDisableAsyncEnabled(AsyncAwaitHelper helper)
            {
                _helper = helper;
                _wasEnabled = helper.AsyncEnabled;
                helper.AsyncEnabled = false;
            }

            public void Dispose() => _helper.AsyncEnabled = _wasEnabled;
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                if (value && WatchDog.IsCancellationRequested)
                    WatchDog = new DentalBaseDotNet.AsyncOperationWatchDog();
                if (_hasControls)
                    ApplyControlStates();
                OnIsRunningChanged?.Invoke(this, new AsyncToggledEventArgs(value));
            }
        }

        private void ApplyControlStates()
        {
            foreach (var c in _disabled ?? new List<System.Windows.FrameworkElement>())
                c.IsEnabled = !_isRunning;
            foreach (var c in _hidden ?? new List<System.Windows.FrameworkElement>())
                c.Visibility = _isRunning ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            foreach (var c in _shown ?? new List<System.Windows.FrameworkElement>())
                c.Visibility = _isRunning ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (_helperControl != null)
                _helperControl.Visibility = _isRunning ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public async Task<T> callFuncAsync<T>(Func<T> func)
        {
            IsRunning = true;
            try
            {
                return AsyncEnabled ? await Task.Run(func) : func();
            }
            finally
            {
                IsRunning = false;
            }
        }

        // Marks the helper as running until disposed.
        public TemporarySetRunning CreateTemporarySetRunning()
        {
            IsRunning = true;
            return new TemporarySetRunning(this);
        }

        public sealed class TemporarySetRunning : IDisposable
        {
            private readonly AsyncAwaitHelper _helper;

            public TemporarySetRunning(AsyncAwaitHelper helper)
            {
                _helper = helper;
            }

            public void Dispose()
            {
                _helper.IsRunning = false;
            }
        }

        public async Task<List<T>> callFuncAsyncMultiple<T>(IEnumerable<Func<T>> funcs)
        {
            var results = new List<T>();
            foreach (var func in funcs)
                results.Add(await callFuncAsync(func));
            return results;
        }

        public async Task<T> AddExternalTaskAndAwait<T>(Task<T> task)
        {
            IsRunning = true;
            try
            {
                return await task;
            }
            finally
            {
                IsRunning = false;
            }
        }

        // endIndicator: whether the helper shows the run as ended afterwards; tokenSource is cancelled when the user cancels the run.
        public async Task<T> AddExternalTaskAndAwait<T>(Task<T> task, bool endIndicator, CancellationTokenSource tokenSource = null)
        {
            System.Windows.RoutedEventHandler cancel = (s, e) => tokenSource?.Cancel();
            CancelButtonClickedByInHelperControlUser += cancel;
            try
            {
                return await AddExternalTaskAndAwait(task);
            }
            finally
            {
                CancelButtonClickedByInHelperControlUser -= cancel;
            }
        }

        // The same with the watchdog of the run (cancelled with it); enableAccept: whether accept stays enabled meanwhile.
        public Task<T> AddExternalTaskAndAwait<T>(Task<T> task, bool enableAccept, CancellationTokenSource tokenSource, DentalBaseDotNet.AsyncOperationWatchDog watchDog)
            => AddExternalTaskAndAwait(task, enableAccept, tokenSource);

        public Task AddExternalTaskAndAwait(Task task, bool enableAccept, CancellationTokenSource tokenSource, DentalBaseDotNet.AsyncOperationWatchDog watchDog)
            => AddExternalTaskAndAwait(WithResult(task), enableAccept, tokenSource);

        private static async Task<bool> WithResult(Task task)
        {
            await task;
            return true;
        }

        public async Task AddExternalTaskAndAwait(Task task)
        {
            IsRunning = true;
            try
            {
                await task;
            }
            finally
            {
                IsRunning = false;
            }
        }

        // Runs the action; the caller cancels it through the token source, which the action's own code watches.
        public Task callFuncAsync(Action action, CancellationTokenSource cancellationTokenSource)
        {
            return callFuncAsync(action);
        }

        // The token through which the running task can be cancelled (the watchdog's), null when none runs and none is asked for.
        public CancellationToken? GetCancellationTokenOfExecutingTask(bool createIfNotRunning)
        {
            return IsRunning || createIfNotRunning ? WatchDog.Token : null;
        }

        // The token of the task started last (the watchdog's).
        public CancellationToken? GetCancellationTokenOfLastTask()
        {
            return WatchDog.Token;
        }

        public override Task callFuncAsync(Action action)
        {
            return callFuncAsync(() => { action(); return true; });
        }
        public bool IsCanceled => CancellationPending;

        // Runs the action while the host shows an indeterminate hour glass with the text.
        public async Task StartHourGlassIndeterminateAsyncAwait(string text, Func<Task> action)
        {
            HourGlassText = text;
            await action();
        }

        public async Task StartHourGlassIndeterminateAsyncAwaitAndStopOnExit(string text, Action action)
        {
            HourGlassText = text;
            await callFuncAsync(action);
        }

        public TimeStatisticsManager TimeStatisticsManager { get; } = new TimeStatisticsManager();

        // Whether the GUI is switched to busy also while async execution is off (held).
        public bool ToggleGuiEvenIfAsyncDisabled { get; set; }
        // A call run by callFuncAsync with a callback: its function's return value, handed to the callback when it is done.
        public class AsyncCall<T>
        {
            public T ReturnValue { get; set; }
        }

        // Runs the function and hands its call to the callback when it is done (the watch dog and progress are the host's).
        public async Task<AsyncCall<T>> callFuncAsync<T>(Func<T> func, Action<AsyncCall<T>> callback, DentalBaseDotNet.AsyncOperationWatchDog watchDogForCancellation = null, bool showProgress = true)
        {
            var call = new AsyncCall<T> { ReturnValue = await callFuncAsync(func) };
            callback?.Invoke(call);
            return call;
        }
    }
}
