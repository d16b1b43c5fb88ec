namespace SylaNex.AIFeatures.CloudOperations.Meshes;

/// <summary>
/// Stores and fetches meshes at the cloud backend, by mesh key.
/// </summary>
internal interface IMeshClient : IDisposable
{
    /// <summary>
    /// The response is nullable; callers must handle null.
    /// </summary>
    Task<FindMeshResponse?> FindMesh(string meshKey, CancellationToken cancellationToken);

    Task<PushMeshResponse> PushMesh(string filePath, IProgress<int>? progress, CancellationToken cancellationToken);

    Task PullMesh(string hash, string destinationPath, CancellationToken cancellationToken);

    /// <summary>
    /// Only this member gives the cancellation token a default.
    /// </summary>
    Task<PushTextureResponse> PushTexture(string filePath, string meshKey, IProgress<int>? progress, CancellationToken cancellationToken = default);

    Task<string> MergeMeshes(IReadOnlyCollection<string> meshKeys, string? meshKind, CancellationToken cancellationToken);
}
