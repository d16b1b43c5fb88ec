/*
 * Opens the given URL for smile design callers.
 */
namespace DentalProcessorControls.SmileDesign.Utils;

public interface IOpenUrlService
{
    void OpenUrl(string url);
}
