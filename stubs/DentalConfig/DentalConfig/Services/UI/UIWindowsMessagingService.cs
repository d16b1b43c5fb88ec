// Stand-in for the CAD host's DentalConfig.Services.UI.UIWindowsMessagingService, the messaging service on Windows message boxes.
namespace DentalConfig.Services.UI;

public class UIWindowsMessagingService : IUIMessagingService
{
    public PromptOption ShowMessageBox(string message, string title = null, PromptOption option = PromptOption.OK, PromptImage image = PromptImage.Information)
    {
        SolverenMessageBox.Show(message, title ?? "");
        return option;
    }

    public int MultiMessageBoxShow(string title, string message, List<MultiMessageBoxItemData> items) => MultiMessageBox.Show(message, items);

    public int MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<MultiMessageBoxItemData> multiMessageBoxElements, bool stretchButtons = true) =>
        MultiMessageBox.Show(description, multiMessageBoxElements.ToList());

    public void SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose) => SolverenMessageBox.Show(message, title);

    public void TraceAssert(string message) => System.Diagnostics.Trace.Assert(false, message);
}
