/*
 * Plays a video in a MediaElement with play, pause, stop, rotate buttons and a position slider,
 * logging usage statistics and showing translated error messages. When media opens, the file is
 * parsed for rotation and codec, the slider range is set to the duration in milliseconds, and a
 * 100 ms DispatcherTimer keeps slider and playback in step. Two flags set the direction of that
 * sync: while dragging, the timer seeks the video to the slider; otherwise it moves the slider to
 * the video position without seeking back. The view hands itself to VideoWithControlsViewModel,
 * which reads rotation and natural size through the public members.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using DentalData.Config;
using System;
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Utils;
using DentalGUIHelper;
using DentalProcessorControls.SmileDesign.ViewModels;
using solverenMediaFormatSharp;
using DentalData.SmileDesign.Helpers;

namespace DentalProcessorControls.SmileDesign.Views;

/// <summary>
/// Interaction logic for VideoWithControlsView.xaml
/// </summary>
public partial class VideoWithControlsView : UserControl, IDisposable, IVideoWithControlsView
{
    /// <summary>
    /// A new timer is created on each MediaOpened; Dispose only detaches its Tick handler.
    /// </summary>
    private DispatcherTimer _timer;

    /// <summary>
    /// True between DragStarted and DragCompleted. It makes UpdateVideoSlider seek the video
    /// instead of following it, and keeps ValueChanged from seeking.
    /// </summary>
    private bool _isDraggingVideoSlider;

    /// <summary>
    /// While true, the slider value is being set from the playback position and must not seek.
    /// </summary>
    private bool _isUpdatingSliderFromPlayback;

    public VideoWithControlsView()
    {
        InitializeComponent();

        // Runs on every DataContext change, so a replacement view model also gets SetView;
        // DataContexts of other types are ignored.
        DataContextChanged += (sender, args) =>
        {
            if (DataContext is VideoWithControlsViewModel vm)
            {
                vm.SetView(this);
            }
        };
    }

    /// <summary>
    /// If the parser cannot open the file, InitialVideoRotation keeps its previous value, no
    /// RotateTransform is set, and the codec is logged as ErrorRetrievingCodec.
    /// </summary>
    private void Element_MediaOpened(object sender, RoutedEventArgs e)
    {
        var codecName = "ErrorRetrievingCodec";

        using (var parser = new MediaFormatFileParserSharp())
        {
            if (parser.OpenMediaFile(VideoElement.Source.LocalPath))
            {
                InitialVideoRotation = parser.GetRotation();
                // The rotate buttons later change the Angle of this same transform.
                VideoElement.LayoutTransform = new RotateTransform(InitialVideoRotation);
                codecName = parser.GetCodecName();
            }
        }

        SmileVidStatisticsUtil.StatisticLogsUsage("MediaLoadSucceeded_" + codecName);

        VideoControls.Visibility = Visibility.Visible;
        VideoPositionSlider.Maximum = VideoElement.NaturalDuration.TimeSpan.TotalMilliseconds;
        VideoPositionSlider.Minimum = 0;
        // Because neither flag is set here, a change of Value raises ValueChanged, which seeks to
        // position zero.
        VideoPositionSlider.Value = 0;
        if (_timer != null)
        {
            // Unhooks the previous timer so that reopening media does not leave two handlers
            // moving the slider.
            _timer.Tick -= UpdateVideoSlider;
        }
        _timer = new DispatcherTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(100);
        _timer.Tick += UpdateVideoSlider;
        _timer.Start();
        VideoElement.Play();
        // Runs after opening, when the natural video size is available to the view model.
        var viewModel = DataContext as VideoWithControlsViewModel;
        if (viewModel != null)
        {
            viewModel.NotifyIsVideoWidthGreaterThanHeight();
            viewModel.ValidateVideoInsideTheControlView();
        }
    }

    private void MyMediaElement_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Scrubbing is switched on only while the slider is dragged.
        VideoElement.ScrubbingEnabled = false;
        VideoElement.Play();
    }

    private void VideoElement_OnMediaFailed(object sender, ExceptionRoutedEventArgs e)
    {
        // Takes the first hex code in the exception message, such as 0xC00D109B, to choose the
        // message and caption keys.
        var errorCodeRegex = @"0x[0-9A-Fa-f]+";
        var errorCodeMatch = System.Text.RegularExpressions.Regex.Match(e.ErrorException.Message, errorCodeRegex);
        var failedMessage = ConfigBase.Translation["SmileDesign.SmileVid.VideoPreview.Failed.Text"];
        var failedMessageTitle = ConfigBase.Translation["SmileDesign.SmileVid.VideoPreview.Failed.Caption"];
        var path = VideoElement.Source?.LocalPath;
        var codecName = "ErrorRetrievingCodec";
        var isCodecNameInformationAvailable = false;

        try
        {
            using (var parser = new MediaFormatFileParserSharp())
            {
                if (path != null && parser.OpenMediaFile(path) && parser.GetCodecName().IsNotNullNorEmpty())
                {
                    codecName = parser.GetCodecName();
                    isCodecNameInformationAvailable = true;
                }
            }
        }
        catch(Exception ex)
        {
            ErrorReporting.AddSessionEvent("SmileVid.VideoWithControlsView.OnMediaFailed.ExceptionWhenOpeningWithMediaFormatFileParserSharp(message=\"" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) + "\")");
        }

        if (errorCodeMatch.Success)
        {
            var errorCode = errorCodeMatch.Groups[0].Value;

            SmileVidStatisticsUtil.StatisticLogsUsage("MediaLoadFailed_" + errorCode);
            SmileVidStatisticsUtil.StatisticLogsUsage("MediaLoadFailed_" + errorCode + "_CodecName_" + codecName);

            var translationText = string.Empty;

            switch (errorCode)
            {
                // The path-too-long text is used only for paths of 260 or more characters. For a
                // 100-character path, the same code falls through to the default lookup.
                case "0xC00D1331" when path != null && path.Length >= 260:
                    failedMessage = ConfigBase.Translation.StringFormat("SmileDesign.SmileVid.VideoPreview.Failed.0xC00D1331.PathTooLong.Text");
                    break;
                case "0xC00D109B":
                    // Uses the text with the codec name only when the parser returned a non-empty
                    // codec.
                    failedMessage = (!isCodecNameInformationAvailable
                        ? ConfigBase.Translation["SmileDesign.SmileVid.VideoPreview.Failed.0xC00D109B.WithoutCodec.Text"]
                        : ConfigBase.Translation.StringFormat("SmileDesign.SmileVid.VideoPreview.Failed.0xC00D109B.WithCodec.Text", codecName));
                    break;
                default:
                    // Looks for a code-specific key ending in ".<code>.Text", and falls back to a
                    // generic text with the code formatted in.
                    if (ConfigBase.Translation.TryTranslate("SmileDesign.SmileVid.VideoPreview.Failed." + errorCode + ".Text", ref translationText))
                    {
                        failedMessage = translationText;
                    }
                    else
                    {
                        failedMessage = ConfigBase.Translation.StringFormat("SmileDesign.SmileVid.VideoPreview.FailedWithErrorCode.Text", errorCode);
                    }
                    break;
            }

            // The caption is looked up on its own, so a code can have a custom caption with the
            // generic text, or the other way round.
            if (ConfigBase.Translation.TryTranslate("SmileDesign.SmileVid.VideoPreview.Failed." + errorCode + ".Caption", ref translationText))
            {
                failedMessageTitle = translationText;
            }
        }
        else
        {
            SmileVidStatisticsUtil.StatisticLogsUsage("MediaLoadFailed");
            SmileVidStatisticsUtil.StatisticLogsUsage("MediaLoadFailed_NoErrorCode_CodecName_" + codecName);
        }

        SolverenNotification.Show(failedMessage, failedMessageTitle,
            MessageBoxImage.Warning, true);

        ErrorReporting.AddSessionEvent("SmileVidVideoPreviewOpenMediaFailed(exceptionMessage=\"" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(e.ErrorException) + "\", " +
                                       $"exceptionType=\"{e.ErrorException.GetType()}\", " +
                                       "errorExceptionMessage=\"" + e.ErrorException.Message + "\", " +
                                       "path=\"" + path + "\", " +
                                       $"pathLength=\"{path?.Length}\", " +
                                       "codec=\"" + codecName + "\")");

        // Unlike MediaOpened, this notifies the view model only about orientation and calls no
        // validation.
        if (DataContext is VideoWithControlsViewModel vm)
        {
            vm.NotifyIsVideoWidthGreaterThanHeight();
        }
    }

    /// <summary>
    /// Timer tick. While dragging, the slider value is cast to whole milliseconds and used to seek,
    /// so 12345.7 seeks to 12345 ms.
    /// </summary>
    private void UpdateVideoSlider(object sender, EventArgs e)
    {
        if (_isDraggingVideoSlider)
        {
            var timeSpanInTicks = (int)VideoPositionSlider.Value;
            var newTimeSpan = new TimeSpan(0, 0, 0, 0, timeSpanInTicks);
            VideoElement.Position = newTimeSpan;
        }
        else
        {
            // Raises the guard so that the ValueChanged caused by the next line updates only the
            // time text.
            _isUpdatingSliderFromPlayback = true;
            VideoPositionSlider.Value = VideoElement.Position.TotalMilliseconds;
            _isUpdatingSliderFromPlayback = false;
        }
    }

    private void Element_MediaEnded(object sender, RoutedEventArgs e)
    {
        // Stop returns to the start, and the next tick moves the slider back to zero. Handled
        // keeps the event from routing further.
        VideoElement.Stop();
        e.Handled = true;
    }

    private void OnCCWRotateButtonClicked(object sender, RoutedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "RotateCCWButton");

        if (VideoElement.LayoutTransform is RotateTransform rotateTransform)
        {
            // Subtracts 90 and wraps anything below -90 by adding 360, so repeated clicks cycle 0,
            // -90, 180, 90.
            rotateTransform.Angle += -90;
            rotateTransform.Angle = rotateTransform.Angle < -90 ? rotateTransform.Angle + 360 : rotateTransform.Angle;
            VideoElement.LayoutTransform = rotateTransform;
        }
        else
        {
            // No RotateTransform exists yet, for example when the parser failed to open the file,
            // so rotation starts at -90.
            VideoElement.LayoutTransform = new RotateTransform(-90);
        }
    }

    private void OnCWRotateButtonClicked(object sender, RoutedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "RotateCWButton");

        if (VideoElement.LayoutTransform is RotateTransform rotateTransform)
        {
            // Adds 90 and wraps anything above 180 by subtracting 360, so 180 becomes -90 and
            // clicks cycle 0, 90, 180, -90.
            rotateTransform.Angle += 90;
            rotateTransform.Angle = rotateTransform.Angle > 180 ? rotateTransform.Angle - 360 : rotateTransform.Angle;
            VideoElement.LayoutTransform = rotateTransform;
        }
        else
        {
            VideoElement.LayoutTransform = new RotateTransform(90);
        }
    }

    private void OnPauseButtonClicked(object sender, RoutedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "PauseButton");
        VideoElement.Pause();
    }

    private void OnPlayButtonClicked(object sender, RoutedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "PlayButton");
        VideoElement.Play();
    }

    private void OnStopButtonClicked(object sender, RoutedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("ButtonClick", "StopButton");
        VideoElement.Stop();
    }

    /// <summary>
    /// Pauses playback for the drag, and DragCompleted does not resume it, so the video stays
    /// paused afterwards.
    /// </summary>
    private void VideoPositionSlider_OnDragStarted(object sender, DragStartedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("DragStarted", "VideoPositionSlider");
        VideoElement.Pause();
        _isDraggingVideoSlider = true;
        VideoElement.ScrubbingEnabled = true;
    }

    private void VideoPositionSlider_OnDragCompleted(object sender, DragCompletedEventArgs e)
    {
        SmileVidStatisticsUtil.StatisticLogsUsage("DragCompleted", "VideoPositionSlider");
        // A final seek to the exact slider value, without the whole-millisecond cast used by the
        // timer.
        VideoElement.Position = TimeSpan.FromMilliseconds(VideoPositionSlider.Value);
        _isDraggingVideoSlider = false;
        VideoElement.ScrubbingEnabled = false;
    }

    private void VideoPositionSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        var timeSpan = TimeSpan.FromMilliseconds(e.NewValue);
        // The "m" format shows only the minutes part, so 1:05:03 is shown as 5:03.
        VideoPositionText.Text = timeSpan.ToString(@"m\:ss");

        // While dragging, the timer does the seeking. Values set from playback need no seek.
        if (_isDraggingVideoSlider || _isUpdatingSliderFromPlayback)
        {
            return;
        }

        // Reached for changes the user makes without dragging, such as clicking the slider track.
        VideoElement.Position = timeSpan;
    }

    public void Dispose()
    {
        if (_timer != null)
        {
            _timer.Tick -= UpdateVideoSlider;
        }
    }

    /// <summary>
    /// Set in MediaOpened from the parsed file; zero until then.
    /// </summary>
    public double InitialVideoRotation { get; private set; }

    /// <summary>
    /// Falls back to InitialVideoRotation when the layout transform is not a RotateTransform.
    /// </summary>
    public double CurrentVideoRotation
    {
        get
        {
            if (VideoElement.LayoutTransform is RotateTransform rotateTransform)
            {
                return rotateTransform.Angle;
            }

            return InitialVideoRotation;
        }
    }

    /// <summary>
    /// Reports the unrotated pixel size from the MediaElement; rotation is not applied.
    /// </summary>
    public int GetVideoWidth()
    {
        return VideoElement.NaturalVideoWidth;
    }

    public int GetVideoHeight()
    {
        return VideoElement.NaturalVideoHeight;
    }
}
