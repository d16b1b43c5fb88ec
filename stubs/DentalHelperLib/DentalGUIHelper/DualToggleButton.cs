// Stand-in for the CAD host's DentalGUIHelper.DualToggleButton: a toggle button with two states.
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public class DualToggleButton : ToggleButton
    {
    }
}
