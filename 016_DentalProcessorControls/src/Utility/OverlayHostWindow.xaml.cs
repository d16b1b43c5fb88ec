/*
 * Keeps this window over a target element's on-screen rectangle and shows the given content inside
 * it. Host clears any previous target, then attaches once the target is loaded: it sets the
 * window's owner to the target's window, and it moves and sizes the window on every layout pass of
 * the target and, through the dispatcher, on DPI changes of either window. The window collapses
 * while the target is hidden or not connected to a presentation source. Clear detaches every
 * handler, and closing the window also drops its own Content.
 */
namespace DentalProcessorControls.Utility
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using DentalProcessorControls.ExtensionMethods;
    using DentalConfig;

    /// <summary>
    /// Interaction logic for OverlayHostWindow.xaml
    /// </summary>
    public partial class OverlayHostWindow : Window
    {
        /// <summary>
        /// Element whose screen rectangle the window follows; null after Clear.
        /// </summary>
        private FrameworkElement m_target;

        public OverlayHostWindow(FrameworkElement target, FrameworkElement content)
        {
            this.InitializeComponent();
            this.Host(target, content);
        }

        /// <summary>
        /// Attaches the window to a target framework element, sizing and positioning the window to match the target as
        /// well as encapsulating it in a window frame.
        /// </summary>
        /// <param name="target">Target element</param>
        /// <param name="content">Element to attach as window content overlay</param>
        public void Host(FrameworkElement target, FrameworkElement content)
        {
            if (target == null)
            {
                return;
            }

            // Clearing first unhooks the previous target and owner, so their events stop moving
            // this window.
            this.Clear();
            this.m_target = target;
            this.content.Content = content;

            // An already loaded target is attached at once rather than waiting for a Loaded event.
            if (target.IsLoaded)
            {
                this.HostOnLoad(null, null);
            }
            else
            {
                this.m_target.Loaded -= this.HostOnLoad;
                this.m_target.Loaded += this.HostOnLoad;
            }
        }

        private void HostOnLoad(object sender, RoutedEventArgs e)
        {
            // This is the window's own Content, not the inner content host; OnClosed sets it to
            // null, so a closed window does not re-attach.
            if (this.m_target == null || this.Content == null)
            {
                return;
            }

            // Don't do it more than once.
            this.m_target.Loaded -= this.HostOnLoad;

            if (DentalConfig.ConfigBase.HasHardShutdownStarted)
            {
                return;
            }

            // Owning the window to the target's window keeps the overlay above it and ties it to
            // that window's minimize and close.
            this.Owner = Window.GetWindow(this.m_target);

            if (this.Owner != null)
            {
                this.Owner.DpiChanged -= this.Owner_DpiChanged;
                this.Owner.DpiChanged += this.Owner_DpiChanged;
            }

            // LayoutUpdated fires on every layout pass, so the window follows moves and resizes of
            // the target.
            this.m_target.LayoutUpdated -= this.PositionAndResize;
            this.m_target.LayoutUpdated += this.PositionAndResize;

            // Places the window right away instead of waiting for the next layout pass.
            this.PositionAndResize(null, null);
        }

        /// <summary>
        /// Clears all event handlers and target linkage, but leaves a content linkage.
        /// </summary>
        public void Clear()
        {
            if (this.Owner != null)
            {
                this.Owner.DpiChanged -= this.Owner_DpiChanged;
                this.Owner = null;
            }

            if (this.m_target != null)
            {
                this.m_target.Loaded -= this.HostOnLoad;
                this.m_target.LayoutUpdated -= this.PositionAndResize;
                this.m_target = null;
            }

            // Only the inner host's content is released here; the window's own Content stays until
            // OnClosed.
            if (this.content != null)
            {
                this.content.Content = null;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.Clear();
            this.Content = null;
        }

        /// <summary>
        /// A counter rather than a flag: it goes up before the check and down in finally, so a
        /// nested call leaves it at 1 and the outer call brings it back to 0.
        /// </summary>
        private int _PositionAndResizeReentrantLock = 0;

        private void PositionAndResize(object sender, EventArgs e)
        {
            if (this.m_target == null)
            {
                return;
            }

            if (double.IsNaN(this.m_target.ActualWidth) || double.IsNaN(this.m_target.ActualHeight))
            {
                return;
            }

            if (DentalConfig.ConfigBase.HasHardShutdownStarted)
            {
                return;
            }

            try
            {
                this._PositionAndResizeReentrantLock++;

                // Ignore re-entrant calls to PositionAndResize 
                if (this._PositionAndResizeReentrantLock > 1)
                {
                    // Moving or resizing this window can run layout and call back in here while
                    // the outer call is still running.
                    return;
                }

                // PointToScreen throws unless the element is connected to a presentation source,
                // so that is checked before the corners are read.
                if (PresentationSource.FromVisual(this.m_target) != null && this.m_target.IsVisible)
                {
                    var window = this.m_target as Window;

                    if (window == null)
                    {
                        window = Window.GetWindow(this.m_target);
                    }

                    if (window == null)
                    {
                        return;
                    }

                    // Both corners are mapped to screen coordinates; a 300×150 target whose origin
                    // lies at screen point (100,200) gives (100,200) and (400,350).
                    var pos_topLeft = this.m_target.PointToScreen(new Point(0, 0));

                    var pos_bottomRight = this.m_target.PointToScreen(
                            new Point(
                                this.m_target.ActualWidth,
                                this.m_target.ActualHeight));

                    if (this.Visibility != System.Windows.Visibility.Visible)
                    {
                        this.Visibility = System.Windows.Visibility.Visible;
                    }

                    // LayoutUpdated fires often, so an unchanged rectangle returns without
                    // touching the window again.
                    if (this.ActualLeftTopBottomRightRaw(out var rect) && rect.X == pos_topLeft.X && rect.Y == pos_topLeft.Y && rect.Right == pos_bottomRight.X && rect.Bottom == pos_bottomRight.Y)
                    {
                        return; // no change
                    }

                    this.SetActualLeftTopRightBottom(
                        pos_topLeft.X,
                        pos_topLeft.Y,
                        pos_bottomRight.X,
                        pos_bottomRight.Y,
                        window: window);
                }
                else
                {
                    // A target that is hidden or not connected hides the overlay as well.
                    if (this.Visibility != System.Windows.Visibility.Collapsed)
                    {
                        this.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            finally
            {
                this._PositionAndResizeReentrantLock--;
            }
        }

        /// <summary>
        /// Positions and resizes the window asynchronously through the dispatcher
        /// </summary>
        protected void PositionAndResizeSoon()
        {
            if (this.Dispatcher != null && !this.Dispatcher.HasShutdownStarted)
            {
                try
                {
                    // Queued at Input priority, so placement runs after the DPI change has been
                    // handled; any dispatch failure is ignored.
                    _ = this.Dispatcher.BeginInvoke(new Action(() => this.PositionAndResize(null, null)), DispatcherPriority.Input);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This window's DPI change and the owner's DPI change both schedule a placement instead of
        /// running one at once.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            this.PositionAndResizeSoon();
        }

        /// <summary>
        /// Checks if the dpi changed on the owner, and updates visual
        /// </summary>
        private void Owner_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            this.PositionAndResizeSoon();
        }
    }
}
