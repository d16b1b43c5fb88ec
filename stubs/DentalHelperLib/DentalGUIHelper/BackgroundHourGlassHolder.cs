// Stand-in for the CAD host's busy cursor holder (DentalGUIHelper.BackgroundHourGlassHolder): counts the holders; the host shows the hour glass while any is held.
namespace DentalGUIHelper
{
    public sealed class BackgroundHourGlassHolder : IDisposable
    {
        private static int _held;
        private int _disposed;

        public BackgroundHourGlassHolder() => Interlocked.Increment(ref _held);

        public static bool IsHeld => Volatile.Read(ref _held) > 0;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                Interlocked.Decrement(ref _held);
        }
    }
}
