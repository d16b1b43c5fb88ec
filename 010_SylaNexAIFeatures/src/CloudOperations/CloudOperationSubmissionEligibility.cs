/*
 * Decides whether an operation may be submitted for a treatment. It checks, in order, that the
 * operation is not already monitored, that the treatment has no unsaved changes, and then the
 * operation's status, logging each refusal and the final decision.
 */
namespace SylaNex.AIFeatures.CloudOperations;

using SylaNex.DataAccess.Model.Treatment;
using Microsoft.Extensions.Logging;

internal static class CloudOperationSubmissionEligibility
{
    public static bool CanSubmit(
        Treatment treatment,
        ICloudOperation operation,
        ICloudOperationMonitor operationMonitor,
        ITreatmentUnsavedChangesProvider treatmentUnsavedChangesProvider,
        bool allowOperationRestarts)
    {
        var logger = AIDesignFacade.DefaultLogger;

        // Any operation the monitor already holds for this treatment and operation id blocks
        // submission, whatever its status.
        if (operationMonitor.TryGetOperation(treatment.RecordId, operation.Id) is not null)
        {
            logger.LogInformation(
                "CanSubmit: false - operation {OperationId} for treatment {TreatmentId} is already monitored",
                operation.Id,
                treatment.RecordId);
            return false;
        }

        if (treatmentUnsavedChangesProvider.HasUnsavedChanges())
        {
            logger.LogInformation(
                "CanSubmit: false - treatment {TreatmentId} has unsaved changes",
                treatment.RecordId);
            return false;
        }

        // None and Failed can always be submitted, and Completed only when restarts are allowed.
        // Any other status, such as Queued, Running or CheckingEligibility, is refused.
        bool result = operation.Status switch
        {
            CloudOperationStatus.None => true,
            CloudOperationStatus.Failed => true,
            CloudOperationStatus.Completed => allowOperationRestarts,
            _ => false
        };

        logger.LogInformation(
            "CanSubmit: {Result} - operation {OperationId} for treatment {TreatmentId} has status {Status} (allowOperationRestarts={AllowOperationRestarts})",
            result,
            operation.Id,
            treatment.RecordId,
            operation.Status,
            allowOperationRestarts);

        return result;
    }
}
