/*
 * Hands an operation to the monitor after an optional insufficient-funds confirmation. It records
 * usage statistics for each outcome and sends a notification on success.
 */
namespace SylaNex.AIFeatures.CloudOperations;

using System;
using System.Threading;
using System.Threading.Tasks;
using SylaNex.DataAccess.Model.Treatment;
using welnodor.Maintenance;

internal class CloudOperationSubmitter(ICloudOperationMonitor operationMonitor, WebPortalAccessor webPortalAccessor) : ICloudOperationSubmitter
{
    public async Task<bool> SubmitAsync(Treatment treatment, ICloudOperation operation, Func<double, double, bool>? confirmProceedDespiteInsufficientFunds, CancellationToken cancellationToken)
    {
        SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment");

        // The pending-submission scope is disposed on every exit, including an early refusal or an
        // exception.
        using var pendingSubmission = operationMonitor.TrackPendingSubmission();

        if (confirmProceedDespiteInsufficientFunds is not null)
        {
            var userTotalCredits = await webPortalAccessor.GetUserTotalCreditsWithFailureSentinelAsync(cancellationToken).ConfigureAwait(false);
            // The user is asked only when both cost and credits are known and the cost exceeds the
            // credits. For example, a cost of 12 against 10 credits calls the callback with (12,
            // 10), while equal amounts pass without asking.
            if (operation.EstimatedCost is { } price && userTotalCredits is { } credits && price > credits)
            {
                if (!confirmProceedDespiteInsufficientFunds(price, credits))
                {
                    SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment_CancelledDueToInsufficientFunds");

                    return false;
                }
            }
        }

        // Returns the monitor's verdict. A false result is logged as discarded and sends no
        // notification.
        var result = await operationMonitor.Add(treatment, operation).ConfigureAwait(false);
        if (result) 
        {
            SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment_Submitted");
            NotificationsFacility.Instance.TreatmentForAIDesignSubmitted();
        }
        else
        {
            SolverenAppInfo.StatisticsLogUsage("AIDesign.SubmitTreatment_Discarded");
        }

        return result;
    }
}
