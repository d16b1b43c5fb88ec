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
    }
}
