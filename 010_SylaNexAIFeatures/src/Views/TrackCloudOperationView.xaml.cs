/*
 * Loads the track cloud operation view's XAML; the code-behind holds no further logic.
 */
using System.Windows.Controls;
using DentalConfig.Behavior;
using Microsoft.Xaml.Behaviors;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for TrackCloudOperationView.xaml
    /// </summary>
    public partial class TrackCloudOperationView : UserControl
    {
        public TrackCloudOperationView()
        {
            InitializeComponent();
        }
    }
}
