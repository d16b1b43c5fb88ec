using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.DataAccess;

/// <summary>
/// The stored state of each treatment's cloud operations. UpdateAsync writes only while the stored
/// job status equals the expected one.
/// </summary>
internal interface ICloudOperationStateDao
{
    Task Create(CloudOperationState cloudOperationState, CancellationToken cancellationToken);

    CloudOperationState? Get(long treatmentId, string operationId);

    Task<CloudOperationState?> GetAsync(int id, CancellationToken cancellationToken);

    Task<CloudOperationState?> GetAsync(long treatmentId, string operationId, CancellationToken cancellationToken);

    Task<IList<long>> GetTreatmentIdsWithJobStatusAsync(IReadOnlyCollection<int> jobStatuses, CancellationToken cancellationToken);

    Task ResetOperationAvailabilityAsync(long treatmentId, string operationId, string sceneHash, CancellationToken cancellationToken);

    Task<bool> UpdateAsync(CloudOperationState cloudOperationState, int expectedJobStatus, CancellationToken cancellationToken);

    Task ReloadAsync(CloudOperationState cloudOperationState, CancellationToken cancellationToken);
}
