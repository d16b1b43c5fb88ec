// Stand-in for the CAD host's notification popup (DentalGUIHelper.SolverenNotification): shows the plain WPF message box.
using System.Windows;

namespace DentalGUIHelper
{
    public static class SolverenNotification
    {
        public static void Show(string title, string text, MessageBoxImage image)
        {
            System.Windows.MessageBox.Show(text, title, MessageBoxButton.OK, image);
        }
    }
}
