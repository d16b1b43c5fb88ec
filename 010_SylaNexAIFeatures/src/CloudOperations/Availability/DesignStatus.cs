namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Design state of a tooth sent with the availability check (a number in JSON).
/// </summary>
public enum DesignStatus
{
    NotDesigned = 0,
    Designed = 1,
}
