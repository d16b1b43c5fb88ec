// Stand-in for the CAD host's shared async operation (DentalConfig.Utils.SharedAsyncOperation<T>): concurrent callers share one run.
namespace DentalConfig.Utils
{
    public class SharedAsyncOperation<T>
    {
        private readonly Func<CancellationToken, Task<T>> _operation;
        private readonly object _lock = new object();
        private Task<T> _running;

        public SharedAsyncOperation(Func<CancellationToken, Task<T>> operation) => _operation = operation;

        public Task<T> RunAsync(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                if (_running == null || _running.IsCompleted)
                    _running = _operation(cancellationToken);
                return _running;
            }
        }
    }
}
