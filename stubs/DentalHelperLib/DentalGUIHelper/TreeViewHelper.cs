// Stand-in for the CAD host's DentalGUIHelper.TreeViewHelper: finds tree view items in the WPF visual tree.
using System.Windows;
using System.Windows.Controls;
using TreeView = System.Windows.Controls.TreeView;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public static class TreeViewHelper
    {
        // The tree view item that holds the event's source, or, when asked, the one under the mouse.
        public static TreeViewItem GetTreeViewItemUnderMouse(RoutedEventArgs e, bool useMousePosition = false)
        {
            var source = e.OriginalSource as DependencyObject;
            if (useMousePosition && source is UIElement element)
            {
                var hit = element.InputHitTest(Mouse.GetPosition(element)) as DependencyObject;
                if (hit != null) source = hit;
            }
            return source == null ? null : source as TreeViewItem ?? UIHelper.FindParent<TreeViewItem>(source);
        }

        public static TreeView GetTreeView(TreeViewItem item) => item == null ? null : UIHelper.FindParent<TreeView>(item);

        // Calls the action for every generated item container below the items control.
        public static void TraverseTree(ItemsControl itemsControl, Action<ItemsControl> action)
        {
            foreach (var item in itemsControl.Items)
            {
                if (itemsControl.ItemContainerGenerator.ContainerFromItem(item) is ItemsControl container)
                {
                    action(container);
                    TraverseTree(container, action);
                }
            }
        }
    }
}
