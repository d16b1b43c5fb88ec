// Stand-in for the CAD host's DentalConfig.AsyncAwaitHelperBase.
namespace DentalConfig;

public class AsyncAwaitHelperBase
{
}
