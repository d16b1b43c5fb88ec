using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views.StatusBar;

/// <summary>
/// Interaction logic for WatchCloudOperationStatusBarView.xaml
/// </summary>
public partial class WatchCloudOperationStatusBarView : UserControl {
    /// <summary>
    /// Loads the XAML markup; behaviour comes entirely from bindings.
    /// </summary>
    public WatchCloudOperationStatusBarView() {
        InitializeComponent();
    }
}
