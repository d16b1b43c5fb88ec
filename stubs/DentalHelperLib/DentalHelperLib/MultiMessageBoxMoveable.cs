// Stand-in for the CAD host's DentalGUIHelper.MultiMessageBoxMoveable: a movable message box with one button per answer; returns the answer's index.
using System.Windows;

namespace DentalHelperLib
{
    /// <summary>
    /// Show overloads return a choice index without offering any answers: the answers form shows a
    /// plain WPF message box and returns 0, every other form returns ChosenOption.
    /// </summary>
    public static class MultiMessageBoxMoveable
    {
        public static int Show(string title, string description, Window owner, params string[] answers)
        {
            if (owner == null)
                System.Windows.MessageBox.Show(description, title);
            else
                System.Windows.MessageBox.Show(owner, description, title);
            return 0;
        }

        // The index of the chosen option for the option-list form; -1 (closed) unless the caller sets it.
        public static int ChosenOption { get; set; } = -1;

        public static int Show(string title, string description, List<DentalConfig.MultiMessageBoxItemData> items) => ChosenOption;

        public static int Show(string title, string description, List<DentalConfig.MultiMessageBoxItemData> items, MessageBoxImage image) => ChosenOption;

        public static int Show(string description, List<string> answers) => ChosenOption;

        public static int Show(string title, string description, IDentalCADWindow owner, MessageBoxImage image, string[] answers) => ChosenOption;

        public static int Show(string title, string description, IDentalCADWindow owner, List<DentalConfig.MultiMessageBoxItemData> items, MessageBoxImage image) => ChosenOption;

        public static int Show(string title, string description, IDentalCADWindow owner, List<DentalConfig.MultiMessageBoxItemData> items) => ChosenOption;

        public static int Show(string title, string description, Window owner, List<DentalConfig.MultiMessageBoxItemData> items) => ChosenOption;

        public static int Show(string title, string description, Window owner, List<DentalConfig.MultiMessageBoxItemData> items, MessageBoxImage image) => ChosenOption;
    }
}
