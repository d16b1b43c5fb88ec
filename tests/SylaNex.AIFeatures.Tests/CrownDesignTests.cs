using SylaNex.AIFeatures.CloudOperations;

namespace SylaNex.AIFeatures.Tests;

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
        var result = Path.Combine(treatment.ProjectFolder, $"{treatment.ProjectId}-14-toothmodel_cad.stl");
        Assert.True(File.Exists(result));
        Assert.Equal(File.ReadAllText(Path.Combine(treatment.ProjectFolder, $"{treatment.ProjectId}-upperjaw.stl")), File.ReadAllText(result));
        Assert.Equal(1, backend.JobsCreated);
    }
}

internal class NoPresenter : ITreatmentPresenter
{
    public void ShowTreatmentsInLoadDialog(IReadOnlyList<long> treatmentIds) { }

    public void LoadTreatmentClosingLoadDialogIfOpen(SylaNex.DataAccess.Model.Treatment.Treatment treatment) { }
}
