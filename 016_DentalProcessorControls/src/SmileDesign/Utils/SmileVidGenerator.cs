using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalServices;
using Entities = Solveren.Rpc.Restoplan;
using SmileVidEntities = Solveren.Rpc.Smilevid.V1;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// The smile video cloud client: authorizes an operation, uploads the video and the planned tooth setup of the
/// configured jaw and asks the backend to generate the video. Every call goes through the host's cloud connection
/// (DentalService.Invoke with its smile video service).
/// </summary>
public class SmileVidGenerator
{
    /// <summary>
    /// Prefix of the backend patient ids (the report shows them without it).
    /// </summary>
    private const string BackendPatientIdPrefix = "solverenOrtho:";

    public static SmileVidGenerator Instance { get; } = new();

    private IJaw _jaw;

    /// <summary>
    /// The backend patient id the uploads and the generation are made for (set by Configure).
    /// </summary>
    public string PatientId { get; private set; }

    /// <summary>
    /// The jaw's backend patient id; a jaw without one gets a new one, kept on the jaw. Null without a jaw.
    /// </summary>
    public static string GetOrGenerateBackendPatientIdForJaw(Jaw jaw)
    {
        if (jaw is null)
        {
            return null;
        }

        if (string.IsNullOrEmpty(jaw.PatientIdForSolverenOrthoBackend))
        {
            jaw.PatientIdForSolverenOrthoBackend = BackendPatientIdPrefix + Guid.NewGuid().ToString("N");
        }

        return jaw.PatientIdForSolverenOrthoBackend;
    }

    /// <summary>
    /// Points the generator at the jaw (and scene) whose setup is uploaded, for the given backend patient.
    /// </summary>
    public void Configure(IJaw jaw, IScene scene, string patientId)
    {
        _jaw = jaw;
        PatientId = patientId;
    }

    /// <summary>
    /// Failures (an unreachable service among them) are thrown to the caller.
    /// </summary>
    public Task<AuthenticationContext> AuthorizeOperation(OperationIds operation, CancellationToken cancellationToken, ServiceRequestReason requestReason)
    {
        return DentalService.Invoke(factory => factory.CreateSmileVidService(),
            service => service.Authorize(operation),
            nameof(AuthorizeOperation), requestReason, cancellationToken);
    }

    /// <summary>
    /// Uploads the video; answers whether it succeeded and the video id. A failure is shown and answers false.
    /// </summary>
    public async Task<(bool, string)> UploadVideoAsync(string patientId, string videoFileFormat, Stream video, AuthenticationContext authContext,
        ServiceRequestReason requestReason, CancellationToken cancellationToken)
    {
        try
        {
            string videoId = await DentalService.Invoke(factory => factory.CreateSmileVidService(),
                service => service.UploadVideo(patientId, videoFileFormat, video, authContext),
                nameof(UploadVideoAsync), requestReason, cancellationToken);
            return (true, videoId);
        }
        catch (Exception exception)
        {
            ReportFailure(exception, "SmileDesign.SmileVid.UploadVideo", "SmileVidUploadVideo", requestReason);
            return (false, null);
        }
    }

    /// <summary>
    /// Uploads the restoratives and gingivae of the tooth setup for the step. Failures are thrown to the caller.
    /// </summary>
    public async Task<bool> UploadSmileVid(IJaw jaw, SmileVidRestorativesUploadData uploadData, Entities.OperationStep step,
        AsyncOperationWatchDog watchDog, AuthenticationContext authContext, CancellationToken cancellationToken, ServiceRequestReason requestReason)
    {
        string patientId = PatientId ?? GetOrGenerateBackendPatientIdForJaw((jaw ?? _jaw) as Jaw);
        await DentalService.Invoke(factory => factory.CreateSmileVidService(),
            async service =>
            {
                await service.UploadToothSetup(patientId, step, uploadData.Restoratives, uploadData.UpperGingiva, uploadData.LowerGingiva, authContext);
                return true;
            },
            nameof(UploadSmileVid), requestReason, watchDog?.Token ?? cancellationToken);
        return true;
    }

    /// <summary>
    /// Asks the backend to generate the video from the uploaded video and setup; answers whether it succeeded and the
    /// link of the video. A failure is shown and answers false.
    /// </summary>
    public async Task<(bool, string)> GenerateVideoAsync(SmileVidEntities.GenerateVideoRequest.Types.PipelineParameters pipelineParameters, string videoId,
        string exportLanguageId, int videoDurationSeconds, Entities.PlanningId planningId, ServiceRequestReason requestReason, CancellationToken cancellationToken)
    {
        try
        {
            string url = await DentalService.Invoke(factory => factory.CreateSmileVidService(),
                service => service.GenerateVideo(PatientId, videoId, pipelineParameters, exportLanguageId, videoDurationSeconds, planningId),
                nameof(GenerateVideoAsync), requestReason, cancellationToken);
            return (true, url);
        }
        catch (Exception exception)
        {
            ReportFailure(exception, "SmileDesign.SmileVid.GenerateVideo", "SmileVidGenerateVideo", requestReason);
            return (false, null);
        }
    }

    /// <summary>
    /// A cancellation is only logged; other failures are shown as a notification of the smile video upload.
    /// </summary>
    private void ReportFailure(Exception exception, string message, string reason, ServiceRequestReason requestReason)
    {
        ErrorReporting.AddSessionEvent($"SmileVidGenerator.{reason}.Failed(PatientIdForBackend=\"{PatientId}\", exceptionMessage=\"{exception.Message}\", requestReason=\"{requestReason?.ToSessionEventString()}\")");
        if (DentalService.IsOperationCancelledExceptionOrSimilarCause(exception))
        {
            return;
        }

        SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(exception, message,
            "SmileDesign.SmileVid.VideoUpload.Title.Generic", reason);
    }
}
