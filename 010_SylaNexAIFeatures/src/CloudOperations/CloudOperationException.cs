/*
 * An exception for a failed cloud operation that always carries the operation id, with an optional
 * use case id, fault code and description set through object initializers.
 */
using System;

namespace SylaNex.AIFeatures.CloudOperations;

internal class CloudOperationException : Exception
{
    public CloudOperationException(
        string operationId,
        string? message = null,
        Exception? inner = null)
        : base(message, inner)
    {
        OperationId = operationId;
        // These defaults hold only until an object initializer sets the init-only properties,
        // which runs after the constructor.
        FaultCode = CloudOperationFaultCode.Unspecified;
        FaultDescription = string.Empty;
    }

    /// <summary>
    /// Chains to the main constructor so the defaults above are set.
    /// </summary>
    public CloudOperationException(string operationId) : this(operationId, null, null) { }

    public CloudOperationException(string operationId, string message) : this(operationId, message, null) { }

    public string OperationId { get; }

    public string? UseCaseId { get; init; }
    public CloudOperationFaultCode FaultCode { get; init; }
    public string? FaultDescription { get; init; }
}
