// Stand-in for the CAD host's DentalData.SuppressDrawLock, which holds back redrawing of a scene while it is held.
namespace DentalData;

public class SuppressDrawLock : IDisposable
{
    private readonly IDisposable _lock;

    public SuppressDrawLock(Scene scene, int timeoutSeconds)
    {
        _lock = scene?.GetSuppressDrawLock();
    }

    public void Dispose() => _lock?.Dispose();
}
