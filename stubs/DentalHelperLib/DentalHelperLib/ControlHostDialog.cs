// Stand-in for the CAD host's DentalHelperLib.ControlHostDialog: hosts one processor control and ends it with accept or reject.
namespace DentalHelperLib
{
    public class ControlHostDialog : System.Windows.Controls.UserControl
    {
        private readonly ControlHostClosedHandler _onClosed;

        // parentControl: the control that opened this one (it stays open beside it).
        public ControlHostDialog(IProcessorControl control, bool showAcceptRejectButtons, ControlHostClosedHandler onClosed = null, IProcessorControl parentControl = null)
        {
            Control = control;
            control.IProcessorControlHostExternal = this;
            Content = control;
            _onClosed = onClosed;
            buttonOK.Click += async (s, e) => await Accept(true);
        }

        // An empty host: the caller puts its own content into grid1 and handles the buttons.
        public ControlHostDialog()
        {
            Content = grid1;
        }

        public System.Windows.Controls.Grid grid1 { get; } = new System.Windows.Controls.Grid();

        public System.Windows.Controls.Button buttonCancel { get; } = new System.Windows.Controls.Button();

        public void Dispose()
        {
            Control?.Dispose();
        }

        // The OK button of the host dialog: it accepts the control and closes the host.
        public System.Windows.Controls.Button buttonOK { get; } = new System.Windows.Controls.Button();

        public IProcessorControl Control { get; }

        public IProcessorControl View => Control;

        public async Task<bool> Accept(bool closeHost, bool runSynchronously = false)
        {
            bool done = await Control.AcceptAsync();
            if (done && closeHost)
                Close(true);
            return done;
        }

        public async Task<bool> Reject(bool closeHost, bool runSynchronously = false)
        {
            bool done = await Control.RejectAsync();
            if (done && closeHost)
                Close(false);
            return done;
        }

        private void Close(bool accepted)
        {
            _onClosed?.Invoke(this, new ControlHostClosedEventArgs(accepted, Control.Processor));
            Control.Dispose();
            System.Windows.Window.GetWindow(this)?.Close();
        }

        public IProcessorControl HostedControl => Control;
    }
}
