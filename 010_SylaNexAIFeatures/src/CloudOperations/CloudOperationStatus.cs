namespace SylaNex.AIFeatures.CloudOperations;

/// <summary>
/// Status of a cloud operation, stored as int in the operation state. NotStarted, Faulted and
/// Preparing are the names the recovery and tracking code use for None, Failed and Starting.
/// </summary>
public enum CloudOperationStatus
{
    None = 0,
    NotStarted = None,
    Queued = 1,
    Starting = 2,
    Preparing = Starting,
    Running = 3,
    Completed = 4,
    Failed = 5,
    Faulted = Failed,
    CheckingEligibility = 6,
    Cancelled = 7,
}
