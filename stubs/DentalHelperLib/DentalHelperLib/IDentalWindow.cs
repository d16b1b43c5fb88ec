// Stand-in for the CAD host's DentalHelperLib.IDentalWindow, a main window that holds tool windows.
namespace DentalHelperLib
{
    public interface IDentalWindow
    {
        // The open tool window showing a control of the given type, or null.
        object IsToolWindowOpen(Type controlType, bool activate, int maxCount);
    }
}
