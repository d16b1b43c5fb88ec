// Stand-in for the CAD host's main window contract (DentalHelperLib.IDentalCADWindow) that processor controls reach their window through.
namespace DentalHelperLib
{
    public interface IDentalCADWindow
    {
    }
}
