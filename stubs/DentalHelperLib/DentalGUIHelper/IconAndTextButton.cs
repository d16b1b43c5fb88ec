// Stand-in for the CAD host's DentalGUIHelper.IconAndTextButton: a button showing an icon beside its text (here the text alone).
namespace DentalGUIHelper
{
    public class IconAndTextButton : System.Windows.Controls.Button
    {
    }
}
