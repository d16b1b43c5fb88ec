using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Availability;

namespace SylaNex.AIFeatures;

/// <summary>
/// The cloud side of AI design: availability, the design operations of a treatment and their cancellation.
/// </summary>
internal interface IAIDesignProvider
{
    Task<IReadOnlyCollection<AIDesignOperationInfo>> GetDesignOperations(IAITreatment treatment, CancellationToken cancellationToken = default);

    /// <summary>
    /// This overload accepts a null availability.
    /// </summary>
    Task<IReadOnlyCollection<AIDesignOperationInfo>> GetDesignOperations(IOperationsAvailability? operationsAvailability, IAITreatment treatment, CancellationToken cancellationToken = default);

    Task<CloudAvailabilityInfo> CheckCloudAvailability(CancellationToken cancellationToken = default);

    Task<OperationsAvailabilityResult> CreateOperationsAvailability(CancellationToken cancellationToken = default);

    /// <summary>
    /// Cancels and returns read-only collections of operations.
    /// </summary>
    Task<IReadOnlyCollection<ICloudOperation>> CancelOperations(IReadOnlyCollection<ICloudOperation> operations, CancellationToken cancellationToken);

    string TechnicalCloudAddressAndEnvironmentDisplayString { get; }
}
