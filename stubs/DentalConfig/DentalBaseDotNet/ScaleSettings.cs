// Stand-in for the host's viewer scale/grid settings.
namespace DentalBaseDotNet
{
    public class ScaleSettings
    {
        public bool DrawInForeground { get; set; }
        // Whether the grid (scale) is drawn.
        public bool Visible { get; set; } = true;
    }
}
