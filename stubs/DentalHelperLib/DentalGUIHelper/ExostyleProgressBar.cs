// Stand-in for the CAD host's DentalGUIHelper.ExostyleProgressBar: the host's styled progress bar.
namespace DentalGUIHelper
{
    public class ExostyleProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
