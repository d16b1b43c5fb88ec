using System.Net;
using System.Net.Sockets;
using CloudBackend;
using DentalConfig;
using SylaNex.AIFeatures.Utilities;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.DataAccess.DAO.Treatment;
using SylaNex.DataAccess.Model.Treatment;
using Welnodor.WebPortalClient;
using Welnodor.WebPortalClient.Models;

namespace SylaNex.AIFeatures.Tests;

/// <summary>The host's part: settings, a signed-in portal pointing at the loopback cloud backend, and project folders with jaw scans.</summary>
internal static class CloudFixture
{
    public const string CrownGeneration = "CrownGeneration.GenerateCrown";
    /// <summary>
    /// Record IDs start above 1000 and are taken with Interlocked, so concurrent tests in one
    /// process never get the same treatment ID.
    /// </summary>
    private static long _lastRecordId = 1000;
    /// <summary>
    /// One limiter is shared by every AssignStatus call.
    /// </summary>
    private static readonly GenericLimiter Limiter = new(2, "Tests");

    public static LoopbackCloudBackend StartBackend(out WebPortalService portal, double credits, string token = "portal-token")
    {
        // Port 0 makes the OS pick a free port; the listener stops at once so the backend can bind
        // it, though another process could take the port in between.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        // Jobs finish after 300 ms so tests that wait for a job's status stay short.
        var backend = new LoopbackCloudBackend(url) { JobDuration = TimeSpan.FromMilliseconds(300) };
        backend.PortalTokens.Add(token);
        portal = new WebPortalService { CloudUrl = url, TotalCredits = credits };
        portal.Operations.Add(new CloudOperationInfo { OperationId = CrownGeneration, IsAllowed = true, ExpectedDuration = 60 });
        portal.SignIn("user", token);
        // Each call replaces the current portal, so code reading WebPortalService.Current sees
        // this signed-in one.
        WebPortalService.Current = portal;
        return backend;
    }

    /// <summary>
    /// Also stored in Config.ApplicationSettings, so each call replaces the global settings; zero
    /// retry delays and a one-second poll keep tests short.
    /// </summary>
    public static ApplicationSettingsDB Settings() => Config.ApplicationSettings = new ApplicationSettingsDB
    {
        AIDesignOperationWatchingPollIntervalInSeconds = 1,
        CloudOperationAvailabilityCheck_BatchDelayMillis = 50,
        CrownGeneration_CreateJobRetryDelaySeconds = 0,
        CrownGeneration_CreateJobRetryDelayLongSeconds = 0,
        CrownGeneration_CreateJobRetryDelayJitterMax = 0,
        CrownGeneration_MockMode_ExpectedDurationSeconds = 1,
    };

    /// <summary>A stored treatment whose project folder holds an upper and a lower jaw scan, with the teeth given (by default a crown on 14 and a healthy 15).</summary>
    public static Treatment Treatment(params (string Tooth, string WorkType)[] teeth)
    {
        var id = Interlocked.Increment(ref _lastRecordId);
        var folder = Directory.CreateTempSubdirectory("aifeatures").FullName;
        // Scan file names carry the project ID, e.g. record 1001 gives P1001-upperjaw.stl and
        // P1001-lowerjaw.stl.
        File.WriteAllText(Path.Combine(folder, $"P{id}-upperjaw.stl"), $"solid upper{id}\nendsolid\n");
        File.WriteAllText(Path.Combine(folder, $"P{id}-lowerjaw.stl"), $"solid lower{id}\nendsolid\n");
        var treatment = new Treatment
        {
            RecordId = id,
            CaseId = $"Case{id}",
            ProjectId = $"P{id}",
            ProjectFolder = folder,
            ProjectGUID = Guid.NewGuid(),
        };
        foreach (var (tooth, workType) in teeth.Length > 0 ? teeth : [("14", "Crown"), ("15", "HealthyTooth")])
            treatment.ToothList.Add(new ToothWork { ToothId = tooth, WorkType = new WorkType { ShortName = workType } });
        // Saved so later lookups by RecordId find the treatment.
        new TreatmentDAOHibernate().SaveItem(treatment);
        return treatment;
    }

    /// <summary>The host's treatment list: gives the treatment its AI design status model and waits for its check (availability and cost).</summary>
    public static async Task<AssignAIDesignStatusViewModelResult> AssignStatus(Treatment treatment)
    {
        var description = new TreatmentDescription { RecordId = treatment.RecordId, CaseId = treatment.CaseId, ProjectId = treatment.ProjectId, FullPath = treatment.ProjectFolder, ProjectGUID = treatment.ProjectGUID };
        var assigned = AIDesignFacade.AssignAIDesignStatusViewModel([description], _ => false, Limiter, TimeSpan.Zero, null, CancellationToken.None);
        // Only the first model is initialized, since the list holds just this one treatment.
        await assigned.TreatmentAIDesignStatusViewModels[0].AIDesignModel.Initialize();
        return assigned;
    }

    public static CloudOperationState State(Treatment treatment) => new CloudOperationStateDao().Get(treatment.RecordId, CrownGeneration, false);

    public static async Task<CloudOperationState> WaitForJobStatus(Treatment treatment, params int[] statuses)
    {
        // Polls up to 300 times at 100 ms, about 30 seconds, and then returns whatever is stored,
        // which may be null or a different status.
        for (var i = 0; i < 300; i++)
        {
            if (State(treatment) is { } state && statuses.Contains(state.JobStatus))
                return state;
            await Task.Delay(100);
        }
        return State(treatment);
    }
}
