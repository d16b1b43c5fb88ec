/*
 * Immutable records reporting operation availability, each entry with a status and an optional
 * cost, grouped per scene and batched across scenes.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

public record AvailableOperationsResponse(IReadOnlyCollection<OperationStatusInfo> Operations)
{
    /// <summary>
    /// Shared empty instance, reused instead of allocating new empty responses.
    /// </summary>
    public static readonly AvailableOperationsResponse Empty = new([]);
}

public record AvailableOperationsBatchResponse(IReadOnlyCollection<AvailableOperationsResponse> OperationsPerScene)
{
    public static readonly AvailableOperationsBatchResponse Empty = new([]);
}

public record OperationStatusInfo(string OperationId, OperationStatus Status, int? Cost);
