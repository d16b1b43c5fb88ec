/*
 * Decides whether an AI cloud operation can be created for a treatment, using a stored state row
 * per treatment and operation. CreateOperation loads or creates that row and recovers a stale
 * status. If the operation is already queued or running, it returns an operation at once.
 * Otherwise it runs an availability check when no check hash is stored, and returns an operation
 * only if the state says it is available. The check claims the row by switching its status to
 * CheckingEligibility through a conditional update, so concurrent instances wait instead of
 * checking twice, and then restores the earlier status. Results are keyed by a SHA-256 hash of the
 * serialized scene, and subclasses supply operation construction and job cancellation.
 */
namespace SylaNex.AIFeatures.CloudOperations;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using DentalConfig;
using DentalConfig.Utils;
using Microsoft.Extensions.Logging;

internal abstract partial class CloudOperationProvider<T>(
    ApplicationSettingsDB settings,
    ITreatmentDao treatmentDao,
    ICloudOperationStateDao operationStateDao,
    StaleJobStatusRecovery staleJobStatusRecovery,
    ILogger logger) : ICloudOperationProvider
    where T : ICloudOperation, IOperationId
{
    /// <summary>
    /// These expose the primary-constructor parameters to subclasses, which cannot reach them by
    /// name otherwise.
    /// </summary>
    protected ILogger Logger => logger;

    protected ApplicationSettingsDB Settings => settings;

    protected ICloudOperationStateDao OperationStateDao => operationStateDao;

    /// <summary>
    /// Settings values are read once when the provider is constructed and kept for its lifetime.
    /// </summary>
    private readonly IReadOnlySet<string> _aiDesignNonEligibleReconstructions = settings.AIDesignNonEligibleReconstructions();
    private readonly IReadOnlySet<string> _aiDesignQualifiedImplantTypes = settings.AIDesignQualifiedImplantTypes();
    private readonly string _defaultResidualDentitionType = settings.CrownGeneration_DefaultResidualDentitionType;

    /// <summary>
    /// Subclass-defined test of whether a treatment has the inputs this operation requires.
    /// </summary>
    public abstract bool HasNecessaryData(IAITreatment treatment);
    /// <summary>
    /// Builds the concrete operation bound to the backend address and the stored state row.
    /// CreateOperation calls it both on the already-executing path and on the available path.
    /// </summary>
    protected abstract ICloudOperation CreateOperationCore(Uri backendAddress, CloudOperationState operationState);

    /// <summary>
    /// Returns null when the stored state reports the operation unavailable. Throws
    /// CloudOperationException when the state row can be neither created nor reloaded, or when
    /// stale-status recovery fails.
    /// </summary>
    public async Task<ICloudOperation?> CreateOperation(
        IAITreatment treatment,
        IOperationsAvailability operationsAvailability,
        TimeSpan? expectedDuration,
        CancellationToken cancellationToken = default
    )
    {
        logger.LogInformation("creating cloud operation");

        Treatment? fullTreatment = null;
        // Lazy loader for the full treatment. It prefers the copy already attached to the
        // treatment, falls back to a DAO load, and caches a non-null result. It is passed to
        // CheckAvailability, so nothing is loaded unless a check actually runs past the claim
        // step.
        async Task<Treatment> _read_full_treatment() =>
            fullTreatment ??=
                treatment.GetFullTreatment() ??
                await treatmentDao.Load(treatment.RecordId, true, cancellationToken).ConfigureAwait(false);
        
        {
            // The state row is looked up by the treatment record id and this provider's
            // OperationId.
            var operationState = await operationStateDao.GetAsync(treatment.RecordId, OperationId, cancellationToken).ConfigureAwait(false);
            if (operationState is null)
            {
                // On the first visit for this treatment and operation, the row starts with status
                // None and no availability hash, so the check below will run.
                operationState = new CloudOperationState
                {
                    OperationId = OperationId,
                    TreatmentRecordId = treatment.RecordId,
                    JobStatus = (int)CloudOperationStatus.None,
                    JobStatusTime = DateTime.UtcNow,
                };
                // A failed insert is treated as the row possibly having been inserted by someone
                // else first, so the row is reloaded. Creation fails only if the row still isn't
                // found.
                try
                {
                    await operationStateDao.Create(operationState, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "failure creating CloudOperationState, attempting to reload existing");
                    operationState = await operationStateDao.GetAsync(treatment.RecordId, OperationId, cancellationToken).ConfigureAwait(false);
                    if (operationState is null)
                    {
                        logger.LogError("failure attempting to load CloudOperationState, state not found");
                        throw new CloudOperationException(OperationId, "couldn't load CloudOperationState, create operation failed");
                    }
                }
            }
            else if (!(await staleJobStatusRecovery.RecoverAsync(operationState, false, cancellationToken).ConfigureAwait(false)))
            {
                // Reached when stale-status recovery on an existing row returns false, which is
                // treated as an update conflict.
                throw new CloudOperationException("update conflict updating CloudOperationState. resetting stale job status failed");
            }
            var status = (CloudOperationStatus)operationState.JobStatus;
            switch (status)
            {
                // An operation that is already queued or running is returned at once, without an
                // availability check and without looking at IsOperationAvailable.
                case CloudOperationStatus.Queued:
                case CloudOperationStatus.Running:
                    logger.LogInformation("{operation} is {status}. availability check skipped", OperationId, status);
                    return CreateOperationCore(operationsAvailability.BackendAddress, operationState);
            }

            // Only a missing hash triggers a check here. A stored hash means the stored
            // availability result is reused as it is, even if the scene has changed since then.
            if (String.IsNullOrEmpty(operationState.AvailabilityCheckHash))
            {
                logger.LogInformation("{operation} has no AvailabilityCheckHash: checking availability", OperationId);
                await CheckAvailability(operationState, _read_full_treatment, operationsAvailability, expectedDuration, cancellationToken).ConfigureAwait(false);
            }

            logger.LogInformation(
                "{operation} is available: '{IsAvailable}', ETA: {Eta}",
                OperationId,
                operationState.IsOperationAvailable,
                TimeSpan.FromMilliseconds(operationState.ExpectedDurationInMilliseconds)
            );

            // An unavailable operation yields null rather than an exception, so callers must
            // handle null.
            return operationState.IsOperationAvailable
                ? CreateOperationCore(operationsAvailability.BackendAddress, operationState)
                : null;
        }
    }

    /// <summary>
    /// Synchronous lookup. It returns true only while the stored status is Queued or Running, and
    /// false when no state row exists.
    /// </summary>
    public bool HasExecutingDesign(Treatment treatment)
    {
        ArgumentNullException.ThrowIfNull(treatment);
        var state = operationStateDao.Get(treatment.RecordId, OperationId);
        return state is not null && state.JobStatus is ((int)CloudOperationStatus.Queued) or ((int)CloudOperationStatus.Running);
    }

    /// <summary>
    /// Recomputes the scene hash from the given treatment and passes it to the DAO for this
    /// operation. Any failure is logged as a warning and rethrown unchanged.
    /// </summary>
    public async Task ResetOutdatedOperationAvailabilityAsync(Treatment treatment, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(treatment);

        var (sceneInfo, _) = GetSceneAndQualifiedReconstructionCount(treatment);
        var currentHash = ComputeAvailabilityHash(sceneInfo);

        try
        {
            await OperationStateDao
                .ResetOperationAvailabilityAsync(treatment.RecordId, OperationId, currentHash, cancellationToken)
                .ConfigureAwait(false);

            logger.LogInformation(
                "reset outdated operation availability for {OperationId} {TreatmentId}",
                OperationId,
                treatment.RecordId
            );
        }
        catch (Exception e)
        {
            logger.LogWarning(
                e,
                "reset outdated operation availability failed for {OperationId} {TreatmentId}",
                OperationId,
                treatment.RecordId
            );
            throw;
        }
    }

    /// <summary>
    /// Every operation must belong to this provider, and a single mismatched Id rejects the whole
    /// call before any job is cancelled. The result keeps only the operations whose JobId is among
    /// the ids reported as cancelled. For example, three operations with two ids returned yield two
    /// operations.
    /// </summary>
    public async Task<IReadOnlyCollection<ICloudOperation>> CancelOperations(IOperationsAvailability operationsAvailability, IReadOnlyCollection<ICloudOperation> operations, CancellationToken cancellationToken)
    {
        if (operations.Any(x => x.Id != OperationId))
        {
            throw new ArgumentException($"for all operations its {nameof(ICloudOperation.Id)} should match provider's {nameof(OperationId)}", nameof(operations));
        }
        var cancelledJobIds = await CancelOperationJobs(operationsAvailability.BackendAddress, [.. operations.Select(x => x.JobId)], cancellationToken)
            .ConfigureAwait(false);
        return [.. operations.Where(x => cancelledJobIds.Contains(x.JobId))];
    }

    /// <summary>
    /// Hashes the JSON serialization of the scene, so any change to its serialized form changes the
    /// hash and makes a stored check outdated.
    /// </summary>
    private string ComputeAvailabilityHash(SceneInfo scene) =>
        ComputeHash(JsonSerializer.Serialize(scene));

    /// <summary>
    /// Results are written in place into the state object the caller then reads. When the operation
    /// is Queued or Running, the method returns without changing the state.
    /// </summary>
    private async Task CheckAvailability(
        CloudOperationState state,
        Func<Task<Treatment>> treatmentAccessor,
        IOperationsAvailability operationsAvailability,
        TimeSpan? expectedDuration,
        CancellationToken cancellationToken
    )
    {
        // The linked source limits the whole check, including any wait for another instance, to
        // AIDesignCheckingEligibilityTimeoutMillis, while still honoring the caller's token.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        cancellation.CancelAfter(settings.AIDesignCheckingEligibilityTimeoutMillis);

        CloudOperationStatus currentStatus;
        DateTime? currentStatusTime;

        while (true)
        {
            cancellation.Token.ThrowIfCancellationRequested();

            // The status and time seen before the claim are kept so the finally block can restore
            // them.
            currentStatus = (CloudOperationStatus)state.JobStatus;
            currentStatusTime = state.JobStatusTime;

            if (currentStatus is CloudOperationStatus.Queued or CloudOperationStatus.Running)
            {
                logger.LogInformation("operation is {CurrentStatus}, availability check skipped", currentStatus);
                return;
            }

            // Another instance holds the claim. This instance waits the retry interval, reloads
            // the row and loops until the claim is released or the timeout cancels.
            if (currentStatus == CloudOperationStatus.CheckingEligibility)
            {
                var delay = TimeSpan.FromMilliseconds(settings.AIDesignCheckingEligibilityRetryMillis);
                logger.LogInformation("availability check was started by another instance, recheck over {Delay}", delay);
                await Task.Delay(delay, cancellation.Token).ConfigureAwait(false);
                await operationStateDao.ReloadAsync(state, cancellation.Token).ConfigureAwait(false);
                continue;
            }

            // Claims the row by writing CheckingEligibility, on condition that the status is still
            // the one just read. A successful update leaves the loop.
            state.JobStatus = (int)CloudOperationStatus.CheckingEligibility;
            state.JobStatusTime = DateTime.UtcNow;
            if (await operationStateDao.UpdateAsync(state, (int)currentStatus, cancellation.Token).ConfigureAwait(false)) break;

            // After a lost race, the status in memory is already CheckingEligibility, so the next
            // pass waits and reloads instead of retrying at once.
            logger.LogInformation("operation state was changed by another instance, rechecking...");
        }

        // These flags let the finally block decide whether a failed restore should raise its own
        // exception.
        var exceptionThrown = false;
        var stateIgnored = false;
        try
        {
            var treatment = await treatmentAccessor().ConfigureAwait(false);

            // A missing or mismatched treatment marks the operation unavailable without storing a
            // hash, so a later call will check again.
            if (treatment is null)
            {
                stateIgnored = true;
                logger.LogWarning(
                    "Treatment {TreatmentRecordId} of CloudOperationState {OperationStateId} could not be resolved, ignoring the state and reporting the operation as unavailable",
                    state.TreatmentRecordId,
                    state.Id);
                state.IsOperationAvailable = false;
                return;
            }

            if (treatment.RecordId != state.TreatmentRecordId)
            {
                stateIgnored = true;
                logger.LogError(
                    "CloudOperationState {OperationStateId} belongs to Treatment {TreatmentRecordId}, but Treatment {ResolvedTreatmentRecordId} was resolved, ignoring the state",
                    state.Id,
                    state.TreatmentRecordId,
                    treatment.RecordId);
                state.IsOperationAvailable = false;
                return;
            }

            var (scene, qualifiedReconstructionCount) = GetSceneAndQualifiedReconstructionCount(treatment);

            var checkHash = ComputeAvailabilityHash(scene);
            // An unchanged scene hash means the stored result still applies. The finally block
            // still restores the status.
            if (checkHash == state.AvailabilityCheckHash)
            {
                logger.LogInformation("The latest availability check is still OK. Check for availability skipped");
                return;
            }

            logger.LogInformation("Availability check wasn't ever done or out of date. Checking for availability...");
            // With no qualified reconstructions, the remote query is skipped and operationStatus
            // stays null. This makes the operation unavailable with no cost.
            var operationStatus = qualifiedReconstructionCount > 0
                ? await operationsAvailability.GetOperationStatus(OperationId, treatment.GetProjectId(), scene, cancellation.Token).ConfigureAwait(false)
                : null;

            state.IsOperationAvailable = operationStatus is { Status: OperationStatus.Available };
            // Example: 3 qualified reconstructions and an expected duration of 90 s give 3 × 90000
            // = 270000 ms. A null expected duration gives 0.
            state.ExpectedDurationInMilliseconds = qualifiedReconstructionCount * (long)(expectedDuration?.TotalMilliseconds ?? 0);
            state.EstimatedCost = operationStatus?.Cost;
            // Storing the hash is what lets the same scene skip the check next time.
            state.AvailabilityCheckHash = checkHash;
            state.AvailabilityCheckTime = DateTime.UtcNow;
        }
        catch (Exception e) when (ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(e, false))
        {
            // Cancellation, including the check's own timeout, is rethrown unchanged rather than
            // wrapped.
            exceptionThrown = true;
            throw;
        }
        catch (Exception e)
        {
            // Any other failure is wrapped in CloudOperationException, with the original exception
            // kept as the inner one.
            exceptionThrown = true;
            logger.LogWarning(e, "availability check failed");
            throw new CloudOperationException(state.OperationId, "availability check failed", e);
        }
        finally
        {
            // Always puts back the status and time read before the claim, on condition that the
            // row still shows CheckingEligibility. CancellationToken.None makes the restore run
            // even after cancellation or timeout. The state object written here also includes any
            // availability fields set in the try block.
            state.JobStatus = (int)currentStatus;
            state.JobStatusTime = currentStatusTime;
            if (!await operationStateDao.UpdateAsync(state, (int)CloudOperationStatus.CheckingEligibility, CancellationToken.None).ConfigureAwait(false))
            {
                logger.LogWarning("failure restoring operation state after checking eligibility has finished");
                // A failed restore raises an exception only when no exception is already in flight
                // and the state wasn't ignored. In every other case it is only logged.
                if (!exceptionThrown && !stateIgnored)
                {
                    throw new CloudOperationException(state.OperationId, "failure restoring operation state after checking eligibility has finished");
                }
            }
        }
    }

    /// <summary>
    /// Returns the job ids the backend reports as cancelled. CancelOperations filters its input by
    /// this set.
    /// </summary>
    protected abstract Task<IReadOnlyCollection<string>> CancelOperationJobs(Uri backendAddress, IReadOnlyList<string> jobIds, CancellationToken cancellationToken);

    /// <summary>
    /// Unwraps the HashUtil result: it throws the first error on failure and otherwise returns the
    /// hash string.
    /// </summary>
    private static string ComputeHash(string s)
    {
        var result = HashUtil.CreateSHA256FromString(s);
        if (!result.Success)
            result.ThrowFirstError();

        return result.Result;
    }
}
