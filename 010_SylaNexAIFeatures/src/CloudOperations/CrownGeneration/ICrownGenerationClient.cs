namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// Crown generation jobs at the cloud backend.
/// </summary>
internal interface ICrownGenerationClient : IDisposable
{
    Task<CrownGenerationJobResponse> CreateJob(CreateCrownGenerationJobRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// TrackCore passes the configured watch interval as the timeout.
    /// </summary>
    Task<CrownGenerationJobResponse> GetJob(string id, TimeSpan timeout, CancellationToken cancellationToken);

    Task<FindCrownsResponse> FindCrowns(FindCrownsRequest request, CancellationToken cancellationToken);

    Task<SceneExportStatusInfo> GetSceneExportStatus(string requestId, TimeSpan pollingTimeout, CancellationToken cancellationToken);

    /// <summary>
    /// The result holds one flag per job id.
    /// </summary>
    Task<IReadOnlyDictionary<string, bool>> CancelJobs(IEnumerable<string> jobIds, CancellationToken cancellationToken);
}
