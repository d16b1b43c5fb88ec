// Stand-in for the CAD host's wait cursor lock (DentalBaseDotNet.HourGlassHolder): shows the wait cursor until disposed.
using System.Windows.Input;

namespace DentalBaseDotNet
{
    public class HourGlassHolder : IDisposable
    {
        private readonly System.Windows.Input.Cursor _previous;

        // The host's hour glass shows the text; the wait cursor here shows none.
        public HourGlassHolder(string text) : this(false)
        {
        }

        public HourGlassHolder(bool forceUpdate = false)
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }

        // Takes the wait cursor away until disposed (e.g. while a modal dialog is open).
        public class TemporaryDisabledLock : IDisposable
        {
            private readonly System.Windows.Input.Cursor _previous;

            public TemporaryDisabledLock()
            {
                _previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
            }

            public void Dispose()
            {
                Mouse.OverrideCursor = _previous;
            }
        }
    }
}
