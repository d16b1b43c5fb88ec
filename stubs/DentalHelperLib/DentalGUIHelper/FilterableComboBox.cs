// Stand-in for the CAD host's DentalGUIHelper.FilterableComboBox: a combo box whose items the user filters by typing.
namespace DentalGUIHelper
{
    public class FilterableComboBox : System.Windows.Controls.ComboBox
    {
    }
}
