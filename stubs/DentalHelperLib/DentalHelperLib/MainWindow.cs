// Stand-in for the CAD host's DentalHelperLib.MainWindow, the program's main window.
namespace DentalHelperLib
{
    public class MainWindow : System.Windows.Window
    {
        // The tooth number the user set for a detected tooth index; none here.
        public int? GetToothOverrideFor(int toothIndex) => null;

        // The tab control of the placement control's tool window.
        public System.Windows.Controls.TabControl tabControlProcessorControlNew { get; set; }

        public DentalConfig.DentalCommonSettings settings { get; set; }
    }
}
