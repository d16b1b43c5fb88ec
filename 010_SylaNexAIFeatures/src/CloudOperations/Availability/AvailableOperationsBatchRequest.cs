namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Encapsulates a multi-scene cloud operations availability request.
/// </summary>
/// <param name="Operations">Cloud operations to be checked by the server.
/// This operation info is shared between all scenes.</param>
/// <param name="Scenes">Cloud resources that are needed by an operation. Can be empty.</param>
public record AvailableOperationsBatchRequest(
    IReadOnlyCollection<OperationInfo> Operations,
    IReadOnlyCollection<SceneInfo> Scenes);
