/*
 * Tests for the smile video upload and generation flow. They cover turning the user's choices into
 * pipeline parameters, picking which tooth parts to upload, refusing an upload without both jaws,
 * the client's behaviour when the service is not there, the backend patient id kept on the jaw,
 * and the upload view model's state machine. The view model runs against the Messages, Videos and
 * Generator test doubles from SmileDesignTests. UploadView gives it a factory that records every
 * generator it creates, so a test can fire that generator's start, fail and finish and then watch
 * the view's state. Convert reaches the private static conversion method through reflection.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.SmileDesign.Helpers;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels;
using DentalServices;
using Solveren.Rpc.Smilevid.V1;
using Entities = Solveren.Rpc.Restoplan;
using TreatmentPlan = DentalProcessorControls.SmileDesign.ViewModels.SmileVidToothSetupParameter.TreatmentPlanType;

using Messages = DentalProcessorControls.Tests.SmileDesignTests.Messages;
using Videos = DentalProcessorControls.Tests.SmileDesignTests.Videos;
using Generator = DentalProcessorControls.Tests.SmileDesignTests.Generator;

namespace DentalProcessorControls.Tests
{
    public class SmileVidTests
    {
        /// <summary>
        /// Builds a tooth with one part of each given type, added in argument order.
        /// </summary>
        private static Tooth ToothWith(int number, params ToothPartType[] types)
        {
            var tooth = new Tooth(number);
            foreach (var type in types)
                tooth.AddPart(new ToothPart(type));
            return tooth;
        }

        /// <summary>
        /// The method is looked up by name as non-public and static, so a rename or a signature
        /// change makes GetMethod return null and every Convert call fail.
        /// </summary>
        private static PipelineParametersFor Convert => parameters =>
        {
            var method = typeof(SmileVidUploadVideoGenerator).GetMethod("ConvertUploadAndGenerateParamsToPipelineParameters", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                return (GenerateVideoRequest.Types.PipelineParameters)method!.Invoke(null, new object[] { parameters });
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws see the converter's own
                // ArgumentOutOfRangeException instead of the reflection wrapper.
                throw e.InnerException!;
            }
        };

        /// <summary>
        /// The delegate gives Convert a typed signature, so tests call it like a plain method.
        /// </summary>
        private delegate GenerateVideoRequest.Types.PipelineParameters PipelineParametersFor(UploadAndGenerateParams parameters);

        [Fact]
        public void PipelineParameters_TakeTheChoicesTheStabilizationLimitsOfTheModeAndTheProcessingSettings()
        {
            // BlendingWidth is given as the string "4" and comes back as the integer 4.
            var choices = new UploadAndGenerateParams
            {
                SelectedWhiteningFactor = 12,
                VideoRotationCorrection = -90,
                EnableVideoStabilization = true,
                StabilizationMode = VideoStabilizationMode.Strong,
                PreprocessingSettings = new SmileVidPreprocessingSettings { BlendingWidth = "4" },
                PostprocessingSettings = new SmileVidPostprocessingSettings { EncodingPreset = "fast" },
            };

            var parameters = Convert(choices);

            // Whitening and rotation pass through unchanged. The durations 60 and 0 and
            // ProcessOnlyCutVideo false are not set in the choices, so the converter supplies
            // them.
            Assert.Equal((12, -90, 60, 0, false), (parameters.WhiteningValue, parameters.ExportRotation, parameters.MaxDurationSeconds, parameters.MinDurationSeconds, parameters.ProcessOnlyCutVideo));
            // Enabled stabilization in Strong mode gives a maximum rotation of 0.003 and a maximum
            // translation of 20.
            Assert.Equal((true, 0.003f, 20), (parameters.VideoStabilizationEnabled, parameters.VideoStabilizationMaxRotation, parameters.VideoStabilizationMaxTranslation));
            Assert.Equal((4, "fast"), (parameters.BlendingWidth, parameters.EncodingPreset));

            // with copies the choices and changes only the mode. Light gives the smaller limits
            // 0.001 and 5, and the undefined value 7 is rejected.
            var light = Convert(choices with { StabilizationMode = VideoStabilizationMode.Light });
            Assert.Equal((0.001f, 5), (light.VideoStabilizationMaxRotation, light.VideoStabilizationMaxTranslation));
            Assert.Throws<ArgumentOutOfRangeException>(() => Convert(choices with { StabilizationMode = (VideoStabilizationMode)7 }));
        }

        [Fact]
        public void RestorativesToUpload_OrthoPlanUploadsItsResult_OtherwiseSegmentedTeethOrTheirCurves_RestorationsReplacingTheirTooth()
        {
            var jaw = new Jaw();
            // Tooth 11 has a planned result, tooth 12 a restoration, and tooth 13 only a curve.
            jaw.Teeth.Add(ToothWith(11, ToothPartType.OrthoSegmented, ToothPartType.Curve, ToothPartType.ResultPlanned));
            jaw.Teeth.Add(ToothWith(12, ToothPartType.Curve, ToothPartType.Restoration));
            jaw.Teeth.Add(ToothWith(13, ToothPartType.Curve));

            // The settings' choices: Alignment is the orthodontic plan, Initial the restorative one, Yes/No the wax-up.
            var alignment = new SmileVidToothSetupParameter { TreatmentPlan = TreatmentPlan.Alignment, Restoratives = SmileVidToothSetupParameter.RestorativesType.No };
            // Under the Alignment plan only ResultPlanned parts are uploaded, and only tooth 11
            // has one.
            Assert.Equal(new[] { jaw[11][ToothPartType.ResultPlanned] }, SmileVidUploadVideoGenerator.GetRestorativesToUpload(jaw, alignment));

            var initial = new SmileVidToothSetupParameter { TreatmentPlan = TreatmentPlan.Initial, Restoratives = SmileVidToothSetupParameter.RestorativesType.No };
            // The Initial plan without restoratives takes a tooth's segmented part where it has
            // one (11) and its curve otherwise (12, 13). The restoration and the planned result
            // are ignored.
            Assert.Equal(new[] { jaw[11][ToothPartType.OrthoSegmented], jaw[12][ToothPartType.Curve], jaw[13][ToothPartType.Curve] },
                SmileVidUploadVideoGenerator.GetRestorativesToUpload(jaw, initial));

            initial.Restoratives = SmileVidToothSetupParameter.RestorativesType.Yes;
            // With restoratives, tooth 12's restoration replaces its curve and comes after the
            // other teeth, so the expected order is 11, 13, 12.
            Assert.Equal(new[] { jaw[11][ToothPartType.OrthoSegmented], jaw[13][ToothPartType.Curve], jaw[12][ToothPartType.Restoration] },
                SmileVidUploadVideoGenerator.GetRestorativesToUpload(jaw, initial));
        }

        [Fact]
        public async Task UploadAndGenerate_WithoutScansOfBothJaws_OnlyTellsTheUser()
        {
            var jaw = new Jaw();
            // The only part belongs to the upper jaw, so the lower jaw scan is missing.
            jaw.Teeth.Add(ToothWith(11, ToothPartType.Root));
            jaw[11][ToothPartType.Root].JawType = JawType.UpperJaw;
            var messages = new Messages();
            var events = 0;
            using var generator = new SmileVidUploadVideoGenerator(new SmileVidUploadVideoProperties("clip.mp4", null), jaw, new Scene(), messages,
                new SharedCancellationTokenSource { CancellationTokenSource = new CancellationTokenSource() });
            generator.UploadAndGenerateCopyDataStarted += (_, _) => events++;
            generator.UploadAndGenerateFailed += (_, _) => events++;

            await generator.UploadAndGenerateAsync(new UploadAndGenerateParams(), null);

            // The user sees exactly one message, the missing-jaw title, and neither event fires,
            // so the upload stops before any data is copied.
            Assert.Equal(new[] { ConfigBase.Translation["SmileDesign.SmileVid.VideoUpload.MissingJaw.Title"] }, messages.Shown);
            Assert.Equal(0, events);
        }

        [Fact]
        public async Task SmileVidClient_WithoutTheService_ItsCallsEndAsNotAvailable_ACancelledUploadAnswersFailure()
        {
            var client = new SmileVidGenerator();
            client.Configure(new Jaw(), new Scene(), "solverenOrtho:p1");
            var reason = new ServiceRequestReason("test");

            // Without the service, authorizing and uploading restorations both throw
            // DentalServiceNotAvailableException.
            await Assert.ThrowsAsync<DentalServiceNotAvailableException>(() => client.AuthorizeOperation(OperationIds.SmileVidUploadVideo, CancellationToken.None, reason));
            await Assert.ThrowsAsync<DentalServiceNotAvailableException>(() => client.UploadSmileVid(new Jaw(), new SmileVidRestorativesUploadData(),
                Entities.OperationStep.SmilevidInput, null, null, CancellationToken.None, reason));
            // The video upload and the generation, called here with tokens that are already
            // cancelled, return (false, null) instead of throwing.
            Assert.Equal((false, null), await client.UploadVideoAsync("solverenOrtho:p1", "mp4", new MemoryStream(), null, reason, new CancellationToken(true)));
            Assert.Equal((false, null), await client.GenerateVideoAsync(new GenerateVideoRequest.Types.PipelineParameters(), "v1", "en-US", 12,
                new Entities.PlanningId(), reason, new CancellationToken(true)));
        }

        [Fact]
        public void BackendPatientId_IsTheJawsOrANewOneKeptOnTheJaw()
        {
            // A jaw that already has an id keeps it unchanged.
            var jaw = new Jaw { PatientIdForSolverenOrthoBackend = "solverenOrtho:known" };
            Assert.Equal("solverenOrtho:known", SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(jaw));

            var newJaw = new Jaw();
            // A new jaw gets a generated id with the prefix, and a second call returns the same
            // value, so the id is stored on the jaw. A null jaw gives null.
            var generated = SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(newJaw);
            Assert.StartsWith("solverenOrtho:", generated);
            Assert.Equal(generated, SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(newJaw));
            Assert.Null(SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(null));
        }

        /// <summary>
        /// The factory ignores its argument and records each generator it creates, so a test can
        /// reach the one the view made.
        /// </summary>
        private static (SmileVidUploadViewModel ViewModel, List<Generator> Generators) UploadView(Jaw jaw)
        {
            var generators = new List<Generator>();
            var viewModel = new SmileVidUploadViewModel(jaw, new Scene(), null, new Messages(), ConfigBase.Translation, () => { }, null, new Videos(),
                _ =>
                {
                    generators.Add(new Generator());
                    return generators[^1];
                });
            return (viewModel, generators);
        }

        [Fact]
        public void UploadView_PickedVideoIsCheckedThenNeedsTheConsentReadBeforeTheSettings_AFailedUploadReturnsToThemWithARetry()
        {
            var (viewModel, generators) = UploadView(new Jaw());
            // A jaw with no generated videos opens on browsing.
            Assert.Equal(InternalState.BrowseVideo, viewModel.State);

            // Picking a file moves the view to validation and passes the file name to the video
            // controls.
            viewModel.BrowseFileViewModel.SelectVideoFile("clip.mp4");
            Assert.Equal(InternalState.IsValidating, viewModel.State);
            Assert.Equal("clip.mp4", viewModel.VideoWithControlsViewModel.VideoFileName);

            viewModel.VideoWithControlsViewModel.ValidateVideoInsideTheControlView();
            Assert.Equal(InternalState.AcceptVideo, viewModel.State);
            // Accepting before the consent text has been read changes nothing: the state stays and
            // no generator is created.
            viewModel.AcceptVideo();
            Assert.Equal(InternalState.AcceptVideo, viewModel.State);
            Assert.Empty(generators);

            viewModel.TextForApprovalWasRead = true;
            // Once the text has been read, accepting creates the settings and exactly one
            // generator for the picked file.
            viewModel.AcceptVideo();
            Assert.Equal(InternalState.VideoIsAccepted, viewModel.State);
            Assert.NotNull(viewModel.SettingsViewModel);
            var generator = Assert.Single(generators);
            Assert.Equal("clip.mp4", generator.VideoFilePath);

            // Starting at 40 moves the view to uploading and shows progress 40.
            generator.Start(40);
            Assert.Equal(InternalState.IsUploading, viewModel.State);
            Assert.Equal(40, viewModel.UploadProgressViewModel.UploadProgress);

            // A failure returns the view to the accepted state with an error status and a retry
            // button.
            generator.Fail();
            Assert.Equal(InternalState.VideoIsAccepted, viewModel.State);
            Assert.Equal(SmileVidUploadStatusType.Error, viewModel.StatusTextViewModel.StatusType);
            Assert.True(viewModel.StatusTextViewModel.ShowRetryButton);

            // Disposing the view also disposes its generator.
            viewModel.Dispose();
            Assert.True(generator.Disposed);
        }

        [Fact]
        public void UploadView_OpensOnTheCasesVideos_AndAGeneratedVideoIsShownAndListedInTheProjectFolder()
        {
            // A fresh temporary folder serves as the project directory, so the file written there
            // can be found and is the only one.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var jaw = new Jaw { ProjectDir = dir, PatientIdForSolverenOrthoBackend = "solverenOrtho:p2" };
            jaw.SmileVideoGeneratedVideoData = new List<SmileVideoGeneratedVideoMetaData> { new() { Url = "https://v/1", TimeStamp = new DateTime(2024, 1, 1) } };
            var (viewModel, generators) = UploadView(jaw);
            // An existing generated video makes the view open on the list of links instead of
            // browsing.
            Assert.Equal(InternalState.ShowUrls, viewModel.State);

            // NewVideoCommand returns to browsing, and ValidateVideo here is the view model's own
            // validation step.
            viewModel.NewVideoCommand.Execute(null);
            viewModel.BrowseFileViewModel.SelectVideoFile("clip.mp4");
            viewModel.ValidateVideo();
            viewModel.TextForApprovalWasRead = true;
            viewModel.AcceptVideo();
            var generator = Assert.Single(generators);
            generator.Start(100);
            var video = new SmileVideoGeneratedVideoMetaData { Url = "https://v/2", TimeStamp = new DateTime(2025, 1, 1) };
            // The generator returns the new video, and the jaw's list now holds both videos.
            generator.ReturnedVideoMetaData = video;
            jaw.SmileVideoGeneratedVideoData.Add(video);
            generator.Finish();

            // Finishing shows the link with a success status and the exact metadata object the
            // generator returned.
            Assert.Equal(InternalState.LinkGenerated, viewModel.State);
            Assert.Same(video, viewModel.ReturnedVideoMetaData);
            Assert.Equal(SmileVidUploadStatusType.Success, viewModel.StatusTextViewModel.StatusType);
            // Exactly one file is written, named after the patient id with its colon turned into
            // an underscore, and it lists the new video's URL.
            var list = Assert.Single(Directory.GetFiles(dir));
            Assert.EndsWith("_solverenOrtho_p2.html", list);
            Assert.Contains("https://v/2", File.ReadAllText(list));
        }
    }
}
