// Stand-in for the CAD host's awaitable wait handle helper (DentalConfig.Utils.Threading.Tasks.WaitHandleAsync).
namespace DentalConfig.Utils.Threading.Tasks
{
    public static class WaitHandleAsync
    {
        public static Task<bool> WaitOneAsync(WaitHandle handle, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<bool>();
            RegisteredWaitHandle registration = null;
            registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) =>
            {
                tcs.TrySetResult(!timedOut);
                registration?.Unregister(null);
            }, null, timeout, true);
            return tcs.Task;
        }
    }
}
