// Stand-in for the CAD host's DentalGUIHelper.StickyScrollListBoxAdorner (host GUI helper): only the layout height it is given.
using System.Windows;

namespace DentalGUIHelper
{
    public class StickyScrollListBoxAdorner
    {
        // Height of the list box item the adorner keeps in place.
        public static readonly DependencyProperty LayoutHeightProperty =
            DependencyProperty.RegisterAttached("LayoutHeight", typeof(double), typeof(StickyScrollListBoxAdorner), new PropertyMetadata(0.0));

        public static void SetLayoutHeight(DependencyObject element, double value) => element.SetValue(LayoutHeightProperty, value);
    }
}
