/*
 * Loads the restart cloud operation view's XAML; the code-behind holds no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for RestartCloudOperationView.xaml
    /// </summary>
    public partial class RestartCloudOperationView : UserControl
    {
        public RestartCloudOperationView()
        {
            InitializeComponent();
        }
    }
}
