// Stand-in for the CAD host's DentalConfig.Utils.ScopedCounter: counts open handles; each Increment gives a handle that counts down when disposed.
namespace DentalConfig.Utils
{
    public class ScopedCounter
    {
        private int _count;
        private readonly Action _onFirst;
        private readonly Action _onLast;

        // onFirst runs when the first handle opens, onLast when the last one closes.
        public ScopedCounter(Action onFirst, Action onLast)
        {
            _onFirst = onFirst;
            _onLast = onLast;
        }

        public bool HasHandles => _count > 0;

        public IDisposable Increment()
        {
            if (_count++ == 0)
                _onFirst?.Invoke();
            return new Handle(this);
        }

        private sealed class Handle(ScopedCounter counter) : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                if (_disposed)
                    return;
                _disposed = true;
                if (--counter._count == 0)
                    counter._onLast?.Invoke();
            }
        }
    }
}
