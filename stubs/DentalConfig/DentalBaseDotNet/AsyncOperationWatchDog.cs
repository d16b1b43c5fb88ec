// Stand-in for the CAD host's DentalBaseDotNet.AsyncOperationWatchDog, through which a long geometry operation can be cancelled.
namespace DentalBaseDotNet
{
    public class AsyncOperationWatchDog
    {
        public bool CancellationPending { get; set; }
    }
}
