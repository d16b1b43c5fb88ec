// Stand-in for the CAD host's DentalGUIHelper.UIBlockingOverlay: an overlay that covers a control while it must not be used.
namespace DentalGUIHelper
{
    public class UIBlockingOverlay : System.Windows.Controls.UserControl
    {
        // The message and icon shown on the overlay.
        public string ShowingMessage { get; set; }
        public System.Windows.Media.ImageSource ShowingIcon { get; set; }
    }
}
