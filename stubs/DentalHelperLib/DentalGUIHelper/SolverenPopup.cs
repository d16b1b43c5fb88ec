// Stand-in for the CAD host's DentalGUIHelper.SolverenPopup: a popup in the host's style (here a plain popup).
namespace DentalGUIHelper
{
    public class SolverenPopup : System.Windows.Controls.Primitives.Popup
    {
    }
}
