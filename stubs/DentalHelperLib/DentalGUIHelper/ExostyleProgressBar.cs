// Stand-in for the CAD host's DentalGUIHelper.ExostyleProgressBar: the styled progress bar of the host.
namespace DentalGUIHelper
{
    public class ExostyleProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
