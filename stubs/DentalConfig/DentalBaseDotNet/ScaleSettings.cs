// Stand-in for the host's viewer scale/grid settings.
namespace DentalBaseDotNet
{
    public class ScaleSettings
    {
        public bool DrawInForeground { get; set; }
        // Whether the grid (scale) is drawn.
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; }
        public bool GridEnabled { get; set; }
        public System.Drawing.Color GridCMColor { get; set; }
        public System.Drawing.Color GridColor { get; set; }
    }
}
