// Stand-in for the CAD host's DentalHelperLib.Util.SatelliteWindowFactory: makes the tool windows that stick to a main window.
namespace DentalHelperLib.Util
{
    public static class SatelliteWindowFactory
    {
        public static DentalToolWindow Create(System.Windows.Window owner, System.Windows.UIElement content, string title = null, System.Windows.Style style = null, DentalConfig.AnchorPositon targetAnchorPosition = DentalConfig.AnchorPositon.Flexible)
        {
            var window = new DentalToolWindow(owner, null, content, title) { AnchorPositon = targetAnchorPosition };
            if (style != null)
                window.Style = style;
            return window;
        }
    }
}
