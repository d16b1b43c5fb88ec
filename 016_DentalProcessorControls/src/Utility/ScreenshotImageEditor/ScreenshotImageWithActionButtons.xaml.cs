/*
 * Shows a screenshot's image with a row of action buttons and a full-screen toggle. Entering full
 * screen builds a second instance with IsFullScreen true and the same ActionButtons, places it in
 * a borderless maximized window owned by the main window, and keeps that window in
 * _fullScreenWindow on the original control until it closes. IsFullScreen selects the command,
 * icon, tooltip, icon size and margins. ScreenshotData wraps the screenshot's bytes; SyncImage
 * refreshes it in both views. The button row animates on mouse enter and leave, but only when no
 * Window is found near this control or when it is the full-screen copy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using DentalData;
using DentalConfig;
using DentalGUIHelper;
using DentalServices;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    public partial class ScreenshotImageWithActionButtons : UserControl, INotifyPropertyChanged
    {
        // Dependency properties
        public static readonly DependencyProperty ScreenshotProperty = DependencyProperty.Register("Screenshot", typeof(ScreenshotItemInformation), typeof(ScreenshotImageWithActionButtons),
            new PropertyMetadata(null, (d, e) => ((ScreenshotImageWithActionButtons)d).RaisePropertyChanged("ScreenshotData")));
        /// <summary>
        /// No change callback is registered, so ActionButtons changes are passed on only through
        /// normal dependency property notification.
        /// </summary>
        public static readonly DependencyProperty ActionButtonsProperty = DependencyProperty.Register("ActionButtons", typeof(ScreenshotActionButtons), typeof(ScreenshotImageWithActionButtons));

        // CLR Properties
        public ScreenshotItemInformation Screenshot
        {
            get
            {
                return (ScreenshotItemInformation)GetValue(ScreenshotProperty);
            }
            set
            {
                SetValue(ScreenshotProperty, value);
                // Bindings write the dependency property directly and skip this setter; for them
                // the property's change callback raises ScreenshotData.
                RaisePropertyChanged("Screenshot");
                // Bindings on image bytes listen to ScreenshotData, a derived property with no
                // storage of its own, so it has to be raised whenever Screenshot changes.
                RaisePropertyChanged("ScreenshotData");
            }
        }

        public byte[] ScreenshotData
        {
            get 
            {
                // Null when no screenshot is set; the image converter then returns null.
                return Screenshot?.ScreenshotData;
            }
        }

        public ICommand FullScreenCommand
        {
            get 
            { 
                return _fullScreenCommand; 
            }
            set 
            { 
                _fullScreenCommand = value;
                RaisePropertyChanged("FullScreenCommand");
            }
        }

        public bool IsFullScreen
        {
            get
            {
                return _isFullScreen;
            }
            set
            {
                // The command is replaced instead of being re-evaluated, so bindings get it
                // through the FullScreenCommand notification that the setter raises.
                _isFullScreen = value;

                // Enter is only possible while this control has no open full-screen window; in
                // full screen the command closes the window instead.
                FullScreenCommand = value ?
                    new RelayCommand(ExitFullScreen):
                    new RelayCommand(EnterFullscreen, (o) => _fullScreenWindow == null);

                RaisePropertyChanged("IsFullScreen");
                RaisePropertyChanged("FullScreenIconSource");
                RaisePropertyChanged("FullScreenTooltip");
            }
        }

        public BitmapSource FullScreenIconSource
        {
            get 
            {
                return IsFullScreen ?
                    ConfigBase.Icon["ExitFullscreen_64x64"]:
                    ConfigBase.Icon["FullScreen_64x64"];
            }
        }

        public string FullScreenTooltip
        {
            get
            {
                return ConfigBase.Translation[IsFullScreen ?
                    "ScreenshotImageEditor.ExitFullscreen" :
                    "ScreenshotImageEditor.Fullscreen"];
            }
        }

        public ScreenshotActionButtons ActionButtons
        {
            get 
            { 
                return (ScreenshotActionButtons)GetValue(ActionButtonsProperty);
            }
            set 
            { 
                SetValue(ActionButtonsProperty, value);
            }
        }

        public double IconSize
        {
            get
            {
                // Values in device-independent units: 25 in full screen, 18 in the embedded view.
                // IconMargin and FirstButtonMargin follow the same switch, but this setter raises
                // no notification for them.
                return IsFullScreen ? 25 : 18;
            }
        }

        public Thickness IconMargin
        {
            get
            {
                return IsFullScreen ? new Thickness(20) : new Thickness(0);
            }
        }

        public Thickness FirstButtonMargin
        {
            get 
            {
                return IsFullScreen ? new Thickness(60, 0, 0, 0) : new Thickness(10, 0, 0, 0);
            }
        }

        public ScreenshotImageWithActionButtons()
        {
            // Setting this before InitializeComponent makes sure FullScreenCommand already holds
            // the enter command when the XAML bindings first read it.
            IsFullScreen = false;

            InitializeComponent();

            Loaded += ScreenshotImageWithActionButtons_Loaded;
        }

        /// <summary>
        /// Command to enter fullscreen mode.
        /// </summary>
        /// <param name="o">The command parameter</param>
        private void EnterFullscreen(object o)
        {
            // The copy shares this control's ActionButtons instance, so commands in full screen
            // act on the same models.
            var control = new ScreenshotImageWithActionButtons
            {
                ActionButtons = ActionButtons,
                IsFullScreen = true
            };

            _fullScreenWindow = new Window
            {
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.None,
                ShowInTaskbar = false,
                Content = control,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            // Maximizing happens when the window handle exists, so the borderless window fills the
            // screen and is not just centered on its owner.
            _fullScreenWindow.SourceInitialized += (w, e) => (w as Window).WindowState = WindowState.Maximized;

            _fullScreenWindow.KeyDown += FullScreenWindow_KeyDown;
            _fullScreenWindow.Closed += FullScreenWindow_Closed;
            _fullScreenWindow.Show();

            // Set after Show through the CLR setter, which raises ScreenshotData for the copy's
            // bindings.
            control.Screenshot = Screenshot;
        }

        /// <summary>
        /// Command to exit full screen mode.
        /// </summary>
        /// <param name="o">The command parameter</param>
        private void ExitFullScreen(object o)
        {
            // Accepts a Window (for example from the Escape key handler) or falls back to Parent;
            // in the full-screen copy, Parent is the hosting window because the copy is that
            // window's Content.
            var window = o is Window ? o as Window : Parent as Window;

            window.Close();
        }

        #region Event Handlers

        private void FullScreenWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the reference enables the enter command and double-click again; focus moves
            // away from the full-screen button afterwards.
            _fullScreenWindow = null;
            _fullScreenButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
        }

        private void FullScreenWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ExitFullScreen(sender);
            }
        }

        #endregion

        /// <summary>
        /// The full-screen copy holds its own Screenshot reference, so it has to be told separately
        /// to re-read ScreenshotData.
        /// </summary>
        public void SyncImage()
        {
            RaisePropertyChanged("ScreenshotData");

            if (_fullScreenWindow != null)
            {
                var fullScreenImage = _fullScreenWindow.Content as ScreenshotImageWithActionButtons;
                fullScreenImage.SyncImage();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicks close the window only in the full-screen copy; in the embedded view this
            // handler does nothing.
            if (IsFullScreen)
            {
                ExitFullScreen(null);
            }
        }

        private void ScreenshotImageWithActionButtons_Loaded(object sender, RoutedEventArgs e)
        {
            RaisePropertyChanged("ScreenshotData");
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            StartAnimation("showAnimation");
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            StartAnimation("hideAnimation");
        }

        private void StartAnimation(string animationKey)
        {
            if (!IsFullScreen)
            {
                // In the embedded view, the animation is skipped when GetParentOfType, called with
                // a limit of 6, returns a Window.
                if (VisualTreeConfigurator.GetParentOfType(this, new List<Type> { typeof(Window) }, 6) != null)
                {
                    return;
                }
            }

            // The keys "showAnimation" and "hideAnimation" must exist in the dock panel's
            // resources; the cast to Storyboard gives null for a missing key.
            var storyboard = _actionButtonsDockPanel.Resources[animationKey] as Storyboard;
            storyboard.Begin();
        }

        private void Image_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles full screen: the copy closes its window, and the embedded
            // view opens one only if none is open yet.
            if (e.ClickCount == 2)
            {
                if (IsFullScreen)
                {
                    ExitFullScreen(this);
                }
                else if (_fullScreenWindow == null)
                {
                    EnterFullscreen(this);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Set only on the embedded control; the full-screen copy keeps this null.
        /// </summary>
        private Window _fullScreenWindow;
        private ICommand _fullScreenCommand;
        private bool _isFullScreen;
    }
}
