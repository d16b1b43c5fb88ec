// Stand-in for the CAD host's DentalConfig.SolverenMessageBoxMoveable: the message box the user can move aside.
using System.Windows;

namespace DentalConfig
{
    public static class SolverenMessageBoxMoveable
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
            => SolverenMessageBox.Show(messageBoxText, caption, button, icon);
    }
}
