using DentalConfig.Services.UI;
using DentalConfig.UI;
using System.Collections.Generic;
using solverenMediaFormatSharp;
using DentalData;

namespace DentalProcessorControls.SmileDesign.Utils;

/// <summary>
/// Represents missing HEVC service that could be used if codec is not installed.
/// </summary>
/// <param name="messagingService">An instance of the dental message service.</param>
internal class MissingHevcService(IUIMessagingService messagingService) : IMissingCodecService
{
    private readonly IUIMessagingService _messagingService = messagingService;

    /// <summary>
    /// Gets the codec URL value, which is url value of Microsoft Store where HEVC extension can be installed.
    /// </summary>
    public string CodecUrl => Config.ApplicationSettings.MicrosoftStoreLinkForVideoExtensionHevc;

    /// <summary>
    /// Gets a value indicating whether HEVC extension package is installed.
    /// </summary>
    public bool IsCodecInstalled
    {
        // A new parser is created and disposed on each read, so every access queries the system
        // again.
        get
        {
            using MediaFormatFileParserSharp mediaFileParser = new();
            return mediaFileParser.IsH265Installed();
        }
    }

    /// <summary>
    /// Gets the resolution for missing HEVC codec prompt.
    /// </summary>
    /// <returns>The resolution for missing codec.</returns>
    public IMissingCodecService.MissingCodecResolution GetResolution()
    {
        // Any result outside 0 to 2 is treated like the cancel button, so an unexpected dialog
        // result never lets processing proceed.
        IMissingCodecService.MissingCodecResolution DefaultMessageBoxResultBehaviour()
        {
            return IMissingCodecService.MissingCodecResolution.SelectNewVideo;
        }

        // When the codec is present, no dialog is shown and processing continues.
        if (IsCodecInstalled)
        {
            // If the codec is installed, return Proceed and continue.
            return IMissingCodecService.MissingCodecResolution.Proceed;
        }

        // The dialog result is treated as a position in this list. The switch below maps 0, 1 and
        // 2 to these buttons in order, so reordering or inserting entries requires updating that
        // switch.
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
            caption: "SmileDesign.SmileVid.Hevc.MessageBox.Title",
            /* Codec is missing. Some devices do not have the necessary HEVC codec installed. In order to proceed with SmileVid, the HEVC codec is required. Follow the link below to install the needed extensions */
            description: "SmileDesign.SmileVid.Hevc.MessageBox.Description",
            image: PromptImage.Warning,
            multiMessageBoxElements: messageBoxElements,
            stretchButtons: false);

        // The returned index follows the order of messageBoxElements.
        return userDecision switch
        {
            0 => IMissingCodecService.MissingCodecResolution.OpenInstallUrl,
            1 => IMissingCodecService.MissingCodecResolution.Proceed,
            2 => IMissingCodecService.MissingCodecResolution.SelectNewVideo,
            _ => DefaultMessageBoxResultBehaviour()
        };
    }
}
