// Stand-in for the CAD host's DentalHelperLib.CutViewDisabledLock: while any lock lives, tooth cut views are disabled.
namespace DentalHelperLib;

public class CutViewDisabledLock : IDisposable
{
    private static int count;
    private bool disposed;

    public CutViewDisabledLock()
    {
        if (++count == 1) OnCutViewDisabledChanged?.Invoke(true);
    }

    // Raised with true when the first lock is taken and with false when the last one is released.
    public static event Action<bool> OnCutViewDisabledChanged;

    public static bool IsCutViewDisabled => count > 0;

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        if (--count == 0) OnCutViewDisabledChanged?.Invoke(false);
    }
}
