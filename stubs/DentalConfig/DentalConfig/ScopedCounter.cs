// Stand-in for the CAD host's DentalConfig.ScopedCounter: counts the scopes that are open (Increment until its handle is disposed).
namespace DentalConfig;

public class ScopedCounter
{
    private int _counter;
    private readonly Action _onFirst;
    private readonly Action _onLast;

    public ScopedCounter()
    {
    }

    // onFirst runs when the first scope opens, onLast when the last one closes.
    public ScopedCounter(Action onFirst, Action onLast)
    {
        _onFirst = onFirst;
        _onLast = onLast;
    }

    public int Counter => _counter;

    public bool HasHandles => _counter > 0;

    public IDisposable Increment()
    {
        if (Interlocked.Increment(ref _counter) == 1)
            _onFirst?.Invoke();
        return new Scope(this);
    }

    private sealed class Scope(ScopedCounter owner) : IDisposable
    {
        private ScopedCounter _owner = owner;

        public void Dispose()
        {
            var o = Interlocked.Exchange(ref _owner, null);
            if (o != null && Interlocked.Decrement(ref o._counter) == 0)
                o._onLast?.Invoke();
        }
    }
}
