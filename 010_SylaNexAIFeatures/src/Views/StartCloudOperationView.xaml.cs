/*
 * Loads the start cloud operation view's XAML and adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for StartCloudOperationView.xaml
    /// </summary>
    public partial class StartCloudOperationView : UserControl
    {
        public StartCloudOperationView()
        {
            InitializeComponent();
        }
    }
}
