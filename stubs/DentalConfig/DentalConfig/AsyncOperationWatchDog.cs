// Stand-in for the CAD host's DentalConfig.AsyncOperationWatchDog, the cancel flag of a running operation.
namespace DentalConfig;

public class AsyncOperationWatchDog
{
    public bool CancellationPending { get; set; }
}
