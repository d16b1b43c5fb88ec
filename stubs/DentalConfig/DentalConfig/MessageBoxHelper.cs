// Stand-in for the CAD host's DentalConfig.MessageBoxHelper: message boxes on top of the main window (the plain WPF box).
namespace DentalConfig
{
    public static class MessageBoxHelper
    {
        public static void ShowToMainTop(string title, string message)
        {
            System.Windows.MessageBox.Show(message, title);
        }
    }
}
