// Stand-in for the CAD host's DentalGUIHelper.ListBoxHelper: attached list box switches (it holds their values).
using System.Windows;

namespace DentalGUIHelper
{
    public static class ListBoxHelper
    {
        public static readonly DependencyProperty DisableUnselectLast =
            DependencyProperty.RegisterAttached("DisableUnselectLast", typeof(bool), typeof(ListBoxHelper), new PropertyMetadata(false));

        public static bool GetDisableUnselectLast(DependencyObject element) => (bool)element.GetValue(DisableUnselectLast);

        public static void SetDisableUnselectLast(DependencyObject element, bool value) => element.SetValue(DisableUnselectLast, value);
    }
}
