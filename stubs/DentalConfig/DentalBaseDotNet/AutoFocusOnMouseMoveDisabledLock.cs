// Stand-in for the CAD host's DentalBaseDotNet.AutoFocusOnMouseMoveDisabledLock: while held, the viewers take no focus when the mouse moves over them.
namespace DentalBaseDotNet;

// No viewer here takes focus on mouse moves, so holding the lock changes nothing.
public class AutoFocusOnMouseMoveDisabledLock : IDisposable
{
    public void Dispose()
    {
    }
}
