// Stand-in for the CAD host's DentalBaseDotNet.ViewerMouseEventArgs: a mouse event on a viewer object.
namespace DentalBaseDotNet
{
    public class ViewerMouseEventArgs : EventArgs
    {
        public ViewerMouseEventArgs()
        {
        }

        // The event of the given mouse event over the given object part.
        public ViewerMouseEventArgs(ObjectPartInfo objectPartInfo, System.Windows.Forms.MouseEventArgs mouseEventArgs)
        {
            ObjectPartInfo = objectPartInfo;
            MouseEventArgs = mouseEventArgs;
            Button = mouseEventArgs.Button;
            ViewerObject = objectPartInfo?.obj;
        }

        public System.Windows.Forms.MouseButtons Button { get; set; }

        // The viewer's mouse event behind this one.
        public System.Windows.Forms.MouseEventArgs MouseEventArgs { get; set; }

        public ObjectPartInfo ObjectPartInfo { get; set; }

        // The position of the mouse event in the viewer.
        public int X => MouseEventArgs?.X ?? 0;
        public int Y => MouseEventArgs?.Y ?? 0;
        public System.Drawing.Point Location => MouseEventArgs?.Location ?? System.Drawing.Point.Empty;

        public KeyModifiers ModifierKeys { get; set; }

        public ViewerObject ViewerObject { get; set; }

        // Set by a handler so the viewer passes the event on to no further handler.
        public bool IgnoreFurtherEvents { get; set; }
    }
}
