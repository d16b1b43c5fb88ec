// Stand-in for the CAD host's DentalHelperLib.OptionalCloseButtonWindow, a tool window whose close button may be hidden.
namespace DentalHelperLib
{
    public class OptionalCloseButtonWindow : DentalToolWindow
    {
        public OptionalCloseButtonWindow(System.Windows.Window owner, DentalData.Scene scene, System.Windows.UIElement content, string title, string positionKey = null, bool rememberPosition = false)
            : base(owner, scene, content, title, positionKey, rememberPosition)
        {
        }

        // Hides the window at once (no fading here).
        public void Hide(bool immediately)
        {
            Hide();
        }
    }
}
