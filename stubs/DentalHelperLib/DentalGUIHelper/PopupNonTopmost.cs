// Stand-in for the CAD host's DentalGUIHelper.PopupNonTopmost, a popup that does not stay above other applications.
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public class PopupNonTopmost : Popup
    {
    }
}
