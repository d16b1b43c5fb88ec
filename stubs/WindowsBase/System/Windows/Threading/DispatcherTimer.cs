// Stand-in for WPF's System.Windows.Threading.DispatcherTimer at test run time (no message loop runs here: Start and Stop only switch IsEnabled).
namespace System.Windows.Threading;

public class DispatcherTimer
{
    public bool IsEnabled { get; set; }

    public void Start()
    {
        IsEnabled = true;
    }

    public void Stop()
    {
        IsEnabled = false;
    }
}
