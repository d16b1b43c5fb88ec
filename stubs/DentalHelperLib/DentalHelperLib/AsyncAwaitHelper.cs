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

        public Task callFuncAsync(Action action)
        {
            return callFuncAsync(() => { action(); return true; });
        }
    }
}
