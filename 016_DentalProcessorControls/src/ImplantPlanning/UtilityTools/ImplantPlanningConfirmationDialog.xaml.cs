/*
 * A two-button confirmation dialog that binds its XAML to its own properties and reports which
 * button was pressed through DialogResult. The caller sets Title, Message, DialogIcon and the
 * other options, then calls ShowDialog, which wraps the control in a DentalToolWindowBase owned by
 * the calling control's window. Each button command records OK or Cancel and closes that host
 * window. While the dialog is open, the calling control can be disabled, and a Closing handler
 * enables it again.
 */
using DentalConfig;
using DentalGUIHelper;
using DentalHelperLib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace DentalProcessorControls.ImplantPlanning.UtilityTools
{
    /// <summary>
    /// Interaction logic for ImplantPlanningConfirmationDialog.xaml
    /// </summary>
    public partial class ImplantPlanningConfirmationDialog : UserControl, INotifyPropertyChanged
    {
        private bool _showTitleBar = true;
        private string _leftButtonText, _rightButtonText, _title, _message;
        private BitmapSource _icon;
        private MessageBoxImage _dialogIcon;
        private IProcessorControl _callingProcessorControl;
        /// <summary>
        /// Null keeps the host window's default placement; ShowDialog copies this value to the host
        /// before showing it.
        /// </summary>
        public Point? StartupLocationOrNullForDefault;
        private bool _disableCallingProcessorControlWhenShown;

        private ICommand _leftButtonCommand, _rightButtonCommand;

        public ImplantPlanningConfirmationDialog()
        {
            InitializeComponent();
            // The data context is set after InitializeComponent, so the XAML bindings resolve
            // against this control's own properties.
            this.DataContext = this;
            DentalConfig.VisualTreeConfigurator.Walk(this);
            // These default button captions come from the translation table; a caller can
            // overwrite them after construction, and each set raises PropertyChanged.
            LeftButtonText = DentalConfig.ConfigBase.Translation["Ok"];
            RightButtonText = DentalConfig.ConfigBase.Translation["Cancel"];
            LeftButtonCommand = new DentalGUIHelper.RelayCommand(LeftButton_Click);
            RightButtonCommand = new DentalGUIHelper.RelayCommand(RightButton_Click);
        }

        public string LeftButtonText
        {
            get { return _leftButtonText; }
            set { _leftButtonText = value; RaisePropertyChanged(); }
        }

        public string RightButtonText
        {
            get { return _rightButtonText; }
            set { _rightButtonText = value; RaisePropertyChanged(); }
        }

        public string Title
        {
            get
            {
                return _title;
            }

            set
            {
                _title = value;
                RaisePropertyChanged();
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                _message = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This stays at MessageBoxResult.None, the enum default, until one of the button commands
        /// runs.
        /// </summary>
        public MessageBoxResult DialogResult
        {
            get;
            private set;
        }

        public BitmapSource Icon
        {
            get { return _icon; }
        }

        public MessageBoxImage DialogIcon
        {
            get { return _dialogIcon; }
            set
            {
                _dialogIcon = value;
                // The image kind is turned into a keyword, and the bitmap is looked up in the
                // config icon table under that keyword; Icon and IsIconAvailable read the field
                // set here.
                string iconKeyWord = DentalConfig.SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(value);
                _icon = (BitmapSource)DentalConfig.ConfigBase.Icon[iconKeyWord];
            }
        }

        public bool IsIconAvailable
        {
            get { return Icon != null; }
        }

        public IProcessorControl CallingProcessorControl
        {
            get { return _callingProcessorControl; }
            set
            {
                _callingProcessorControl = value;
            }
        }

        public bool DisableCallingProcessorControlWhenShown
        {
            get
            {
                return _disableCallingProcessorControlWhenShown;
            }

            set
            {
                _disableCallingProcessorControlWhenShown = value;
            }
        }

        public ICommand LeftButtonCommand
        {
            get { return _leftButtonCommand; }
            set { _leftButtonCommand = value; RaisePropertyChanged(); }
        }

        public ICommand RightButtonCommand
        {
            get { return _rightButtonCommand; }
            set { _rightButtonCommand = value; RaisePropertyChanged(); }
        }

        public bool ShowTitleBar
        {
            get
            {
                return _showTitleBar;
            }
            set
            {
                _showTitleBar = value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// The result is recorded before the host is closed, so it is already set when ShowDialog's
        /// caller reads it. If the control is not held directly by a DentalToolWindowBase, only the
        /// result is set.
        /// </summary>
        private void LeftButton_Click(object o)
        {
            this.DialogResult = MessageBoxResult.OK;

            if (this.Parent is DentalToolWindowBase toolWindowBase)
            {
                toolWindowBase.CloseFromOutsideCodeBehind(false);
            }
        }

        private void RightButton_Click(object o)
        {
            // This mirrors the left button but records Cancel.
            this.DialogResult = MessageBoxResult.Cancel;

            if (this.Parent is DentalToolWindowBase toolWindowBase)
            {
                toolWindowBase.CloseFromOutsideCodeBehind(false);
            }
        }

        public void ShowDialog()
        {
            // The owner is the window that contains the calling control, or null when no calling
            // control is set.
            DentalToolWindowBase toolWindowBase = new DentalGUIHelper.DentalToolWindowBase(CallingProcessorControl != null ? Window.GetWindow(CallingProcessorControl) : null, this, Title, this.GetType().ToString());
            if (toolWindowBase != null)
            {
                toolWindowBase.ShowTitleBar = ShowTitleBar;
                // The Closing handler is attached before the window is shown, so the calling
                // control is re-enabled when this window closes.
                toolWindowBase.Closing += OnClosing;
                // The calling control is disabled only when both a calling control and
                // DisableCallingProcessorControlWhenShown are set.
                if (CallingProcessorControl != null && DisableCallingProcessorControlWhenShown)
                {
                    CallingProcessorControl.IsEnabled = false;
                }

                toolWindowBase.StartupLocationOrNullForDefault = this.StartupLocationOrNullForDefault;
                toolWindowBase.ShowDialog();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // This enables the calling control whenever one is set, whether or not ShowDialog
            // disabled it.
            if (CallingProcessorControl != null)
            {
                CallingProcessorControl.IsEnabled = true;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for its own property without passing a string.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
