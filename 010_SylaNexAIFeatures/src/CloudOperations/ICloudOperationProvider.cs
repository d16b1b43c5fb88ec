using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Creates, checks and cancels the cloud operations of one operation id.
/// </summary>
internal interface ICloudOperationProvider
{
    string OperationId { get; }

    bool HasNecessaryData(IAITreatment treatment);

    /// <summary>
    /// The result is nullable, so no operation may come back; callers check for null before use.
    /// </summary>
    Task<ICloudOperation?> CreateOperation(IAITreatment treatment, IOperationsAvailability operationsAvailability, TimeSpan? expectedDuration, CancellationToken cancellationToken = default);

    bool HasExecutingDesign(Treatment treatment);

    Task ResetOutdatedOperationAvailabilityAsync(Treatment treatment, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ICloudOperation>> CancelOperations(IOperationsAvailability operationsAvailability, IReadOnlyCollection<ICloudOperation> operations, CancellationToken cancellationToken);
}
