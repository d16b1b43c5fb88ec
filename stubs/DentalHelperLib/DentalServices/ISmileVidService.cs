// Stand-in for the CAD host's DentalServices.ISmileVidService: the online smile video service (authorization of an
// operation, upload of the video and of the planned tooth setup, generation of the video, which answers its link).
using System.IO;
using DentalData;
using Solveren.Rpc.Restoplan;
using Solveren.Rpc.Smilevid.V1;

namespace DentalServices;

public interface ISmileVidService
{
    Task<AuthenticationContext> Authorize(OperationIds operation);

    // Answers the id of the uploaded video.
    Task<string> UploadVideo(string patientId, string videoFileFormat, Stream video, AuthenticationContext authentication);

    Task UploadToothSetup(string patientId, OperationStep step, List<ToothPart> restoratives, ToothPart upperGingiva, ToothPart lowerGingiva, AuthenticationContext authentication);

    // Answers the link of the generated video.
    Task<string> GenerateVideo(string patientId, string videoId, GenerateVideoRequest.Types.PipelineParameters pipelineParameters, string exportLanguageId, int videoDurationSeconds, PlanningId planningId);
}
