// Plays the CAD host of the AI features: a signed-in but unpaid web portal, the loopback cloud backend at the URL
// setting (first argument), one treatment with jaw scans; asks the treatment's AI design availability, then requests
// a crown design and prints each state of the operation until it ends.
using CloudBackend;
using DentalConfig;
using SylaNex;
using SylaNex.AIFeatures;
using SylaNex.AIFeatures.CloudOperations;
using SylaNex.AIFeatures.Utilities;
using SylaNex.Base.WorkParameters.Model;
using SylaNex.DataAccess.DAO.Treatment;
using SylaNex.DataAccess.Model.Treatment;
using Welnodor.WebPortalClient;
using Welnodor.WebPortalClient.Models;

// Loopback default when no URL is given.
var cloudUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5390/";
const string operationId = "CrownGeneration.GenerateCrown";

using var backend = new LoopbackCloudBackend(cloudUrl);
// The backend accepts this token, the same one used at sign-in below.
backend.PortalTokens.Add("dentist-token");
// Poll the operation state every second.
Config.ApplicationSettings = new ApplicationSettingsDB { AIDesignOperationWatchingPollIntervalInSeconds = 1 };
var portal = new WebPortalService { CloudUrl = cloudUrl };
// The crown operation is allowed, with an expected duration of 60 seconds.
portal.Operations.Add(new CloudOperationInfo { OperationId = operationId, IsAllowed = true, ExpectedDuration = 60 });
portal.SignIn("dentist", "dentist-token");
// Made current after sign-in, so the AI features see a signed-in portal.
WebPortalService.Current = portal;

var folder = Directory.CreateTempSubdirectory("aidesignhost").FullName;
// Minimal empty STL scans, named with the project id P1.
File.WriteAllText(Path.Combine(folder, "P1-upperjaw.stl"), "solid upper\nendsolid\n");
File.WriteAllText(Path.Combine(folder, "P1-lowerjaw.stl"), "solid lower\nendsolid\n");
var treatment = new Treatment
{
    RecordId = 1, CaseId = "Case 1", ProjectId = "P1", ProjectFolder = folder, ProjectGUID = Guid.NewGuid(),
    ToothList = { new ToothWork { ToothId = "14", WorkType = new WorkType { ShortName = "Crown" } }, new ToothWork { ToothId = "15", WorkType = new WorkType { ShortName = "Crown" } } },
};
// Saved so lookups by RecordId 1 find it, matching the description and the state queries.
new TreatmentDAOHibernate().SaveItem(treatment);
var description = new TreatmentDescription { RecordId = 1, CaseId = "Case 1", ProjectId = "P1", FullPath = folder, ProjectGUID = treatment.ProjectGUID };
Console.WriteLine($"cloud backend: {cloudUrl}, portal credits: {portal.TotalCredits}");

AIDesignFacade.Init(new AIDesignFacade.StartupInfo(true, "AIDesignHost example", "1.0", new SubmitAlways()), new NoPresenter());

using var limiter = new GenericLimiter(2, "AIDesignHost");
using var assigned = AIDesignFacade.AssignAIDesignStatusViewModel([description], _ => false, limiter, TimeSpan.Zero, null, CancellationToken.None);
var status = assigned.TreatmentAIDesignStatusViewModels[0].AIDesignModel;
await status.Initialize();
var checkedState = new CloudOperationStateDao().Get(1, operationId, false);
Console.WriteLine($"availability: {status.Status}, cost: {checkedState?.EstimatedCost} credits");

await AIDesignFacade.SingleTreatmentAIDesignViewModel().RequestDesign(treatment);
string last = null;
// At most 300 polls 50 ms apart, about 15 seconds of waiting.
for (var i = 0; i < 300; i++)
{
    var state = new CloudOperationStateDao().Get(1, operationId, false);
    // The fault code is appended only when it is nonzero.
    var text = $"{(CloudOperationStatus)state.JobStatus}" + (state.JobFaultCode != 0 ? $" ({(CloudOperationFaultCode)state.JobFaultCode})" : "");
    // Only changed states are printed.
    if (text != last)
        Console.WriteLine($"operation: {last = text}");
    if ((CloudOperationStatus)state.JobStatus is CloudOperationStatus.Completed or CloudOperationStatus.Failed)
        break;
    await Task.Delay(50);
}
Console.WriteLine($"cloud jobs created: {backend.JobsCreated}, credits reserved: {portal.Reservations.Count}");

internal class SubmitAlways : ICrownOperationPresubmitHook
{
    /// <summary>
    /// Always lets the crown operation be submitted.
    /// </summary>
    public Task<bool> CanExecute() => Task.FromResult(true);
}

/// <summary>
/// Shows nothing; the example has no UI.
/// </summary>
internal class NoPresenter : ITreatmentPresenter
{
    public void ShowTreatmentsInLoadDialog(IReadOnlyList<long> treatmentIds) { }

    public void LoadTreatmentClosingLoadDialogIfOpen(Treatment treatment) { }
}
