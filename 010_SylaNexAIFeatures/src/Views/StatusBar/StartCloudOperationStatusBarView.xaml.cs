/*
 * Code-behind for a status bar user control; its constructor only loads the XAML-defined markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views.StatusBar;

/// <summary>
/// Interaction logic for StartCloudOperationStatusBarView.xaml
/// </summary>
public partial class StartCloudOperationStatusBarView : UserControl {
    public StartCloudOperationStatusBarView() {
        InitializeComponent();
    }
}
