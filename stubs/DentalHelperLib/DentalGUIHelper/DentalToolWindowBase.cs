// Stand-in for the CAD host's tool window (DentalGUIHelper.DentalToolWindowBase): a plain window around the given content.
using System.Windows;

namespace DentalGUIHelper
{
    public class DentalToolWindowBase : Window
    {
        public DentalToolWindowBase(Window owner, UIElement content, string title, string positionKey = null)
        {
            Owner = owner;
            Content = content;
            Title = title;
        }

        protected DentalToolWindowBase()
        {
        }

        public DentalConfig.AnchorPositon AnchorPositon { get; set; }

        public bool DockingAllowed { get; set; }

        // The offset of this window from its owner, kept while the owner moves.
        public double XOffset { get; set; }

        public double YOffset { get; set; }

        public void UpdateAnchorFromWindowPosition(bool onlyImportant = true)
        {
            if (Owner == null)
                return;
            XOffset = Left - Owner.Left;
            YOffset = Top - Owner.Top;
        }

        // Whether the window shows its title bar.
        public bool ShowTitleBar
        {
            get { return WindowStyle != WindowStyle.None; }
            set { WindowStyle = value ? WindowStyle.ToolWindow : WindowStyle.None; }
        }

        // Where the window opens; null for the default place.
        public System.Windows.Point? StartupLocationOrNullForDefault
        {
            get { return WindowStartupLocation == WindowStartupLocation.Manual ? new System.Windows.Point(Left, Top) : null; }
            set
            {
                if (value == null)
                    return;
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = value.Value.X;
                Top = value.Value.Y;
            }
        }

        // Closes the window from code; the flag tells whether the close counts as accepted.
        public void CloseFromOutsideCodeBehind(bool? accepted)
        {
            Close();
        }

        // The control the window shows.
        public FrameworkElement Control => Content as FrameworkElement;
    }
}
