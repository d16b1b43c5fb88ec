// Stand-in for the CAD host's DentalGUIHelper.PositionRememberingWindow: a window that keeps its position.
namespace DentalGUIHelper
{
    public class PositionRememberingWindow : System.Windows.Window
    {
    }
}
