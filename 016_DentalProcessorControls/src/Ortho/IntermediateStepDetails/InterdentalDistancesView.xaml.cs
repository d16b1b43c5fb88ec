/*
 * Code-behind for a grid of interdental distances that keeps the grid's selection in step with the
 * view model. Whenever the view model raises SelectionChanged, the matching row is selected and
 * scrolled into view. The handler moves with the DataContext: it is detached from the old view
 * model and attached to the new one, and Dispose detaches it from the current one.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.Ortho.IntermediateStepDetails
{
    public partial class InterdentalDistancesView : UserControl, IDisposable
    {
        public InterdentalDistancesView()
        {
            InitializeComponent();

            DataContextChanged += InterdentalDistancesView_DataContextChanged;

            // Covers a view model already present when construction finishes, since
            // DataContextChanged only reports later changes.
            if (DataContext is InterdentalDistancesViewModel viewModel)
            {
                viewModel.SelectionChanged += SelectElementInDataGrid;
            }
        }

        private void SelectElementInDataGrid(object sender,
            InterdentalDistanceDecoratorForDisplay selectedElement)
        {
            InterdentalDistancesDataGrid.SelectedItem = selectedElement;
            // A null selection still clears the grid's selection but skips scrolling, because
            // there is no row to scroll to.
            if (selectedElement != null)
            {
                InterdentalDistancesDataGrid.ScrollIntoView(selectedElement);
            }
        }

        private void InterdentalDistancesView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribe from handlers. If not called, memory is leaked!
            if (e.OldValue is InterdentalDistancesViewModel oldDistancesViewModel)
            {
                oldDistancesViewModel.SelectionChanged -= SelectElementInDataGrid;
            }
            if (e.NewValue is InterdentalDistancesViewModel newDistancesViewModel)
            {
                // Removing before adding stops a second subscription when this view model was
                // already attached in the constructor.
                newDistancesViewModel.SelectionChanged -= SelectElementInDataGrid;
                newDistancesViewModel.SelectionChanged += SelectElementInDataGrid;
            }
        }

        /// <summary>
        /// Detaches only from the DataContext current at the time of the call; the owner has to
        /// call this for the handler to be released.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from handlers. If not called, memory is leaked!
            if (DataContext is InterdentalDistancesViewModel viewModel)
            {
                viewModel.SelectionChanged -= SelectElementInDataGrid;
            }
        }
    }
}
