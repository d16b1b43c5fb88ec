// Stand-in for the CAD host's DentalGUIHelper.PrototypeWarningOverlay: the "prototype" warning shown over a control.
using System.Windows.Controls;

namespace DentalGUIHelper
{
    public class PrototypeWarningOverlay : ContentControl
    {
        public PrototypeWarningOverlay(bool compact, bool implantPlanningMode)
        {
            Content = new StackPanel();
        }
    }
}
