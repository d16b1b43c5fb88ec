// Stand-in for the CAD host's icon store (DentalConfig.IconProvider): images registered by key; an unknown key gives null.
using System.Windows.Media.Imaging;

namespace DentalConfig
{
    public class IconProvider : IIconProvider
    {
        public Dictionary<string, BitmapSource> Icons { get; } = new Dictionary<string, BitmapSource>();

        public BitmapSource this[string key] => Icons.GetValueOrDefault(key);

        public Dictionary<string, System.Drawing.Bitmap> Bitmaps { get; } = new Dictionary<string, System.Drawing.Bitmap>();

        public System.Drawing.Bitmap GetBitmap(string key, bool throwIfMissing)
        {
            if (key != null && Bitmaps.TryGetValue(key, out var bitmap))
                return bitmap;
            if (throwIfMissing)
                throw new KeyNotFoundException(key);
            return null;
        }

        // No recolouring here: the icon is returned as it is.
        public System.Drawing.Bitmap RecolorIcon(System.Drawing.Bitmap icon, System.Drawing.Color color) => icon;
    }
}
