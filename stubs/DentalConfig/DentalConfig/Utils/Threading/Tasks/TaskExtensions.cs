// Stand-in for the CAD host's DentalConfig.Utils.Threading.Tasks task helpers.
namespace DentalConfig.Utils.Threading.Tasks;

public static class TaskExtensions
{
    /// <summary>Lets a task run unobserved; a fault is written to the trace with the given context.</summary>
    public static void Forget(this Task task, string context)
        => task.ContinueWith(t => System.Diagnostics.Trace.TraceError($"{context}: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
}
