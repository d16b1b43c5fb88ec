/*
 * Code-behind whose constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views.StatusBar;

public partial class TrackCloudOperationStatusBarView : UserControl {
    public TrackCloudOperationStatusBarView() {
        InitializeComponent();
    }
}
