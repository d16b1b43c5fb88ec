// Stand-in for the CAD host's WPF tree helpers (DentalGUIHelper.UIHelper).
using System.Windows;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public static class UIHelper
    {
        /// <summary>Renders the element at the given size into a PNG file, also when it is not shown.</summary>
        public static void GenerateImageAlsoUnshown(FrameworkElement element, string fileName, double width, double height)
        {
            element.Measure(new System.Windows.Size(width, height));
            element.Arrange(new Rect(0, 0, width, height));
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(element);
            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
            encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
            using var stream = System.IO.File.Create(fileName);
            encoder.Save(stream);
        }

        /// <summary>The nearest ancestor of type T in the visual or logical tree, or null.</summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            for (var parent = GetParent(child); parent != null; parent = GetParent(parent))
                if (parent is T found)
                    return found;
            return null;
        }

        public static T FindVisualOrLogicalAncestor<T>(this DependencyObject child) where T : DependencyObject => FindParent<T>(child);

        // The first element below the parent in the visual tree with the given type and name.
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (string.IsNullOrEmpty(childName) || (child as FrameworkElement)?.Name == childName))
                    return found;
                var deeper = FindChild<T>(child, childName);
                if (deeper != null) return deeper;
            }
            return null;
        }

        // The elements below root in the visual tree that are of the given type (or derive from it), down to maxDepth levels.
        public static List<DependencyObject> VisualTreeFindDependencyObjectsOfSameType(DependencyObject root, Type type, bool includeDerivedTypes,
            int maxDepth, int maxCount)
        {
            var found = new List<DependencyObject>();
            FindOfType(root, type, includeDerivedTypes, maxDepth, maxCount, found);
            return found;
        }

        private static void FindOfType(DependencyObject parent, Type type, bool includeDerivedTypes, int depth, int maxCount, List<DependencyObject> found)
        {
            if (parent == null || depth <= 0) return;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent) && found.Count < maxCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (includeDerivedTypes ? type.IsInstanceOfType(child) : child.GetType() == type)
                    found.Add(child);
                FindOfType(child, type, includeDerivedTypes, depth - 1, maxCount, found);
            }
        }

        private static DependencyObject GetParent(DependencyObject child) =>
            child is Visual ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child) : LogicalTreeHelper.GetParent(child);

        public static bool IsUIElementVisibleAndEnabled(UIElement element) => element != null && element.IsVisible && element.IsEnabled;

        // The tool window (of the owner's windows) whose control, or hosted processor control, is of the type; null when none.
        public static Window FindWindowForControl(System.Type controlType, Window owner)
        {
            if (System.Windows.Application.Current == null)
                return null;
            foreach (Window w in System.Windows.Application.Current.Windows)
            {
                if (owner != null && w.Owner != owner)
                    continue;
                object content = w.Content;
                if (content is DentalHelperLib.ControlHostDialog host)
                    content = host.Control;
                if (content != null && controlType.IsInstanceOfType(content))
                    return w;
            }
            return null;
        }
    }
}
