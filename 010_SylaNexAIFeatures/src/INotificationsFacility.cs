using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures;

/// <summary>
/// Notifications the operation monitor raises.
/// </summary>
internal interface INotificationsFacility
{
    void OperationSucceeded(string operationId, Treatment treatment);

    void OperationStarting(string operationId, Treatment treatment);

    void OperationStarted(string operationId, Treatment treatment);

    /// <summary>
    /// The only notification that also carries a user name.
    /// </summary>
    void OperationStartRaceLost(string operationId, Treatment treatment, string submittedByUser);

    void OperationCancelled(string operationId, Treatment treatment);

    /// <summary>
    /// Several operations at once, each with its treatment.
    /// </summary>
    void OperationsCancelled(List<(string operationId, Treatment treatment)> operations);

    void OperationTimedOut(string operationId, Treatment treatment);

    void OperationFailed(string operationId, Treatment treatment, Exception errorInfo);
}
