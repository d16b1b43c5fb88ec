/*
 * Status view code-behind that ties the view's lifetime to the view model and reacts to the cloud
 * status image. Loading and unloading call the view model's activate and dispose hooks. Hovering
 * starts a cloud connectivity check under a background hourglass that is released when the check
 * ends. Clicking runs the credits command under an hourglass. DataContext is type-checked at every
 * event, so a view model without the expected type or interface is skipped.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SylaNex.AIFeatures.ViewModels;
using DentalGUIHelper;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for AIFeaturesStatusView.xaml
    /// </summary>
    public partial class AIFeaturesStatusView : UserControl
    {
        public AIFeaturesStatusView()
        {
            InitializeComponent();

            // WPF can raise Loaded and Unloaded more than once, for example when the control is
            // re-parented, so activate and dispose may each run several times.
            Loaded += AIFeaturesStatusView_Loaded;
            Unloaded += AIFeaturesStatusView_Unloaded;
        }

        private void AIFeaturesStatusView_Unloaded(object sender, RoutedEventArgs e) => (DataContext as IDisposeAware)?.OnDispose();

        private void AIFeaturesStatusView_Loaded(object sender, RoutedEventArgs e) => (DataContext as IActivateAware)?.OnActivate();

        private void CloudOnlineStatusImage_MouseEnter(object sender, MouseEventArgs e)
        {
            if (DataContext is AIFeaturesStatusViewModel vm)
            {
                BackgroundHourGlassHolder ah = null;
                try
                {
                    // The hourglass is released in the continuation, so it stays up for the whole
                    // asynchronous check. A null task is replaced by a completed one, so the
                    // continuation still runs and releases it.
                    ah = new BackgroundHourGlassHolder();
                    (vm.RequestCloudConnectivityCheck(false) ?? System.Threading.Tasks.Task.CompletedTask).ContinueWith((t) =>
                    {
                        if (t.IsFaulted)
                        {
                            var ex = t.Exception;
                        }
                        ah.Dispose();
                    });
                }
                catch
                {
                    // If starting the check throws synchronously, no continuation was attached, so
                    // the hourglass is released here instead.
                    ah?.Dispose();
                }
            }
        }

        private void CloudOnlineStatusImage_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is AIFeaturesStatusViewModel vm)
            {
                var goToMyWelnodorCreditsCommand = vm.GoToMyWelnodorCreditsCommand;
                if (goToMyWelnodorCreditsCommand.CanExecute(null))
                {
                    // The hourglass lasts only for the synchronous part of Execute.
                    using (var hourGlass = new BackgroundHourGlassHolder())
                    {
                        goToMyWelnodorCreditsCommand.Execute(null);
                    }
                }
            }
        }
    }
}
