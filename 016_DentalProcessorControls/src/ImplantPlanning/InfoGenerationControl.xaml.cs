/*
 * Code-behind that keeps the generate button's text in step with an IInfoGenerationViewModel data
 * context. When a matching view model arrives, it unhooks the old one, gives the new one's async
 * helper the control's helper element, sets the button text, and then listens for
 * GenerateButtonText changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalProcessorControls.ImplantPlanning
{
    /// <summary>
    /// Interaction logic for InfoGenerationControl.xaml
    /// </summary>
    public partial class InfoGenerationControl : UserControl
    {
        public InfoGenerationControl()
        {
            // The handler is attached before InitializeComponent, so a DataContext set while the
            // XAML loads is handled too.
            DataContextChanged += (o, e) =>
            {
                if (DataContext is IInfoGenerationViewModel infoGenerationViewModelPrevious)
                {
                    if (e.OldValue is IInfoGenerationViewModel previousViewModel)
                        previousViewModel.PropertyChanged -= DataContextPropertyChanged;

                    infoGenerationViewModelPrevious.AsyncAwaitHelper.HelperControl = asyncHelperControl;
                    UpdateGenerateButtonContent(infoGenerationViewModelPrevious);

                    // Removing before adding keeps the handler from being attached twice when the
                    // same view model is set again.
                    infoGenerationViewModelPrevious.PropertyChanged -= DataContextPropertyChanged;
                    infoGenerationViewModelPrevious.PropertyChanged += DataContextPropertyChanged;
                }
            };

            InitializeComponent();
        }

        private void DataContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(DataContext is IInfoGenerationViewModel infoGenerationViewModel))
                return;

            // Only the button text property is handled; all other changes are ignored.
            if (e.PropertyName == nameof(IInfoGenerationViewModel.GenerateButtonText))
                UpdateGenerateButtonContent(infoGenerationViewModel);
        }

        private void UpdateGenerateButtonContent(IInfoGenerationViewModel viewModel)
        {
            if (viewModel == null)
                return;

            _generateButton.KeywordText = viewModel.GenerateButtonText;
        }
    }
}
