/*
 * Keeps a separate window laid over the screen rectangle of a target element, showing the given
 * content on top of it. Host records the target and content, and once the target is loaded
 * HostOnLoad makes the target's window the Owner and subscribes to the target's LayoutUpdated and
 * the owner's DpiChanged, so layout passes and DPI changes re-run PositionAndResize. Clear undoes
 * these subscriptions and empties the content; it runs before each new Host call and when the
 * window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ExtensionMethods;
using DentalConfig;
using System.Windows.Markup;
using System.Windows.Threading;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// Interaction logic for OverlayHostWindow.xaml
    /// </summary>
    public partial class OverlayHostWindow :
        Window, IComponentConnector
    {
        /// <summary>
        /// The following is performed to host the content (control) with in the actual pop
        /// window...
        /// </summary>
        /// <param name="target">The actual user control to host...like contact list or whatever</param>
        /// <param name="content"></param>
        public OverlayHostWindow(FrameworkElement target, FrameworkElement content)
        {
            InitializeComponent();
            Host(target, content);
        }
        FrameworkElement m_target;


        public void Host(FrameworkElement target, FrameworkElement content)
        {
            if (target == null)
                return;

            // Clearing first makes a reused window stop following its previous target and owner.
            Clear();

            m_target = target;
            this.content.Content = content;
            if (target.IsLoaded)
                HostOnLoad(null, null);
            else
            {
                // Removing before adding keeps repeated Host calls made before load from stacking
                // several Loaded handlers.
                m_target.Loaded -= HostOnLoad;
                m_target.Loaded += HostOnLoad;
            }
        }
        void HostOnLoad(object sender, RoutedEventArgs e)
        {
            // Content here is the window's own Content, not the inner content control; OnClosed
            // sets it to null, so a closed window does nothing here.
            if (m_target == null ||
            Content == null)
                return;
            m_target.Loaded -= HostOnLoad;

            if (ConfigBase.HasHardShutdownStarted)
                return; // Than do not do anything...

            Owner = Window.GetWindow(m_target);
			if (Owner != null)
			{
				Owner.DpiChanged -= Owner_DpiChanged;
				Owner.DpiChanged += Owner_DpiChanged;
			}

			m_target.LayoutUpdated -= PositionAndResize;
            m_target.LayoutUpdated += PositionAndResize;

            PositionAndResize(null, null);
        }
        public void Clear()
        {
            if (Owner != null)
			{
				Owner.DpiChanged -= Owner_DpiChanged;
				Owner = null;
			}
			if (m_target != null)
            {
                m_target.Loaded -= HostOnLoad;
                m_target.LayoutUpdated -= PositionAndResize;
                m_target = null;
            }

            if (this.content != null)
            {
                this.content.Content = null;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Clear();
            this.Content = null;
        }

        /// <summary>
        /// Counter guarding PositionAndResize: a nested call made while positioning returns at
        /// once, and the finally block decrements for every increment, including early returns.
        /// </summary>
        int _PositionAndResizeReentrantLock;
        void PositionAndResize(object sender, EventArgs e)
        {
            if (m_target == null)
                return;
            if (double.IsNaN(m_target.ActualWidth) ||
    double.IsNaN(m_target.ActualHeight))
                return;
            if (ConfigBase.HasHardShutdownStarted)
                return; // Than do not do anything...
            try
            {
                _PositionAndResizeReentrantLock++;
                if (_PositionAndResizeReentrantLock > 1)
                    return;

                var source = PresentationSource.FromVisual(m_target);
                // Without a presentation source, or with the target not visible, the overlay is
                // hidden, except that a Collapsed overlay stays collapsed.
                if (source != null && m_target.IsVisible)
                {
					Window w = m_target as Window;
					if (w == null)
						w = Window.GetWindow(m_target);
					if (w == null)
						return;
					// GET BOUNDARIES
					Point p = m_target.PointToScreen(new Point(0, 0));
					// Both corners are taken in screen coordinates, so the overlay's bounds follow
					// the target wherever its window is.
					Point p2 = m_target.PointToScreen(new Point(m_target.ActualWidth, m_target.ActualHeight));
					if (this.Visibility != System.Windows.Visibility.Visible)
						this.Visibility = System.Windows.Visibility.Visible;
					this.SetActualLeftTopRightBottom(p.X, p.Y, p2.X, p2.Y, false, w);
                }
                else
                {
                    if (!(this.Visibility == System.Windows.Visibility.Collapsed))
                        this.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            finally
            {
                _PositionAndResizeReentrantLock--;
            }
        }

        protected void PositionAndResizeSoon()
        {
            if (this.Dispatcher != null)
            {
                if (!this.Dispatcher.HasShutdownStarted)
                {
                    try
                    {
                        // Queued on the dispatcher at Input priority instead of running inside the
                        // DPI notification; an already shutting-down dispatcher is skipped and
                        // errors from queuing are swallowed.
                        this.Dispatcher.BeginInvoke(new Action(delegate { PositionAndResize(null,null); }),
                            DispatcherPriority.Input);
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            PositionAndResizeSoon();
		}

		private void Owner_DpiChanged(object sender, DpiChangedEventArgs e)
		{
			PositionAndResizeSoon();
		}
	}
}
