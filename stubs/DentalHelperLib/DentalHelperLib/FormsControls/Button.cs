// Stand-in for the CAD host's DentalHelperLib.FormsControls.Button: a toolbar button of a viewer.
namespace DentalHelperLib.FormsControls
{
    public class Button : System.Windows.Forms.Button
    {
    }
}
