/*
 * Shows the current and available product versions in a non-modal tool window, with an optional
 * clickable link and an optional embedded browser showing either a remote page or an HTML string.
 * ShowUpdateAvailableInformationPopUp moves to the UI dispatcher, returns the open window if it
 * already shows the same data, and otherwise closes it and builds a new control that
 * UpdateInformation fills. Two static fields track the single open window and its control; the
 * window's Closed handler clears them. EngineBuildString is static and must be set before
 * UpdateInformation runs, since the current-product text reads it.
 */
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DentalConfig;
using DentalConfig.Utils;
using DentalData;
using DentalGUIHelper;

namespace DentalProcessorControls.Utility
{
	/// <summary>
	///     Interaktionslogik für UpdateAvailableInformationControl.xaml
	/// </summary>
	public partial class UpdateAvailableInformationControl : UserControl
	{
		public static string EngineBuildString;

		/// <summary>
		/// The browser and its host are replaced on each UpdateInformation call that shows a
		/// browser.
		/// </summary>
		private OverlayHost _webBrowserHost;
		private WebBrowser _webBrowser;
		/// <summary>
		/// Read by the Navigating handler; it is only assigned in the HTML-string branch, so a
		/// remote page keeps the earlier value.
		/// </summary>
		private bool _forceOpenLinksInSystemBrowser;

		/// <summary>
		/// Shared by all instances so that at most one popup is tracked; both are cleared together
		/// in pop_Closed.
		/// </summary>
		private static Window LastShowUpdateAvailableInformationPopUpWindow;
		private static UpdateAvailableInformationControl LastUpdateAvailableInformationControl;

		/// <summary>
		/// Kept so ShowUpdateAvailableInformationPopUp can compare an open popup's data with a new
		/// request.
		/// </summary>
		private int? SoftwareUpdateAvailable;
		private string SoftwareUpdateAvailableURL;
		private string SoftwareUpdateAvailableHTML;
		private string SoftwareUpdateAvailableVersion;
		private bool? SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser;

		public UpdateAvailableInformationControl()
		{
			InitializeComponent();

			// In the designer the constructor stops before walking the visual tree.
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}

			VisualTreeConfigurator.Walk(this);
		}

		public void UpdateInformation(int? SoftwareUpdateAvailable, string SoftwareUpdateAvailableURL, string SoftwareUpdateAvailableHTML, string SoftwareUpdateAvailableVersion, bool? SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser)
		{

			this.SoftwareUpdateAvailable = SoftwareUpdateAvailable;
			this.SoftwareUpdateAvailableURL = SoftwareUpdateAvailableURL;
			this.SoftwareUpdateAvailableHTML = SoftwareUpdateAvailableHTML;
			this.SoftwareUpdateAvailableVersion = SoftwareUpdateAvailableVersion;
			this.SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser = SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser;

			currentProductInformation.Text = ConfigBase.Translation.StringFormat("UpdateAvailableInformationControlCurrentProductInformation", Config.ApplicationSettings.VendorProductName, Config.ApplicationSettings.VendorProductVersion, EngineBuildString);
			newProductInformation.Text = ConfigBase.Translation.StringFormat("UpdateAvailableInformationControlNewProductInformation", SoftwareUpdateAvailableVersion);

			// Collapsed first so the block stays hidden when the URL is blank or building its
			// content throws before it is made visible.
			updateInformationURLBlock.Visibility = Visibility.Collapsed;
			if (!String.IsNullOrWhiteSpace(SoftwareUpdateAvailableURL))
			{
				try
				{
					updateInformationURLBlock.Inlines.Clear();
					// The translated lead-in and the URL become clickable text whose links go to
					// OnNavigationRequest.
					updateInformationURLBlock.Inlines.AddRange(InTextUrlReplacer.GenerateClickableTextBlockContent(ConfigBase.Translation["UpdateAvailableInformationControlFindOutMore"] + Environment.NewLine + SoftwareUpdateAvailableURL, OnNavigationRequest, true));
					updateInformationURLBlock.Visibility = Visibility.Visible;
				}
				catch (Exception ex)
				{
					ErrorReporting.HandleException(new Exception("SoftwareUpdateAvailableURLCrash", ex), true);
				}
			}

			webBrowserPanel.Visibility = Visibility.Collapsed;
			if (!String.IsNullOrWhiteSpace(SoftwareUpdateAvailableHTML))
			{
				bool isRemoteUrl = SoftwareUpdateAvailableHTML.ToLowerInvariant().StartsWith("http://") || SoftwareUpdateAvailableHTML.ToLowerInvariant().StartsWith("https://");
				// Without the setting for its kind (remote URL or HTML), the HTML argument is
				// ignored and the panel stays collapsed.
				if (isRemoteUrl ? Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowRemoteBrowser : Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowHTMLBrowser)
				{
					// The earlier browser is detached from its host and panel before a new one is
					// made.
					if (_webBrowser != null && _webBrowserHost != null)
					{
						_webBrowserHost.ClearValue(ContentControl.ContentProperty);
						webBrowserPanel.Content = null;
					}

					try
					{
						_webBrowser = new WebBrowser();

						// The width limits go on the whole control, the height limits on the
						// browser only.
						Width = Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxWidth;
						_webBrowser.Height = Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxHeight;
						MaxWidth = Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxWidth;
						_webBrowser.MaxHeight = Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxHeight;

						// The Navigating handler is attached before any navigation starts.
						_webBrowser.Navigating += _webBrowser_Navigating;
						if (isRemoteUrl)
						{
							if (Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowRemoteBrowser)
							{
								_webBrowser.Navigate(SoftwareUpdateAvailableHTML);
							}
						}
						else
						{
							if (Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowHTMLBrowser)
							{
								_webBrowser.NavigateToString(SoftwareUpdateAvailableHTML);
								// A non-null argument wins; null falls back to the configured
								// default.
								_forceOpenLinksInSystemBrowser = SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser ?? Config.ApplicationSettings.MaintenanceSoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser;
							}
						}
						_webBrowser.Visibility = Visibility.Visible;

						// The browser is wrapped in an OverlayHost whose height copies the
						// browser's limits.
						_webBrowserHost = new OverlayHost(_webBrowser);
						_webBrowserHost.Height = _webBrowser.Height;
						_webBrowserHost.MaxHeight = _webBrowser.MaxHeight;

						webBrowserPanel.Content = _webBrowserHost;
						webBrowserPanel.Visibility = Visibility.Visible;
					}
					catch (Exception ex)
					{
						ErrorReporting.HandleException(new Exception("SoftwareUpdateAvailableHTMLCrash", ex), true);

						webBrowserPanel.Visibility = Visibility.Collapsed;
						// On failure the raw HTML or URL text is appended as plain text after any
						// link content and the block is shown.
						updateInformationURLBlock.Inlines.Add(SoftwareUpdateAvailableHTML);
						updateInformationURLBlock.Visibility = Visibility.Visible;
					}
				}
			}
		}

		private void _webBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
		{
			var uri = e.Uri;
			// When forcing is on, every absolute link is cancelled and opened through
			// ProcessFactory instead; otherwise navigation goes ahead with script error dialogs
			// silenced.
			if (_forceOpenLinksInSystemBrowser && uri != null && uri.IsAbsoluteUri)
			{
				ProcessFactory.Start(e.Uri.AbsoluteUri);
				e.Cancel = true;
				return;
			}

			WebBrowser wb = sender as WebBrowser;

			SuppressScriptErrors(wb, true);
		}

		private void SuppressScriptErrors(WebBrowser wb, bool Hide)
		{
			try
			{
				// Reads the WebBrowser's non-public COM field by reflection and sets the Silent
				// property on that object; any failure is swallowed and leaves errors visible.
				System.Reflection.FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
				if (fiComWebBrowser != null)
				{
					object objComWebBrowser = fiComWebBrowser.GetValue(wb);
					if (objComWebBrowser != null)
						objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Click handler for links built in UpdateInformation; it opens the link's URL and shows a
		/// translated message naming the URL if starting it throws.
		/// </summary>
		public void OnNavigationRequest(object sender, RoutedEventArgs e)
		{
			var hyperlink = e.OriginalSource as Hyperlink;
			if (hyperlink != null)
			{
				var url = hyperlink.NavigateUri.ToString();
				try
				{
					ProcessFactory.Start(url);
				}
				catch
				{
					SolverenMessageBox.Show(String.Format(ConfigBase.Translation["CouldNotOpenWebbrowserForURL"], url));
				}
			}
		}

		/// <summary>
		/// Shows a very simple xaml text popup showing the current software update status
		/// </summary>
		public static Window ShowUpdateAvailableInformationPopUp(int? SoftwareUpdateAvailable, string SoftwareUpdateAvailableURL, string SoftwareUpdateAvailableHTML, string SoftwareUpdateAvailableVersion, bool? SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser, UIElement placementTarget, string EngineBuildString)
		{
			// Returns null when there is no application or dispatcher.
			if (Application.Current == null)
			{
				return null;
			}

			UpdateAvailableInformationControl.EngineBuildString = EngineBuildString;

			Dispatcher d = Application.Current.Dispatcher;
			if (d == null)
			{
				return null;
			}
			// Off the UI thread the call re-enters itself synchronously through the dispatcher and
			// returns that window.
			if (!d.CheckAccess())
			{
				var res = d.Invoke<Window>(delegate ()
				{
					return ShowUpdateAvailableInformationPopUp(SoftwareUpdateAvailable, SoftwareUpdateAvailableURL, SoftwareUpdateAvailableHTML, SoftwareUpdateAvailableVersion, SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser, placementTarget, EngineBuildString);
				});
				return res;
			}

			// Reuse needs both window and control visible and the flag, URL, HTML and version
			// equal; the force-link flag is not compared, so a call differing only in it returns
			// the open window unchanged.
			if (LastShowUpdateAvailableInformationPopUpWindow != null && LastShowUpdateAvailableInformationPopUpWindow.IsVisible && 
				LastUpdateAvailableInformationControl != null && LastUpdateAvailableInformationControl.IsVisible &&
				(LastUpdateAvailableInformationControl.SoftwareUpdateAvailable == SoftwareUpdateAvailable) &&
				(LastUpdateAvailableInformationControl.SoftwareUpdateAvailableURL == SoftwareUpdateAvailableURL) &&
				(LastUpdateAvailableInformationControl.SoftwareUpdateAvailableHTML == SoftwareUpdateAvailableHTML) &&
				(LastUpdateAvailableInformationControl.SoftwareUpdateAvailableVersion == SoftwareUpdateAvailableVersion)
			   )
			{
				return LastShowUpdateAvailableInformationPopUpWindow;
			}

			// Otherwise any earlier popup is closed before a new one is built.
			CloseUpdateAvailableInformationPopUp();

			SolverenAppInfo.StatisticsLogUsage("ShowUpdateAvailablePopUp");

			UpdateAvailableInformationControl us = new UpdateAvailableInformationControl();
			us.UpdateInformation(SoftwareUpdateAvailable, SoftwareUpdateAvailableURL, SoftwareUpdateAvailableHTML, SoftwareUpdateAvailableVersion, SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser);

			LastUpdateAvailableInformationControl = us;

			// The owner falls back to the main window; a Window target is used as owner itself,
			// any other element through its containing window, and the owner is null if neither
			// exists.
			if (placementTarget == null)
			{
				placementTarget = Application.Current.MainWindow;
			}
			DentalToolWindowBase pop = new DentalToolWindowBase(placementTarget == null ? null : placementTarget is Window ? placementTarget as Window : Window.GetWindow(placementTarget), us, "");

			LastShowUpdateAvailableInformationPopUpWindow = pop;
			pop.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
			pop.Closed += pop_Closed;
			pop.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;

			// Show is non-modal, so the window is returned while it stays open.
			pop.Show();

			return pop;
		}

		private static void pop_Closed(object sender, EventArgs e)
		{
			// Comparing the sender keeps a closing older window from clearing the references to a
			// newer one.
			if (sender == LastShowUpdateAvailableInformationPopUpWindow)
			{
				LastUpdateAvailableInformationControl = null;
				LastShowUpdateAvailableInformationPopUpWindow = null;
			}
		}

		/// <summary>
		/// Returns false when no popup is tracked or there is no application or dispatcher, true
		/// otherwise, even when Close throws.
		/// </summary>
		public static bool CloseUpdateAvailableInformationPopUp()
		{
			if (LastShowUpdateAvailableInformationPopUpWindow == null)
			{
				return false;
			}

			if (Application.Current == null)
			{
				return false;
			}

			Dispatcher d = Application.Current.Dispatcher;
			if (d == null)
			{
				return false;
			}
			if (!d.CheckAccess())
			{
				return d.Invoke<bool>(delegate ()
				{
					return CloseUpdateAvailableInformationPopUp();
				});
			}

			// Checked again because the marshalled call may run after the window was cleared.
			if (LastShowUpdateAvailableInformationPopUpWindow != null)
			{
				try
				{
					LastShowUpdateAvailableInformationPopUpWindow.Close();
				}
				catch
				{
				}
				LastShowUpdateAvailableInformationPopUpWindow = null;
			}

			return true;
		}

		/// <summary>
		/// Closes the hosting window, which raises Closed and clears the static references.
		/// </summary>
		private void close_Click(object sender, RoutedEventArgs e)
		{
			var wind = Window.GetWindow(this);
			if (wind != null)
			{
				wind.Close();
			}
		}
	}
}
