// Stand-in for the CAD host's DentalHelperLib.DentalToolWindow: a tool window over the main window showing one control.
using DentalData;

namespace DentalHelperLib
{
    public class DentalToolWindow : System.Windows.Window
    {
        public DentalToolWindow(System.Windows.Window owner, Scene scene, System.Windows.UIElement content, string title, string positionKey = null, bool rememberPosition = false)
        {
            Owner = owner;
            Scene = scene;
            Content = content;
            Title = title;
        }

        public Scene Scene { get; }

        // The control the window shows.
        public System.Windows.UIElement Control => Content as System.Windows.UIElement;

        public System.Windows.UIElement ControlContent => Control;

        // The key under which the window's position is remembered.
        public string KeywordWindowPosition { get; set; }

        // Positions remembered per key in this session.
        private static readonly Dictionary<string, System.Windows.Rect> RememberedPositions = new();

        public void PositionRememberingWindow_ReloadFromFile()
        {
            if (KeywordWindowPosition != null && RememberedPositions.TryGetValue(KeywordWindowPosition, out var r))
            {
                Left = r.Left;
                Top = r.Top;
            }
        }

        // Closes the window and remembers its position.
        public void Dispose()
        {
            if (KeywordWindowPosition != null)
                RememberedPositions[KeywordWindowPosition] = new System.Windows.Rect(Left, Top, Width, Height);
            Close();
        }

        public bool DisableCloseButton { get; set; }
        public DentalConfig.AnchorPositon AnchorPositon { get; set; }

        public bool ShowTitleBar { get; set; }

        public bool PositionRememberingWindow_AutoReloadOnInitialize { get; set; }

        public bool DockingAllowed { get; set; }

        // True once the window is closed.
        public bool IsDisposed { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            IsDisposed = true;
            base.OnClosed(e);
        }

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

        public void CalculateAndPositionAsStickyChildWindow()
        {
            if (Owner == null)
                return;
            Left = Owner.Left + XOffset;
            Top = Owner.Top + YOffset;
        }
    }
}
