// Stand-in for the CAD host's named mutex helper (DentalConfig.Utils.Threading.MutexHelper).
namespace DentalConfig.Utils.Threading
{
    public static class MutexHelper
    {
        public static bool GetMutex(string name, ref Mutex mutex, TimeSpan timeout = default)
        {
            var candidate = mutex ?? new Mutex(false, name);
            try
            {
                if (candidate.WaitOne(timeout))
                {
                    mutex = candidate;
                    return true;
                }
            }
            catch (AbandonedMutexException)
            {
                mutex = candidate;
                return true;
            }

            if (mutex == null)
            {
                candidate.Dispose();
            }

            return false;
        }

        public static void ReleaseMutex(ref Mutex mutex)
        {
            if (mutex == null)
            {
                return;
            }

            mutex.ReleaseMutex();
            mutex.Dispose();
            mutex = null;
        }
    }
}
