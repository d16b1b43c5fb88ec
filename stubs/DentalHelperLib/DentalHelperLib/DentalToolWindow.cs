// Stand-in for the CAD host's DentalHelperLib.DentalToolWindow: a tool window over the main window showing one control.
using DentalData;

namespace DentalHelperLib
{
    public class DentalToolWindow : DentalGUIHelper.DentalToolWindowBase
    {
        public DentalToolWindow(System.Windows.Window owner, Scene scene, System.Windows.UIElement content, string title, string positionKey = null, bool rememberPosition = false, bool ownModalLock = false)
        {
            Owner = owner;
            Scene = scene;
            Content = content;
            Title = title;
        }

        public Scene Scene { get; }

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

        public bool PositionRememberingWindow_AutoReloadOnInitialize { get; set; }

        // True once the window is closed.
        public bool IsDisposed { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            IsDisposed = true;
            base.OnClosed(e);
        }

        public void CalculateAndPositionAsStickyChildWindow()
        {
            if (Owner == null)
                return;
            Left = Owner.Left + XOffset;
            Top = Owner.Top + YOffset;
        }

        // True while the window's Closing handlers run.
        public bool IsClosingEventRunning { get; private set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            IsClosingEventRunning = true;
            try
            {
                base.OnClosing(e);
            }
            finally
            {
                IsClosingEventRunning = false;
            }
        }

        // Hides the window (keepState: it is shown again as it was).
        public void Hide(bool keepState) => Hide();
    }
}
