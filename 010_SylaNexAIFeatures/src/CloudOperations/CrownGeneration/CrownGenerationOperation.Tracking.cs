namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

using System.Runtime.CompilerServices;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.AIFeatures.Utilities;
using SylaNex.DataAccess.Model.Treatment;
using Microsoft.Extensions.Logging;

// ICloudOperation is named again so that the static IsAllowedFor above implements its static member.
internal partial class CrownGenerationOperation : ICloudOperation
{
    /// <summary>
    /// ShouldDownloadOperationResult runs in the base initializer, where no instance member can be
    /// used, so it may only read the config argument.
    /// </summary>
    public CrownGenerationOperation(
        Uri backendAddress,
        CloudOperationState operationState,
        ICloudOperationStateDao operationStateDao,
        ApplicationSettingsDB config,
        ITranslationProvider i18n,
        CrownGenerationFeatureFlagParser crownGenerationFeatureFlagParser,
        RateLimiter rateLimiter,
        ILogger<CrownGenerationOperation> logger)
        : base(backendAddress, operationState, operationStateDao, logger, ShouldDownloadOperationResult(config))
    {
        _config = config;
        _i18n = i18n;
        _crownGenerationFeatureFlagParser = crownGenerationFeatureFlagParser;
        _rateLimiter = rateLimiter;
        _logger = logger;
        _aiDesignNonEligibleReconstructions = config.AIDesignNonEligibleReconstructions();
    }

    /// <summary>
    /// Polls the job (each poll waits at the server up to the watch interval) and yields every
    /// answer until the job completes. A failed job throws with its per-tooth errors, a cancelled
    /// one with the Cancelled fault; failures that allow it are retried after the retry delay.
    /// </summary>
    protected override async IAsyncEnumerable<JobInfo> TrackCore(string jobId, IAITreatment treatment, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The using stays open for the whole enumeration and is disposed when the caller stops
        // iterating or the iterator ends.
        using var _ = OpenInvocationContext();
        var authentication = AuthenticationContext.WebPortalJwtRelay(BackendAddress, new(UseCaseId, treatment));
        using var crownGenClient = CreateCrownGenClient(authentication);
        // There is no delay between polls in this loop; the pace comes only from this timeout
        // handed to each GetJob.
        var pollTimeout = TimeSpan.FromSeconds(_config.AIDesignOperationWatchingPollIntervalInSeconds);
        while (true)
        {
            // GetJobWithRetries returns a job or throws; an error it allows to retry never reaches
            // this loop.
            var (job, eta) = await GetJobWithRetries(crownGenClient, jobId, pollTimeout, cancellationToken).ConfigureAwait(false);
            Logger.LogInformation("crown gen job {JobId} status: {JobStatus}, ETA: {Eta}", job.Id, job.Status, eta);
            switch (job.Status)
            {
                case CrownGenerationJobStatus.Failed:
                    // Usage is counted before the throw, since the throw ends the iteration.
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.Failed");
                    throw new CrownGenerationException($"crown generation job {job.Id} failed: {job.Info}") { Errors = GetErrors(job), UseCaseId = UseCaseId };
                case CrownGenerationJobStatus.Cancelled:
                    // Cancelled carries the Cancelled fault code and no per-tooth errors, and no
                    // usage is counted.
                    throw new CrownGenerationException($"crown generation job {job.Id} has been cancelled") { FaultCode = CloudOperationFaultCode.Cancelled, UseCaseId = UseCaseId };
                case CrownGenerationJobStatus.Completed:
                    welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.Completed");
                    // The completed answer is yielded before the yield break so the caller sees
                    // the final job.
                    yield return new(job, eta);
                    yield break;
                default:
                    // This break leaves only the switch; the while loop polls again.
                    yield return new(job, eta);
                    break;
            }
        }
    }

    private async Task<CrownGenerationJobResponse> GetJobWithRetries(ICrownGenerationClient crownGenClient, string jobId, TimeSpan pollTimeout, CancellationToken cancellationToken)
    {
        // There is no attempt limit: only a result, cancellation or an exception that
        // AllowsTrackJobRetry rejects ends the loop.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return await crownGenClient.GetJob(jobId, pollTimeout, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (AllowsTrackJobRetry(ex))
            {
                Logger.LogWarning(ex, "getting crown generation job {JobId} failed at attempt {Attempt}, retry in {RetryDelay} sec.", jobId, attempt, _config.CrownGeneration_CreateJobRetryDelaySeconds);
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage($"AIDesign.CrownGen.TrackJobRetry");
                // Tracking retries wait the delay configured for creating jobs.
                await DelayRetry(_config.CrownGeneration_CreateJobRetryDelaySeconds, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
