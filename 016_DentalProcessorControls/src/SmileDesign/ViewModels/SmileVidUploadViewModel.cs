using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DentalConfig;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.SmileDesign.Helpers;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.SmileDesign.Utils;

namespace DentalProcessorControls.SmileDesign.ViewModels;

/// <summary>
/// The smile video window: shows the videos generated for the case, lets the user pick a video, checks that it can be
/// played (missing codecs), asks for the consent text to be read and accepted, takes the settings and runs the upload
/// and generation, then shows the link. <see cref="State"/> tells which block of the window is shown.
/// </summary>
internal class SmileVidUploadViewModel : NotifyProperty, IDisposable
{
    private readonly IJaw _jaw;
    private readonly IOpenUrlService _openUrlService;
    private readonly IUIMessagingService _messagingService;
    private readonly ITranslationProvider _translationProvider;
    private readonly Action _closeToolWindow;
    private readonly Func<SmileVidUploadVideoProperties, ISmileVidUploadVideoGenerator> _createVideoGenerator;

    /// <summary>
    /// Shared with the generator and the upload progress, whose cancel button cancels it.
    /// </summary>
    private readonly SharedCancellationTokenSource _sharedCancellationTokenSource = new() { CancellationTokenSource = new() };

    private InternalState _state;
    private bool _textForApprovalWasRead;
    private ISmileVidUploadVideoGenerator _videoGenerator;
    private SmileVidUploadSettingsViewModel _settingsViewModel;
    private SmileVidUploadStatusTextViewModel _statusTextViewModel;
    private SmileVideoGeneratedVideoMetaData _returnedVideoMetaData;

    /// <summary>
    /// The video provider and the generator are the real ones unless given.
    /// </summary>
    public SmileVidUploadViewModel(IJaw jaw, IScene scene, IOpenUrlService openUrlService, IUIMessagingService messagingService,
        ITranslationProvider translationProvider, Action closeToolWindow, Func<AsyncAwaitHelper> getAsyncAwaitHelperDisablingAllControls,
        ISmileVidUploadVideoProvider videoProvider = null,
        Func<SmileVidUploadVideoProperties, ISmileVidUploadVideoGenerator> createVideoGenerator = null)
    {
        _jaw = jaw;
        _openUrlService = openUrlService;
        _messagingService = messagingService;
        _translationProvider = translationProvider;
        _closeToolWindow = closeToolWindow;
        _createVideoGenerator = createVideoGenerator ?? (properties => new SmileVidUploadVideoGenerator(properties, jaw, scene, messagingService,
            _sharedCancellationTokenSource, getAsyncAwaitHelperDisablingAllControls));

        BrowseFileViewModel = new SmileVidUploadBrowseFileViewModel(videoProvider ?? new SmileVidUploadVideoProvider(), openUrlService, messagingService,
            jaw?.ProjectDir ?? string.Empty);
        BrowseFileViewModel.PropertyChanged += OnBrowseFileViewModelPropertyChanged;
        VideoWithControlsViewModel.ValidateVideoInsideTheControlViewEvent += OnVideoOpenedInTheControlView;
        UploadProgressViewModel = new SmileVidUploadProgressViewModel(translationProvider["SmileDesign.SmileVid.VideoUpload.Title.Generic"], true,
            _sharedCancellationTokenSource, messagingService, translationProvider);

        // A case with generated videos opens on their links; otherwise on picking a video.
        State = GeneratedVideos.Any() ? InternalState.ShowUrls : InternalState.BrowseVideo;
    }

    public SmileVidUploadBrowseFileViewModel BrowseFileViewModel { get; }

    public VideoWithControlsViewModel VideoWithControlsViewModel { get; } = new();

    public SmileVidUploadProgressViewModel UploadProgressViewModel { get; }

    /// <summary>
    /// Created once the video is accepted; it owns the generator.
    /// </summary>
    public SmileVidUploadSettingsViewModel SettingsViewModel
    {
        get => _settingsViewModel;
        private set
        {
            _settingsViewModel = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The result of the last upload (null before one ended).
    /// </summary>
    public SmileVidUploadStatusTextViewModel StatusTextViewModel
    {
        get => _statusTextViewModel;
        private set
        {
            _statusTextViewModel = value;
            NotifyPropertyChanged();
        }
    }

    public SmileVideoGeneratedVideoMetaData ReturnedVideoMetaData
    {
        get => _returnedVideoMetaData;
        private set
        {
            _returnedVideoMetaData = value;
            NotifyPropertyChanged();
        }
    }

    public InternalState State
    {
        get => _state;
        private set
        {
            if (_state == value)
                return;

            _state = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Set by the view once the consent text was scrolled to its end; the video can be accepted only then.
    /// </summary>
    public bool TextForApprovalWasRead
    {
        get => _textForApprovalWasRead;
        set
        {
            if (_textForApprovalWasRead == value)
                return;

            _textForApprovalWasRead = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The videos generated for the case so far.
    /// </summary>
    public List<SmileVideoGeneratedVideoMetaData> GeneratedVideos => _jaw?.SmileVideoGeneratedVideoData ?? new List<SmileVideoGeneratedVideoMetaData>();

    /// <summary>
    /// The case's patient id in the backend (a case without one gets one).
    /// </summary>
    public string PatientIdForBackend => SmileVidGenerator.GetOrGenerateBackendPatientIdForJaw(_jaw as Jaw);

    public RelayCommand NewVideoCommand => new(_ => State = InternalState.BrowseVideo);

    public RelayCommand StartCheckVideoCommand => new(_ => ValidateVideo());

    public RelayCommand AcceptVideoCommand => new(_ => AcceptVideo(), _ => State == InternalState.AcceptVideo && TextForApprovalWasRead);

    public RelayCommand CopyPatientIdCommand => new(_ => System.Windows.Clipboard.SetText(PatientIdForBackend ?? string.Empty));

    public RelayCommand CloseCommand => new(_ => _closeToolWindow?.Invoke());

    /// <summary>
    /// A picked video is shown in the preview and checked once the preview has opened it.
    /// </summary>
    private void OnBrowseFileViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(SmileVidUploadBrowseFileViewModel.IsVideoSelected) || !BrowseFileViewModel.IsVideoSelected)
            return;

        TextForApprovalWasRead = false;
        VideoWithControlsViewModel.VideoFileName = BrowseFileViewModel.SmileVidUploadVideoProperties.FileName;
        State = InternalState.IsValidating;
    }

    private void OnVideoOpenedInTheControlView()
    {
        if (State == InternalState.IsValidating)
        {
            ValidateVideo();
        }
    }

    /// <summary>
    /// A video whose codec (HEVC, MPEG-2) is not installed asks the user: open the codec's install page (the check can be
    /// started again), go on anyway or pick another video. Other videos go on to the consent text.
    /// </summary>
    public void ValidateVideo()
    {
        SmileVidUploadVideoProperties properties = BrowseFileViewModel.SmileVidUploadVideoProperties;
        if (properties is null)
        {
            State = InternalState.BrowseVideo;
            return;
        }

        IMissingCodecService missingCodecService = properties.VideoProperties?.Codec switch
        {
            "h.265" => new MissingHevcService(_messagingService),
            "mpeg-2" => new MissingMpeg2Service(_messagingService),
            _ => null
        };

        switch (missingCodecService?.GetResolution() ?? IMissingCodecService.MissingCodecResolution.Proceed)
        {
            case IMissingCodecService.MissingCodecResolution.OpenInstallUrl:
                _openUrlService.OpenUrl(missingCodecService!.CodecUrl);
                State = InternalState.IsValidating;
                break;
            case IMissingCodecService.MissingCodecResolution.SelectNewVideo:
                State = InternalState.BrowseVideo;
                break;
            default:
                State = InternalState.AcceptVideo;
                break;
        }
    }

    /// <summary>
    /// Once the consent text was read: the generator for the video is made and the settings are shown.
    /// </summary>
    public void AcceptVideo()
    {
        if (State != InternalState.AcceptVideo || !TextForApprovalWasRead)
            return;

        SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "AcceptVideo");
        DisposeSettings();
        _videoGenerator = _createVideoGenerator(BrowseFileViewModel.SmileVidUploadVideoProperties);
        _videoGenerator.VideoFilePath = BrowseFileViewModel.SmileVidUploadVideoProperties.FileName;
        _videoGenerator.UploadAndGenerateCopyDataStarted += OnUploadAndGenerateCopyDataStarted;
        _videoGenerator.UploadAndGenerateStarted += OnUploadAndGenerateStarted;
        _videoGenerator.UploadProgressChanged += OnUploadProgressChanged;
        _videoGenerator.UploadAndGenerateFinished += OnUploadAndGenerateFinished;
        _videoGenerator.UploadAndGenerateFailed += OnUploadAndGenerateFailed;

        // The treatment plan can be chosen when the case has an orthodontic result to show.
        bool treatmentPlanOptionsAvailable = _jaw?.AllPartsOfTypes(ToothPartType.ResultPlanned).Any() == true;
        SettingsViewModel = new SmileVidUploadSettingsViewModel(_videoGenerator, () => VideoWithControlsViewModel.VideoRotationCorrection,
            SelectOtherVideo, treatmentPlanOptionsAvailable);
        StatusTextViewModel = null;
        State = InternalState.VideoIsAccepted;
    }

    private void SelectOtherVideo()
    {
        DisposeSettings();
        StatusTextViewModel = null;
        State = InternalState.BrowseVideo;
    }

    private void OnUploadAndGenerateCopyDataStarted(object sender, EventArgs e)
    {
        StatusTextViewModel = null;
        State = InternalState.SetupAndSettingsDone;
    }

    private void OnUploadAndGenerateStarted(object sender, EventArgs e)
    {
        UploadProgressViewModel.IsCanceled = false;
        UploadProgressViewModel.Title = _translationProvider["SmileDesign.SmileVid.VideoUpload.Title.Generic"];
        UploadProgressViewModel.UploadProgress = 0;
        State = InternalState.IsUploading;
    }

    private void OnUploadProgressChanged(object sender, int progress)
    {
        UploadProgressViewModel.UploadProgress = progress;
    }

    /// <summary>
    /// The link is shown, and the case's video list (an HTML file in the project folder) gets the new video.
    /// </summary>
    private void OnUploadAndGenerateFinished(object sender, EventArgs e)
    {
        ReturnedVideoMetaData = _videoGenerator?.ReturnedVideoMetaData;
        string projectDir = _jaw?.ProjectDir;
        if (_jaw?.SmileVideoGeneratedVideoData is { Count: > 0 } && !string.IsNullOrEmpty(projectDir) && Directory.Exists(projectDir))
        {
            new SmileVidUploadHtmlFileProvider(_jaw.SmileVideoGeneratedVideoData, PatientIdForBackend).CreateOrUpdateHtmlFile(projectDir);
        }

        NotifyPropertyChanged(nameof(GeneratedVideos));
        StatusTextViewModel = new SmileVidUploadStatusTextViewModel(SmileVidUploadStatusType.Success,
            _translationProvider.StringFormat("SmileDesign.SmileVid.VideoUpload.Success.Information", PatientIdForBackend));
        State = InternalState.LinkGenerated;
    }

    /// <summary>
    /// The settings are shown again with the error; retry starts the upload with them again.
    /// </summary>
    private void OnUploadAndGenerateFailed(object sender, EventArgs e)
    {
        SmileVidUploadSettingsViewModel settingsViewModel = SettingsViewModel;
        StatusTextViewModel = new SmileVidUploadStatusTextViewModel(SmileVidUploadStatusType.Error,
            _translationProvider["SmileDesign.SmileVid.VideoUpload.Failed.Text"],
            settingsViewModel is null ? null : () => settingsViewModel.StartGenerateCommand.Execute(null));
        State = InternalState.VideoIsAccepted;
    }

    /// <summary>
    /// While the upload runs the user is asked whether to cancel it; closing then cancels it. Otherwise the window may
    /// close.
    /// </summary>
    public bool ConfirmClosingToolWindow()
    {
        if (State is not (InternalState.SetupAndSettingsDone or InternalState.IsUploading))
            return true;

        var optionItems = new List<MultiMessageBoxItemData>
        {
            new(_translationProvider["SmileDesign.SmileVid.VideoUpload.ContinueUpload.Text"], string.Empty, ConfigBase.Icon["AcceptIcon"]),
            new(_translationProvider["SmileDesign.SmileVid.VideoUpload.CancelUpload.Text"], string.Empty, ConfigBase.Icon["Cancel.Icon"])
        };
        if (_messagingService.MultiMessageBoxShow(_translationProvider["SmileDesign.SmileVid.VideoUpload.Title.Cancel"],
                _translationProvider["SmileDesign.SmileVid.VideoUpload.Description.Cancel"], optionItems) == 0)
        {
            return false;
        }

        _sharedCancellationTokenSource.CancellationTokenSource?.Cancel();
        return true;
    }

    private void DisposeSettings()
    {
        if (_videoGenerator != null)
        {
            _videoGenerator.UploadAndGenerateCopyDataStarted -= OnUploadAndGenerateCopyDataStarted;
            _videoGenerator.UploadAndGenerateStarted -= OnUploadAndGenerateStarted;
            _videoGenerator.UploadProgressChanged -= OnUploadProgressChanged;
            _videoGenerator.UploadAndGenerateFinished -= OnUploadAndGenerateFinished;
            _videoGenerator.UploadAndGenerateFailed -= OnUploadAndGenerateFailed;
        }

        // The settings own the generator and dispose it.
        SettingsViewModel?.Dispose();
        SettingsViewModel = null;
        _videoGenerator = null;
    }

    /// <summary>
    /// A running upload is cancelled.
    /// </summary>
    public void Dispose()
    {
        BrowseFileViewModel.PropertyChanged -= OnBrowseFileViewModelPropertyChanged;
        VideoWithControlsViewModel.ValidateVideoInsideTheControlViewEvent -= OnVideoOpenedInTheControlView;
        _sharedCancellationTokenSource.CancellationTokenSource?.Cancel();
        DisposeSettings();
    }
}
