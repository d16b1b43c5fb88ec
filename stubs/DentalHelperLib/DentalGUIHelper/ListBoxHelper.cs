// Stand-in for the CAD host's DentalGUIHelper.ListBoxHelper: attached list box switches (it holds their values) and plain scrolling of a list box.
using System.Windows;
using ListBox = System.Windows.Controls.ListBox;

namespace DentalGUIHelper
{
    public static class ListBoxHelper
    {
        public static readonly DependencyProperty DisableUnselectLast =
            DependencyProperty.RegisterAttached("DisableUnselectLast", typeof(bool), typeof(ListBoxHelper), new PropertyMetadata(false));

        public static bool GetDisableUnselectLast(DependencyObject element) => (bool)element.GetValue(DisableUnselectLast);

        public static void SetDisableUnselectLast(DependencyObject element, bool value) => element.SetValue(DisableUnselectLast, value);

        // Scrolls the items before and after the selected one into view, then the selected one.
        // Scrolls the item at the index into view.
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox != null && index >= 0 && index < listBox.Items.Count)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        public static void BringCurrentPreviousAndNextIntoView(ListBox listBox)
        {
            int index = listBox.SelectedIndex;
            if (index < 0)
                return;
            if (index > 0)
                listBox.ScrollIntoView(listBox.Items[index - 1]);
            if (index + 1 < listBox.Items.Count)
                listBox.ScrollIntoView(listBox.Items[index + 1]);
            listBox.ScrollIntoView(listBox.Items[index]);
        }
    }
}
