namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Unlike CloudAvailabilityStatus there is no Unknown; Unavailable is the zero value.
/// </summary>
internal enum OperationsAvailabilityStatus
{
    Unavailable,
    Available,
    LoginRequired,
}
