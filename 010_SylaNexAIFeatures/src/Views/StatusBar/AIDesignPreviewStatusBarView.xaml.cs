/*
 * Code-behind that closes the enclosing Popup when a list item gets a left mouse press. If the
 * item has no Popup ancestor, the null-conditional assignment does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalGUIHelper;

namespace SylaNex.AIFeatures.Views.StatusBar;

public partial class AIDesignPreviewStatusBarView : UserControl {
    public AIDesignPreviewStatusBarView() {
        InitializeComponent();
    }

    private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        if (sender is ListBoxItem lbi) {
            UIHelper.FindParent<Popup>(lbi)?.IsOpen = false;
        }
    }
}
