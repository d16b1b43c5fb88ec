// Stand-in for the CAD host's DentalGUIHelper.ExostyleProgressBar: a styled progress bar.
namespace DentalGUIHelper
{
    public class ExostyleProgressBar : System.Windows.Controls.ProgressBar
    {
    }
}
