/*
 * Loads the cloud operation progress view's XAML; the code-behind holds no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using DentalGUIHelper;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for CloudOperationProgressView.xaml
    /// </summary>
    public partial class CloudOperationProgressView : UserControl
    {
        public CloudOperationProgressView()
        {
            InitializeComponent();
        }
    }
}
