// Stand-in for the CAD host's DentalGUIHelper.ExpanderChevron: the attached property that shows or hides an expander's chevron.
using System.Windows;

namespace DentalGUIHelper
{
    public static class ExpanderChevron
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(ExpanderChevron), new PropertyMetadata(true));

        public static void SetIsVisible(DependencyObject element, bool value) => element.SetValue(IsVisibleProperty, value);
    }
}
