// Stand-in for the CAD host's DentalConfig.Services.UI.IUIMessagingService.
namespace DentalConfig.Services.UI;

public interface IUIMessagingService
{
}
