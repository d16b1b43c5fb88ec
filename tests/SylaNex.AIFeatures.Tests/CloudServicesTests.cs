using Microsoft.Extensions.Logging.Abstractions;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.CloudOperations.CrownGeneration;
using Microsoft.Extensions.DependencyInjection;
using SylaNex.AIFeatures.DataAccess;
using SylaNex.DataAccess.DAO.Treatment;
using SylaNex.DataAccess.Model.Treatment;

namespace SylaNex.AIFeatures.Tests;

/// <summary>
/// In the shared "facade" collection, these tests don't run in parallel with each other; the
/// fixture replaces global settings and the current portal.
/// </summary>
[Collection("facade")]
public class CloudServicesTests
{
    /// <summary>
    /// Teeth are numbered from 11 upward in the order given, e.g. Scene("Crown", "Crown") gives
    /// teeth 11 and 12.
    /// </summary>
    private static SceneInfo Scene(params string[] workTypes) =>
        new(workTypes.Select((workType, i) => new ToothInfo(11 + i, workType, null, false, "", DesignStatus.NotDesigned, "false")).ToList());

    [Fact]
    public async Task AvailabilityChecks_OfConcurrentTreatments_GoOutAsOneBatch()
    {
        var settings = CloudFixture.Settings();
        // A 200 ms batch window lets the three concurrent requests fall into one backend call.
        settings.CloudOperationAvailabilityCheck_BatchDelayMillis = 200;
        using var backend = CloudFixture.StartBackend(out var portal, credits: 10);
        await using var service = new OperationsAvailabilityService(new Uri(portal.CloudUrl), [new OperationInfo(CloudFixture.CrownGeneration, null)], settings, NullLogger.Instance);

        var statuses = await Task.WhenAll(
            service.GetOperationStatus(CloudFixture.CrownGeneration, "P1", Scene("Crown", "Crown"), CancellationToken.None),
            service.GetOperationStatus(CloudFixture.CrownGeneration, "P2", Scene("HealthyTooth"), CancellationToken.None),
            service.GetOperationStatus(CloudFixture.CrownGeneration, "P3", Scene("Crown"), CancellationToken.None));

        Assert.Equal(1, backend.AvailabilityRequests);
        // Only scenes containing a crown are available, and P1, with two crowns, costs 2.
        Assert.Equal([OperationStatus.Available, OperationStatus.Unavailable, OperationStatus.Available], statuses.Select(x => x!.Status));
        Assert.Equal(2, statuses[0]!.Cost);
    }

    [Fact]
    public async Task CloudStatus_ListsOperationsOnlineAndMeasuresThroughput_OrAsksForLogin()
    {
        var settings = CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out var portal, credits: 10);
        var stateDao = new BackgroundCloudOperationStateDao(new CloudOperationStateDao());
        var services = new ServiceCollection()
            .AddSingleton(WebPortalAccessor.Instance)
            .AddSingleton<ICloudOperationProvider>(new CrownGenerationOperationProvider(settings, new BackgroundTreatmentDao(new TreatmentDAOHibernate()), stateDao,
                new StaleJobStatusRecovery(settings, stateDao, NullLogger.Instance), DentalConfig.ConfigBase.Translation, NullLoggerFactory.Instance, new CrownGenerationFeatureFlagParser()))
            .BuildServiceProvider();
        var designProvider = new WebPortalAIDesignProvider(NullLogger.Instance, services, null!, settings);

        var online = await designProvider.CheckCloudAvailability();
        // Signing out between the two checks must turn the second result into LoginRequired.
        portal.SignOut();
        var signedOut = await designProvider.CheckCloudAvailability();

        Assert.Equal(CloudAvailabilityStatus.Available, online.Status);
        Assert.Equal([CloudFixture.CrownGeneration], online.OperationsOnline);
        // Cast to long before multiplying, so size times iterations cannot overflow int.
        Assert.Equal((long)settings.CloudThroughputMeasurementUploadSize * settings.CloudThroughputMeasurementIterations, online.Throughput.TotalUploadedBytes);
        Assert.Equal((long)settings.CloudThroughputMeasurementDownloadSize * settings.CloudThroughputMeasurementIterations, online.Throughput.TotalDownloadedBytes);
        Assert.Equal(CloudAvailabilityStatus.LoginRequired, signedOut.Status);
    }

    [Fact]
    public async Task Unauthorized_BecomesTheAuthenticationFault()
    {
        CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out var portal, credits: 10);
        // With no accepted token the backend refuses the call, and the client must raise
        // AuthenticationException with InvalidAuthentication.
        backend.PortalTokens.Clear();
        using var client = AuthenticationContext.WebPortalJwtRelay(new Uri(portal.CloudUrl), RequestMetadata.Default).CreateRestClient<OperationsAvailabilityClient>();

        var fault = await Assert.ThrowsAsync<AuthenticationException>(() => client.GetOperationsOnline());

        Assert.Equal(CloudOperationFaultCode.InvalidAuthentication, fault.FaultCode);
    }

    [Fact]
    public async Task StaleStartingState_IsFaultedAfterTimeout_OrResetForItsOwnSubmitter()
    {
        var settings = CloudFixture.Settings();
        // A Starting state older than 60 seconds counts as stale.
        settings.AIDesignOperationStartingTimeoutSeconds = 60;
        var dao = new BackgroundCloudOperationStateDao(new CloudOperationStateDao());
        var recovery = new StaleJobStatusRecovery(settings, dao, NullLogger.Instance);
        // Each call makes a fresh treatment, so the three states never share a record.
        async Task<CloudOperationState> Starting(TimeSpan age)
        {
            var state = new CloudOperationState
            {
                OperationId = CloudFixture.CrownGeneration,
                TreatmentRecordId = CloudFixture.Treatment().RecordId,
                JobStatus = (int)CloudOperationStatus.Starting,
                JobStatusTime = DateTime.UtcNow - age,
                SubmittedByUser = AIDesignFacade.CurrentUser,
            };
            await dao.Create(state, CancellationToken.None);
            return state;
        }
        var stale = await Starting(TimeSpan.FromMinutes(5));
        var recent = await Starting(TimeSpan.FromSeconds(5));
        var recentKept = await Starting(TimeSpan.FromSeconds(5));

        // The stale state is five minutes old, past the 60-second timeout, so it is marked Failed
        // with a communication error.
        Assert.True(await recovery.RecoverAsync(stale, false, CancellationToken.None));
        // Recovered by ID with the flag set: the recent state belongs to the current user and is
        // reset to None.
        Assert.True(await recovery.RecoverAsync(recent.TreatmentRecordId, recent.OperationId, true, CancellationToken.None));
        // Only five seconds old with the flag clear, so it stays Starting; the call still returns
        // true.
        Assert.True(await recovery.RecoverAsync(recentKept, false, CancellationToken.None));

        var staleStored = dao.Get(stale.TreatmentRecordId, stale.OperationId)!;
        Assert.Equal(CloudOperationStatus.Failed, (CloudOperationStatus)staleStored.JobStatus);
        Assert.Equal(CloudOperationFaultCode.ClientServerCommunicationError, (CloudOperationFaultCode)staleStored.JobFaultCode);
        Assert.Equal(CloudOperationStatus.None, (CloudOperationStatus)dao.Get(recent.TreatmentRecordId, recent.OperationId)!.JobStatus);
        Assert.Equal(CloudOperationStatus.Starting, (CloudOperationStatus)dao.Get(recentKept.TreatmentRecordId, recentKept.OperationId)!.JobStatus);
    }

    [Fact]
    public async Task StaleStartingState_RunByAnotherInstanceMeanwhile_IsTakenAsStored()
    {
        var settings = CloudFixture.Settings();
        settings.AIDesignOperationStartingTimeoutSeconds = 60;
        var dao = new BackgroundCloudOperationStateDao(new CloudOperationStateDao());
        var recovery = new StaleJobStatusRecovery(settings, dao, NullLogger.Instance);
        var state = new CloudOperationState
        {
            OperationId = CloudFixture.CrownGeneration,
            TreatmentRecordId = CloudFixture.Treatment().RecordId,
            JobStatus = (int)CloudOperationStatus.Starting,
            JobStatusTime = DateTime.UtcNow - TimeSpan.FromMinutes(5),
        };
        await dao.Create(state, CancellationToken.None);
        var running = dao.Get(state.TreatmentRecordId, state.OperationId)!;
        // Another instance moves the state to Running, and the update only succeeds while the
        // stored status is still Starting.
        running.JobStatus = (int)CloudOperationStatus.Running;
        running.JobStatusTime = DateTime.UtcNow;
        Assert.True(await dao.UpdateAsync(running, (int)CloudOperationStatus.Starting, CancellationToken.None));

        // Recovery must take the stored Running state rather than fault the stale copy, and must
        // write it back into the object passed in.
        Assert.True(await recovery.RecoverAsync(state, false, CancellationToken.None));

        Assert.Equal(CloudOperationStatus.Running, (CloudOperationStatus)state.JobStatus);
        Assert.Equal(CloudOperationStatus.Running, (CloudOperationStatus)dao.Get(state.TreatmentRecordId, state.OperationId)!.JobStatus);
    }
}
