// Stand-in for the CAD host's task helpers (DentalConfig.Utils.Threading.Tasks.TaskExtensions).
using System.Diagnostics;

namespace DentalConfig.Utils.Threading.Tasks
{
    public static class TaskExtensions
    {
        /// <summary>Completes when the handle is signaled; cancellation cancels the task.</summary>
        public static Task WaitOneAsync(this WaitHandle handle, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, _) => completion.TrySetResult(), null, Timeout.Infinite, true);
            var cancellation = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
            completion.Task.ContinueWith(_ => { registration.Unregister(null); cancellation.Dispose(); }, TaskScheduler.Default);
            return completion.Task;
        }

        /// <summary>Lets the task run unobserved; its failure is written to the trace under the given name.</summary>
        public static void Forget(this Task task, string name = null)
        {
            task?.ContinueWith(t => Trace.TraceError($"{name}: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
