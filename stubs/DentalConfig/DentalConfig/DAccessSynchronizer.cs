// Stand-in for the CAD host's inter-process lock of a program (DentalConfig.DAccessSynchronizer): a named mutex held while the program runs.
namespace DentalConfig
{
    public static class DAccessSynchronizer
    {
        private static Mutex _mutex;

        // Set while the program shuts down.
        public static bool IsShutdown { get; set; }

        public static void InitMutexOnce(object application)
        {
            _mutex ??= new Mutex(false, "DAccessSynchronizer." + application.GetType().Assembly.GetName().Name);
        }

        public static void ApplicationShutdownInfo()
        {
            _mutex?.Dispose();
            _mutex = null;
        }
    }
}
