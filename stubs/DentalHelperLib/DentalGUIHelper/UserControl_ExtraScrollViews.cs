// Stand-in for the CAD host's DentalGUIHelper.UserControl_ExtraScrollViews (named by type only here).
namespace DentalGUIHelper
{
    public class UserControl_ExtraScrollViews : System.Windows.Controls.UserControl
    {
    }
}
