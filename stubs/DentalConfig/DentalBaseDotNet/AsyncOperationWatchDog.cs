// Stand-in for the CAD host's DentalBaseDotNet.AsyncOperationWatchDog: carries a cancel request to running work.
namespace DentalBaseDotNet
{
    public class AsyncOperationWatchDog
    {
        public bool CancellationPending { get; set; }
    }
}
