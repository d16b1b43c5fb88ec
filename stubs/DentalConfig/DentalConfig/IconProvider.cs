// Stand-in for the CAD host's icon store (DentalConfig.IconProvider): images registered by key; an unknown key gives null.
using System.Windows.Media.Imaging;

namespace DentalConfig
{
    public class IconProvider : IIconProvider
    {
        public Dictionary<string, BitmapSource> Icons { get; } = new Dictionary<string, BitmapSource>();

        public BitmapSource this[string key] => Icons.GetValueOrDefault(key);
    }
}
