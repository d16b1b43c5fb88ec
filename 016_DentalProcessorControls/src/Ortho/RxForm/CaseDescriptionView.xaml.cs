using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using DentalHelperLib;

namespace DentalProcessorControls.Ortho.RxForm
{
    /// <summary>
    /// UI component for the case description as a dockable tool window.
    /// </summary>
    public partial class CaseDescriptionView : UserControl, IDentalToolWindowConfirmOrRequestClosing
    {
        /// <summary>
        /// Creates a new view instance for the view model.
        /// </summary>
        /// <param name="viewModel">The view model that the tool window hosts.</param>
        public CaseDescriptionView(CaseDescriptionViewModel viewModel)
        {
            // Set before InitializeComponent so bindings created while loading the XAML see the
            // view model at once.
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Invoked when the tool requests to confirm its closing via the tool window.
        /// Allows the view model to decide whether a close action may be triggered.
        /// </summary>
        public bool ConfirmClosing()
        {
            // If DataContext is null or another type, closing is allowed.
            var viewModel = DataContext as CaseDescriptionViewModel;
            return viewModel?.ConfirmClosing() ?? true;
        }

        /// <summary>
        /// Fires the event to request closing of the tool window containing this view.
        /// </summary>
        private void RequestClosingToolWindow()
        {
            // Does nothing when no handler is attached.
            RequestClosing?.Invoke(this);
        }

        /// <summary>
        /// Event that is fired when the tool window should be closed.
        /// </summary>
        public event RequestClosingEvent? RequestClosing;
    }
}
