// Stand-in for the CAD host's debouncer (DentalConfig.Utils.Threading.Tasks.Debouncer): the action runs once the interval has passed without another Fire.
namespace DentalConfig.Utils.Threading.Tasks
{
    public sealed class Debouncer : IDisposable
    {
        private readonly System.Threading.Timer _timer;
        private readonly TimeSpan _interval;

        public Debouncer(TimeSpan interval, Action action, bool fireOnStart = false, object state = null)
        {
            _interval = interval;
            _timer = new System.Threading.Timer(_ => action());
            if (fireOnStart)
                Fire();
        }

        public void Fire() => _timer.Change(_interval, Timeout.InfiniteTimeSpan);

        public void Dispose() => _timer.Dispose();
    }
}
