// Stand-in for the CAD host's DentalGUIHelper.MultipleChoiceComboBox: a list with several selected items (no drop-down of its own).
using ListBox = System.Windows.Controls.ListBox;
using SelectionMode = System.Windows.Controls.SelectionMode;

namespace DentalGUIHelper
{
    public class MultipleChoiceComboBox : ListBox
    {
        public MultipleChoiceComboBox() => SelectionMode = SelectionMode.Multiple;

        // The host raises it when its drop-down closes; the stand-in list has no drop-down.
        public event EventHandler<MultipleChoiceComboBoxEventArgs> DropDownClosed;
    }
}
