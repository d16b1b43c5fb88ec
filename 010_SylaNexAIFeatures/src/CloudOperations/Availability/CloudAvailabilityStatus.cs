namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Unknown is the zero value, so a default status is Unknown.
/// </summary>
internal enum CloudAvailabilityStatus
{
    Unknown,
    Unavailable,
    Available,
    LoginRequired,
}
