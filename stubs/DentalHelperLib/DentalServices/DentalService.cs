// Stand-in for the CAD host's DentalServices.DentalService helpers of the online services.
namespace DentalServices;

public static class DentalService
{
    // Whether the failure is (or was caused by) a cancellation.
    public static bool IsOperationCancelledExceptionOrSimilarCause(Exception exception)
    {
        for (Exception e = exception; e != null; e = e.InnerException)
            if (e is OperationCanceledException)
                return true;
        return false;
    }
}
