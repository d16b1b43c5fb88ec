/*
 * Notification window with two buttons whose text properties take translation keys and store the
 * translated text. The left button records OK and the right button records Cancel in
 * MessageBoxResult and closes the window, so the caller reads MessageBoxResult after closing; it
 * stays None if the window closes any other way. AdditionalControl puts an extra element into the
 * window without translation, and a left mouse press anywhere drags the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using DentalConfig;
using DentalGUIHelper;

namespace DentalProcessorControls.Utility.ScreenshotImageEditor
{
    public partial class ScreenshotImageEditorNotificationWindow : Window, INotifyPropertyChanged
    {
        public string LeftButtonText
        {
            get 
            { 
                return _leftButtonText; 
            }
            set 
            {
                // The setter translates its value, so it expects a key; assigning the getter's
                // result back would look up already translated text as a key.
                _leftButtonText = ConfigBase.Translation[value];
                RaisePropertyChanged("LeftButtonText");
            }
        }

        public string RightButtonText
        {
            get {
                return _rightButtonText;
            }
            set 
            { 
                _rightButtonText = ConfigBase.Translation[value];
                RaisePropertyChanged("RightButtonText");
            }
        }

        public string NotificationTitle
        {
            get
            {
                return _notificationTitle;
            }
            set
            {
                _notificationTitle = ConfigBase.Translation[value];
                RaisePropertyChanged("NotificationTitle");
            }
        }

        public string NotificationCaption
        {
            get
            {
                return _notificationCaption;
            }
            set
            {
                _notificationCaption = ConfigBase.Translation[value];
                RaisePropertyChanged("NotificationCaption");
            }
        }

        /// <summary>
        /// Unlike the text properties, this element is stored as given.
        /// </summary>
        public FrameworkElement AdditionalControl
        {
            get 
            { 
                return _additionalControl; 
            }
            set 
            { 
                _additionalControl = value;
                RaisePropertyChanged("AdditionalControl");
            }
        }

        public ICommand LeftButtonCommand
        {
            get 
            { 
                return _leftButtonCommand; 
            }
            set 
            {
                _leftButtonCommand = value;
                RaisePropertyChanged("LeftButtonCommand");
            }
        }

        public ICommand RightButtonCommand
        {
            get
            {
                return _rightButtonCommand;
            }
            set
            {
                _rightButtonCommand = value;
                RaisePropertyChanged("RightButtonCommand");
            }
        }

        public MessageBoxResult MessageBoxResult { get; private set; }

        /// <summary>
        /// The default button keys and commands are set after InitializeComponent, and each raises
        /// PropertyChanged for any binding that already exists.
        /// </summary>
        public ScreenshotImageEditorNotificationWindow(Window owner)
        {
            Owner = owner;

            InitializeComponent();

            LeftButtonText = "ScreenshotImageEditorNotificationWindow.Ok";
            RightButtonText = "ScreenshotImageEditorNotificationWindow.Cancel";

            LeftButtonCommand = new RelayCommand(LeftButton);
            RightButtonCommand = new RelayCommand(RightButton);
        }

        private void LeftButton(object o)
        {
            // The result is stored before Close so it can be read as soon as the window has
            // closed.
            MessageBoxResult = MessageBoxResult.OK;
            Close();
        }

        private void RightButton(object o)
        {
            MessageBoxResult = MessageBoxResult.Cancel;
            Close();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be pressed, which holds inside this override; the
            // base handler is not called.
            DragMove();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private string _leftButtonText;
        private string _rightButtonText;

        private string _notificationTitle;
        private string _notificationCaption;

        private FrameworkElement _additionalControl;

        private ICommand _leftButtonCommand;
        private ICommand _rightButtonCommand;

    }
}
