using System.Collections.Generic;

namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Availability information for a set of operations.
/// </summary>
internal record CloudAvailabilityInfo(CloudAvailabilityStatus Status, IReadOnlyCollection<string> OperationsOnline, ThroughputMeasurement Throughput)
{
    /// <summary>
    /// Results in a cloud availability "not initialized" state.
    /// </summary>
    public static readonly CloudAvailabilityInfo Unknown = new(CloudAvailabilityStatus.Unknown, System.Array.Empty<string>(), ThroughputMeasurement.Empty);

    /// <summary>
    /// Returned if no cloud adapter has been found.
    /// </summary>
    public static readonly CloudAvailabilityInfo NoCloud = new(CloudAvailabilityStatus.Unavailable, System.Array.Empty<string>(), ThroughputMeasurement.Empty);

    /// <summary>
    /// Results in an unavailable availability information.
    /// </summary>
    public static readonly CloudAvailabilityInfo Unavailable = new(CloudAvailabilityStatus.Unavailable, System.Array.Empty<string>(), ThroughputMeasurement.Empty);

    /// <summary>
    /// Results in a login required availability information.
    /// </summary>
    public static readonly CloudAvailabilityInfo LoginRequired = new(CloudAvailabilityStatus.LoginRequired, System.Array.Empty<string>(), ThroughputMeasurement.Empty);

    /// <summary>
    /// Results in an available availability information.
    /// </summary>
    /// <param name="operationsOnline">list of operation names online</param>
    /// <param name="throughput">current throughput if operations are availabe</param>
    /// <returns>cloud availability info</returns>
    public static CloudAvailabilityInfo Available(IReadOnlyCollection<string> operationsOnline, ThroughputMeasurement throughput) => new(CloudAvailabilityStatus.Available, operationsOnline, throughput);
}
