using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace DentalProcessorControls.Utility
{
	/// <summary>
	/// This is the ContentControl located within the XAML for the dummy popup window
	/// that is meant to host whatever type of content control you want to show on-top
	/// of a specific content control.
	/// </summary>
	public class OverlayHost : ContentControl
	{
		/// <summary>
		/// The popup window is created lazily on initialization or construction and then reused;
		/// later content changes re-host into the same window.
		/// </summary>
		OverlayHostWindow m_overlayHostWindow;
		public OverlayHostWindow HostWindow
		{
			get
			{
				return m_overlayHostWindow;
			}
		}
		bool m_autoSetFromContent = true;
		public OverlayHost() : base() { }
		public OverlayHost(FrameworkElement content)
		{
			// Content passed in explicitly wins, so initialization must not overwrite it from the
			// Content property.
			m_autoSetFromContent = false;
			SetWindowContent(content);
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// when the overlay host is a the same level as the viewer control...
			// we can not handle this iwith weird DependecyProperty watches...
			if (this.Content is DentalData.WPFViewer)
				return;

			// DependencyPropertyDescriptor value-changed hooks hold a strong reference to this
			// control, so Unloaded removes the subscription and Loaded adds it again.
			var dpd = DependencyPropertyDescriptor.FromProperty(ContentProperty, typeof(ContentControl));
			dpd.AddValueChanged(this, ContentPropertyChanged);

			// We have to subscribe to the parent-most window's Closing event to close this window...
			// Once loaded, the window is looked up and hooked into, so that
			// the Host Window is properly closed
			this.Loaded += new RoutedEventHandler(OverlayHost_Loaded);
			this.Unloaded += new RoutedEventHandler(OverlayHost_Unloaded);

			if (m_autoSetFromContent)
				SetWindowContent();
		}


		void SetWindowContent()
		{
			SetWindowContent(Content as FrameworkElement);
		}
		void SetWindowContent(FrameworkElement content)
		{
			if (m_overlayHostWindow == null)
			{
				m_overlayHostWindow = new OverlayHostWindow(this, content);
			}
			else
				m_overlayHostWindow.Host(this, content);
		}


		void ContentPropertyChanged(object sneder, EventArgs e)
		{
			SetWindowContent();
		}

		void OverlayHost_Loaded(object sender, RoutedEventArgs e)
		{
			var dpd = DependencyPropertyDescriptor.FromProperty(ContentProperty, typeof(ContentControl));
			dpd.RemoveValueChanged(this, ContentPropertyChanged);
			dpd.AddValueChanged(this, ContentPropertyChanged);
			Window window = Window.GetWindow(this);
			if (window != null)
				window.Closing += window_Closing;
		}

		void OverlayHost_Unloaded(object sender, RoutedEventArgs e)
		{
			DependencyPropertyDescriptor.FromProperty(ContentProperty, typeof(ContentControl)).RemoveValueChanged(this, ContentPropertyChanged);
		}
		/// <summary>
		/// The popup has its own top-level window, so it would stay open after the owner closes
		/// unless it is closed here.
		/// </summary>
		void window_Closing(object sender, CancelEventArgs e)
		{
			if (m_overlayHostWindow != null)
				m_overlayHostWindow.Close();
		}
	}
}
