// Stand-in for the CAD host's DentalGUIHelper.SolverenExpanderPopup: an expander in the host's style (a plain expander here; a frame around another expander, or the expander itself).
namespace DentalGUIHelper
{
    public class SolverenExpanderPopup : System.Windows.Controls.Expander
    {
    }
}
