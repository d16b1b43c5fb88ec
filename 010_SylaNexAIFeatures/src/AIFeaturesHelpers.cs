using System;
using System.Linq;
using DentalConfig;
using DentalConfig.Utils;
using SylaNex.AIFeatures.CloudOperations;
using Grpc.Core;

namespace SylaNex.AIFeatures;

internal class AIFeaturesHelpers
{
    /// <summary>
    /// Checks whether the exception originates from a cancellation,
    /// comprising operation cancellation, task cancellation, an RPC cancellation status or a cancelled cloud operation.
    /// </summary>
    public static bool IsOperationCancelledExceptionOrSimilarCause(Exception exc)
    {
        // A null exception is never treated as a cancellation.
        if (exc == null)
            return false;

        // If AggregateException flattening did not already handle it, try direct check too!
        if (exc is AggregateException aggregateException)
        {
            // Each flattened inner exception is checked recursively; one cancellation anywhere
            // makes the whole aggregate count as cancelled.
            if (aggregateException.Flatten()?.InnerExceptions?.Any(x => IsOperationCancelledExceptionOrSimilarCause(x)) == true)
                return true;
        }

        // OperationCanceledException or TaskCanceledException
        if (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(exc))
            return true;

        // RpcException with StatusCode == Cancelled
        var rpcException = ExceptionHelper.FindInnerExceptionOfType<RpcException>(exc);
        // Only StatusCode.Cancelled counts; other RPC status codes continue to the cloud-operation
        // check and otherwise yield false.
        if (rpcException is { StatusCode: StatusCode.Cancelled })
            return true;

        // CloudOperationException which has FaultCode == Cancelled
        if (ExceptionHelper.FindInnerExceptionOfType<CloudOperationException>(exc)
            is { FaultCode: CloudOperationFaultCode.Cancelled })
        {
            return true;
        }

        return false;
    }
}
