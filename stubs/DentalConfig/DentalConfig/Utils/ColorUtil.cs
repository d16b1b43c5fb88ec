// Stand-in for the CAD host's colour helpers (DentalConfig.Utils.ColorUtil).
using Color = System.Windows.Media.Color;

namespace DentalConfig.Utils
{
    public static class ColorUtil
    {
        // Perceived brightness (ITU-R BT.601 weights) above half scale.
        public static bool IsHighLuminanceColor(Color c) => 0.299 * c.R + 0.587 * c.G + 0.114 * c.B > 127.5;
    }
}
