/*
 * Frames a processor's content as a wizard page, with a header for the title and icon, a content
 * grid for hosted pages, back and next buttons, and help, hotkey and optional close buttons. The
 * constructor styles the buttons from application settings, resolves the header icon and, when
 * enabled, applies a custom layout built from configured images and offsets. Hotkeys go first to
 * hosted children that handle them and then map to the wizard's own buttons. Dispose raises the
 * closed event so hosts can release resources before a full garbage collection. An async helper
 * searches a main window for visible processor dialogs and accepts or rejects the first one whose
 * processor has parallel-run rules or forbids a requested processor type.
 */
using DentalConfig;
using DentalConfig.Ioc;
using DentalConfig.Utils;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalServices.Motorized3DScanner;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ControlHostWizard.xaml
    /// </summary>
    public partial class ControlHostWizard : System.Windows.Controls.UserControl, IWizardControls, IProcessorControlHost, IDisposable, IHotkeyHandler, IHostedContent
    {
		/// <summary>
		/// Returns the first child of the content grid, or null when the grid is missing or empty;
		/// any further children are not reported here.
		/// </summary>
		UIElement IHostedContent.HostedContent
		{
			get
			{
				if (ControlHost == null || ControlHost.Children.Count < 1)
				{
					return null;
				}
				return ControlHost.Children[0];
			}
		}

		/// <summary>
		/// Null means the getter falls back to HeaderIconKeywordDefault.
		/// </summary>
		private string _HeaderIconKeyword = null;

		public event ControlHostClosedHandler OnControlHostClosed;

		public ControlHostWizard()
        {
            this.InitializeComponent();

            ThemeHelper.TryApplyCustomStyle(ApplicationSettings.WizardCustomBackButtonStyle, backButton);
            ThemeHelper.TryApplyCustomStyle(ApplicationSettings.WizardCustomNextButtonStyle, nextButton);

			// An unset setting gives 16; a size of 0 or less leaves the buttons' markup content
			// size untouched.
			double contentSize = ApplicationSettings.WizardCustomNavigationContentSize ?? 16;
			if (contentSize > 0)
			{
				backButton.ContentWidth = contentSize;
				backButton.ContentHeight = contentSize;
				nextButton.ContentWidth = contentSize;
				nextButton.ContentHeight = contentSize;
			}

			HeaderIconUpdate();
            if (ApplicationSettings.WizardCustomLayout)
            {
                CustomizeWizardLayout();
            }
        }

        public System.Windows.Window ProcessorControlHostWindow
        {
            // Null while the control is not inside a window.
            get { return System.Windows.Window.GetWindow(this); }
        }

		public System.Windows.Controls.Control ProcessorControlHost
		{
			get { return this; }
		}

		public System.Windows.Controls.Button NextButton
		{
			get { return nextButton; }
		}

		public System.Windows.Controls.Button BackButton
		{
			get { return backButton; }
		}

		public TextBlock NextHelpText
		{
			get { return onNextClickText; }
		}

		public String NextLabel
		{
			set
			{
				// Null restores the translated default label rather than clearing the text.
				if (value == null)
				{
					nextButton.Text = ConfigBase.Translation["Next"];
					return;
				}
				nextButton.Text = value;
			}
			get
			{
				return this.nextButton?.Text;
			}
		}

		public string NextLabelToolTip
		{
			set
			{
				if (value == null)
				{
					// A null value restores the translated hotkey text, which goes with the
					// Ctrl+Space shortcut handled in HandleHotkey.
					nextButton.ToolTip = ConfigBase.Translation["HotkeyCtrlSpace"];
					return;
				}

				nextButton.ToolTip = value;
			}
		}

		public String BackLabel
		{
			set
			{
				backButton.Text = value;
			}
		}

		public String Title
		{
			get
			{ 
				return ControlTitle; 
			}
		}

		public string ControlTitle
		{
			get 
			{
                // The in-control label wins only when it is visible and has text; otherwise the
                // window title is used.
                if (labelWizardTitle != null && labelWizardTitle.Visibility == System.Windows.Visibility.Visible && !String.IsNullOrWhiteSpace(labelWizardTitle.Text))
                {
					return labelWizardTitle.Text;
                }

				// Parent is a Window only when this control is the window's direct content.
				if (this.Parent is System.Windows.Window hw && !String.IsNullOrWhiteSpace(hw.Title))
				{
					return hw.Title;
				}

				return null;
            }
			set
            {
				// The window gets the translated "Wizard" text plus " - " before the value, so
				// "Margin" becomes for example "Wizard - Margin", and the getter returns that full
				// text when the label is not used. A hidden label keeps its old text.
				if (this.Parent is System.Windows.Window hw)
				{
					hw.Title = ConfigBase.Translation["Wizard"] + " - " + value;
				}
				if (labelWizardTitle != null && labelWizardTitle.Visibility == System.Windows.Visibility.Visible)
                {
					labelWizardTitle.Text = value;
                }
			}
		}

		public Grid ControlHost
		{
			get
			{
				return controlGrid;
			}
		}

		public OnlineHelpButton OnlineHelpButton
		{
			get
			{
				return this.onlineHelpButton;
			}
		}

		public string HeaderIconKeyword
		{
			get
			{
				return this._HeaderIconKeyword ?? HeaderIconKeywordDefault;
			}
			set
			{
                // Compares against the resolved keyword, so explicitly setting the current default
                // stores nothing and skips the refresh, while setting null after a custom keyword
                // reverts to the default and refreshes.
                if (this.HeaderIconKeyword == value)
					return;
				this._HeaderIconKeyword = value;
				this.HeaderIconUpdate();
			}
		}

		public static string HeaderIconKeywordDefault
		{
            get
            {
                // The configured icon replaces the standard wizard icon only in one of these two
                // modes and only when it is not blank.
                if (ApplicationSettings.SolverenOrthoMode || ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode)
                {
                    if (!String.IsNullOrWhiteSpace(ApplicationSettings.SolverenOrthoModeShowARTWizardIcon))
                    {
                        return ApplicationSettings.SolverenOrthoModeShowARTWizardIcon;
                    }
                }
                return "ActionButton.Wizard.Icon";
            }
        }

		/// <summary>
		/// This updates the header icon with the icon keyword inserted in the control.
		/// </summary>
		public void HeaderIconUpdate()
		{
			string key = this.HeaderIconKeyword ?? HeaderIconKeywordDefault;

			// Reached when the keyword was explicitly set to an empty or whitespace string, which
			// hides both the presenter and the image.
			if (String.IsNullOrWhiteSpace(key))
			{
				this.headerIconPresenter.Visibility = Visibility.Collapsed;
				this.headerIcon.Visibility = Visibility.Collapsed;
				return;
			}

			this.headerIconPresenter.Visibility = Visibility.Visible;
			this.headerIcon.Visibility = Visibility.Visible;

			// The lookup key carries the presenter's rounded size, e.g. a 32.4 by 32 presenter
			// with the standard keyword gives "ActionButton.Wizard.Icon_32x32", and the image is
			// sized to the same whole numbers.
			int headerIconWidth = (int)Math.Round(this.headerIconPresenter.Width);
			int headerIconHeight = (int)Math.Round(this.headerIconPresenter.Height);

			this.headerIcon.Width = headerIconWidth;
			this.headerIcon.Height = headerIconHeight;

			this.headerIcon.Source = ConfigBase.Icon[key + "_" + (headerIconWidth).ToString() + "x" + (headerIconHeight).ToString()];
		}

		public FrameworkElement HeaderToolTipHost
		{
            get { return headerToolTipHost; }
        }

		public ToggleButton HotKeysButton
        {
			get { return hotKeysButton; }
        }

		/// <summary>
		/// Hosted children see the key first; the first one that reports it handled stops
		/// everything, including the wizard's own shortcuts.
		/// </summary>
		bool IHotkeyHandler.HandleHotkey(object sender, System.Windows.Input.Key key)
		{
			// A disabled wizard reports the key unhandled, so it can pass on to other handlers.
			if (!this.IsEnabled)
				return false;

			var ch = this.ControlHost;
			if (ch != null && ch.Children != null)
			{
				foreach (var child in ch.Children)
				{
					if (child is IHotkeyHandler handler)
					{
						if (handler.HandleHotkey(this, key))
							return true;
					}
				}
			}

			Button hotkeyButton = null;
			// Ctrl+Space means Next, Ctrl+Backspace means Back, and plain F1 means help when that
			// button is visible. Modifiers must match exactly, so Ctrl+Shift+Space does not count,
			// and a disabled button leaves the key unhandled.
			if (key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (this.nextButton.IsEnabled)
				{
					hotkeyButton = this.nextButton;
				}
			}
			else if (key == Key.Back && Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (this.backButton.IsEnabled)
				{
					hotkeyButton = this.backButton;
				}
			}
			else if (key == Key.F1 && Keyboard.Modifiers == ModifierKeys.None && this.onlineHelpButton.Visibility == Visibility.Visible)
			{
				if (this.onlineHelpButton.IsEnabled)
				{
					hotkeyButton = this.onlineHelpButton;
				}
			}
			else if (key == Key.K && Keyboard.Modifiers == ModifierKeys.Control)
			{
				// Toggling the hotkeys button sets no hotkeyButton, so this path still returns
				// false.
				var hotKeysButton = this.HotKeysButton;
                if (hotKeysButton != null && hotKeysButton.Visibility == Visibility.Visible)
                {
                    hotKeysButton.IsChecked = !hotKeysButton.IsChecked;
                }
			}

			if (hotkeyButton != null)
			{
                // Raising Click directly runs the button's click handlers as if the user had
                // pressed it.
                hotkeyButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				return true;
			}

			return false;
		}

		/// <summary>
		/// The flag chooses between adding and removing, and a null handler is ignored.
		/// </summary>
		public void RegisterOnClosedEvent(ControlHostClosedHandler h, bool addEvent_otherwise_remove)
		{
			if (h != null)
			{
				if (addEvent_otherwise_remove)
				{
					OnControlHostClosed += h;
				}
				else {
					if (OnControlHostClosed != null) {
						OnControlHostClosed -= h;
					}
				}
			}
		}

		private void CustomizeWizardLayout()
        {
            // The background image also applies the configured content margins; without the image
            // the markup margins stay.
            var wizardBackgroundImage = ConfigBase.Icon["wizard_background"];
            if (wizardBackgroundImage != null)
            {
                wizard_background.Background = new ImageBrush(wizardBackgroundImage);
                contentArea.Margin = new Thickness(
                    ApplicationSettings.WizardBackground_OffsetLeft,
                    ApplicationSettings.WizardBackground_OffsetTop,
                    ApplicationSettings.WizardBackground_OffsetRight, 
                    ApplicationSettings.WizardBackground_OffsetBottom);
            }

            // Buttons Layout
            if (ApplicationSettings.WizardButtonHeight > 0 && ApplicationSettings.WizardButtonHeight < int.MaxValue)
            {
                // Only heights from 1 to int.MaxValue - 1 are applied; other values keep the
                // markup height.
                this.nextButton.Height = ApplicationSettings.WizardButtonHeight;
                this.backButton.Height = ApplicationSettings.WizardButtonHeight;
            }

            if (ColorParams.ColorAvailable("WizardButtonColor"))
            {
                var wizardButtonColor = ColorParams.GetColorWPF("WizardButtonColor");
                // A configured color of exactly RGB 254,254,254 becomes a fully transparent brush;
                // alpha is not part of the test.
                if (wizardButtonColor.R == 254 && wizardButtonColor.G == 254 && wizardButtonColor.B == 254)
                    wizardButtonColor = Colors.Transparent;
                nextButton.Background = new SolidColorBrush(wizardButtonColor);
                backButton.Background = new SolidColorBrush(wizardButtonColor);
            }

            if (ApplicationSettings.WizardButtonNoText)
            {
				nextButton.ShowText = false;
				backButton.ShowText = false;
            }

            if (ApplicationSettings.WizardButtonWidth > 0 && ApplicationSettings.WizardButtonWidth < int.MaxValue)
            {
                this.nextButton.Width = ApplicationSettings.WizardButtonWidth;
                this.backButton.Width = ApplicationSettings.WizardButtonWidth;
            }

            // Unlike height and width, zero is accepted here, so a border of 0 removes the button
            // borders.
            if (ApplicationSettings.WizardButtonBorder >= 0 && ApplicationSettings.WizardButtonBorder < int.MaxValue)
            {
                backButton.BorderThickness = new Thickness(ApplicationSettings.WizardButtonBorder, ApplicationSettings.WizardButtonBorder, ApplicationSettings.WizardButtonBorder, ApplicationSettings.WizardButtonBorder);
                nextButton.BorderThickness = new Thickness(ApplicationSettings.WizardButtonBorder, ApplicationSettings.WizardButtonBorder, ApplicationSettings.WizardButtonBorder, ApplicationSettings.WizardButtonBorder);
            }

            // The mouse-effect images are attached whenever both offsets pass, even if the base
            // image is missing, in which case the button keeps its markup visibility.
            if (ApplicationSettings.WizardCloseButton_OffsetRight < int.MaxValue &&
                ApplicationSettings.WizardCloseButton_OffsetTop < int.MaxValue)
            {
                var closeButtonImage = ConfigBase.Icon["wizard_closebutton"];
                if (closeButtonImage != null)
                {
                    closeButton.Visibility = Visibility.Visible;
                    closeButton.Margin = new Thickness(
                        0,
                        ApplicationSettings.WizardCloseButton_OffsetTop,
                        ApplicationSettings.WizardCloseButton_OffsetRight,
                        0);
                    closeButton.Background = new ImageBrush(closeButtonImage);
                }
                VisualTreeConfigurator.AttachMouseEffects(this.closeButton, this.closeButton,
                    ConfigBase.Icon["wizard_closebutton"],
                    ConfigBase.Icon["wizard_closebuttonDisabled"],
                    ConfigBase.Icon["wizard_closebuttonHover"],
                    ConfigBase.Icon["wizard_closebuttonPressed"]);
            }
			else
			if (closeButton != null)
            {
                // Without usable offsets the close button is hidden.
                closeButton.Visibility = Visibility.Collapsed;
            }
        }

        public void Dispose()
        {
			// trigger event, to allow the host to clean up all memory
			if (OnControlHostClosed != null)
			{
				// Both event arguments are null, so handlers learn only which host closed.
				OnControlHostClosed(this, new ControlHostClosedEventArgs(null, null));
			}
			// Runs after the event so that references released by handlers can be collected in
			// this pass.
			DentalHelperLib.IProcessor.FullGarbageCollectorCleanupInvoke();
			return;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the visual tree walk run on the first load only, not each time
            // the control is reattached.
            if (sender is FrameworkElement)
            {
                (sender as FrameworkElement).Loaded -= UserControl_Loaded;
            }
            VisualTreeConfigurator.Walk(this);
        }

		/// <summary>
		/// Shows a description page with the given text in the control host.
		/// </summary>
		/// <param name="displayText"></param>
		public IBusyControl SetDescription(string displayText)
		{
			// The page is appended to the content grid; HostedContent reports it only if the grid
			// was empty beforehand.
			IBusyControl iBusyPage = new ControlDescriptionPage(displayText);
			this.ControlHost.Children.Add(iBusyPage.Control);
			return iBusyPage;
		}

		private void closeButton_Click(object sender, RoutedEventArgs e)
        {
			try
			{
				// Any failure, such as having no owning window so that GetWindow returns null, is
				// swallowed.
				Window.GetWindow(this).Close();
			}
			catch
			{ }
        }

		/// <summary>
		/// Ensure that the wizard window fits the screen height, otherwise the title bar may exceed the top screen edge.
		/// </summary>
		public void CheckWizardHeightToScreenHeightRatio()
		{
			// The flag is static and shared by all instances, so the message shows at most once
			// per process even across several wizard windows.
			if (ControlHostWizard.WasCheckWizardHeightToScreenHeightRatioExecutedOnce)
				return; // once per application session

			if (!SolverenSystemHelper.IsScreenHeightSufficient(Window.GetWindow(this)))
			{
				SolverenMessageBox.Show(ConfigBase.Translation["ScreenTooSmallForWizard"], ConfigBase.Translation["ScreenTooSmallForWizard.Caption"], MessageBoxButton.OK, MessageBoxImage.Information);
			}

			// Set even when the height was sufficient, so later calls skip the check entirely.
			ControlHostWizard.WasCheckWizardHeightToScreenHeightRatioExecutedOnce = true;
		}

		private static bool WasCheckWizardHeightToScreenHeightRatioExecutedOnce = false;

		public async Task<bool> CloseControlHostsIfRequired(Window mainwindow, bool runSynchronously, bool acceptOrReject, Type checkAgainstThisProcessorType)
		{
			List<DependencyObject> list = UIHelper.VisualTreeFindDependencyObjectsOfSameType(
				mainwindow, typeof(ControlHostDialog), true, int.MaxValue, int.MaxValue);

			foreach (var item in list)
			{
				ControlHostDialog dialog = item as ControlHostDialog;
				if (dialog != null && dialog.Control != null && dialog.Visibility == Visibility.Visible && dialog.Control.Processor != null)
				{
					var processorType = dialog.Control.Processor.GetType();
					var jaw = dialog.Control.Processor.GetJaw();
					// A processor without a jaw is checked with an empty tooth list.
					List<Tooth> jaw_teeth = ((jaw != null) ? jaw.Teeth : new List<Tooth>());

					// Null when no processor type is given, which leaves only the two rule lookups
					// to decide.
					bool? checkAgainstThisProcessorTypeIsForbiddenHere = checkAgainstThisProcessorType == null ? null :
						dialog.Control.Processor.IsThisNewProcessorForbiddenToLaunchInParallel(new ProcessorArgs(checkAgainstThisProcessorType, jaw_teeth), true);

					if (ProcessorIsCompatibleWithTheseOtherProcessors.IsDefinedForProcessor(processorType) ||
						ProcessorMustNotRunParallelToThisProcessor.IsDefinedForProcessor(processorType) ||
						checkAgainstThisProcessorTypeIsForbiddenHere == true)
					{
						// Only the first matching dialog is closed and its result returned; Accept
						// is used only when requested and allowed by the dialog, otherwise Reject.
						if (acceptOrReject && dialog.Control.AcceptEnabled)
							return await dialog.Accept(true, runSynchronously);
						else 
							return await dialog.Reject(true, runSynchronously);
					}
				}
			}

			// Close an open Registration3DTool window that must not run in parallel to the given processor type.
			if (mainwindow != null)
			{
				// Only a DentalCADWindow main window can report an open Registration3DTool window;
				// for any other window this is null.
				Window oldToolWindow = (mainwindow as DentalCADWindow)?.IsToolWindowOpen(typeof(Registration3DTool), true, int.MaxValue);
				var old3DTool = oldToolWindow as DentalToolWindowBase;
				// A tool window whose content is a wizard host is left open.
				bool is3DWizardHostedTool = old3DTool != null && old3DTool.Control is ControlHostWizard;
				if (oldToolWindow != null && checkAgainstThisProcessorType != null && !is3DWizardHostedTool)
				{
					bool? requestedProcessorForbiddenToRunDuringOldTask =
						ProcessorIsCompatibleWithTheseOtherProcessors.CheckProcessorMustNotRunParallelToThisProcessor(
							checkAgainstThisProcessorType, new List<Tooth>(), typeof(Registration3DTool), new List<Tooth>(), true);
					// A null result from the check counts as not forbidden, so the window stays
					// open.
					if (requestedProcessorForbiddenToRunDuringOldTask == true)
					{
						oldToolWindow.Close();
					}
				}
			}
			// True is also returned when no dialog or tool window was closed.
			return true;
		}

    }
}
