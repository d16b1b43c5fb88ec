// Stand-in for the CAD host's DentalConfig.Services.UI.IUIMessagingService.
namespace DentalConfig.Services.UI;

public interface IUIMessagingService
{
    PromptOption ShowMessageBox(string message, string title = null, PromptOption option = PromptOption.OK, PromptImage image = PromptImage.Information);
    int MultiMessageBoxShow(string title, string message, List<MultiMessageBoxItemData> items);
    int MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<MultiMessageBoxItemData> multiMessageBoxElements, bool stretchButtons = true);
    void SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose = false);
    void TraceAssert(string message);
}
