// Stand-in for the CAD host's DentalHelperLib.ControlHost: the panel a tool control is opened in beside a processor control.
namespace DentalHelperLib
{
    public class ControlHost : System.Windows.Controls.UserControl
    {
        public ControlHost(System.Windows.FrameworkElement control)
        {
            Content = control;
        }
    }
}
