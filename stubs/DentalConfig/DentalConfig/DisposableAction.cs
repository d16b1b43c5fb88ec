// Stand-in for the CAD host's disposable that runs an action once on dispose (DentalConfig.DisposableAction).
namespace DentalConfig
{
    public sealed class DisposableAction : IDisposable
    {
        private Action _dispose;

        public DisposableAction(Action dispose, string name = null)
        {
            _dispose = dispose;
            Name = name;
        }

        public string Name { get; }

        public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
    }
}
