// Stand-in for the CAD host's welnoDor.solverenGlobals: the program's environment (its UI dispatcher) and licence manager.
using System.Windows.Threading;

namespace welnoDor;

public static class solverenGlobals
{
    public static class SystemEnvironment
    {
        public static Environment Current { get; } = new Environment();
    }

    public class Environment
    {
        // Runs the action on the program's UI thread and waits for it; without an application it runs here.
        public bool Direct(Action action, DispatcherPriority priority)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action, priority);
            return true;
        }
    }

    public static class LicenseManager
    {
        // The product name and version of the running program.
        public static string getProductAndVersionName() => System.Reflection.Assembly.GetEntryAssembly()?.GetName().ToString();
    }
}
