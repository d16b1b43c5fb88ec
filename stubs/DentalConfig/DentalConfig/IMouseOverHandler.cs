// Stand-in for the CAD host's DentalConfig.IMouseOverHandler, asked by the host for the command to run when the mouse enters or leaves an element.
using System.Windows.Input;

namespace DentalConfig;

public interface IMouseOverHandler
{
    ICommand ProvideHandlingCommand(object sender, object parameter);
}
