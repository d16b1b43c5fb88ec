// Stand-in for the CAD host's DentalGUIHelper.HourGlassHolder: shows the wait cursor until disposed.
using System.Windows.Input;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;

namespace DentalGUIHelper
{
    public class HourGlassHolder : IDisposable
    {
        private readonly Cursor previous;

        public HourGlassHolder()
        {
            previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose() => Mouse.OverrideCursor = previous;
    }
}
