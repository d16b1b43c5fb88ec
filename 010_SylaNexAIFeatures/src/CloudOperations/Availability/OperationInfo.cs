/*
 * Immutable record pairing an operation identifier with an optional, nullable expected duration.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

public record OperationInfo(string OperationId, TimeSpan? ExpectedDuration);
