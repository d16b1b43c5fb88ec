// Stand-in for the CAD host's DentalBaseDotNet.AsyncOperationWatchDog, through which a long geometry operation can be cancelled.
namespace DentalBaseDotNet
{
    public class AsyncOperationWatchDog : CancellationTokenSource
    {
        public bool CancellationPending { get; set; }

        public CancellationToken CancellationToken => Token;

        public int MainStepCount { get; set; }

        public string MainStepLabel { get; set; }

        public int ProgressMainStep { get; set; }
        // The sub-steps of the current step (-1 while unknown) and the one reached.
        public int SubStepCount { get; set; } = -1;
        public int ProgressSubStep { get; set; }
    }
}
