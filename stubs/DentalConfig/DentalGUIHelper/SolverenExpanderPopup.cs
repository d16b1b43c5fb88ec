// Stand-in for the CAD host's DentalGUIHelper.SolverenExpanderPopup: a frame in the host's style around an expander (here a plain content control).
namespace DentalGUIHelper
{
    public class SolverenExpanderPopup : System.Windows.Controls.ContentControl
    {
    }
}
