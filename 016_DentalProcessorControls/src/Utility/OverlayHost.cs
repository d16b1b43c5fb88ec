/*
 * Hosts this control's content in a separate overlay window that follows the control's screen
 * position and size, so the content is drawn on top of it. The first usable content creates the
 * OverlayHostWindow, and later content changes re-host that same window. Loaded hooks the owning
 * window's Closed event, and closing the owning window closes the overlay window and drops it.
 * Content that is a WPFViewer, or that is not a FrameworkElement, is never moved into an overlay
 * window.
 */
namespace DentalProcessorControls.Utility
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using DentalBaseDotNet;
    using DentalConfig;
    using DentalData;
    using ExtensionMethods;

    /// <summary>
    /// Host for overlays positioned and sized on top of desired elements. This implementation is a control version for
    /// pseudo-WYSIWYG designer hosting.
    /// </summary>
    public class OverlayHost : ContentControl
    {
        /// <summary>
        /// Created on first usable content and reused after that; set back to null once the owning
        /// window closes.
        /// </summary>
        private OverlayHostWindow m_overlayHostWindow = null;

        public OverlayHostWindow HostWindow
        {
            get
            {
                return this.m_overlayHostWindow;
            }
        }

        /// <summary>
        /// The constructor that takes content turns this off, so OnInitialized does not host the
        /// content a second time.
        /// </summary>
        private bool m_autoSetFromContent = true;

        public OverlayHost()
            : base()
        {
        }

        public OverlayHost(FrameworkElement content)
            : this()
        {
            this.m_autoSetFromContent = false;
            this.SetWindowContent(content);
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // A WPFViewer stays inline, and no Loaded handler is attached, so no Closed cleanup is
            // wired for it.
            if (Content is WPFViewer)
            {
                return;
            }

            this.Loaded += this.OverlayHost_Loaded;

            if (this.m_autoSetFromContent)
            {
                this.SetWindowContent();
            }
        }

        private void SetWindowContent()
        {
            this.SetWindowContent(this.Content as FrameworkElement);
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            this.SetWindowContent(newContent as FrameworkElement);
        }

        private void SetWindowContent(FrameworkElement content)
        {
            if (content is WPFViewer || content == null)
            {
                return;
            }

            // Re-hosting on the existing window clears its previous target and handlers before
            // attaching the new content.
            if (this.m_overlayHostWindow == null)
            {
                this.m_overlayHostWindow = new OverlayHostWindow(this, content);
            }
            else
            {
                this.m_overlayHostWindow.Host(this, content);
            }
        }

        private void OverlayHost_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                // Removing before adding keeps a single handler when Loaded fires more than once.
                window.Closed -= this.Window_Closed;
                window.Closed += this.Window_Closed;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                window.Closed -= this.Window_Closed;
            }

            // The next content change after this creates a fresh overlay window.
            if (this.m_overlayHostWindow != null)
            {
                this.m_overlayHostWindow.Close();
                this.m_overlayHostWindow = null;
            }
        }
    }
}
