/*
 * Hosts one wizard page inside a WPF control: processor content goes into a grid, and the control
 * supplies Next, Back, help and close buttons, the title and a layout that can be styled from
 * application settings. Hotkeys go first to the hosted children; if none of them takes the key, it
 * is turned into a click on a wizard button. Closed-event handlers are kept in one delegate field,
 * which Dispose raises before starting a cleanup. A static flag, shared by all instances, limits
 * the screen-size warning to one run. A helper closes conflicting processor dialogs and a tool
 * window before a new processor starts.
 */
#region Using directives

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using DentalData;
using DentalGUIHelper;
using DentalConfig;
using DentalConfig.Utils;
using DentalProcessors.CAD_Drill;
using DentalProcessors.WorkPhaseSelector;
using DentalHelperLib;

#endregion

namespace DentalProcessorControls {
	/// <summary>
	/// Interaction logic for ControlHostWizard.xaml
	/// </summary>
	public partial class ControlHostWizard : UserControl, IWizardControls, IDisposable, IHotkeyHandler, IProcessorControlHost, IHostedContent {
		/// <summary>
		/// Shared by all instances, so once any wizard has run the height check, later wizards skip
		/// it for the rest of the process.
		/// </summary>
		private static bool WasCheckWizardHeightToScreenHeightRatioExecutedOnce = false;

		#region Event Handling
		/// <summary>
		/// Backing delegate for OnControlHostClosed; it is null while no handler is subscribed.
		/// </summary>
		private ControlHostClosedHandler __controlHostClosedHandler;
		public event ControlHostClosedHandler OnControlHostClosed
		{
			// Lock-free add: combine the handler with a snapshot of the field, then
			// CompareExchange stores the result only if the field still holds that snapshot. If
			// another thread changed the field in between, x receives the newer value and the loop
			// retries with it.
			add {
				ControlHostClosedHandler x = __controlHostClosedHandler;
				ControlHostClosedHandler previous;
				do {
					previous = x;
					ControlHostClosedHandler y = (ControlHostClosedHandler)Delegate.Combine(previous, value);
					x = Interlocked.CompareExchange (ref __controlHostClosedHandler, y, previous);
				} while (x != previous);
			}
			// Lock-free remove, using the same compare-and-retry loop as add.
			remove {
				ControlHostClosedHandler x = __controlHostClosedHandler;
				ControlHostClosedHandler previous;
				do {
					previous = x;
					ControlHostClosedHandler y = (ControlHostClosedHandler)Delegate.Remove (previous, value);
					x = Interlocked.CompareExchange (ref __controlHostClosedHandler, y, previous);
				} while (x != previous);
			}
		}
		#endregion
		#region IHostedContent implementation
		System.Windows.UIElement DentalConfig.IHostedContent.HostedContent
		{
			// Only the first child of the host grid counts as the hosted content; an absent or
			// empty grid gives null.
			get {
				if (ControlHost == null || ControlHost.Children.Count < 1)
					return null;
				return ControlHost.Children[0];
			}
		}
		#endregion IHostedContent implementation

		#region Construction and Destruction

		public ControlHostWizard ()
		{
            // InitializeComponent must run first, because the layout customization writes to
            // elements declared in XAML.
            this.InitializeComponent();
            if (Config.ApplicationSettings.WizardCustomLayout)
            {
                CustomizeWizardLayout();
            }
        }

        public System.Windows.Window ProcessorControlHostWindow{ 
			get { return Window.GetWindow (this); }
		}

        public System.Windows.Controls.Control ProcessorControlHost { get { return this; } }

        #region IWizardControls implementation

        public System.Windows.Controls.Button NextButton {
            get { return this.nextButton; }
        }
        public System.Windows.Controls.Button BackButton
        {
            get { return this.backButton; }
        }
        public System.Windows.Controls.TextBlock NextHelpText
        {
            get { return this.onNextClickText; }
        }
        public string NextLabel { set { this.nextButton.Text = value; } }
        public string BackLabel { set { this.backButton.Text = value; } }

        /// <summary>
        /// Sets the window title to the translated "Wizard" text, " - " and the value; for example,
        /// "Scan" gives "&lt;Wizard&gt; - Scan". This applies only when the direct parent is a
        /// Window.
        /// </summary>
        public string ControlTitle {
            set {
                Window wnd = this.Parent as Window;
                if (wnd != null)
                    wnd.Title = ConfigBase.Translation["Wizard"] + " - " + value;
                // A collapsed or hidden title label is not updated and keeps its previous text.
                if (this.labelWizardTitle != null && this.labelWizardTitle.Visibility == System.Windows.Visibility.Visible) {
                    this.labelWizardTitle.Text = value;
                }
            }
        }
        public System.Windows.Controls.Grid ControlHost { get { return this.controlGrid; } }
        public OnlineHelpButton OnlineHelpButton {
            get {
                return this.onlineHelpButton;
            }
        }
        public FrameworkElement HeaderToolTipHost {
            get { return this.headerToolTipHost; }
        }

        /// <summary>
        /// Any exception is swallowed, including the null reference raised when the control is not
        /// inside a window.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e) {
            try {
                Window wnd = Window.GetWindow(this);
                wnd.Close();
            }
            catch {
            }
        }
        #endregion


        #endregion

        #region IHotkeyHandler

        /// <summary>
        /// Each hosted child that implements IHotkeyHandler gets the key in turn, and the first one
        /// that returns true ends the search. After that, Ctrl+Space maps to Next, Ctrl+Backspace
        /// to Back and F1 to the help button.
        /// </summary>
        bool IHotkeyHandler.HandleHotkey(object sender, Key key) {
            Grid grid = ControlHost;
            if (grid != null && grid.Children != null) {
                foreach (object o in grid.Children) {
                    IHotkeyHandler h = o as IHotkeyHandler;
                    if (h != null && h.HandleHotkey(this, key)) {
                        return true;
                    }
                }
            }
            Button bToClick = null;
            // Modifiers must equal Control exactly, so Ctrl+Shift+Space does not trigger Next.
            if (key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control) {
                if (this.nextButton.IsEnabled)
                    bToClick = this.nextButton;
            }
            else if (key == Key.Back && Keyboard.Modifiers == ModifierKeys.Control) {
                if (this.backButton.IsEnabled)
                    bToClick = this.backButton;
            }
            else if (key == Key.F1 && this.onlineHelpButton.Visibility == Visibility.Visible && this.onlineHelpButton.IsEnabled) {
                bToClick = this.onlineHelpButton;
            }
            if (bToClick != null) {
                // Raising ClickEvent runs the button's Click handlers just as a mouse click would,
                // and the key is then reported as handled.
                bToClick.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                return true;
            }
            return false;
        }

        #endregion IHotkeyHandler

        #region Public interface
        /// <summary>
        /// A single entry point for subscribing or unsubscribing a closed handler; a null handler
        /// is ignored.
        /// </summary>
        public void RegisterOnClosedEvent(ControlHostClosedHandler h, bool addEvent_otherwise_remove) {
            if (h != null) {
                if (!addEvent_otherwise_remove) {
                    // Removal is attempted only while some handler is subscribed.
                    if (__controlHostClosedHandler != null) {
                        OnControlHostClosed -= h;
                    }
                }
                else {
                    OnControlHostClosed += h;
                }
            }
        }
        #endregion

        /// <summary>
        /// Each setting is applied on its own and only if it passes its range check, so anything
        /// out of range leaves the XAML default in place.
        /// </summary>
        private void CustomizeWizardLayout() {
            BitmapSource background = ConfigBase.Icon["wizard_background"];

            // The content margins are tied to the background image and are applied only when that
            // image is available.
            if (background != null) {
                this.wizard_background.Background = new ImageBrush(background);
                this.contentArea.Margin = new Thickness(Config.ApplicationSettings.WizardBackground_OffsetLeft,
                    Config.ApplicationSettings.WizardBackground_OffsetTop,
                    Config.ApplicationSettings.WizardBackground_OffsetRight,
                    Config.ApplicationSettings.WizardBackground_OffsetBottom);
            }

            // Height and width must be strictly positive and below int.MaxValue; zero or negative
            // values keep the default size.
            if (Config.ApplicationSettings.WizardButtonHeight > 0 && Config.ApplicationSettings.WizardButtonHeight < int.MaxValue) {
                this.nextButton.Height = Config.ApplicationSettings.WizardButtonHeight;
                this.backButton.Height = Config.ApplicationSettings.WizardButtonHeight;
            }
            if (Config.ColorParams.ColorAvailable("WizardButtonColor")) {
                Color buttonColor = Config.ColorParams.GetColorWPF("WizardButtonColor");
                // A configured colour of exactly RGB 254,254,254 is replaced by Transparent for
                // both buttons.
                if (buttonColor.R == 254 && buttonColor.G == 254 && buttonColor.B == 254) {
                    buttonColor = Colors.Transparent;
                }
                this.nextButton.Background = new SolidColorBrush(buttonColor);
                this.backButton.Background = new SolidColorBrush(buttonColor);
            }
            if (Config.ApplicationSettings.WizardButtonNoText) {
                this.nextButton.ShowText = false;
                this.backButton.ShowText = false;
            }
            if (Config.ApplicationSettings.WizardButtonWidth > 0 && Config.ApplicationSettings.WizardButtonWidth < int.MaxValue) {
                this.nextButton.Width = Config.ApplicationSettings.WizardButtonWidth;
                this.backButton.Width = Config.ApplicationSettings.WizardButtonWidth;
            }
            // Unlike height and width, a border of 0 is accepted here, so the border can be
            // removed.
            if (Config.ApplicationSettings.WizardButtonBorder >= 0 && Config.ApplicationSettings.WizardButtonBorder < int.MaxValue) {
                this.backButton.BorderThickness = new Thickness(Config.ApplicationSettings.WizardButtonBorder,
                    Config.ApplicationSettings.WizardButtonBorder, Config.ApplicationSettings.WizardButtonBorder,
                    Config.ApplicationSettings.WizardButtonBorder);
                this.nextButton.BorderThickness = new Thickness(Config.ApplicationSettings.WizardButtonBorder,
                    Config.ApplicationSettings.WizardButtonBorder,
                    Config.ApplicationSettings.WizardButtonBorder, Config.ApplicationSettings.WizardButtonBorder);
            }

            // If either offset equals int.MaxValue, the close button is collapsed. Otherwise the
            // button is shown only when its bitmap exists, while the hover and press effects are
            // attached in every case.
            if (Config.ApplicationSettings.WizardCloseButton_OffsetRight < int.MaxValue && Config.ApplicationSettings.WizardCloseButton_OffsetTop < int.MaxValue) {
                System.Windows.Media.Imaging.BitmapSource bmp_button = ConfigBase.Icon["wizard_closebutton"];
                if (bmp_button != null) {
                    this.closeButton.Visibility = Visibility.Visible;
                    this.closeButton.Margin = new Thickness(0, Config.ApplicationSettings.WizardCloseButton_OffsetTop, Config.ApplicationSettings.WizardCloseButton_OffsetRight, 0);
                    this.closeButton.Background = new ImageBrush(bmp_button);
                }
                VisualTreeConfigurator.AttachMouseEffects(this.closeButton, this.closeButton,
                    ConfigBase.Icon["wizard_closebutton"],
                    ConfigBase.Icon["wizard_closebuttonDisabled"],
                    ConfigBase.Icon["wizard_closebuttonHover"],
                    ConfigBase.Icon["wizard_closebuttonPressed"]);
            }
            else {
                if (this.closeButton != null) {
                    this.closeButton.Visibility = Visibility.Collapsed;
                }
            }
        }

        #region IDisposable implemenation
        /// <summary>
        /// Tells subscribers that the host is closing, with null arguments, and then asks for a
        /// full garbage-collection cleanup.
        /// </summary>
        public void Dispose() {
            if (this.__controlHostClosedHandler != null) {
                this.__controlHostClosedHandler(this, new ControlHostClosedEventArgs(null,  null));
            }
            IProcessor.FullGarbageCollectorCleanupInvoke();
        }
        #endregion

        /// <summary>
        /// The handler removes itself, so the visual-tree walk runs only on the first Loaded event,
        /// even if the control is loaded again later.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            if (sender is FrameworkElement)
                (sender as FrameworkElement).Loaded -= new RoutedEventHandler(UserControl_Loaded);
            VisualTreeConfigurator.Walk(this);
        }

        /// <summary>
        /// The description page is appended to the host grid beside any existing children, and the
        /// caller receives its busy-control interface to drive it.
        /// </summary>
        public IBusyControl SetDescription(string displayText) {
            IBusyControl return_val = new ControlDescriptionPage(displayText);
            this.ControlHost.Children.Add(return_val.Control);
            return return_val;
        }

        /// <summary>
        /// Converts the control height from device-independent units to physical pixels and
        /// compares it with the screen height. For example, 900 DIPs at 144 dpi give 900*144/96 =
        /// 1350 px; on a 1440 px screen the ratio is 0.9375, and a warning appears if that exceeds
        /// the configured ratio.
        /// </summary>
        public void CheckWizardHeightToScreenHeightRatio()
        {
            if (ControlHostWizard.WasCheckWizardHeightToScreenHeightRatioExecutedOnce)
                return;

            Window wi = Window.GetWindow(this);
            if (wi != null && this.ActualHeight != 0 )
            {
                Double dpiX, dpiY;
                SolverenSystemHelper.GetDPISettingsForFrameworkElement(out dpiX, out dpiY, this);
                WPFScreen screen = WPFScreen.GetScreenFrom(wi);
                if (screen != null)
                {
                    double ratioOnCurrentScreen = this.ActualHeight * dpiY / 96 / screen.DeviceBounds.Height;
                    if (ratioOnCurrentScreen > Config.ApplicationSettings.WarnIfWizardWindowIsTooLargeOnScreenRatio)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["ScreenTooSmallForWizard"], ConfigBase.Translation["ScreenTooSmallForWizard.Caption"], MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }

            // The flag is set even when no window or height was available, so an early call uses
            // up the single check.
            ControlHostWizard.WasCheckWizardHeightToScreenHeightRatioExecutedOnce = true;
        }

        /// <summary>
        /// Looks through the main window's visual tree for visible processor dialogs and accepts or
        /// rejects the first one that must close, returning that result straight away without
        /// checking the rest. If no dialog closes, an open registration tool window may be closed.
        /// The method then returns true.
        /// </summary>
        public async Task<bool> CloseControlHostsIfRequired(Window mainwindow, bool runSynchronously, bool acceptOrReject, Type checkAgainstThisProcessorType)
        {
            List<DependencyObject> children = UIHelper.VisualTreeFindDependencyObjectsOfSameType(mainwindow, typeof(ControlHostDialog), true, int.MaxValue, int.MaxValue, false, false, 0);
            foreach (DependencyObject dependencyObject in children)
            {
                ControlHostDialog cd = dependencyObject as ControlHostDialog;
                if (cd != null && cd.Control != null && cd.Visibility == Visibility.Visible
                    && cd.Control.Processor != null)
                {
                    Type thisWindowType = cd.Control.Processor.GetType();
                    Jaw jaw = cd.Control.Processor.GetJaw();
                    // An empty tooth list stands in when the processor has no jaw.
                    List<Tooth> teeth = (jaw != null) ? jaw.Teeth : new List<Tooth>();
                    // Null when no new processor type is given, in which case only the registry
                    // checks below decide; the later comparison with true treats null as false.
                    bool? thisRunIsForbidden = checkAgainstThisProcessorType == null ? (bool?)null : cd.Control.Processor.IsThisNewProcessorForbiddenToLaunchInParallel(new ProcessorArgs(checkAgainstThisProcessorType, teeth), true);
                    // A dialog closes if its processor type appears in either compatibility
                    // registry, or if it forbids the new processor from running alongside it.
                    bool close = ProcessorIsCompatibleWithTheseOtherProcessors.IsDefinedForProcessor(thisWindowType) || ProcessorMustNotRunParallelToThisProcessor.IsDefinedForProcessor(thisWindowType) || thisRunIsForbidden == true;
                    if (close)
                    {
                        if (acceptOrReject)
                        {
                            bool result = await cd.Accept(true, runSynchronously);
                            return result;
                        }
                        else
                        {
                            bool result = await cd.Reject(true, runSynchronously);
                            return result;
                        }
                    }
                }
            }
            if (mainwindow != null)
            {
                DentalCADWindow dentalWindow = mainwindow as DentalCADWindow;
                Window toolWindow = dentalWindow.IsToolWindowOpen(typeof(Registration3DTool), true, int.MaxValue, false);
                DentalToolWindowBase dbase = toolWindow as DentalToolWindowBase;
                // When the tool window hosts a ControlHostWizard, it is left open.
                bool isDifferentOpen = (dbase != null && dbase.Control is ControlHostWizard);
                if (toolWindow != null && checkAgainstThisProcessorType != null && !isDifferentOpen)
                {
                    bool? result = ProcessorIsCompatibleWithTheseOtherProcessors.CheckProcessorMustNotRunParallelToThisProcessor(checkAgainstThisProcessorType, new List<Tooth>(), typeof(Registration3DTool), new List<Tooth>(), true);
                    // The tool window closes only when the check returns true; false or null
                    // leaves it open.
                    if (result == true)
                        toolWindow.Close();
                }
            }
            return true;
        }


    }
}
