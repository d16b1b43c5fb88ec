// Stand-in for the CAD host's DentalConfig.Services.UI.IUIMessagingService: message boxes shown to the user.
namespace DentalConfig.Services.UI;

public interface IUIMessagingService
{
    // Returns the index of the chosen item.
    int MultiMessageBoxShow(string title, string message, IList<MultiMessageBoxItemData> items);
}
