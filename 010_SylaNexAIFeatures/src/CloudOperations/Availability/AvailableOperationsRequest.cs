namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Encapsulates a single-scene cloud operations availability request.
/// </summary>
/// <param name="Operations">Cloud operations to be checked by the server.</param>
/// <param name="Scene">Cloud resources that are needed by an operation. Can be empty.</param>
public record AvailableOperationsRequest(
    IReadOnlyCollection<OperationInfo> Operations,
    SceneInfo Scene);
