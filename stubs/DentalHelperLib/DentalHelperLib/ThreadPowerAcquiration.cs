// Stand-in for the CAD host's DentalHelperLib.ThreadPowerAcquiration: runs work so that Windows does not flag the UI as hanging.
// Here the work simply runs; nothing aborts it.
namespace DentalHelperLib;

public static class ThreadPowerAcquiration
{
    public static bool IsCurrentlyRunningInNonThreadMessageQueueBlockingArea { get; set; }

    /// <summary>Runs the function; returns whether it was aborted (never, here).</summary>
    public static object RunThisFunctionAvoidWindowsHangDetection(Delegate function, object[] args = null, EventHandler messageLoop = null)
    {
        function.DynamicInvoke(args);
        return false;
    }
}
