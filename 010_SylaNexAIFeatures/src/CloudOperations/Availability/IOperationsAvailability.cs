namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Availability and cost of the allowed operations at one cloud backend.
/// </summary>
internal interface IOperationsAvailability : IAsyncDisposable
{
    Uri BackendAddress { get; }

    IReadOnlyList<OperationInfo> AllowedOperations { get; }

    Task<OperationStatusInfo?> GetOperationStatus(string operationId, string projectId, SceneInfo sceneInfo, CancellationToken cancellationToken);
}
