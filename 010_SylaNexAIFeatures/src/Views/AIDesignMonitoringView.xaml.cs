/*
 * Code-behind for a monitoring dashboard. It closes the status popup before passing two link
 * clicks to the view model, and it keeps the ETA behaviors on progress bars in step with their
 * width. The view model is found by casting DataContext, so any other DataContext makes the clicks
 * do nothing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalConfig.Behavior;
using SylaNex.AIFeatures.ViewModels;
using DentalGUIHelper;
using Microsoft.Xaml.Behaviors;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Code-behind for the AI Design Monitoring dashboard view.
    /// </summary>
    public partial class AIDesignMonitoringView : UserControl
    {
        public AIDesignMonitoringView()
        {
            InitializeComponent();
            // The popup host's adorner layer is made invisible to hit testing, so mouse input goes
            // through adorners to the controls beneath them.
            popupAdornerHost.AdornerLayer.IsHitTestVisible = false;
        }

        private void ExpectedNextTreatmentFinished_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before the view model acts, so it does not stay open over the
            // state that results.
            statusPopup.IsPopupOpen = false;
            (DataContext as AIDesignMonitoringViewModel)?.NavigateToExpectedNextTreatmentFinished();
        }

        private void AllRunningProjects_Click(object sender, RoutedEventArgs e)
        {
            statusPopup.IsPopupOpen = false;
            (DataContext as AIDesignMonitoringViewModel)?.SelectAllRunningTreatments();
        }

        private void EtaProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Senders that are not a ProgressBar are ignored, as are bars that have no width yet.
            if (sender is not ProgressBar progressBar || e.NewSize.Width <= 0)
            {
                return;
            }

            // Every ProgressBarETABehavior attached to the bar is told to redraw at once, so its
            // mask and labels match the new width.
            foreach (var behavior in Interaction.GetBehaviors(progressBar).OfType<ProgressBarETABehavior>())
            {
                behavior.UpdateMaskAndLabelsNow();
            }
        }
    }
}
