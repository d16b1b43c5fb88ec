// Stand-in for the CAD host's ExpertToolbarManager: the buttons of the expert mode toolbar.
namespace DentalHelperLib
{
    public class ExpertToolbarManager
    {
    }
}
