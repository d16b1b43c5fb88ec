/*
 * Tests the smile design building blocks: the critical mode service and the wizard steps that talk
 * over the static default messenger, the registration marker pair, the subwizard message, the
 * video pipeline settings, the generated video list file, the video file browser and upload
 * settings view models, language folders, the gingiva choice, the tooth color pickers and the
 * rules for when a smile video upload is possible. Messenger registrations and the
 * ApplicationSettings, I18nProvider and DentalServiceFactory values are process-wide, so tests
 * unregister their listeners or put back what they replace. Fakes for the messaging service, the
 * video reader and the generator record what the view models send to them.
 */
using System.IO;
using System.Threading.Tasks;
using DentalConfig;
using DentalData;
using DentalConfig.Services.UI;
using DentalServices;
using System.Xml.Linq;
using DentalData.SmileDesign.Helpers;
using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.Models;
using DentalProcessorControls.SmileDesign.Utils;
using DentalProcessorControls.SmileDesign.ViewModels;
using DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;
using DentalProcessorControls.SmileDesign.ViewerObjects;
using DentalData.SmileDesign;
using DentalBaseDotNet;
using GalaSoft.MvvmLight.Messaging;
using Solveren.Rpc.Smilevid.V1;

namespace DentalProcessorControls.Tests
{
    public class SmileDesignTests
    {
        [Fact]
        public void CriticalMode_LastsUntilEveryEnterIsLeft()
        {
            // The using declaration disposes the service at the end, so it stops listening to the
            // static messenger before other tests send messages.
            using var service = new CriticalModeService();
            var changes = 0;
            // Counts only notifications for IsCriticalMode.
            service.PropertyChanged += (_, e) => changes += e.PropertyName == nameof(CriticalModeService.IsCriticalMode) ? 1 : 0;
            var outer = new EnterCriticalModeMessage { DisplayPleaseWait = true, ControlNamesToBeDisabled = new[] { "Next" } };

            // Two enters and one leave still leave one enter open, so the service stays in
            // critical mode.
            Messenger.Default.Send(outer);
            Messenger.Default.Send(new EnterCriticalModeMessage());
            Messenger.Default.Send(new LeaveCriticalModeMessage());
            Assert.True(service.IsCriticalMode);

            // A leave built from the outer enter copies its please-wait flag into HidePleaseWait
            // and its disabled control names into ControlNamesToBeEnabled.
            var leave = new LeaveCriticalModeMessage(outer);
            Messenger.Default.Send(leave);
            Assert.False(service.IsCriticalMode);
            // Four messages produce three IsCriticalMode notifications, so not every message
            // raises one.
            Assert.Equal(3, changes);
            Assert.True(leave.HidePleaseWait);
            Assert.Equal(new[] { "Next" }, leave.ControlNamesToBeEnabled);
        }

        [Fact]
        public void CriticalMode_DisposedServiceNoLongerListens()
        {
            var service = new CriticalModeService();
            // After Dispose the service no longer receives messages, so the enter below does not
            // change it.
            service.Dispose();
            Messenger.Default.Send(new EnterCriticalModeMessage());
            Assert.False(service.IsCriticalMode);
        }

        [Fact]
        public void WizardStep_AnnouncesItsLifecycleUnderItsTokenAndCancelsItsWorkOnDeactivate()
        {
            var step = new PreviewPageViewModel();
            var recipient = new object();
            var seen = new System.Collections.Generic.List<string>();
            // The recipient object owns all three registrations under the MainWizard token, so a
            // single Unregister call removes them all.
            Messenger.Default.Register<ActivateStepMessage>(recipient, MessageTokens.MainWizard, m => seen.Add("activate:" + m.AffectedStepName));
            Messenger.Default.Register<NextStepMessage>(recipient, MessageTokens.MainWizard, _ => seen.Add("next"));
            Messenger.Default.Register<PreviousStepMessage>(recipient, MessageTokens.MainWizard, _ => seen.Add("previous"));
            try
            {
                // Activate announces the step by the name "PreviewPageModel", and Confirm sends a
                // NextStepMessage.
                step.Activate();
                var firstToken = step.CancellationToken;
                step.Confirm();
                // Deactivate cancels the token the step handed out, and a later Activate gives a
                // fresh token that is not cancelled.
                step.Deactivate();
                Assert.True(firstToken.IsCancellationRequested);
                Assert.False(step.IsActive);
                step.Activate();
                Assert.False(step.CancellationToken.IsCancellationRequested);
                Assert.True(step.IsActive);
                // Cancel sends a PreviousStepMessage, which completes the expected sequence of
                // four messages.
                step.Cancel();
                Assert.Equal(new[] { "activate:PreviewPageModel", "next", "activate:PreviewPageModel", "previous" }, seen);
            }
            finally
            {
                // Runs even when an assertion fails, so no handler of this test outlives it on the
                // static messenger.
                Messenger.Default.Unregister(recipient);
            }
        }

        [Fact]
        public void RegistrationMarker_WorksOnlyOnAPairAndIgnoresExtraPoints()
        {
            var scene = new Scene();
            var markers = new RegistrationMarker();
            markers.AddMarker(new SphereMarker(scene, new Vec3(0, 0, 0), System.Drawing.Color.Red));
            // With one marker the pair is incomplete: CanContinue is false, the center reads as
            // zero, and CheckMarkersCount(2) is true.
            Assert.False(markers.CanContinue());
            Assert.Equal(Vec3.Zero, markers.GetCenter());
            Assert.True(markers.CheckMarkersCount(2));

            // The second marker is added hidden. CheckMarkersCount(2) now returns false, and the
            // center is the midpoint of (0,0,0) and (10,2,0), which is (5,1,0).
            markers.AddMarker(new SphereMarker(scene, new Vec3(10, 2, 0), System.Drawing.Color.Blue), isVisible: false);
            Assert.True(markers.CanContinue());
            Assert.False(markers.CheckMarkersCount(2));
            Assert.False(markers.GetMarker(1).Visible);
            Assert.Equal(new Vec3(5, 1, 0), markers.GetCenter());

            // Under the identity matrix only the first two points are used. The center is the
            // midpoint (3,0,0), the third point is dropped, and index 2 reads as zero.
            markers.SetLocations(Matrix4.Identity, new[] { new Vec3(2, 0, 0), new Vec3(4, 0, 0), new Vec3(9, 9, 9) });
            Assert.Equal(new Vec3(3, 0, 0), markers.GetCenter());
            Assert.Equal(Vec3.Zero, markers.GetMarkerLocation(2));

            // Dispose removes both markers and their viewer objects from the scene.
            markers.Dispose();
            Assert.Equal(0, markers.GetMarkerCount());
            Assert.Empty(scene.ViewerObjects);
        }

        [Fact]
        public void SubwizardMessage_NamesStepsByTypeFullName()
        {
            // Step types are stored by full name, and the cancellation continuation stays null
            // when it is not given.
            var msg = new EnterSubwizardMessage(new[] { typeof(NextStepMessage) }, typeof(PreviousStepMessage));
            Assert.Equal(new[] { typeof(NextStepMessage).FullName }, msg.ViewModelsOfSteps);
            Assert.Equal(typeof(PreviousStepMessage).FullName, msg.AfterCompletionContinueWith);
            Assert.Null(msg.AfterCancellationContinueWith);
        }

        [Fact]
        public void VideoSettings_WriteOnlyValidValuesOverTheParameters()
        {
            // The parameters start with values the settings must keep whenever a setting string is
            // invalid or blank.
            var parameters = new GenerateVideoRequest.Types.PipelineParameters { BlendingWidth = 7, MinThreshold = 2, Postprocess = "keep" };
            // " 3 " is trimmed and parsed to 3. "3.5" does not replace the integer 7, and blank or
            // empty strings leave MinThreshold 2 and Postprocess "keep" in place. DarkenTissue
            // false is still written, so HasDarkenTissue becomes true.
            new SmileVidPreprocessingSettings { ColorSmoothingKernelSize = " 3 ", BlendingWidth = "3.5", MinThreshold = "  ", Postprocess = "", DarkenTissue = false }
                .WriteToPipelineParameters(parameters);
            // "abc" leaves Vid2VidHowMany unset, "2" becomes the float 2, and the preset string
            // and the skip flag are copied as they are.
            new SmileVidPostprocessingSettings { Vid2VidHowMany = "abc", EncodingPreset = "fast", AlphaBlendingRatioRampUpperBound = "2", SkipVideoGeneration = true }
                .WriteToPipelineParameters(parameters);

            Assert.Equal(3, parameters.ColorSmoothingKernelSize);
            Assert.Equal(7, parameters.BlendingWidth);
            Assert.Equal(2, parameters.MinThreshold);
            Assert.Equal("keep", parameters.Postprocess);
            Assert.True(parameters.HasDarkenTissue);
            Assert.False(parameters.DarkenTissue);
            Assert.False(parameters.HasVid2VidHowMany);
            Assert.Equal("fast", parameters.EncodingPreset);
            Assert.Equal(2f, parameters.AlphaBlendingRatioRampUpperBound);
            Assert.True(parameters.SkipVideoGeneration);
        }

        [Fact]
        public void VideoList_IsCreatedNewestFirstAndUpdatedWithoutRepeats()
        {
            // A fresh temporary folder ensures the only HTML file found is the one this provider
            // writes.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var older = new SmileVideoGeneratedVideoMetaData { Url = "https://v/1", TimeStamp = new DateTime(2024, 1, 1) };
            var newer = new SmileVideoGeneratedVideoMetaData { Url = "https://v/2", TimeStamp = new DateTime(2025, 1, 1) };
            // The patient id "P:12" turns into "_P_12.html" at the end of the file name. The newer
            // video is listed first.
            new SmileVidUploadHtmlFileProvider(new List<SmileVideoGeneratedVideoMetaData> { older, newer }, "P:12").CreateOrUpdateHtmlFile(dir);

            var file = Assert.Single(Directory.GetFiles(dir));
            Assert.EndsWith("_P_12.html", file);

            older.TimeStamp = new DateTime(2026, 1, 1);
            // A second provider holding only the older video, now with a later time stamp, updates
            // the same file instead of adding one.
            new SmileVidUploadHtmlFileProvider(new List<SmileVideoGeneratedVideoMetaData> { older }, "P:12").CreateOrUpdateHtmlFile(dir);

            Assert.Single(Directory.GetFiles(dir));
            var doc = XDocument.Load(file);
            // The header keeps a single paragraph after the update.
            Assert.Single(doc.Descendants("header").Elements("p"));
            // Video entries are the div elements without an id attribute.
            var videos = doc.Descendants("div").Where(d => d.Attribute("id") == null).ToList();
            // The updated video keeps its place after the newer one instead of moving or
            // repeating. Only its heading shows the new time stamp, written as
            // year-month-day-hours:minutes:seconds.
            Assert.Equal(new[] { "https://v/2", "https://v/1" }, videos.Select(v => v.Element("a").Value));
            Assert.Equal("2026-01-01-00:00:00", videos[1].Element("h2").Value);
        }
    
        /// <summary>
        /// Records the title of every message box and notification. ShowMessageBox returns the
        /// option it was given, and the other methods do nothing.
        /// </summary>
        internal class Messages : IUIMessagingService
        {
            public List<string> Shown { get; } = new();
            public PromptOption ShowMessageBox(string message, string title = null, PromptOption option = PromptOption.OK, PromptImage image = PromptImage.Information) { Shown.Add(title); return option; }
            public int MultiMessageBoxShow(string title, string message, List<MultiMessageBoxItemData> items) => 0;
            public int MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<MultiMessageBoxItemData> multiMessageBoxElements, bool stretchButtons = true) => 0;
            public void SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose) => Shown.Add(title);
            public void TraceAssert(string message) { }
        }

        internal class Videos : ISmileVidUploadVideoProvider
        {
            /// <summary>
            /// Any path containing "broken" reads as no video. Every other path gets fixed
            /// properties whose last value, 12, is the duration the browse test checks.
            /// </summary>
            public SmileVidUploadVideoProperties GetVideoProperties(string filePath) =>
                filePath.Contains("broken") ? null : new SmileVidUploadVideoProperties(filePath, new VideoProperties(10, 640, 480, "mp4", 30, "h.264", 12));
        }

        [Fact]
        public void BrowseFile_AcceptsVideoExtensionsAndSelectsOnlyReadableVideos()
        {
            var messages = new Messages();
            var vm = new SmileVidUploadBrowseFileViewModel(new Videos(), null, messages);

            // The extension check ignores case, and only the last extension counts, so ".mp4.txt"
            // is rejected and a failure message is shown.
            Assert.True(vm.IsFileExtensionAllowed("CLIP.MP4"));
            Assert.False(vm.IsFileExtensionAllowed("clip.mp4.txt"));
            Assert.Equal(new[] { ConfigBase.Translation["SmileDesign.SmileVid.OpenVideo.Failed.Caption"] }, messages.Shown);

            // A readable file is selected, while an unreadable one returns false, leaves no video
            // selected and shows a second failure message.
            Assert.True(vm.SelectVideoFile("clip.mov"));
            Assert.Equal(12, vm.SmileVidUploadVideoProperties.VideoProperties.VideoDurationSeconds);
            Assert.False(vm.SelectVideoFile("broken.mov"));
            Assert.False(vm.IsVideoSelected);
            Assert.Equal("SmileDesign.SmileVid.OpenVideo.Failed.Caption", messages.Shown[1]);
        }

        /// <summary>
        /// Records the parameters UploadAndGenerateAsync received and whether Dispose was called.
        /// Start, Fail and Finish raise the generator events by hand.
        /// </summary>
        internal class Generator : ISmileVidUploadVideoGenerator
        {
            public UploadAndGenerateParams Sent { get; private set; }
            public bool Disposed { get; private set; }
            public string VideoFilePath { get; set; }
            public SmileVideoGeneratedVideoMetaData ReturnedVideoMetaData { get; set; }
            public event EventHandler<int> UploadProgressChanged;
            public event EventHandler UploadAndGenerateCopyDataStarted;
            public event EventHandler UploadAndGenerateStarted;
            public event EventHandler UploadAndGenerateFinished;
            public event EventHandler UploadAndGenerateFailed;
            public event EventHandler UploadVideoFinished;
            public event EventHandler UploadToothSetupFinished;
            public Task UploadAndGenerateAsync(UploadAndGenerateParams uploadAndGenerateParams, ServiceRequestReason serviceRequestReason)
            {
                Sent = uploadAndGenerateParams;
                return Task.CompletedTask;
            }
            public void Dispose() => Disposed = true;
            public void Start(int progress)
            {
                UploadAndGenerateCopyDataStarted?.Invoke(this, EventArgs.Empty);
                UploadAndGenerateStarted?.Invoke(this, EventArgs.Empty);
                UploadProgressChanged?.Invoke(this, progress);
            }
            public void Fail() => UploadAndGenerateFailed?.Invoke(this, EventArgs.Empty);
            public void Finish() => UploadAndGenerateFinished?.Invoke(this, EventArgs.Empty);
        }

        private static string LanguageFolders(params string[] names)
        {
            // Creates one subfolder per language name under a new temporary folder. It maps
            // english and german to cultures in the global table and points the default settings
            // at the folder. It also creates the application settings only when none exist yet.
            var dir = Directory.CreateTempSubdirectory().FullName;
            foreach (var name in names)
                Directory.CreateDirectory(Path.Combine(dir, name));
            I18nProvider.CultureNameForLanguageSetting["english"] = "en-US";
            I18nProvider.CultureNameForLanguageSetting["german"] = "de-DE";
            DentalConfigControl.Setting.ApplicationSettingsDefault = new ApplicationSettingsProviderBase { LanguageDir = dir };
            ConfigBase.ApplicationSettings ??= new ApplicationSettingsProviderBase();
            return dir;
        }

        [Fact]
        public void Language_ReadsItsProductLanguageFileAndShowsUnknownIdsRaw()
        {
            var dir = LanguageFolders("german");
            ConfigBase.ApplicationSettings.LanguageDir = dir;
            ApplicationSettingsProviderBase.AssemblyForVersionBase = typeof(SmileDesignTests).Assembly;
            // The language file sits in the german folder and is named after this test assembly,
            // with a Texts root and one Text entry per key.
            new XDocument(new XElement("Texts", new XElement("Text", new XAttribute("Key", "Disclaimer"), "Hinweis")))
                .Save(Path.Combine(dir, "german", typeof(SmileDesignTests).Assembly.GetName().Name + "-german.xml"));

            Assert.Equal("Hinweis", new Language("german").GetTranslation("Disclaimer"));
            Assert.Equal("de-DE", new Language("german").CultureName);
            // latvian has no culture entry, so its CultureName is null and its display name is the
            // id itself.
            Assert.Null(new Language("latvian").CultureName);
            Assert.Equal("latvian", new Language("latvian").DisplayName);
        }

        [Fact]
        public void UploadSettings_DisclaimerLanguage_IsTheApplicationsLanguageFolderElseTheFirst()
        {
            // Three folders exist, but only english and german are offered as languages, and the
            // application's german is preselected.
            LanguageFolders("english", "german", "notes");
            ConfigBase.ApplicationSettings.LanguageId = "german";
            var vm = new SmileVidUploadSettingsViewModel(new Generator(), () => 0, () => { }, false);

            Assert.Equal(new[] { "english", "german" }, vm.Languages.Select(l => l.LanguageId).OrderBy(id => id));
            Assert.Equal("german", vm.SelectedDisclaimerTextLanguage.LanguageId);
            // Setting null keeps the current language, so the selection never becomes empty.
            vm.SelectedDisclaimerTextLanguage = null;
            Assert.Equal("german", vm.SelectedDisclaimerTextLanguage.LanguageId);

            // With only an english folder, the english language is chosen even though the
            // application language is still german.
            LanguageFolders("english");
            Assert.Equal("english", new SmileVidUploadSettingsViewModel(new Generator(), () => 0, () => { }, false).SelectedDisclaimerTextLanguage.LanguageId);
        }

        [Fact]
        public void UploadSettings_StartGenerate_SendsTheCurrentChoicesAndDisposeDisposesTheGenerator()
        {
            LanguageFolders("english");
            var generator = new Generator();
            // The rotation delegate returns 90, which must reach the request as the rotation
            // correction.
            var vm = new SmileVidUploadSettingsViewModel(generator, () => 90, () => { }, true) { VideoStabilization = VideoStabilizationMode.Off, SelectedWhiteningFactor = 7 };
            vm.IsInAdvancedSettings = true;
            // Making the view inactive leaves the advanced settings.
            vm.IsViewActive = false;
            Assert.False(vm.IsInAdvancedSettings);

            vm.StartGenerateCommand.Execute(null);

            // Stabilization mode Off turns the stabilization flag off. Rotation, whitening factor
            // and disclaimer language come from the current view model state.
            Assert.False(generator.Sent.EnableVideoStabilization);
            Assert.Equal(VideoStabilizationMode.Off, generator.Sent.StabilizationMode);
            Assert.Equal(90, generator.Sent.VideoRotationCorrection);
            Assert.Equal(7, generator.Sent.SelectedWhiteningFactor);
            Assert.Equal("english", generator.Sent.SelectedDisclaimerLanguage.LanguageId);
            Assert.Equal(SmileVidToothSetupParameter.TreatmentPlanType.Alignment, generator.Sent.ToothSetupParameter.TreatmentPlan);
            // Disposing the view model also disposes the generator it was given.
            vm.Dispose();
            Assert.True(generator.Disposed);
        }
            /// <summary>
            /// Adds one part of each given type through AddPart.
            /// </summary>
            private static Tooth ToothWith(int number, params ToothPartType[] types)
        {
            var tooth = new Tooth(number);
            foreach (var type in types)
                tooth.AddPart(new ToothPart(type));
            return tooth;
        }

        [Fact]
        public void SmileVidGingiva_TakesTheFirstTypeOfItsPriorityListPresentInEachJaw()
        {
            var jaw = new Jaw();
            // Teeth 11 and 21 form the first jaw of the result and tooth 31 the second. Each jaw
            // takes the first type of its priority list that one of its teeth carries.
            jaw.Teeth.Add(ToothWith(11, ToothPartType.AdvancedPreprocessGingiva));
            jaw.Teeth.Add(ToothWith(21, ToothPartType.InitialPreprocessGingiva, ToothPartType.FalseColorGingivaOrtho));
            jaw.Teeth.Add(ToothWith(31, ToothPartType.FalseColorGingivaOrtho));
            var provider = new SmileVidGingivaProvider();

            // Without ortho, InitialPreprocessGingiva is preferred over AdvancedPreprocessGingiva.
            // FalseColorGingivaOrtho is not on that list, so tooth 31 yields Undefined.
            Assert.Equal((ToothPartType.InitialPreprocessGingiva, ToothPartType.Undefined), provider.GetTypesToUploadWithoutOrtho(jaw));
            Assert.Equal((ToothPartType.FalseColorGingivaOrtho, ToothPartType.FalseColorGingivaOrtho), provider.GetTypesToUploadWithOrtho(jaw));
        }
            [Fact]
        public void ToothColorPickers_OneIsActiveAndDeactivatingAReplacedOneKeepsTheNewer()
        {
            var parent = new ToothColorPickerViewModel();
            var scenePicker = new DentalProcessorControls.SmileDesign.ToothColorPicker.SceneColorPicker();
            // Both color view models share one parent and one scene picker, so only one of them
            // can be active at a time.
            var base_ = new ToothColorViewModel(parent, scenePicker);
            var highlight = new ToothColorViewModel(parent, scenePicker);
            var picked = new List<System.Drawing.Color>();
            base_.ColorChanged += (_, e) => picked.Add(e.Color);

            base_.IsActive = true;
            Assert.Same(base_, parent.ActiveColorPicker);
            Assert.True(scenePicker.IsColorPicking);
            // Turning off the replaced picker keeps the newer one active on the parent but stops
            // scene picking. Turning off the newer one clears the active picker.
            highlight.IsActive = true;
            base_.IsActive = false;
            Assert.Same(highlight, parent.ActiveColorPicker);
            Assert.False(scenePicker.IsColorPicking);
            highlight.IsActive = false;
            Assert.Null(parent.ActiveColorPicker);

            // The same color assigned twice raises ColorChanged only once.
            base_.Color = System.Drawing.Color.Ivory;
            base_.Color = System.Drawing.Color.Ivory;
            Assert.Equal(new[] { System.Drawing.Color.Ivory }, picked);
        }
            private static Jaw UploadableJaw(params ToothPartType[] extraParts)
        {
            // Turns on every global switch an upload needs and turns off every optional condition.
            // These values are process-wide, so each upload test calls this first.
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabled = true;
            DentalProcessors.DentalProcessorDLL.SmileDesignSupported = true;
            DentalData.Config.ApplicationSettings.CloudBackendEnabled = true;
            DentalData.Config.ApplicationSettings.CloudBackendForbidden = false;
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresent = false;
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelySegmentedTooth = false;
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelyOrthoPlan = false;
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfSmileDesignWasUsedOr2DImageExists = false;
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfFeatureIsOnline = false;
            var jaw = new Jaw();
            // Tooth 11 always carries scan data, and extra part types are added after it.
            jaw.AddTooth(ToothWith(11, extraParts.Prepend(ToothPartType.ScanData).ToArray()));
            return jaw;
        }

        [Fact]
        public void SmileVidUpload_NeedsTheSettingsSmileDesignTheCloudBackendAndScanData()
        {
            Assert.True(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(UploadableJaw()));
            // A null jaw, or a jaw without scan data, never allows an upload.
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(null));
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(new Jaw()));

            var jaw = UploadableJaw();
            // A forbidden cloud backend or missing smile design support each block the upload.
            DentalData.Config.ApplicationSettings.CloudBackendForbidden = true;
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
            DentalData.Config.ApplicationSettings.CloudBackendForbidden = false;
            DentalProcessors.DentalProcessorDLL.SmileDesignSupported = false;
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
        }

        [Fact]
        public void SmileVidUpload_WithoutRestorationsOnlyAnEnabledAlternativeQualifies()
        {
            // A plain Tooth part is not a restoration. The ortho plan alternative does not help
            // without a plan, but the segmented tooth alternative accepts the Tooth part.
            var jaw = UploadableJaw(ToothPartType.Tooth);
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresent = true;
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelyOrthoPlan = true;
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresentOrAlternativelySegmentedTooth = true;
            Assert.True(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));

            // A tooth library model counts as a restoration, so the strict restriction passes.
            jaw = UploadableJaw(ToothPartType.ToothLibraryModel);
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfRestorationsArePresent = true;
            Assert.True(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
        }

        [Fact]
        public void SmileVidUpload_CanRequireSmileDesignUseAndBothOnlineOperations()
        {
            var jaw = UploadableJaw();
            // The condition fails until the jaw records that smile design was started once.
            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfSmileDesignWasUsedOr2DImageExists = true;
            Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
            jaw.SmileDesignWasStartedOnce = true;
            Assert.True(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));

            DentalData.Config.ApplicationSettings.SmileVideoUploadEnabledOnlyIfFeatureIsOnline = true;
            var monitoring = new DentalServiceFactory.MonitoringService();
            var before = DentalServiceFactory.MonitoringServiceInstance;
            // The global monitoring service is replaced for this test and put back in finally.
            DentalServiceFactory.MonitoringServiceInstance = monitoring;
            try
            {
                // Both the upload and the generate operations must be available. Upload alone is
                // not enough.
                monitoring.AvailableOperations.Add(OperationIds.SmileVidUploadVideo);
                Assert.False(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
                monitoring.AvailableOperations.Add(OperationIds.SmileVidGenerateVideo);
                Assert.True(SmileVidUploadUtils.SmileVideoUploadCouldBePossible(jaw));
            }
            finally
            {
                DentalServiceFactory.MonitoringServiceInstance = before;
            }
        }
    }
}
