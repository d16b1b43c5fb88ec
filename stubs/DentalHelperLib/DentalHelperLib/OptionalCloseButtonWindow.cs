// Stand-in for the CAD host's DentalHelperLib.OptionalCloseButtonWindow, a tool window whose close button may be hidden.
namespace DentalHelperLib
{
    public class OptionalCloseButtonWindow : DentalToolWindow
    {
        public OptionalCloseButtonWindow(System.Windows.Window owner, DentalData.Scene scene, System.Windows.UIElement content, string title, string positionKey = null, bool rememberPosition = false)
            : base(owner, scene, content, title, positionKey, rememberPosition)
        {
        }

        // Hides the window; the flag tells whether its owner is activated again.
        public void Hide(bool activateOwner)
        {
            Hide();
            if (activateOwner)
                Owner?.Activate();
        }
    }
}
