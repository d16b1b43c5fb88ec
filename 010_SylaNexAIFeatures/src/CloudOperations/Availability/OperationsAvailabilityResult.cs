/*
 * Pairs an availability status with the service to use; only Available supplies a service.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

internal record OperationsAvailabilityResult(OperationsAvailabilityStatus Status, IOperationsAvailability Service)
{
    /// <summary>
    /// Service is null here despite its non-nullable type, so check Status first.
    /// </summary>
    public static readonly OperationsAvailabilityResult Unavailable = new(OperationsAvailabilityStatus.Unavailable, null!);
    public static readonly OperationsAvailabilityResult LoginRequired = new(OperationsAvailabilityStatus.LoginRequired, null!);

    public static OperationsAvailabilityResult Available(IOperationsAvailability service) => new(OperationsAvailabilityStatus.Available, service);
}
