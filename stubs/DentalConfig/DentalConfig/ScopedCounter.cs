// Stand-in for the CAD host's DentalConfig.ScopedCounter: counts the scopes that are open (Increment until its handle is disposed).
namespace DentalConfig;

public class ScopedCounter
{
    private int _counter;

    public int Counter => _counter;

    public IDisposable Increment()
    {
        Interlocked.Increment(ref _counter);
        return new Scope(this);
    }

    private sealed class Scope(ScopedCounter owner) : IDisposable
    {
        private ScopedCounter _owner = owner;

        public void Dispose()
        {
            var o = Interlocked.Exchange(ref _owner, null);
            if (o != null) Interlocked.Decrement(ref o._counter);
        }
    }
}
