// Stand-in for the CAD host's DentalConfig.DisposableAction: runs an action when disposed.
namespace DentalConfig;

public sealed class DisposableAction(Action action) : IDisposable
{
    public void Dispose() => action?.Invoke();
}
