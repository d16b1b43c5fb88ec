// Stand-in for the CAD host's DentalConfig.Services.UI.UIWindowsMessagingService: keeps shown texts in memory, shows no window.
namespace DentalConfig.Services.UI;

public class UIWindowsMessagingService : IUIMessagingService
{
    public static List<string> Shown { get; } = new List<string>();

    static void Add(string title, string message)
    {
        lock (Shown)
            Shown.Add(title == null ? message : title + ": " + message);
    }

    public PromptOption ShowMessageBox(string message, string title = null, PromptOption option = PromptOption.OK, PromptImage image = PromptImage.Information)
    {
        Add(title, message);
        return option;
    }

    public int MultiMessageBoxShow(string title, string message, List<MultiMessageBoxItemData> items)
    {
        Add(title, message);
        return -1;
    }

    public int MultiMessageBoxShow(string caption, string description, PromptImage image, IEnumerable<MultiMessageBoxItemData> multiMessageBoxElements, bool stretchButtons = true)
    {
        Add(caption, description);
        return -1;
    }

    public void SolverenNotificationShow(string title, string message, PromptImage image, bool autoClose) => Add(title, message);

    public void TraceAssert(string message) => Add(null, message);
}
