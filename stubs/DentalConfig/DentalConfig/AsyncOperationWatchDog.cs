// Stand-in for the CAD host's DentalConfig.AsyncOperationWatchDog.
namespace DentalConfig;

public class AsyncOperationWatchDog
{
}
