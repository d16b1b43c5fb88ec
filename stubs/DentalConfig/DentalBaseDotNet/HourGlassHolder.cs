// Stand-in for the CAD host's wait cursor lock (DentalBaseDotNet.HourGlassHolder): shows the wait cursor until disposed.
using System.Windows.Input;

namespace DentalBaseDotNet
{
    public class HourGlassHolder : IDisposable
    {
        private readonly System.Windows.Input.Cursor _previous;

        public HourGlassHolder(bool forceUpdate = false)
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }
}
