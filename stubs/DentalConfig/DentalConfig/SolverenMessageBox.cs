// Stand-in for the CAD host's styled message box (DentalConfig.SolverenMessageBox): shows the plain WPF message box.
using System.Windows;

namespace DentalConfig
{
    public static class SolverenMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
