namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// TrackCore ends on Completed and throws on Failed or Cancelled; every other value, Unspecified
/// and Unknown included, keeps it polling.
/// </summary>
internal enum CrownGenerationJobStatus
{
    Unspecified,
    Idle,
    Running,
    Completed,
    Failed,
    Cancelled,
    Unknown,
}
