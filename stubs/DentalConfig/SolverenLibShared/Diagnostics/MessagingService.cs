// Stand-in for the host library's SolverenLibShared.Diagnostics.MessagingService: diagnostic messages of the application.
namespace SolverenLibShared.Diagnostics
{
    public static class MessagingService
    {
        // A failed assertion is written to the trace.
        public static void TraceAssert(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }
    }
}
