using DentalConfig.Services.UI;
using DentalConfig.UI;
using DentalData;
using solverenMediaFormatSharp;
using System.Collections.Generic;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Represents missing MPEG-2 service that could be used if codec is not installed.
/// </summary>
/// <param name="messagingService">An instance of the dental message service.</param>
public class MissingMpeg2Service(IUIMessagingService messagingService) : IMissingCodecService
{
    private readonly IUIMessagingService _messagingService = messagingService;

    /// <summary>
    /// Gets the codec URL value, which is url value of Microsoft Store where MPEG-2 extension can be installed.
    /// </summary>
    public string CodecUrl => Config.ApplicationSettings.MicrosoftStoreLinkForVideoExtensionMpeg2;

    /// <summary>
    /// Gets a value indicating whether MPEG-2 extension package is installed.
    /// </summary>
    public bool IsCodecInstalled
    {
        // Each access creates and disposes a new parser and checks the system again.
        get
        {
            using MediaFormatFileParserSharp mediaFileParser = new();
            return mediaFileParser.IsMpeg2Installed();
        }
    }

    /// <summary>
    /// Gets the resolution for missing MPEG-2 codec prompt.
    /// </summary>
    /// <returns>The resolution for missing codec.</returns>
    public IMissingCodecService.MissingCodecResolution GetResolution()
    {
        // Results other than 0, 1 or 2 fall back to SelectNewVideo, the same outcome as the cancel
        // button.
        IMissingCodecService.MissingCodecResolution DefaultMessageBoxResultBehaviour()
        {
            return IMissingCodecService.MissingCodecResolution.SelectNewVideo;
        }

        // Returns Proceed without showing a dialog when the MPEG-2 codec is found.
        if (IsCodecInstalled)
        {
            // If the codec is installed, return Proceed and continue.
            return IMissingCodecService.MissingCodecResolution.Proceed;
        }

        // The switch below relies on this list order: index 0 opens the store link, 1 proceeds and
        // 2 selects another video. Changing the order or count here means changing that switch as
        // well.
        List<CaptionDescriptionIcon> messageBoxElements =
        [
            new()
            {
                /* Open Microsoft Store website */
                CaptionKeyword = "SmileDesign.SmileVid.Codecs.Button.OpenBrowser",
                DescriptionKeyword = "",
                IconKeyword = "AcceptIcon"
            },
            new()
            {
                /* Proceed without extensions */
                CaptionKeyword = "SmileDesign.SmileVid.Codecs.Button.Proceed",
                DescriptionKeyword = "",
                IconKeyword = "AcceptIcon"
            },
            new()
            {
                /* Select new video */
                CaptionKeyword = "SmileDesign.SmileVid.Codecs.Button.Cancel",
                DescriptionKeyword = "",
                IconKeyword = "Cancel.Icon"
            },
        ];

        int userDecision = _messagingService.MultiMessageBoxShow(
            /* Missing Codecs */
            caption: "SmileDesign.SmileVid.Mpeg2.MessageBox.Title",
            /* Codec is missing. Some devices do not have the necessary MPEG-2 codec installed. In order to proceed with SmileVid, the MPEG-2 codec is required. Follow the link below to install the needed extensions */
            description: "SmileDesign.SmileVid.Mpeg2.MessageBox.Description",
            image: PromptImage.Warning,
            multiMessageBoxElements: messageBoxElements,
            stretchButtons: false);

        // Indices follow the order of messageBoxElements.
        return userDecision switch
        {
            0 => IMissingCodecService.MissingCodecResolution.OpenInstallUrl,
            1 => IMissingCodecService.MissingCodecResolution.Proceed,
            2 => IMissingCodecService.MissingCodecResolution.SelectNewVideo,
            _ => DefaultMessageBoxResultBehaviour()
        };
    }
}
