// Stand-in for WPF's System.Windows.Threading.DispatcherTimer at test run time (no message loop runs here: Start and Stop only switch IsEnabled).
namespace System.Windows.Threading;

public class DispatcherTimer
{
    public bool IsEnabled { get; set; }

    public TimeSpan Interval { get; set; }

    // Raised by the dispatcher loop, which tests don't run.
    public event EventHandler Tick;

    public void Start()
    {
        IsEnabled = true;
    }

    public void Stop()
    {
        IsEnabled = false;
    }
}
