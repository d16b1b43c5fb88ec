/*
 * Opens a URL through the operating system shell and, if that fails, shows a translated error
 * message box when a messaging service was supplied.
 */
using DentalConfig;
using DentalConfig.Extensions;
using DentalConfig.Services.UI;
using System;
using System.Diagnostics;

namespace DentalProcessorControls.SmileDesign.Utils;

internal class OpenUrlInBrowser : IOpenUrlService
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, so failures are then swallowed with
    /// no message.
    /// </summary>
    private readonly IUIMessagingService _messagingService;

    public OpenUrlInBrowser()
    {
    }

    public OpenUrlInBrowser(IUIMessagingService messagingService)
    {
        _messagingService = messagingService;
    }

    public void OpenUrl(string url)
    {
        try
        {
            if (url.IsNullOrEmpty())
            {
                // Sends rejected input into the catch below, so it gets the same error prompt as a
                // failed launch.
                throw new Exception();
            }

            // UseShellExecute = true lets the shell hand the URL to its default handler instead of
            // starting it as an executable.
            _ = Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }
        catch
        {
            _messagingService?.ShowMessageBox(
                ConfigBase.Translation["SmileDesign.SmileVid.OpenUrl.Failed.Text"],
                ConfigBase.Translation["SmileDesign.SmileVid.OpenUrl.Failed.Caption"],
                PromptOption.OK,
                PromptImage.Error
            );
        }
    }
}
