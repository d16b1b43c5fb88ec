/*
 * Loads the pending cloud operation view's XAML; the code-behind holds no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for PendingCloudOperationView.xaml
    /// </summary>
    public partial class PendingCloudOperationView : UserControl
    {
        public PendingCloudOperationView()
        {
            InitializeComponent();
        }
    }
}
