// Stand-in for the CAD host's DentalBaseDotNet.ViewerMouseEventArgs: a mouse event on a viewer object.
namespace DentalBaseDotNet
{
    public class ViewerMouseEventArgs : EventArgs
    {
        public System.Windows.Forms.MouseButtons Button { get; set; }

        // The viewer's mouse event behind this one.
        public System.Windows.Forms.MouseEventArgs MouseEventArgs { get; set; }

        public ObjectPartInfo ObjectPartInfo { get; set; }

        public KeyModifiers ModifierKeys { get; set; }

        public ViewerObject ViewerObject { get; set; }

        // Set by a handler so the viewer passes the event on to no further handler.
        public bool IgnoreFurtherEvents { get; set; }
    }
}
