namespace SylaNex.AIFeatures.ViewModels;

/// <summary>
/// AI design status of a treatment as the views show it.
/// </summary>
public enum AIDesignOperationStatus
{
    Unknown,
    CheckingForQualification,
    Unavailable,
    Available,
    UploadPending,
    Queued,
    Starting,
    Running,
    InProgress,
    CancelRequested,
    Completed,
    Failed,
    FailedNoCredits,
}
