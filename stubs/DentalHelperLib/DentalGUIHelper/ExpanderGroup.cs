// Stand-in for the CAD host's DentalGUIHelper.ExpanderGroup: the attached name of the group an expander belongs to (it holds the value).
using System.Windows;

namespace DentalGUIHelper
{
    public static class ExpanderGroup
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(ExpanderGroup), new PropertyMetadata(null));

        public static void SetName(DependencyObject element, string value) => element.SetValue(NameProperty, value);
    }
}
