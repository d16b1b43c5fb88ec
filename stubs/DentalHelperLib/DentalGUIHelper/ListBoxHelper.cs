// Stand-in for the CAD host's DentalGUIHelper.ListBoxHelper (host GUI helper): plain scrolling of a list box.
using ListBox = System.Windows.Controls.ListBox;

namespace DentalGUIHelper
{
    public static class ListBoxHelper
    {
        // Scrolls the items before and after the selected one into view, then the selected one.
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
