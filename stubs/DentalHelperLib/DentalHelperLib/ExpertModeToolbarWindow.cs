// Stand-in for the CAD host's ExpertModeToolbarWindow: the main window's expert mode toolbar window.
namespace DentalHelperLib
{
    public class ExpertModeToolbarWindow : System.Windows.Window
    {
    }
}
