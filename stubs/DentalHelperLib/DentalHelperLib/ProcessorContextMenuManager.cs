// Stand-in for the CAD host's DentalHelperLib.ProcessorContextMenuManager: the scene's processor context menu.
namespace DentalHelperLib
{
    public class ProcessorContextMenuManager
    {
    }
}
