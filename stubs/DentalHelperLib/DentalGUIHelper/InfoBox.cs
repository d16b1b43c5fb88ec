// Stand-in for the CAD host's DentalGUIHelper.InfoBox: a box showing an information text.
namespace DentalGUIHelper
{
    public class InfoBox : System.Windows.Controls.UserControl
    {
    }
}
