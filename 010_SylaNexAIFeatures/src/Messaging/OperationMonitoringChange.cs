namespace SylaNex.AIFeatures.Messaging;

/// <summary>
/// Added is the zero value and so the default.
/// </summary>
internal enum OperationMonitoringChange
{
    Added,
    Queued,
    Started,
    Removed,
}
