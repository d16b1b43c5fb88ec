// Stand-in for the CAD host's DentalConfig.Services.UI.IKeyboardService, the state of the keyboard.
namespace DentalConfig.Services.UI;

public interface IKeyboardService
{
    bool IsCtrlPressed { get; }
}
