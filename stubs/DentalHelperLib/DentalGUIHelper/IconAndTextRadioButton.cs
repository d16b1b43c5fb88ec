// Stand-in for the CAD host's DentalGUIHelper.IconAndTextRadioButton: a radio button showing an icon beside its text (here the text alone).
namespace DentalGUIHelper
{
    public class IconAndTextRadioButton : System.Windows.Controls.RadioButton
    {
    }
}
