/*
 * Status view that starts initializing each new TreatmentAIDesignStatusViewModel assigned as its
 * DataContext. Each time the tooltip is about to open, it asks the operation status source to
 * refresh its remaining-time estimate, so the tooltip shows a current value.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig.Utils.Threading.Tasks;
using SylaNex.AIFeatures.ViewModels;

namespace SylaNex.AIFeatures.Views
{
    /// <summary>
    /// Interaction logic for TreatmentAIDesignStatusView.xaml
    /// </summary>
    public partial class TreatmentAIDesignStatusView : UserControl
    {
        public TreatmentAIDesignStatusView()
        {
            InitializeComponent();
            // Subscribing in the constructor means that a DataContext set later, including one
            // inherited from a parent, still triggers initialization.
            DataContextChanged += TreatmentAIDesignStatusView_DataContextChanged;
        }

        private void Root_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if (DataContext is IAIDesignOperationStatusSource source)
            {
                source.RefreshEstimatedRemainingDuration();
            }
        }

        private void TreatmentAIDesignStatusView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                if (e.NewValue is TreatmentAIDesignStatusViewModel vm)
                {
                    // Initialize is asynchronous and not awaited; Forget lets it run from this
                    // synchronous handler without blocking the UI thread.
                    vm.Initialize().Forget();
                }
            }
        }
    }
}
