// Stand-in for the CAD host's DentalBaseDotNet.AsyncOperationWatchDog, through which a long geometry operation can be cancelled.
namespace DentalBaseDotNet
{
    public class AsyncOperationWatchDog : CancellationTokenSource
    {
        public bool CancellationPending { get; set; }

        // Whether the run is to stop now (cancelled or marked pending).
        public bool CancelNow => CancellationPending || IsCancellationRequested;

        public CancellationToken CancellationToken => Token;

        public int MainStepCount { get; set; }

        public string MainStepLabel { get; set; }

        public int ProgressMainStep { get; set; }
        // The sub-steps of the current step (-1 while unknown) and the one reached.
        public int SubStepCount { get; set; } = -1;
        public int ProgressSubStep { get; set; }

        // Shows the label as the main step while it lives; the label before comes back when it is disposed.
        public sealed class TemporarySetLabel : IDisposable
        {
            private readonly AsyncOperationWatchDog _watchDog;
            private readonly string _previous;

            public TemporarySetLabel(AsyncOperationWatchDog watchDog, string label)
            {
                _watchDog = watchDog;
                _previous = watchDog?.MainStepLabel;
                if (watchDog != null)
                    watchDog.MainStepLabel = label;
            }

            public void Dispose()
            {
                if (_watchDog != null)
                    _watchDog.MainStepLabel = _previous;
            }
        }
        public Exception Exception { get; private set; }

        public void SetException(Exception exception) => Exception = exception;

        // Whether the work was cancelled.
        public bool IsCanceled => CancelNow;
    }
}
