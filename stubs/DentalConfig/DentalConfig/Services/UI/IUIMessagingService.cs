// Stand-in for the CAD host's DentalConfig.Services.UI.IUIMessagingService.
namespace DentalConfig.Services.UI;

public interface IUIMessagingService
{
    PromptOption ShowMessageBox(string message, string title = null, PromptOption option = PromptOption.OK, PromptImage image = PromptImage.Information);
    int MultiMessageBoxShow(string title, string message, List<MultiMessageBoxItemData> items);
    int MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<MultiMessageBoxItemData> multiMessageBoxElements, bool stretchButtons = true);
    // The index of the chosen option; null when the box is closed without a choice (as here, where no box is shown).
    int? MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<DentalConfig.UI.CaptionDescriptionIcon> options) => null;
    void SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose);
    // The form with the cancel switch answers the option the notification closes with (the stand-in shows it and answers OK).
    PromptOption SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose = false, bool disableCancel = false)
    {
        SolverenNotificationShow(title, message, image, autoClose);
        return PromptOption.OK;
    }
    void TraceAssert(string message);
}
