// Stand-in for the CAD host's DentalHelperLib.Service.IDentalCADWindowService, the access to the main window.
namespace DentalHelperLib.Service;

public interface IDentalCADWindowService
{
    IDentalCADWindow GetMainWindow();
}
