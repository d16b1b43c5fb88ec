/*
 * Closes the popup that holds a list item when that item is pressed, so choosing a preview entry
 * dismisses the drop-down.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for AIDesignPreviewView.xaml
    /// </summary>
    public partial class AIDesignPreviewView : UserControl
    {
        public AIDesignPreviewView()
        {
            InitializeComponent();
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBoxItem item)
            {
                // The event is not marked handled, so the item still gets selected. If no Popup
                // ancestor is found, nothing is closed.
                var popup = DentalGUIHelper.UIHelper.FindParent<Popup>(item);
                if (popup != null)
                {
                    popup.IsOpen = false;
                }
            }
        }
    }
}
