/*
 * Repairs persisted operation states stuck in Starting or CheckingEligibility. A state older than
 * its timeout is marked Faulted with a communication-error fault code; a younger Starting state
 * submitted by the current user can instead go back to NotStarted when the caller asks. The reset
 * is written through the DAO, and if that write is refused the state is reloaded and checked once
 * more without another retry. The result is true when nothing needed doing or the reset was
 * stored, and false only when the second write is also refused.
 */
using Microsoft.Extensions.Logging;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.CloudOperations;

class StaleJobStatusRecovery(
	ApplicationSettingsDB settings,
	ICloudOperationStateDao  operationStateDao,
    ILogger logger
)
{
	/// <summary>
	/// Public entry for a state already in hand; it always allows one retry.
	/// </summary>
	public Task<bool> RecoverAsync(
		CloudOperationState operationState,
		bool                resetIfSubmittedByThisInstance,
        CancellationToken   cancellationToken) =>
        RecoverAsync(operationState: operationState,
            allowRetry: true,
            resetIfSubmittedByThisInstance: resetIfSubmittedByThisInstance,
            cancellationToken: cancellationToken);

    public async Task<bool> RecoverAsync(
		long              treatmentId,
		string            operationId,
		bool              resetIfSubmittedByThisInstance,
		CancellationToken cancellationToken)
    {
        CloudOperationState? state = await operationStateDao.GetAsync(
			treatmentId,
			operationId,
			cancellationToken)
		                                                    .ConfigureAwait(false);
		if (state == null)
		{
			// unexpected - should be created by now
			return true;
		}

		return await RecoverAsync(
				operationState: state,
				allowRetry: true,
				resetIfSubmittedByThisInstance: resetIfSubmittedByThisInstance,
				cancellationToken: cancellationToken)
			.ConfigureAwait(false);
    }

    private Task<bool> RecoverAsync(
		CloudOperationState operationState,
		bool                allowRetry,
		bool                resetIfSubmittedByThisInstance,
		CancellationToken   cancellationToken)
    {
        // The stored status is an int and is cast to the enum for the checks below.
        var jobStatus = (CloudOperationStatus)operationState.JobStatus;

        // States without a status time, or in any status other than these two, are left untouched
        // and reported as true.
        if (!operationState.JobStatusTime.HasValue || 
            jobStatus is not (CloudOperationStatus.Starting or CloudOperationStatus.CheckingEligibility))
            return Task.FromResult(true);

        // job is in Starting or CheckingEligibility state for too long - we need to reset it
        TimeSpan timeout = jobStatus switch {
            CloudOperationStatus.CheckingEligibility =>
                TimeSpan.FromMilliseconds(settings.AIDesignCheckingEligibilityTimeoutMillis),
			_ => 
				TimeSpan.FromSeconds(settings.AIDesignOperationStartingTimeoutSeconds)
		};

		// The stored time is compared against UtcNow, so it is treated as UTC; a time 45 s old
		// against a 30 s limit counts as stale.
		var staleTime = DateTime.UtcNow - operationState.JobStatusTime.Value; 
		if (staleTime > timeout)
		{
            operationState.JobStatus       = (int)CloudOperationStatus.Faulted;
			operationState.JobStatusTime   = DateTime.UtcNow;
			operationState.JobFaultCode    = (int)CloudOperationFaultCode.ClientServerCommunicationError;

			return ApplyStatusReset();
		}

        // The submitter name is compared without regard to case, and this path applies only to
        // Starting, never to CheckingEligibility.
        bool allowResetIfSubmittedByThisInstance = resetIfSubmittedByThisInstance && 
		                                          jobStatus == CloudOperationStatus.Starting &&
                                          string.Equals(operationState.SubmittedByUser, AIDesignFacade.CurrentUser,
                                              StringComparison.OrdinalIgnoreCase);
		if (allowResetIfSubmittedByThisInstance)
		{
            operationState.JobStatus       = (int)CloudOperationStatus.NotStarted;
            operationState.JobStatusTime   = DateTime.UtcNow;
            operationState.JobFaultCode    = (int)CloudOperationFaultCode.None;

            return ApplyStatusReset();
		}

		return Task.FromResult(true);

		// Captures the status read at the start in jobStatus, while operationState already holds
		// the new values, so the two log lines show old and new status.
		async Task<bool> ApplyStatusReset()
		{
            var newJobStatus = (CloudOperationStatus)operationState.JobStatus;
            logger.LogWarning("stale operation job status {JobStatus} detected, resetting to {NewJobStatus}", jobStatus, newJobStatus);

            // The originally read status is passed alongside the modified state; a false result
            // leads to the reload-and-retry path below.
            if (await operationStateDao.UpdateAsync(operationState, (int)jobStatus, cancellationToken)
                                  .ConfigureAwait(false))
            {
                logger.LogWarning("stale operation job status {JobStatus} reset to {NewJobStatus}", jobStatus, newJobStatus);
                return true;
            }

            if (allowRetry)
            {
                // The retry starts from the stored state, not from the reset made above.
                await operationStateDao.ReloadAsync(operationState, cancellationToken).ConfigureAwait(false);
                // The recursive call passes allowRetry false, so at most two writes are attempted
                // in total.
                return await RecoverAsync(
						operationState: operationState,
						allowRetry: false,
						resetIfSubmittedByThisInstance: resetIfSubmittedByThisInstance,
						cancellationToken: cancellationToken)
					.ConfigureAwait(false);
            }
			else
			{
				return false;
			}
		}
    }
}
