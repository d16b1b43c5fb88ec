using System.Net;
using System.Net.Sockets;
using CloudBackend;
using DentalConfig;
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
    private static long _lastRecordId = 1000;

    public static LoopbackCloudBackend StartBackend(out WebPortalService portal, double credits, string token = "portal-token")
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        var backend = new LoopbackCloudBackend(url) { JobDuration = TimeSpan.FromMilliseconds(300) };
        backend.PortalTokens.Add(token);
        portal = new WebPortalService { CloudUrl = url, TotalCredits = credits };
        portal.Operations.Add(new CloudOperationInfo { OperationId = CrownGeneration, IsAllowed = true, ExpectedDuration = 60 });
        portal.SignIn("user", token);
        WebPortalService.Current = portal;
        return backend;
    }

    public static ApplicationSettingsDB Settings() => Config.ApplicationSettings = new ApplicationSettingsDB
    {
        AIDesignOperationWatchingPollIntervalInSeconds = 1,
        CloudOperationAvailabilityCheck_BatchDelayMillis = 50,
        CrownGeneration_CreateJobRetryDelaySeconds = 0,
        CrownGeneration_CreateJobRetryDelayLongSeconds = 0,
        CrownGeneration_CreateJobRetryDelayJitterMax = 0,
        CrownGeneration_MockMode_ExpectedDurationSeconds = 1,
    };

    /// <summary>A stored treatment whose project folder holds an upper and a lower jaw scan, with a crown on 14.</summary>
    public static Treatment Treatment()
    {
        var id = Interlocked.Increment(ref _lastRecordId);
        var folder = Directory.CreateTempSubdirectory("aifeatures").FullName;
        File.WriteAllText(Path.Combine(folder, $"P{id}-upperjaw.stl"), $"solid upper{id}\nendsolid\n");
        File.WriteAllText(Path.Combine(folder, $"P{id}-lowerjaw.stl"), $"solid lower{id}\nendsolid\n");
        var treatment = new Treatment
        {
            RecordId = id,
            CaseId = $"Case{id}",
            ProjectId = $"P{id}",
            ProjectFolder = folder,
            ProjectGUID = Guid.NewGuid(),
            ToothList = { new ToothWork { ToothId = "14", WorkType = new WorkType { ShortName = "Crown" } }, new ToothWork { ToothId = "15", WorkType = new WorkType { ShortName = "HealthyTooth" } } },
        };
        new TreatmentDAOHibernate().SaveItem(treatment);
        return treatment;
    }

    public static CloudOperationState State(Treatment treatment) => new CloudOperationStateDao().Get(treatment.RecordId, CrownGeneration, false);

    public static async Task<CloudOperationState> WaitForJobStatus(Treatment treatment, params int[] statuses)
    {
        for (var i = 0; i < 300; i++)
        {
            if (State(treatment) is { } state && statuses.Contains(state.JobStatus))
                return state;
            await Task.Delay(100);
        }
        return State(treatment);
    }
}
