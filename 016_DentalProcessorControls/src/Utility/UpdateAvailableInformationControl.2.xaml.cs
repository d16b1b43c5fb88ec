/*
 * Shows a pop-up that tells the user a software update is available, with the current and new
 * version, an optional clickable link and an optional embedded web browser.
 * ShowUpdateAvailableInformationPopUp moves the call onto the application dispatcher and returns
 * the existing window if an identical pop-up is still visible. Otherwise it closes the old pop-up,
 * builds a new control, fills it through UpdateInformation and shows it in a tool window owned by
 * the target's window. Two static fields hold the last window and control; pop_Closed and
 * CloseUpdateAvailableInformationPopUp clear them. Clicked links go to the system browser only for
 * http and https addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using welnodor.Dental.Data.Localization;
using welnodor.Dental.Data;
using welnodor.Maintenance;
using DentalData = welnodor.Dental.Data;
using DentalConfig = welnodor.Dental.Config;
using DentalGUIHelper = welnodor.Dental.GUIHelper;

namespace DentalProcessorControls.Utility
{
    /// <summary>
    /// Interaktionslogik für UpdateAvailableInformationControl.xaml
    /// </summary>
    public partial class UpdateAvailableInformationControl : UserControl
    {
        /// <summary>
        /// Static, so one value is shared by all instances. ShowUpdateAvailableInformationPopUp
        /// sets it before building the control, and UpdateInformation reads it for the
        /// current-product text.
        /// </summary>
        public static string EngineBuildString;

        public UpdateAvailableInformationControl()
        {
            InitializeComponent();

            // In the designer the constructor returns before the visual tree walk, so the walk
            // only happens at run time.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Runs after InitializeComponent, so the elements defined in XAML exist when the tree
            // is walked.
            DentalConfig.VisualTreeConfigurator.Walk(this);
        }

        // This is the "private" attributes of the instance"
        private OverlayHost _webBrowserHost;
        /// <summary>
        /// Each UpdateInformation call that shows HTML or a URL creates a new browser. The browser
        /// is wrapped in _webBrowserHost, which becomes the panel's content.
        /// </summary>
        private WebBrowser _webBrowser;
        /// <summary>
        /// Only the HTML-string branch assigns this. The remote-URL branch leaves any earlier value
        /// in place. _webBrowser_Navigating reads it.
        /// </summary>
        private bool _forceOpenLinksInSystemBrowser = false;

        // Update the controls on the object.
        // This is basically an extended constructor which may be called multiple times
        public void UpdateInformation(int? SoftwareUpdateAvailable, string SoftwareUpdateAvailableURL, string SoftwareUpdateAvailableHTML, string SoftwareUpdateAvailableVersion, bool? SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser)
        {
            // The values are stored so ShowUpdateAvailableInformationPopUp can compare a later
            // request against them. The force-link flag is stored but is not part of that
            // comparison.
            this.SoftwareUpdateAvailable = SoftwareUpdateAvailable;
            this.SoftwareUpdateAvailableURL = SoftwareUpdateAvailableURL;
            this.SoftwareUpdateAvailableHTML = SoftwareUpdateAvailableHTML;
            this.SoftwareUpdateAvailableVersion = SoftwareUpdateAvailableVersion;
            this.SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser = SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser;

            currentProductInformation.Text = DentalConfig.ConfigBase.Translation.StringFormat("UpdateAvailableInformationControlCurrentProductInformation", DentalData.Config.ApplicationSettings.VendorProductName, DentalData.Config.ApplicationSettings.VendorProductVersion, UpdateAvailableInformationControl.EngineBuildString);
            newProductInformation.Text = DentalConfig.ConfigBase.Translation.StringFormat("UpdateAvailableInformationControlNewProductInformation", SoftwareUpdateAvailableVersion);

            // The block is collapsed first, so it stays hidden when the URL is blank or when
            // building its content throws.
            updateInformationURLBlock.Visibility = System.Windows.Visibility.Collapsed;
            if (!string.IsNullOrWhiteSpace(SoftwareUpdateAvailableURL))
            {
                try
                {
                    updateInformationURLBlock.Inlines.Clear();
                    // The text is the localized "find out more" line, then the URL on a new line.
                    // The generated links call OnNavigationRequest when clicked.
                    updateInformationURLBlock.Inlines.AddRange(DentalConfig.InTextUrlReplacer.GenerateClickableTextBlockContent(DentalConfig.ConfigBase.Translation["UpdateAvailableInformationControlFindOutMore"] + Environment.NewLine + SoftwareUpdateAvailableURL, OnNavigationRequest, true));
                    updateInformationURLBlock.Visibility = System.Windows.Visibility.Visible;
                }
                catch (Exception e)
                {
                    // The failure is reported wrapped in a named exception, and the link block
                    // stays collapsed.
                    DentalConfig.ErrorReporting.HandleException(new Exception("SoftwareUpdateAvailableURLCrash", e), true);
                }
            }

            // Like the link block, the panel stays collapsed unless a browser is set up below.
            webBrowserPanel.Visibility = System.Windows.Visibility.Collapsed;
            if (!string.IsNullOrWhiteSpace(SoftwareUpdateAvailableHTML))
            {
                bool isRemoteUrl = SoftwareUpdateAvailableHTML.ToLowerInvariant().StartsWith("http://") || SoftwareUpdateAvailableHTML.ToLowerInvariant().StartsWith("https://");
                // A different setting gates each kind: remote-browser for URLs and HTML-browser
                // for markup. If the matching setting is off, nothing is shown and the panel stays
                // collapsed.
                if (isRemoteUrl ? DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowRemoteBrowser : DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowHTMLBrowser)
                {
                    // Remove existing web urls to stop them from working
                    if(_webBrowser != null && _webBrowserHost != null)
                    {
                        // Detaches the previous browser from its host and from the panel before a
                        // new browser is created.
                        _webBrowserHost.ClearValue(ContentControl.ContentProperty);
                        webBrowserPanel.Content = null; //Kill the reference from the windows panel because it is re-used for all  the different popups issued
                    }

                    try
                    {
                        // Web URLS are allowed to be opened
                        _webBrowser = new WebBrowser();
                        // The control's width and the browser's height are pinned to the
                        // configured maximums. For example, a max width of 600 gives Width and
                        // MaxWidth of 600.
                        this.Width = DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxWidth;
                        _webBrowser.Height = DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxHeight;
                        this.MaxWidth = DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxWidth;
                        _webBrowser.MaxHeight = DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateBrowserMaxHeight;

                        // Navigating does not work on the WebBrowser control. Therefore we need _webBrowser_Navigating
                        _webBrowser.Navigating += _webBrowser_Navigating;
                        if (isRemoteUrl)
                        {
                            // This repeats the gate checked above for remote URLs, so inside this
                            // block it is true.
                            if (DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowRemoteBrowser)
                            {
                                _webBrowser.Navigate(SoftwareUpdateAvailableHTML);
                            }
                        }
                        else if (DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateAllowHTMLBrowser)
                        {
                            _webBrowser.NavigateToString(SoftwareUpdateAvailableHTML);
                            // A non-null argument wins; null falls back to the application
                            // setting. For example, null with the setting true gives true, and
                            // false with the setting true gives false.
                            _forceOpenLinksInSystemBrowser = SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser ?? DentalData.Config.ApplicationSettings.MaintenanceSoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser;
                        }
                        _webBrowser.Visibility = System.Windows.Visibility.Visible;
                        // The host wraps the browser and copies its height limits, so the panel
                        // sizes to the browser.
                        _webBrowserHost = new OverlayHost(_webBrowser);
                        _webBrowserHost.Height = _webBrowser.Height;
                        _webBrowserHost.MaxHeight = _webBrowser.MaxHeight;
                        webBrowserPanel.Content = _webBrowserHost;
                        webBrowserPanel.Visibility = System.Windows.Visibility.Visible;
                    }
                    catch (Exception e)
                    {
                        // On failure the raw string is added as plain text after any link content
                        // already in the block, and the block is shown instead of the browser.
                        DentalConfig.ErrorReporting.HandleException(new Exception("SoftwareUpdateAvailableHTMLCrash", e), true);
                        webBrowserPanel.Visibility = System.Windows.Visibility.Collapsed;
                        updateInformationURLBlock.Inlines.Add(SoftwareUpdateAvailableHTML);
                        updateInformationURLBlock.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        private void _webBrowser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Because Navigating does not work on the webbrowser control ever, we do it here.
            Uri uri = e.Uri;
            // Redirection applies only when forcing is on and the URI is absolute. Null or
            // relative URIs fall through to script-error suppression.
            if (_forceOpenLinksInSystemBrowser && uri != null && uri.IsAbsoluteUri)
            {
                // Only http and https are handed to the shell. Other absolute schemes, such as
                // mailto, are cancelled without being opened.
                if (IsWebUri(uri))
                {
                    Process.Start(uri.AbsoluteUri);
                }
                e.Cancel = true; // REMARK: cannot prevent the internal web browser loading, no matter what
                return;
            }

            WebBrowser wb = sender as WebBrowser;
            // Every navigation that is not cancelled sets the browser to silent again before it
            // loads.
            SuppressScriptErrors(wb, true);
        }

        /// <summary>
        /// Null-safe: a null or relative URI returns false.
        /// </summary>
        private static bool IsWebUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Reads WPF WebBrowser's private _axIWebBrowser2 field through reflection and sets the COM
        /// Silent property on it. It returns quietly if the field or its value is null, and it
        /// swallows any exception, so suppression is best-effort.
        /// </summary>
        private void SuppressScriptErrors(WebBrowser wb, bool Hide)
        {
            try
            {
                System.Reflection.FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2",
                                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

                if (fiComWebBrowser == null)
                    return;

                object objComWebBrowser = fiComWebBrowser.GetValue(wb);

                if (objComWebBrowser == null)
                    return;

                objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
            }
            catch { }
        }

        /// <summary>
        /// Click handler for the hyperlinks built in UpdateInformation. It acts only when the
        /// original source is a Hyperlink.
        /// </summary>
        public void OnNavigationRequest(object sender, RoutedEventArgs e)
        {
            Hyperlink hl = e.OriginalSource as Hyperlink;
            if (hl != null)
            {
                // The string form is kept for the failure message below.
                string uri = hl.NavigateUri.ToString();
                bool started = false;
                if (IsWebUri(hl.NavigateUri))
                {
                    try
                    {
                        Process.Start(hl.NavigateUri.AbsoluteUri);
                        started = true;
                    }
                    catch
                    {
                    }
                }
                // The message appears when the link is not http or https, or when Process.Start
                // threw.
                if (!started)
                {
                    DentalConfig.SolverenMessageBox.Show(
                        string.Format(DentalConfig.ConfigBase.Translation["CouldNotOpenWebbrowserForURL"],
                        uri));
                }
            }
        }

        #region privat attributes

        /// <summary>
        /// These hold the last values passed to UpdateInformation. The static pop-up logic compares
        /// them to detect a repeated request.
        /// </summary>
        private int? SoftwareUpdateAvailable;
        private string SoftwareUpdateAvailableURL;
        private string SoftwareUpdateAvailableHTML;
        private string SoftwareUpdateAvailableVersion;
        private bool? SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser;

        #endregion

        #region Static Utilities

        #region Static Attributes

        /// <summary>
        /// Static, so at most one update pop-up is tracked for the whole application. The fields
        /// are cleared by pop_Closed and CloseUpdateAvailableInformationPopUp.
        /// </summary>
        private static Window LastShowUpdateAvailableInformationPopUpWindow = null;
        private static UpdateAvailableInformationControl LastUpdateAvailableInformationControl = null;

        #endregion
        
        /// <summary>
        /// shows a popup showing that a new software update is available
        /// </summary>
        /// <param name="SoftwareUpdateAvailable"></param>
        /// <param name="SoftwareUpdateAvailableURL"></param>
        /// <param name="SoftwareUpdateAvailableHTML"></param>
        /// <param name="SoftwareUpdateAvailableVersion"></param>
        /// <param name="placementTarget"></param>
        /// <returns></returns>
        public static Window ShowUpdateAvailableInformationPopUp(int? SoftwareUpdateAvailable, string SoftwareUpdateAvailableURL, string SoftwareUpdateAvailableHTML, string SoftwareUpdateAvailableVersion, bool? SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser, UIElement placementTarget, string EngineBuildString)
        {
            // Without a running application there is nothing to own or dispatch the window, so the
            // method returns null.
            if (Application.Current == null)
                return null;

            // QUICK FIX: seems as if this part of the WPF GUI is run from a different STA Thread than the main thread. However we cannot create object on the other thread
            UpdateAvailableInformationControl.EngineBuildString = EngineBuildString;
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if(dispatcher == null)
                return null;
            // A call from another thread re-enters synchronously on the dispatcher, and the window
            // created on the UI thread is returned to the caller.
            if(!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke(()=>ShowUpdateAvailableInformationPopUp(SoftwareUpdateAvailable, SoftwareUpdateAvailableURL, SoftwareUpdateAvailableHTML, SoftwareUpdateAvailableVersion, SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser, placementTarget, EngineBuildString));
            }

            // issuing the same popup twice does nothing except may be a position correction
            if (LastShowUpdateAvailableInformationPopUpWindow != null && 
                LastShowUpdateAvailableInformationPopUpWindow.IsVisible &&
                LastUpdateAvailableInformationControl != null &&
                LastUpdateAvailableInformationControl.IsVisible &&
                LastUpdateAvailableInformationControl.SoftwareUpdateAvailable == SoftwareUpdateAvailable &&
                LastUpdateAvailableInformationControl.SoftwareUpdateAvailableURL == SoftwareUpdateAvailableURL &&
                LastUpdateAvailableInformationControl.SoftwareUpdateAvailableHTML == SoftwareUpdateAvailableHTML &&
                LastUpdateAvailableInformationControl.SoftwareUpdateAvailableVersion == SoftwareUpdateAvailableVersion
                    )
            {
                // Both the window and the control must still be visible and the four values must
                // match. The existing window is then returned unchanged, and no second pop-up is
                // built.
                return LastShowUpdateAvailableInformationPopUpWindow;
            }

            // close the last
            CloseUpdateAvailableInformationPopUp();

            // Create specific event message
            SolverenAppInfo.StatisticsLogUsage("ShowUpdateAvailablePopUp");

            // Create the control itself
            var c = new UpdateAvailableInformationControl();
            c.UpdateInformation(SoftwareUpdateAvailable, SoftwareUpdateAvailableURL, SoftwareUpdateAvailableHTML, SoftwareUpdateAvailableVersion, SoftwareUpdateAvailableHTMLForceLinkInDefaultBrowser);
            // Recorded before the window exists; the window field is set just below.
            LastUpdateAvailableInformationControl = c;

            // Placed on main Window
            if (placementTarget == null)
            {
                placementTarget = Application.Current.MainWindow;
            }
            // The owner is the target itself if it is a Window, otherwise the window that contains
            // it. It is null when there is no target and no main window.
            var window = placementTarget == null ? null : (placementTarget as Window) ?? Window.GetWindow(placementTarget);
            var pop = new DentalGUIHelper.DentalToolWindowBase(window, c, "");

            // nice pop up
            LastShowUpdateAvailableInformationPopUpWindow = pop;
            pop.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Subscribing to Closed means a pop-up closed by the user also clears the static
            // tracking.
            pop.Closed += pop_Closed;
            pop.SizeToContent = SizeToContent.WidthAndHeight;

            // show popup
            pop.Show();
            // Show is non-modal, so the method returns while the pop-up stays open.
            return pop;
        }

        /// <summary>
        /// when the closed event was raised, assert that we counted it internally .. just for security
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void pop_Closed(object sender, EventArgs e)
        {
            // The reference check keeps a stale window's close from clearing the state of a newer
            // pop-up.
            if(object.ReferenceEquals(sender, LastShowUpdateAvailableInformationPopUpWindow))
            {
                LastUpdateAvailableInformationControl = null;
                LastShowUpdateAvailableInformationPopUpWindow = null;
            }
        }

        /// <summary>
        /// removes the last infomrmation popup
        /// </summary>
        /// <returns></returns>
        public static bool CloseUpdateAvailableInformationPopUp()
        {
            // is there a pop up to close ?
            if (LastShowUpdateAvailableInformationPopUpWindow == null)
                return false;

            // is the application alive/Existing ?
            if (Application.Current == null)
                return false;

            // enforce and check access token
            Dispatcher dispatcher = Application.Current.Dispatcher;
            if(dispatcher == null)
                return false;
            if (!dispatcher.CheckAccess())
            {
                return dispatcher.Invoke<bool>(() => CloseUpdateAvailableInformationPopUp());
            }

            // close the pop and forget it
            if (LastShowUpdateAvailableInformationPopUpWindow != null)
            {
                try
                {
                    // Close normally raises Closed, and pop_Closed then clears both statics.
                    // Exceptions are swallowed, and the window field is nulled here either way.
                    LastShowUpdateAvailableInformationPopUpWindow.Close();
                }
                catch { }
                LastShowUpdateAvailableInformationPopUpWindow = null;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// simple close button on the GUI control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void close_Click(object sender, RoutedEventArgs e)
        {
            // Closing the hosting window raises Closed, which clears the static tracking if this
            // is the tracked pop-up.
            var window = Window.GetWindow(this);
            if(window != null)
            {
                window.Close();
            }
        }
    }
}
