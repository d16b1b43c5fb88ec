namespace SylaNex.AIFeatures.CloudOperations.Availability;

/// <summary>
/// Availability of one operation for one scene, as the cloud backend reports it (a number in JSON).
/// </summary>
public enum OperationStatus
{
    Unavailable = 0,
    Available = 1,
}
