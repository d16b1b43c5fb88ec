// Stand-in for the CAD host's DentalHelperLib.FormsControls.ToggleButton: a toolbar toggle button of a viewer.
namespace DentalHelperLib.FormsControls
{
    public class ToggleButton : System.Windows.Forms.CheckBox
    {
    }
}
