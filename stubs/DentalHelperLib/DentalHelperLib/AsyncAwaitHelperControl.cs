// Stand-in for the CAD host's DentalHelperLib.AsyncAwaitHelperControl, the busy indicator shown while an AsyncAwaitHelper runs.
namespace DentalHelperLib
{
    public class AsyncAwaitHelperControl : System.Windows.Controls.UserControl
    {
    }
}
