// Stand-in for the CAD host's DentalGUIHelper.MultiMessageBoxMoveable: a movable message box with one button per answer; returns the answer's index.
using System.Windows;

namespace DentalGUIHelper
{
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
    }
}
