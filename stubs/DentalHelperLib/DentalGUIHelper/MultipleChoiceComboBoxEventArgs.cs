// Stand-in for the CAD host's DentalGUIHelper.MultipleChoiceComboBoxEventArgs.
namespace DentalGUIHelper
{
    public class MultipleChoiceComboBoxEventArgs : EventArgs
    {
    }
}
