// Stand-in for the CAD host's DentalConfig.AsyncAwaitHelperBase.
namespace DentalConfig;

public class AsyncAwaitHelperBase
{
    public static int TotalAsyncTasksRunning { get; set; }

    public static event EventHandler AsyncTasksFinished;
}
