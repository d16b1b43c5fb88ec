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

    // Creates the service client with the host's factory and runs the call. No online service is reachable here: the
    // factory gives no client, so every call ends in DentalServiceNotAvailableException.
    public static Task<TResult> Invoke<TService, TResult>(Func<IDentalServiceFactory, TService> createService, Func<TService, Task<TResult>> call, string operationName, ServiceRequestReason serviceRequestReason, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        throw new DentalServiceNotAvailableException(operationName);
    }

    // Whether the failure is one the host's RPC layer reports itself (cancellation or an unreachable service).
    public static bool IsCommonRpcException(Exception exception, object service, string operationName, ServiceRequestReason serviceRequestReason)
        => IsOperationCancelledExceptionOrSimilarCause(exception) || exception is DentalServiceNotAvailableException;
}
