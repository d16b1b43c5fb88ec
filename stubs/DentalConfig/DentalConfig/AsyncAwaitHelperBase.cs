// Stand-in for the CAD host's DentalConfig.AsyncAwaitHelperBase.
namespace DentalConfig;

public class AsyncAwaitHelperBase
{
    public static int TotalAsyncTasksRunning { get; set; }

    public static event EventHandler AsyncTasksFinished;

    // Runs the action; the helper in DentalHelperLib runs it in its asynchronous way.
    public virtual Task callFuncAsync(Action action)
    {
        action();
        return Task.CompletedTask;
    }
}
