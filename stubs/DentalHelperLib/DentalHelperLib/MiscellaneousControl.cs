// Stand-in for the CAD host's DentalHelperLib.MiscellaneousControl: process-wide switches of the host.
namespace DentalHelperLib
{
    public static class MiscellaneousControl
    {
        // Whether the host waits for its async/await threads to finish (before closing).
        public static bool WaitForCompletionOfAsyncAwaitThreads { get; set; }
    }
}
