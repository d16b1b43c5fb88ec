// Stand-in for WPF's System.Windows.Threading.Dispatcher (type identity only; no message loop runs here).
namespace System.Windows.Threading;

public class Dispatcher
{
}
