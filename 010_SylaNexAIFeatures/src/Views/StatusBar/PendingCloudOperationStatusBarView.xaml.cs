/*
 * Code-behind for a status bar user control; its constructor only loads the XAML-defined markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views.StatusBar;

/// <summary>
/// Interaction logic for PendingCloudOperationStatusBarView.xaml
/// </summary>
public partial class PendingCloudOperationStatusBarView : UserControl {
    public PendingCloudOperationStatusBarView() {
        InitializeComponent();
    }
}
