// Stand-in for the CAD host's DentalHelperLib.AsyncAwaitHelper: runs work off the GUI thread and reports while it runs.
using System.Windows.Threading;

namespace DentalHelperLib
{
    public class AsyncAwaitHelper
    {
        private bool _isRunning;

        public AsyncAwaitHelper(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public Dispatcher Dispatcher { get; }

        // Cancelling it asks the running work to stop.
        public System.ComponentModel.BackgroundWorker WatchDog { get; } = new System.ComponentModel.BackgroundWorker { WorkerSupportsCancellation = true };

        public event EventHandler OnIsRunningChanged;

        public bool IsRunning
        {
            get { return _isRunning; }
            private set
            {
                _isRunning = value;
                OnIsRunningChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task<T> callFuncAsync<T>(Func<T> func)
        {
            IsRunning = true;
            try
            {
                return await Task.Run(func);
            }
            finally
            {
                IsRunning = false;
            }
        }

        // Marks the helper as running until disposed.
        public IDisposable CreateTemporarySetRunning()
        {
            IsRunning = true;
            return new RunningLock(this);
        }

        private sealed class RunningLock : IDisposable
        {
            private readonly AsyncAwaitHelper _helper;

            public RunningLock(AsyncAwaitHelper helper)
            {
                _helper = helper;
            }

            public void Dispose()
            {
                _helper.IsRunning = false;
            }
        }

        public Task callFuncAsync(Action action)
        {
            return callFuncAsync(() => { action(); return true; });
        }
    }
}
