using System.Net;
using DentalConfig;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.CloudOperations.Authentication;
using SylaNex.AIFeatures.CloudOperations.Meshes;
using SylaNex.AIFeatures.ViewModels;
using welnodor.Maintenance;

namespace SylaNex.AIFeatures.Tests;

/// <summary>
/// Tests in the "facade" collection never run in parallel. They share the static AIDesignFacade and
/// the settings that CloudFixture.Settings installs.
/// </summary>
[Collection("facade")]
public class CrownDesignTests
{
    [Fact]
    public async Task RequestedDesign_IsUploadedGeneratedAndDownloaded()
    {
        CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out var portal, credits: 10);
        var treatment = CloudFixture.Treatment();
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());

        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Completed, (int)CloudOperationStatus.Failed);

        Assert.Equal(CloudOperationStatus.Completed, (CloudOperationStatus)state.JobStatus);
        // The results are downloaded once the operation has completed.
        var result = Path.Combine(treatment.ProjectFolder, $"{treatment.ProjectId}-14-toothmodel_cad.stl");
        // The download follows completion asynchronously, so the test polls for a non-empty file:
        // up to 50 × 100 ms, about 5 seconds.
        for (var i = 0; i < 50 && !(File.Exists(result) && new FileInfo(result).Length > 0); i++)
            await Task.Delay(100);
        Assert.True(File.Exists(result));
        // The test backend returns the uploaded upper-jaw scan as the crown, so equal contents
        // show that the scan went up and came back.
        Assert.Equal(File.ReadAllText(Path.Combine(treatment.ProjectFolder, $"{treatment.ProjectId}-upperjaw.stl")), File.ReadAllText(result));
        Assert.Equal(1, backend.JobsCreated);
    }

    [Fact]
    public async Task InsufficientCredits_StopTheRequestBeforeAnyJob()
    {
        CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out var portal, credits: 0);
        var treatment = CloudFixture.Treatment();
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());

        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Completed, (int)CloudOperationStatus.Failed);

        Assert.Equal(CloudOperationStatus.Failed, (CloudOperationStatus)state.JobStatus);
        // With zero credits the request fails with QuotaExceeded before any job exists, and
        // nothing is reserved on the portal.
        Assert.Equal(CloudOperationFaultCode.QuotaExceeded, (CloudOperationFaultCode)state.JobFaultCode);
        Assert.Equal(0, backend.JobsCreated);
        Assert.Empty(portal.Reservations);
    }

    [Fact]
    public async Task ExactlyTheQuotedCredits_ReachTheCloudJob()
    {
        CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out var portal, credits: 0);
        var treatment = CloudFixture.Treatment(("14", "Crown"), ("15", "Crown"), ("36", "Crown"), ("21", "HealthyTooth"));
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());
        // Assigning the status once and disposing it straight away fills in EstimatedCost, so the
        // portal can be given exactly that many credits.
        using (await CloudFixture.AssignStatus(treatment)) { }
        portal.TotalCredits = CloudFixture.State(treatment).EstimatedCost!.Value;

        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Completed, (int)CloudOperationStatus.Failed);

        // Three crowns (14, 15, 36) give an estimate of 3, and the healthy tooth 21 adds nothing.
        // The whole balance is then reserved once, as a single reservation of 3.
        Assert.Equal(3, portal.TotalCredits);
        Assert.Equal(CloudOperationStatus.Completed, (CloudOperationStatus)state.JobStatus);
        Assert.Equal(1, backend.JobsCreated);
        Assert.Equal(3, Assert.Single(portal.Reservations).Value);
    }

    [Fact]
    public async Task CompletedDesign_IsVerifiedBySearch_AndItsPreviewLinksTheExportedScene_OverGrpc()
    {
        var settings = CloudFixture.Settings();
        // Both gRPC and verification through the search API are switched on, so completion takes a
        // different path from the first test.
        settings.CrownGeneration_UseGrpc = settings.CrownGeneration_VerifyJobUsingSearchApi = true;
        settings.AIDesign3DPreviewExportMode = AIDesign3DPreviewExportMode.OverwriteMeshes;
        using var backend = CloudFixture.StartBackend(out _, credits: 10);
        var treatment = CloudFixture.Treatment();
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());
        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Completed, (int)CloudOperationStatus.Failed);
        Assert.Equal(CloudOperationStatus.Completed, (CloudOperationStatus)state.JobStatus);

        // The completed operation, as the host's treatment list finds it, gives the previews to its panel.
        using var assigned = await CloudFixture.AssignStatus(treatment);
        using var previews = new AIDesignPreviewViewModel(((TreatmentAIDesignStatusViewModel)assigned.TreatmentAIDesignStatusViewModels[0].AIDesignModel).Operation, treatment, NotificationsFacility.Instance);
        previews.LoadPreviews();
        // Previews load in the background. Poll up to 100 × 100 ms, about 10 seconds.
        for (var i = 0; i < 100 && previews.Previews.Count == 0; i++)
            await Task.Delay(100);

        var preview = Assert.Single(previews.Previews);
        // RequestVersionExact allows no fallback from HTTP/2, so the preview link must be served
        // over HTTP/2 with the bearer token.
        using var http = new HttpClient { DefaultRequestVersion = HttpVersion.Version20, DefaultVersionPolicy = HttpVersionPolicy.RequestVersionExact };
        http.DefaultRequestHeaders.Authorization = new("Bearer", "portal-token");
        Assert.Equal(File.ReadAllText(Path.Combine(treatment.ProjectFolder, $"{treatment.ProjectId}-upperjaw.stl")), await http.GetStringAsync(preview.Url));
    }

    [Fact]
    public async Task JobCreation_AnsweredTooManyRequests_IsRetried()
    {
        CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out _, credits: 10);
        // The first two create calls are refused, and each retry increments the usage counter read
        // below.
        backend.RejectNextCreates(2);
        var treatment = CloudFixture.Treatment();
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());
        // The usage counter is process-wide, so only the increase during this test is compared.
        // GetValueOrDefault gives 0 when the key is absent.
        var retriesBefore = SolverenAppInfo.UsageCounts.GetValueOrDefault("AIDesign.CrownGen.CreateJobRetry");

        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Completed, (int)CloudOperationStatus.Failed);

        Assert.Equal(CloudOperationStatus.Completed, (CloudOperationStatus)state.JobStatus);
        Assert.Equal(1, backend.JobsCreated);
        Assert.Equal(2, SolverenAppInfo.UsageCounts["AIDesign.CrownGen.CreateJobRetry"] - retriesBefore);
    }

    [Fact]
    public async Task RunningDesign_IsCancelledHereAndInTheCloud_OverGrpc()
    {
        CloudFixture.Settings().CrownGeneration_UseGrpc = true;
        using var backend = CloudFixture.StartBackend(out _, credits: 10);
        // A five-minute job keeps the design Running long enough to be cancelled.
        backend.JobDuration = TimeSpan.FromMinutes(5);
        var treatment = CloudFixture.Treatment();
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());
        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Running);

        Assert.True(AIDesignFacade.HasExecutingDesignForTreatment(treatment, out var canBeCancelled) && canBeCancelled);
        var results = await AIDesignFacade.CancelExecutingDesignsForTreatmentAsync(treatment.RecordId, "test", false);
        // A cancelled design returns to None with the Cancelled fault code rather than ending as
        // Failed.
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.None);

        Assert.True(Assert.Single(results).IsCancelled);
        Assert.Equal(CloudOperationFaultCode.Cancelled, (CloudOperationFaultCode)state.JobFaultCode);
        Assert.Equal(1, backend.JobsCancelled);
        Assert.False(AIDesignFacade.HasExecutingDesignForTreatment(treatment, out _));
    }

    [Fact]
    public async Task ScanOfUnknownFormat_FailsItsUpload_OverGrpc()
    {
        CloudFixture.Settings();
        using var backend = CloudFixture.StartBackend(out var portal, credits: 10);
        // The content is ASCII STL framing, so only the .xyz extension makes the push fail.
        var scan = Path.Combine(Directory.CreateTempSubdirectory("aifeatures").FullName, "P1-upperjaw.xyz");
        File.WriteAllText(scan, "solid upper\nendsolid\n");
        using var meshClient = AuthenticationContext.WebPortalJwtRelay(new Uri(portal.CloudUrl), RequestMetadata.Default).CreateGrpcClient<GrpcMeshClient>();

        // WaitAsync caps the wait at 10 seconds, so a hanging push fails the test instead of
        // blocking it.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => meshClient.PushMesh(scan, new Progress<int>(), CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task MockMode_CompletesWithoutCloudJob()
    {
        // In mock mode the design completes without creating a cloud job or downloading a crown
        // file.
        CloudFixture.Settings().CrownGeneration_MockMode = true;
        using var backend = CloudFixture.StartBackend(out _, credits: 10);
        var treatment = CloudFixture.Treatment();
        AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "Test", "1.0", new DefaultPreSubmitTreatmentsCheck()), new NoPresenter());

        await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
        var state = await CloudFixture.WaitForJobStatus(treatment, (int)CloudOperationStatus.Completed, (int)CloudOperationStatus.Failed);

        Assert.Equal(CloudOperationStatus.Completed, (CloudOperationStatus)state.JobStatus);
        Assert.Equal(0, backend.JobsCreated);
        Assert.False(File.Exists(Path.Combine(treatment.ProjectFolder, $"{treatment.ProjectId}-14-toothmodel_cad.stl")));
    }
}

/// <summary>
/// Ignores every request to show or load treatments, so the facade can run without a host window.
/// </summary>
internal class NoPresenter : ITreatmentPresenter
{
    public void ShowTreatmentsInLoadDialog(IReadOnlyList<long> treatmentIds) { }

    public void LoadTreatmentClosingLoadDialogIfOpen(SylaNex.DataAccess.Model.Treatment.Treatment treatment) { }
}
