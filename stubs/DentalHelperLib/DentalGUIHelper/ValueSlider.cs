// Stand-in for the CAD host's DentalGUIHelper.ValueSlider: a labelled slider for a value.
namespace DentalGUIHelper
{
    public class ValueSlider : System.Windows.Controls.UserControl
    {
        public string Description { get; set; }

        public bool ButtonsVisible { get; set; } = true;
    }
}
