// Stand-in for the CAD host's DentalHelperLib.MainWindow, the program's main window.
namespace DentalHelperLib
{
    public class MainWindow : System.Windows.Window
    {
        // The tooth number the user set for a detected tooth index; none here.
        public int? GetToothOverrideFor(int toothIndex) => null;
    }
}
