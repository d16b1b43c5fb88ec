using System.Threading.Tasks;
using DentalHelperLib;

namespace DentalProcessorControls.PrinterPresets;

/// <summary>
/// Handles the intention of the user to download more printer presets.
/// </summary>
public interface IPrinterPresetDownloadService
{
    /// <summary>
    /// Invokes a process to download new printer presets via the webportal.
    /// </summary>
    /// <param name="asyncAwaitHelper">Used to ensure "async await" is called properly, and do establish a "synchronization context" if necessary, so that the background task can access the UI or the UI remains responsive. If unsure, use <see cref="IAsyncAwaitHelper.ConfigureAndGet(IAwaitable)"/>. Should usually not be null.</param>
    /// <returns>Whether printer presets have been downloaded. It is possible that some of them are downloaded but not saved.</returns>
    Task<bool?> DownloadPrinterPresets(IAsyncAwaitHelper asyncAwaitHelper = null);
    /// <summary>
    /// Returns only a plain flag, while DownloadPrinterPresets returns a nullable bool, so null
    /// there is a third outcome besides true and false.
    /// </summary>
    bool CanDownload();
}
