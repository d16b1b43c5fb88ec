// Stand-in for the CAD host's styled message box (DentalConfig.SolverenMessageBox): shows the plain WPF message box.
using System.Windows;

namespace DentalConfig
{
    public static class SolverenMessageBox
    {
        // No caller reads the answer of a box with no button choice, so this form names no WPF type.
        public static void Show(string messageBoxText, string caption = "")
        {
            System.Windows.MessageBox.Show(messageBoxText, caption);
        }

        public static void Show(Window owner, string messageBoxText)
        {
            if (owner == null)
                Show(messageBoxText);
            else
                System.Windows.MessageBox.Show(owner, messageBoxText);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            return System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
        }

        // A long text given in pieces, shown as one.
        public static MessageBoxResult Show(string[] messageBoxTextParts, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
            => Show(string.Concat(messageBoxTextParts), caption, button, icon);

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon = MessageBoxImage.None)
        {
            return owner == null ? Show(messageBoxText, caption, button, icon) : System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }
}
