// Stand-in for the CAD host's message box with several buttons (DentalGUIHelper.MultiMessageBox): no dialog can be shown here, so it answers Answer (None unless the caller sets it).
using System.Windows;

namespace DentalGUIHelper
{
    public static class MultiMessageBox
    {
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.None;

        public static MessageBoxResult Show(string message, string[] buttons) => Answer;
    }
}
