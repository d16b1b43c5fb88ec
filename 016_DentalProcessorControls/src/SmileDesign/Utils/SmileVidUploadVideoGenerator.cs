/*
 * Drives one SmileVid run for a patient. It copies the active jaw and scene into private
 * duplicates, gathers the restorative and gingiva parts to send, uploads the chosen video file and
 * the tooth setup, and asks the backend to generate the video, then records the returned URL on
 * the original jaw. UploadAndGenerateAsync is the only public entry and calls the private steps in
 * a fixed order: the generator singleton is configured with the duplicates, and generation needs
 * the video id stored by the upload. Each stage is reported through events, and the first failing
 * stage raises UploadAndGenerateFailed and ends the run. All steps read one shared cancellation
 * token source, which is reset or replaced at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Extensions;
using DentalData;
using DentalData.Midas;
using DentalData.SmileDesign.Helpers;
using DentalHelperLib;
using DentalHelperLib.Streams;
using DentalServices;
using DentalServices.Application;
using DentalServices.Data;
using Entities = Solveren.Rpc.Restoplan;
using SmileVidEntities = Solveren.Rpc.Smilevid.V1;
using DentalConfig.Services;
using DentalConfig.Services.UI;
using DentalConfig.UI;
using DentalProcessorControls.MidasProcessorControl.Services;
using DentalProcessorControls.SmileDesign.ViewModels;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Holds per-run duplicates of the jaw and scene next to the live ones. Dispose releases the scene
/// duplicate, and each new run disposes the previous duplicate before copying again.
/// </summary>
internal class SmileVidUploadVideoGenerator : ISmileVidUploadVideoGenerator, IDisposable
{
    #region Fields

    private readonly SanitizationService _sanitizationService = new();
    private readonly SceneElementProvider _sceneElementProvider = new();

    /// <summary>
    /// Sent as the maximum and minimum duration bounds in every pipeline request built by
    /// ConvertUploadAndGenerateParamsToPipelineParameters. The clip length chosen by the user is
    /// sent separately in StartGenerateAsync.
    /// </summary>
    private const int MaxVideoDurationInSeconds = 60;
    private const int MinVideoDurationInSeconds = 0;

    private readonly IJaw _jaw;
    private readonly IScene _scene;
    /// <summary>
    /// Replaced by CreateSceneAndJawDuplicate on each run and used by every later step, so the
    /// uploaded data comes from the snapshot and not from the live jaw.
    /// </summary>
    private IJaw _jawDuplicate;
    private IScene _sceneDuplicate;
    private readonly IErrorMessageParser _errorMessageParser;
    private readonly ToothPartType _selectedToothPartTypeForSmileVid;
    /// <summary>
    /// Read-only and set to None here; UploadToothSetup turns None into a null gingiva type for the
    /// cervical border update.
    /// </summary>
    private readonly ToothPartType _selectedGingivaTypeForSmileVid = ToothPartType.None;
    private readonly IUIMessagingService _messagingService;
    /// <summary>
    /// Set by StartUploadAsync from the backend's upload reply and read by StartGenerateAsync, so
    /// generation needs a successful upload earlier in the same run.
    /// </summary>
    private string _videoId;
    private readonly SmileVidUploadVideoProperties _smileVidUploadVideoProperties;
    /// <summary>
    /// Shared with other holders, and its inner source may be swapped for a new one at the start of
    /// a run, so the token is read from it at each step.
    /// </summary>
    private readonly SharedCancellationTokenSource _sharedCancellationTokenSource;

    /// <summary>
    /// Factory for the helper that runs the scene copy. The default lambda looks up
    /// Dispatcher.CurrentDispatcher when it is invoked, which is on the thread calling
    /// UploadAndGenerateAsync, not on the constructing thread.
    /// </summary>
    private readonly Func<AsyncAwaitHelper> _getAsyncAwaitHelperDisablingAllControls;

    private int _toothUploadCount;
    #endregion
    
    /// <summary>
    /// Raised with whole percentages by the read wrapper while the video uploads, and once more
    /// with 100 after the upload succeeds.
    /// </summary>
    public event EventHandler<int> UploadProgressChanged; //int is progress 0-100
    /// <summary>
    /// On success these are raised in the order CopyDataStarted, Started, VideoFinished,
    /// ToothSetupFinished, Finished. Failed replaces the rest at the first failing step, and none
    /// is raised when a jaw scan is missing.
    /// </summary>
    public event EventHandler UploadAndGenerateCopyDataStarted;
    public event EventHandler UploadAndGenerateStarted;
    public event EventHandler UploadAndGenerateFinished;
    public event EventHandler UploadAndGenerateFailed;
    public event EventHandler UploadVideoFinished;
    public event EventHandler UploadToothSetupFinished;
    
    /// <summary>
    ///     The Patient Id for solveren smile vid, maybe empty or maybe null if not yet set
    /// </summary>
    public string PatientIdForBackend => SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(_jaw as Jaw);

    /// <summary>
    ///     The selected video path
    /// </summary>
    public string VideoFilePath { get; set; }

    /// <summary>
    ///     The returned meta data of the generated video
    /// </summary>
    public SmileVideoGeneratedVideoMetaData ReturnedVideoMetaData { get; set; }

    #region Construction and Destruction

    /// <summary>
    /// Only the optional helper factory gets a default; the other arguments are stored as given,
    /// and no duplicate exists until a run starts.
    /// </summary>
    public SmileVidUploadVideoGenerator(SmileVidUploadVideoProperties smileVidUploadVideoProperties, IJaw jaw,
        IScene scene, IUIMessagingService messagingService, SharedCancellationTokenSource sharedCancellationTokenSource, Func<AsyncAwaitHelper> getAsyncAwaitHelperDisablingAllControls = null)
    {
        this._sharedCancellationTokenSource = sharedCancellationTokenSource;
        _smileVidUploadVideoProperties = smileVidUploadVideoProperties;
        _scene = scene;
        _jaw = jaw;
        _errorMessageParser = new ErrorMessageParser();
        _messagingService = messagingService;
        _getAsyncAwaitHelperDisablingAllControls =
            getAsyncAwaitHelperDisablingAllControls ?? (static () => new AsyncAwaitHelper(Dispatcher.CurrentDispatcher));
    }

    #endregion

    #region IUpload Interface Implementation

    #region Public Interface implementation

    /// <summary>
    ///     Upload and generate are combined
    /// - sets up the scene, copy jaw and scene
    /// - validate the jaw & scene
    /// - upload the tooth setup for the video
    /// - starts the backend smile vid generator
    /// // </summary>
    /// <param name="uploadAndGenerateParams">The properties for the smile vid</param>
    public async Task UploadAndGenerateAsync(UploadAndGenerateParams uploadAndGenerateParams, ServiceRequestReason requestReason)
    {
        // TryReset succeeds only when no cancellation was requested on the current source. After a
        // cancelled run it fails, and a fresh source is put into the shared holder so the earlier
        // cancel does not abort this run.
        if (!_sharedCancellationTokenSource.CancellationTokenSource.TryReset())
        {
            _sharedCancellationTokenSource.CancellationTokenSource = new();
        }

        // A null reason gets a default here, and the private steps receive this non-null value, so
        // their own defaults do not apply in this flow.
        requestReason ??= new("SmileVidUploadView.UploadAndGenerateAsync");
        
        // Stops with a message box, before any event is raised, when the upper or the lower jaw
        // lacks a root or planned result part.
        if (!CheckIfJawScanUpperAndLowerIsLoaded())
        {
            _messagingService.ShowMessageBox(
                ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.MissingJaw.Message"],
                ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.MissingJaw.Title"]);
            return;
        }
        
        SmileVidRestorativesUploadData uploadData = null;
        // The previous run's scene duplicate is released before the new copy replaces the field.
        UploadAndGenerateCopyDataStarted?.Invoke(this, EventArgs.Empty);
        DisposeDuplicates();
        CancellationToken ct = _sharedCancellationTokenSource.CancellationTokenSource.Token;
        // Inside this try, a UserBreakException is logged as a cancellation. Any other exception,
        // including the ArgumentOutOfRangeException for an unsupported gingiva and plan
        // combination, goes to HandleException; both paths raise UploadAndGenerateFailed.
        try
        {
            bool isCreateSceneAndJawDuplicateOk;
            // The helper runs the copy and is disposed as soon as it finishes, before the part
            // selection below can show its dialogs.
            using (var asyncAwaitHelper = _getAsyncAwaitHelperDisablingAllControls())
            {
                isCreateSceneAndJawDuplicateOk = await asyncAwaitHelper.callFuncAsync(CreateSceneAndJawDuplicate);
            }
            // A cancel requested while copying also ends the run, even when the copy itself
            // succeeded.
            if (!isCreateSceneAndJawDuplicateOk || _sharedCancellationTokenSource.CancellationTokenSource.IsCancellationRequested)
            {
                UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
                return;
            }
            
            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.TryGetDataToUpload(PatientIdForBackend=\"{PatientIdForBackend}\")", requestReason: requestReason?.ToSessionEventString());
            // False means the user cancelled in a gingiva dialog, and the run ends without any
            // backend call.
            if (!TryGetDataToUpload(uploadAndGenerateParams.ToothSetupParameter, out uploadData) || uploadData is null)
            {
                ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.TryGetDataToUploadFailed(PatientIdForBackend=\"{PatientIdForBackend}\")", requestReason: requestReason?.ToSessionEventString());
                UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
                return;
            }
        }
        catch (UserBreakException e)
        {
            ErrorReporting.AddSessionEvent($"SmileVidUploadVideoGeneratorCopySceneAndJawCancelled(exceptionMessage={e.Message})");
            UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
            return;
        }
        catch (Exception e)
        {
            ErrorReporting.HandleException(e);
            UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
            return;
        }

        // uploadData is non-null here because every failing path in the try above returns.
        var sessionPrefixString = $"PatientIdForBackend=\"{PatientIdForBackend}\", {uploadData.GetSessionInfoStringThatDescribeRestoratives()}";

        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.Starting({sessionPrefixString})", requestReason: requestReason?.ToSessionEventString());

        SmileVidStatisticsUtil.StatisticLogsUsage("Starting", "UploadAndGenerateAsync");
        
        UploadAndGenerateStarted?.Invoke(this, EventArgs.Empty);

        AuthenticationContext authContext = null;
        try
        {
            // If authorization throws, the failure is logged and the run goes on with a null
            // authContext, which is then passed to both uploads.
            authContext = await SmileVidGenerator.Instance.AuthorizeOperation(OperationIds.SmileVidUploadVideo, _sharedCancellationTokenSource.CancellationTokenSource.Token, requestReason);
        }
        catch (Exception e)
        {
            RpcErrorReportingService.Instance.AddSessionEvent(RpcErrorEventType.ExcessiveRetriesCalling, new List<(string, string)>
            {
                ("Message", $"Authorization of {OperationIds.SmileVidUploadVideo.Value} failed"),
                ("ExceptionText", e.Message),
                ("Stacktrace", e.StackTrace),
            });
        }
        // Points the shared generator singleton at the duplicates and their backend patient id;
        // the uploads and the generation below go through that same instance.
        SmileVidGenerator.Instance.Configure(_jawDuplicate, _sceneDuplicate, SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(_jawDuplicate as Jaw));
        bool uploadToothSetupResult;
        try
        {
            // Cancellation and any other exception during the video upload both become a false
            // result and follow the failure path below.
            uploadToothSetupResult = await StartUploadAsync(authContext, requestReason);
        }
        catch (OperationCanceledException e)
        {
            ErrorReporting.AddSessionEvent($"SmileVidUploadVideoGeneratorUploadCancelled(exceptionMessage={e.Message})");
            uploadToothSetupResult = false;
        }
        catch (Exception e)
        {
            ErrorReporting.HandleException(e);
            uploadToothSetupResult = false;
        }
        if (!uploadToothSetupResult)
        {
            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.FailedAfterStartUploadAsync({sessionPrefixString})", requestReason: requestReason?.ToSessionEventString());

            SmileVidStatisticsUtil.StatisticLogsUsage("FailedAfterStartUploadAsync", "UploadAndGenerateAsync");
            
            UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
            return;
        }
        UploadVideoFinished?.Invoke(this, EventArgs.Empty);
        
        // The tooth setup is sent only after the video upload, using the parts gathered from the
        // duplicate jaw before any backend call.
        bool uploadToothSetupForVideoResult = await UploadToothSetup(Entities.OperationStep.SmilevidInput, uploadData, authContext, requestReason);
        if (!uploadToothSetupForVideoResult)
        {
            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.FailedAfterUploadToothSetup({sessionPrefixString})", requestReason: requestReason?.ToSessionEventString());

            SmileVidStatisticsUtil.StatisticLogsUsage("FailedAfterUploadToothSetup", "UploadAndGenerateAsync");
            
            UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
            return;
        }
        UploadToothSetupFinished?.Invoke(this, EventArgs.Empty);
        

        // Generation relies on the video id stored by StartUploadAsync in this run.
        bool uploadAndGenerateVideoResult = await StartGenerateAsync(uploadAndGenerateParams, requestReason);
        if (!uploadAndGenerateVideoResult)
        {
            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.FailedAfterStartGenerateAsync({sessionPrefixString})", requestReason: requestReason?.ToSessionEventString());

            SmileVidStatisticsUtil.StatisticLogsUsage("FailedAfterStartGenerateAsync", "UploadAndGenerateAsync");
            
            UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
            return;
        }

        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.Finished({sessionPrefixString})", requestReason: requestReason?.ToSessionEventString());

        SmileVidStatisticsUtil.StatisticLogsUsage("Finished", "UploadAndGenerateAsync");
        
        UploadAndGenerateFinished?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    /// <summary>
    ///     Creates a CopySceneJaw for uploading the scene to the backend which gets copied from the active Jaw & Scene
    /// </summary>
    private bool CreateSceneAndJawDuplicate()
    {
        // Refuses to copy while the articulator is on or a jaw movement is active, and informs the
        // user. The false result makes the caller raise UploadAndGenerateFailed.
        if (_jaw.IsArticulatorActive != ArticulatorMode.Off || IJawMovementControl.JawMovementActive is not null)
        {
            _messagingService.SolverenNotificationShow("SmileDesign.SmileVid.VideoUpload.MovingJawWarning.Title",
                "SmileDesign.SmileVid.VideoUpload.MovingJawWarning.Text", PromptImage.Information);
            return false;
        }
        // copy current data into new Scene & Jaw
        using (_scene.GetSuppressUserInputLock()) // block user interaction while copying the scene
        using (_scene.GetContextMenusDisabledLock()) // disable context menu while copying the scene
        {
            // first serialize into memory stream, this is not thread safe
            var sceneFile = new SceneFile((Scene)_scene, (Jaw)_jaw, _scene.ProductName);
            // The copy is a round trip through serialization in memory, so the duplicates are new
            // objects built from the serialized data. The stream is freed when the method leaves
            // this block, on success or failure.
            using var memStream = new MemoryStream();
            try
            {
                // serialize the scene and jaw into a memory stream
                sceneFile.Serialize(memStream);
                // Rewinds the stream; without this, Deserialize would start reading at the end of
                // what was just written.
                memStream.Seek(0, SeekOrigin.Begin);

                var sceneFromMemory = SceneFile.Deserialize(memStream);
                // copy the scene and jaw
                _jawDuplicate = sceneFromMemory._jaw;
                _sceneDuplicate = sceneFromMemory._scene;
                // Carries the original jaw's backend patient id over and marks it as overwritten,
                // so the duplicate has the same id when the generator is configured with it.
                _jawDuplicate.PatientIdForSolverenOrthoBackend = _jaw.PatientIdForSolverenOrthoBackend;
                _jawDuplicate.PatientIdForSolverenOrthoBackendOverwritten = true;
                return true;
            }
            catch (Exception e)
            {
                // Serialization and deserialization errors are logged and reported, and false ends
                // the run.
                ErrorReporting.AddSessionEvent($"SmileVidUploadVideoGeneratorCopySceneAndJawFailed(exceptionMessage={e.Message})");
                ErrorReporting.HandleException(e);
                return false;
            }
        }
        
    }

    /// <summary>
    /// Returns true with the restoratives and the chosen gingivae. It returns false with an empty
    /// data object when the user cancels in a gingiva dialog, and restoratives are gathered only
    /// after the gingiva step passes.
    /// </summary>
    private bool TryGetDataToUpload(SmileVidToothSetupParameter toothSetupParameter, out SmileVidRestorativesUploadData uploadData)
    {
        if (TryGetGingivaeToUpload(toothSetupParameter, out ToothPart upperGingiva, out ToothPart lowerGingiva))
        {
            uploadData = new SmileVidRestorativesUploadData
            {
                Restoratives = GetRestorativesToUpload(_jawDuplicate, toothSetupParameter),
                UpperGingiva = upperGingiva,
                LowerGingiva = lowerGingiva
            };
            return true;
        }

        uploadData = new SmileVidRestorativesUploadData();
        return false;
    }

    private bool TryGetGingivaeToUpload(SmileVidToothSetupParameter toothSetupParameter, out ToothPart upperGingiva, out ToothPart lowerGingiva)
    {
        // Show with a restorative plan takes the gingiva types without ortho, and Show with an
        // orthodontic plan takes them with ortho. Hide uses None for both jaws, and any other
        // combination throws.
        var gingivaProvider = new SmileVidGingivaProvider();
        (ToothPartType upperGingivaType, ToothPartType lowerGingivaType) = toothSetupParameter switch
        {
            { Gingiva: SmileVidToothSetupParameter.GingivaType.Show, TreatmentPlan: SmileVidToothSetupParameter.TreatmentPlanType.RestorativeTreatmentPlan }
                => gingivaProvider.GetTypesToUploadWithoutOrtho(_jawDuplicate),
            { Gingiva: SmileVidToothSetupParameter.GingivaType.Show, TreatmentPlan: SmileVidToothSetupParameter.TreatmentPlanType.OrthodonticTreatemntPlan }
                => gingivaProvider.GetTypesToUploadWithOrtho(_jawDuplicate),
            { Gingiva: SmileVidToothSetupParameter.GingivaType.Hide } => (ToothPartType.None, ToothPartType.None),
            _ => throw new ArgumentOutOfRangeException(nameof(toothSetupParameter))
        };

        // Takes each tooth's part of the chosen type and drops repeats, so teeth sharing one
        // gingiva part count once; for example, 14 upper teeth all referring to one gingiva give a
        // list of one.
        List<ToothPart> upperGingivae = _jawDuplicate.UpperTeeth
            .Select(tooth => tooth.GetPartByType(upperGingivaType))
            .Where(part => part != null)
            .Distinct()
            .ToList();
        List<ToothPart> lowerGingivae = _jawDuplicate.LowerTeeth
            .Select(tooth => tooth.GetPartByType(lowerGingivaType))
            .Where(part => part != null)
            .Distinct()
            .ToList();

        // Asks only when a jaw that needs a gingiva has none; a None type never triggers the
        // question.
        if ((!upperGingivae.Any() && upperGingivaType != ToothPartType.None)
            || (!lowerGingivae.Any() && lowerGingivaType != ToothPartType.None))
        {
            // A result of 1 ends with false, and the second entry in the list carries the cancel
            // keywords. Any other result continues, and the jaw without a gingiva is then uploaded
            // with null.
            if (_messagingService.MultiMessageBoxShow("SmileDesign.SmileVid.Generator.NoGingivaFound.MessageBox.Title",
                    "SmileDesign.SmileVid.Generator.NoGingivaFound.MessageBox.Text", PromptImage.Warning,
                    new List<CaptionDescriptionIcon>
                    {
                        new()
                        {
                            CaptionKeyword = "SmileDesign.SmileVid.Generator.NoGingivaFound.Continue.Title",
                            DescriptionKeyword = "SmileDesign.SmileVid.Generator.NoGingivaFound.Continue.Text",
                            IconKeyword = "AcceptIcon"
                        },
                        new()
                        {
                            CaptionKeyword = "SmileDesign.SmileVid.Generator.NoGingivaFound.Cancel.Title",
                            DescriptionKeyword = "SmileDesign.SmileVid.Generator.NoGingivaFound.Cancel.Text",
                            IconKeyword = "Cancel.Icon"
                        }
                    }) == 1)
            {
                upperGingiva = null;
                lowerGingiva = null;
                return false;
            }
        }

        // Several distinct parts of the type in one jaw also prompt the user; continuing keeps
        // only the first one found in tooth order.
        if ((upperGingivae.Count > 1 && upperGingivaType != ToothPartType.None)
            || (lowerGingivae.Count > 1 && lowerGingivaType != ToothPartType.None))
        {
            if (_messagingService.MultiMessageBoxShow("SmileDesign.SmileVid.Generator.MultipleGingivaeFound.MessageBox.Title",
                    "SmileDesign.SmileVid.Generator.MultipleGingivaeFound.MessageBox.Text", PromptImage.Warning,
                    new List<CaptionDescriptionIcon>
                    {
                        new()
                        {
                            CaptionKeyword = "SmileDesign.SmileVid.Generator.MultipleGingivaeFound.Continue.Title",
                            DescriptionKeyword = "SmileDesign.SmileVid.Generator.MultipleGingivaeFound.Continue.Text",
                            IconKeyword = "AcceptIcon"
                        },
                        new()
                        {
                            CaptionKeyword = "SmileDesign.SmileVid.Generator.MultipleGingivaeFound.Cancel.Title",
                            DescriptionKeyword = "SmileDesign.SmileVid.Generator.MultipleGingivaeFound.Cancel.Text",
                            IconKeyword = "Cancel.Icon"
                        }
                    }) == 1)
            {
                upperGingiva = null;
                lowerGingiva = null;
                return false;
            }
        }

        // An empty list gives null, so a hidden gingiva or an accepted missing one is uploaded as
        // null.
        upperGingiva = upperGingivae.FirstOrDefault();
        lowerGingiva = lowerGingivae.FirstOrDefault();
        return true;
    }
    
    /// <summary>
    /// The result depends only on the given jaw's parts and the three setup options, so it can be
    /// computed for any jaw.
    /// </summary>
    public static List<ToothPart> GetRestorativesToUpload(IJaw jaw, SmileVidToothSetupParameter toothSetupParameter)
    {
        List<ToothPart> restorativesToUpload = new List<ToothPart>();
        // An orthodontic plan takes only planned results and ignores TeethWithoutRestoratives.
        // Otherwise Show collects segmented teeth plus curves, and Hide starts from an empty list.
        if (toothSetupParameter.TreatmentPlan == SmileVidToothSetupParameter.TreatmentPlanType.OrthodonticTreatemntPlan)
        {
            // add results
            IEnumerable<ToothPart> results
                = jaw.AllParts.Where(part => part.PartType == ToothPartType.ResultPlanned);
            restorativesToUpload.AddRange(results);
        }
        else if (toothSetupParameter.TeethWithoutRestoratives == SmileVidToothSetupParameter.TeethWithoutRestorativesType.Show)
        {
            // Parts are matched by tooth number. For example, tooth 11 with both a segmented part
            // and a curve yields only the segmented part, while tooth 12 with only a curve yields
            // that curve.
            IEnumerable<ToothPart> orthoSegmentedTeeth
                = jaw.AllParts.Where(part => part.PartType == ToothPartType.OrthoSegmented);
            IEnumerable<ToothPart> toothsWithoutRestoratives =
                jaw.AllParts.Where(part => part.PartType == ToothPartType.Curve 
                    && !orthoSegmentedTeeth.Any(orthoSegmentedPart => orthoSegmentedPart.Tooth.ToothNumber == part.Tooth.ToothNumber));
            
            restorativesToUpload.AddRange(orthoSegmentedTeeth);
            restorativesToUpload.AddRange(toothsWithoutRestoratives);
        }

        // WaxupOnly replaces, per tooth number, whatever was collected above with the prioritized
        // parts from SceneElementProvider, and also adds prioritized parts for teeth that had
        // nothing. For example, a prioritized part on tooth 11 removes its segmented part and is
        // appended at the end of the list.
        if (toothSetupParameter.Restoratives == SmileVidToothSetupParameter.RestorativesType.WaxupOnly)
        {
            var sceneElementProvider = new SceneElementProvider();
            List<ToothPart> prioritizedRestoratives = sceneElementProvider.GetPrioritizedToothParts(jaw);
            restorativesToUpload.RemoveAll(part =>
                prioritizedRestoratives.Exists(restorative => restorative.Tooth.ToothNumber == part.Tooth.ToothNumber));
            restorativesToUpload.AddRange(prioritizedRestoratives);
        }

        return restorativesToUpload;
    }
    #endregion
    #region Start

    /// <summary>
    /// Streams the selected file to the backend and keeps the returned video id. It returns false
    /// when the backend reports failure and lets exceptions reach the caller, which treats them as
    /// failure.
    /// </summary>
    private async Task<bool> StartUploadAsync(AuthenticationContext authContext, ServiceRequestReason requestReason)
    {
        requestReason ??= new("SmileVidUploadView.UploadVideo");
        var addParamAroundThis = $"PatientIdForBackend =\"{PatientIdForBackend}\"";
        ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.StartUploadAsync({addParamAroundThis})", requestReason: requestReason?.ToSessionEventString());

        SmileVidStatisticsUtil.StatisticLogsUsage("StartVideoUpload", "UploadAndGenerate");
        
        SmileVidGenerator sendSmileVidGeneratorInstance = SmileVidGenerator.Instance;
        // The file is named by the upload properties, not by VideoFilePath. Both streams are
        // disposed when the method returns, after the notification.
        await using var fileToSendStream = File.OpenRead(_smileVidUploadVideoProperties.FileName);
        // The wrapper reports progress as the upload reads the file; the cast truncates, so 42.7
        // percent is sent as 42.
        await using var readStreamWithProgress = new ReadStreamWithProgress(fileToSendStream,
            progressPercentage => { UploadProgressChanged?.Invoke(this, (int)progressPercentage); });
        // UploadSmileVid
        {
            var uploadSmileVidDone = await sendSmileVidGeneratorInstance.UploadVideoAsync(PatientIdForBackend,
                _smileVidUploadVideoProperties.VideoProperties.VideoFileFormat, readStreamWithProgress,
                authContext, requestReason, _sharedCancellationTokenSource.CancellationTokenSource.Token);
            // Item1 is the success flag and Item2 the id kept for generation.
            if (uploadSmileVidDone.Item1 == false) return false;

            _videoId = uploadSmileVidDone.Item2; // retain sceneId / videoId
        }

        try
        {
            // Sends 100 in case the last read report fell short, then notifies the user. The empty
            // catch keeps a notification error from failing an upload that already succeeded.
            UploadProgressChanged?.Invoke(this, 100);
            _messagingService.SolverenNotificationShow(ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.Title.Generic"],
                ConfigBase.Translation.StringFormat("SmileDesign.SmileVid.VideoUpload.Success.Information", PatientIdForBackend),
                PromptImage.Success);
        }
        catch
        {
            //currently showing success notification might produce error.
            //should this happen we do not want to break the process.
        }
        
        return true;
    }

    /// <summary>
    /// Runs the sanitization and the tooth-setup upload on the thread pool. Every exception is
    /// caught here and becomes false, so the caller gets no exception from this step.
    /// </summary>
    private async Task<bool> UploadToothSetup(Entities.OperationStep biteStep, SmileVidRestorativesUploadData uploadData, AuthenticationContext authContext, ServiceRequestReason requestReason)
    {
        try
        {
            requestReason ??= new("SmileVidUploadView.UploadToothSetup");
            ErrorReporting.AddSessionEventForDentalCADRPC($"SmileVid.UploadAndGenerateAsync.UploadToothSetup(PatientIdForBackend=\"{PatientIdForBackend}\")", requestReason: requestReason?.ToSessionEventString());

            SmileVidStatisticsUtil.StatisticLogsUsage("UploadToothSetup", "UploadAndGenerate");
            
            // The token is read inside the task, so it comes from whichever source the shared
            // holder has at that moment.
            return await Task.Run(async () =>
            {
                CancellationToken ct = _sharedCancellationTokenSource.CancellationTokenSource.Token;
                IJaw jawToUpload = _jawDuplicate;
                SmileVidGenerator sendSmileVidGeneratorInstance = SmileVidGenerator.Instance;

                // Restoratives are adjusted on the duplicate jaw before the upload: cervical
                // borders are updated by the gingiva and missing axes are estimated. A null list
                // skips both.
                if (uploadData.Restoratives != null)
                {
                    _sanitizationService.UpdateCervicalBorderByGingiva(jawToUpload as Jaw, uploadData.Restoratives,
                        _selectedGingivaTypeForSmileVid is ToothPartType.None
                            ? null
                            : _selectedGingivaTypeForSmileVid);
                    _sanitizationService.EstimateAxesIfNotSet((object)jawToUpload as Jaw, uploadData.Restoratives);
                }
                _toothUploadCount++;
                return await sendSmileVidGeneratorInstance.UploadSmileVid(jawToUpload, uploadData, biteStep,
                    null, authContext, ct, requestReason);
            });
        }
        catch (Exception exception)
        {
            // The helper shows a portal-related notification when it can handle the exception.
            // Only when it returns false is the error wrapped and reported with the patient id.
            if (!SolverenNotificationWithRelationToOnlinePortals.ShowForDentalServiceRelatedTaskException(exception,
                    ISolverenNotificationManager.RelationToSolverenPortals.DentalServiceOperation.SmileVid.UploadToothSetupForVideo,
                    "SmileDesign.SmileVid.VideoUpload.Title.Generic",
                    "SmileDesign.SmileVid.UploadToothSetup", "SmileVidUploadToothSetup", requestReason: requestReason))
            {
                ErrorReporting.HandleException(new Exception("SmileDesign.SmileVid.UploadToothSetup.Failed", exception), true, $"PatientIdForBackend={PatientIdForBackend}");
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the pipeline settings and planning id from the chosen options and asks the backend
    /// for the video. On success the returned URL is recorded, and the success flag is returned
    /// unchanged.
    /// </summary>
    private async Task<bool> StartGenerateAsync(UploadAndGenerateParams uploadAndGenerateParams, ServiceRequestReason requestReason)
    {
        SmileVidGenerator sendSmileVidGeneratorInstance = SmileVidGenerator.Instance;
        SmileVidEntities.GenerateVideoRequest.Types.PipelineParameters pipelineParameters =
            ConvertUploadAndGenerateParamsToPipelineParameters(uploadAndGenerateParams);
        
        // retain the selected video duration in attributes for other usages
        int videoDurationInSeconds = _smileVidUploadVideoProperties.VideoProperties.VideoDurationSeconds;

        // CultureName is used when set, and LanguageId is the fallback when it is null.
        string exportLanguageId = uploadAndGenerateParams.SelectedDisclaimerLanguage.CultureName??uploadAndGenerateParams.SelectedDisclaimerLanguage.LanguageId;

        // Adds " Initial" to the planning id only for an ortho planning exported with a
        // restorative plan. For example, a planning id printing as P7 becomes "P7 Initial", and a
        // jaw without a planning id sends an empty id.
        string additionalExportIdInfo = string.Empty;
        // jaw is in display order and ortho planning is available
        if (_jaw.PlanningId is PlanningIdOrtho && uploadAndGenerateParams.ToothSetupParameter.TreatmentPlan == SmileVidToothSetupParameter.TreatmentPlanType.RestorativeTreatmentPlan)
        {
            additionalExportIdInfo = " Initial";
        }
        
        Entities.PlanningId planningId = new Entities.PlanningId() 
        { 
            Id = (_jaw.PlanningId?.ToString() ?? string.Empty)+additionalExportIdInfo 
        };
        requestReason ??= new("SmileVidUploadView.StartGenerate");

        CancellationToken ct = _sharedCancellationTokenSource.CancellationTokenSource.Token;

        var generateVideoResult = await sendSmileVidGeneratorInstance.GenerateVideoAsync(
            pipelineParameters, _videoId,
            exportLanguageId,
            videoDurationInSeconds,
            planningId, requestReason, ct);
        bool generateVideoSucceeded = generateVideoResult.Item1;
        string urlString = generateVideoResult.Item2;
        if (generateVideoSucceeded)
        {
            SetReturnedUrl(urlString);
        }

        return generateVideoSucceeded;
    }

    /// <summary>
    /// Copies the whitening, rotation and stabilization choices into a new request object and sets
    /// the fixed duration bounds. The preprocessing and postprocessing settings then write their
    /// own fields into it as the last steps.
    /// </summary>
    private static SmileVidEntities.GenerateVideoRequest.Types.PipelineParameters ConvertUploadAndGenerateParamsToPipelineParameters(UploadAndGenerateParams uploadAndGenerateParams)
    {
        SmileVidPreprocessingSettings smileVidPreprocessing = uploadAndGenerateParams.PreprocessingSettings;
        SmileVidPostprocessingSettings smileVidPostprocessing = uploadAndGenerateParams.PostprocessingSettings;
        // Stabilization mode maps to a pair of rotation and translation limits: Off gives 0 and 0,
        // Light gives 0.001 and 5, and Strong gives 0.003 and 20. Any other value throws
        // ArgumentOutOfRangeException.
        SmileVidEntities.GenerateVideoRequest.Types.PipelineParameters pipelineParameters = new()
        {
            // only send video window whitening value
            WhiteningValue = uploadAndGenerateParams.SelectedWhiteningFactor,
            MaxDurationSeconds = MaxVideoDurationInSeconds,
            MinDurationSeconds = MinVideoDurationInSeconds,
            
            ProcessOnlyCutVideo = false,  // always activated if min/max duration are set! false=generate face and check gaze/animation
            ExportRotation = uploadAndGenerateParams.VideoRotationCorrection,
            VideoStabilizationEnabled = uploadAndGenerateParams.EnableVideoStabilization,
            VideoStabilizationMaxRotation = uploadAndGenerateParams.StabilizationMode switch
            {
                VideoStabilizationMode.Off => 0.0f,
                VideoStabilizationMode.Light => 0.001f,
                VideoStabilizationMode.Strong => 0.003f,
                _ => throw new ArgumentOutOfRangeException(nameof(uploadAndGenerateParams.StabilizationMode))
            },
            VideoStabilizationMaxTranslation = uploadAndGenerateParams.StabilizationMode switch
            {
                VideoStabilizationMode.Off => 0,
                VideoStabilizationMode.Light => 5,
                VideoStabilizationMode.Strong => 20,
                _ => throw new ArgumentOutOfRangeException(nameof(uploadAndGenerateParams.StabilizationMode))
            },
        };
        smileVidPreprocessing.WriteToPipelineParameters(pipelineParameters);
        smileVidPostprocessing.WriteToPipelineParameters(pipelineParameters);
        return pipelineParameters;
    }

    /// <summary>
    /// A null or empty URL leaves ReturnedVideoMetaData as it was and stores nothing on the jaw.
    /// </summary>
    private void SetReturnedUrl(string urlString)
    {
        if (urlString.IsNullOrEmpty())
        {
            return;
        }
        // The timestamp is the local time of receipt, and the same URL is then kept on the jaw.
        ReturnedVideoMetaData = new()
        {
            TimeStamp = DateTime.Now, // take current datetime, as we don't have these informations from the sceneData yet
            Url = urlString
        };
        StoreVideoUrl(ReturnedVideoMetaData.Url);
    }

    /// <summary>
    /// Records the URL on the original jaw, not on the duplicate, and creates the list on first
    /// use. A URL already in the list is neither added again nor announced, so repeated runs that
    /// return one URL leave a single entry.
    /// </summary>
    private void StoreVideoUrl(string videoUrl)
    {
        if (_jaw is null)
        {
            return;
        }

        _jaw.SmileVideoGeneratedVideoData ??= new();
        if (!_jaw.SmileVideoGeneratedVideoData.Any(metaDataElement => metaDataElement.Url.Equals(videoUrl)))
        {
            _jaw.SmileVideoGeneratedVideoData.Add(new()
            {
                TimeStamp = DateTime.Now,
                Url = videoUrl
            });
            _jaw.SmileVideoGeneratedVideoDataAdded();
        }
    }

    #endregion
    /// <summary>
    /// True only when each jaw has at least one root or planned result part. The pattern covers
    /// both types, so a part counts when its jaw matches and its type is either one.
    /// </summary>
    private bool CheckIfJawScanUpperAndLowerIsLoaded()
    {
        ToothPart upperJawRootPart = _jaw.AllParts.FirstOrDefault(item => item.JawType == JawType.UpperJaw
                                                                         && item.PartType is ToothPartType.Root or ToothPartType.ResultPlanned);
        ToothPart lowerJawRootPart = _jaw.AllParts.FirstOrDefault(item => item.JawType == JawType.LowerJaw
                                                                         && item.PartType is ToothPartType.Root or ToothPartType.ResultPlanned);
        return upperJawRootPart is not null && lowerJawRootPart is not null;
    }
    #region Dispose
    /// <summary>
    /// Only the scene duplicate is disposed; this runs before each new copy and from Dispose.
    /// </summary>
    private void DisposeDuplicates()
    {
        _sceneDuplicate?.Dispose();
    }
    
    public void Dispose()
    {
        DisposeDuplicates();
    }
    #endregion
    
}
