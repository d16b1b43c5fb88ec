// Stand-in for the CAD host's DentalGUIHelper popup that is placed beside its target (host GUI helper): a plain popup.
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public class BridgePlacementPopup : Popup
    {
        // Places the popup again at its placement target (after the target moved or was resized).
        public void ForceBridgePlacementCalculation()
        {
            double offset = HorizontalOffset;
            HorizontalOffset = offset + 1;
            HorizontalOffset = offset;
        }
    }
}
