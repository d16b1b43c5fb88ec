using SylaNex.AIFeatures.Utilities;

namespace SylaNex.AIFeatures.Messaging;

/// <summary>
/// Serverside monitoring service notifies of a cloud operation monitoring change.
/// </summary>
internal record OperationMonitoringChangeNotification(long TreatmentId, string OperationId, OperationMonitoringChange Change);
