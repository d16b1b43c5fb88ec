// Stand-in for the CAD host's WPF tree helpers (DentalGUIHelper.UIHelper).
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public static class UIHelper
    {
        /// <summary>The nearest ancestor of type T in the visual or logical tree, or null.</summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            for (var parent = GetParent(child); parent != null; parent = GetParent(parent))
                if (parent is T found)
                    return found;
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child) =>
            child is Visual ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child) : LogicalTreeHelper.GetParent(child);
    }
}
