using System.Linq;
using System.Windows.Controls;
using DentalConfig.TypeExtensions;
using DentalGUIHelper;

namespace DentalProcessorControls.ProvisionalCrownBottom;

public partial class ToothSelectionView : UserControl
{
    private object _lastSelection;

    public ToothSelectionView()
    {
        InitializeComponent();
    }

    private void MultipleChoiceComboBox_DropDownClosed(object source, MultipleChoiceComboBoxEventArgs e)
    {
        if (comboBox.Items.Count == 0)
        {
            return; // protect against empty list
        }

        // _lastSelection is only set by comboBox_SelectionChanged, so nothing is restored before
        // the selection has first narrowed to one item.
        if (comboBox.SelectedItems.Count == 0 && _lastSelection != null)
        {
            // user clicked empty space while dropdown is open (pins it) or he clicked one already selected dropdown item to close it

            // select _lastSelection again since an empty selection here will cause the backend to do nothing (normally it would start the "all teeth selected" mode)
            var viewModel = DataContext.As<ToothSelectionViewModel>();
            viewModel.SelectedTeeth =
            [
                viewModel.Teeth.First(t => t == _lastSelection.As<DentalData.Tooth>()),
            ];
        }
    }

    private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Records the model of the first removed item whenever a change leaves exactly one item
        // selected.
        if (comboBox.SelectedItems.Count == 1 && e.RemovedItems.Count > 0)
        {
            _lastSelection = e.RemovedItems[0].As<ToothViewModel>().Model;
        }
    }
}
