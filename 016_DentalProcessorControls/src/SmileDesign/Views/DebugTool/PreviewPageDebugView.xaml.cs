/*
 * Sets up a debug view for the preview page that can be built empty or bound directly to a
 * supplied PreviewPageViewModel through its DataContext.
 */
using DentalProcessorControls.SmileDesign.ViewModels.InternalSteps;
using System.Windows.Controls;

namespace DentalProcessorControls.SmileDesign.Views.DebugTool
{
    public partial class PreviewPageDebugView : UserControl
    {
        public PreviewPageDebugView()
        {
            InitializeComponent();
        }

        public PreviewPageDebugView(PreviewPageViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
