/*
 * Runs an async upload-and-generate for given parameters and a request reason, holding the video
 * path and the returned generated-video metadata. Events report integer upload progress, the run's
 * copy-data start, start, finish and failure, and finished video and tooth setup uploads.
 */
using System;
using System.Threading.Tasks;
using DentalData.SmileDesign.Helpers;
using DentalProcessorControls.SmileDesign.ViewModels;
using DentalServices;

namespace DentalProcessorControls.SmileDesign.Utils;

internal interface ISmileVidUploadVideoGenerator : IDisposable
{
    string VideoFilePath { get; set; }

    SmileVideoGeneratedVideoMetaData ReturnedVideoMetaData { get; set; }

    event EventHandler<int> UploadProgressChanged;    
    event EventHandler UploadAndGenerateCopyDataStarted;
    event EventHandler UploadAndGenerateStarted;
    event EventHandler UploadAndGenerateFinished;
    event EventHandler UploadAndGenerateFailed;
    event EventHandler UploadVideoFinished;
    event EventHandler UploadToothSetupFinished;

    Task UploadAndGenerateAsync(UploadAndGenerateParams uploadAndGenerateParams, ServiceRequestReason serviceRequestReason);
}
