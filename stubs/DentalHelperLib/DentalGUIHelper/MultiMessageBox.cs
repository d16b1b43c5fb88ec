// Stand-in for the CAD host's message box with several buttons (DentalGUIHelper.MultiMessageBox): no dialog can be shown here, so it answers Answer (None unless the caller sets it).
using System.Windows;

namespace DentalGUIHelper
{
    public static class MultiMessageBox
    {
        public static MessageBoxResult Answer { get; set; } = MessageBoxResult.None;

        public static MessageBoxResult Show(string message, string[] buttons) => Answer;

        // The index of the chosen option; -1 (closed) unless the caller sets ChosenOption.
        public static int ChosenOption { get; set; } = -1;

        public static int Show(string message, List<DentalConfig.MultiMessageBoxItemData> options) => ChosenOption;
    }
}
