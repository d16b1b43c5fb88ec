// Stand-in for the CAD host's DentalConfig.IIconProvider (the source of program images by key).
using System.Windows.Media.Imaging;

namespace DentalConfig
{
    public interface IIconProvider
    {
        BitmapSource this[string key] { get; }

        // The icon as a GDI bitmap; null for an unknown key unless throwIfMissing.
        System.Drawing.Bitmap GetBitmap(string key, bool throwIfMissing);

        System.Drawing.Bitmap RecolorIcon(System.Drawing.Bitmap icon, System.Drawing.Color color);

        // Draws a frame of the given width and colour around the icon (filled behind it when fill is set).
        System.Drawing.Bitmap AddFrameToIcon(System.Drawing.Bitmap icon, double frameWidth, System.Drawing.Color color, bool fill);

        // Tints the icon's pixels with the colour, keeping their transparency.
        System.Drawing.Bitmap ColorizeIcon(System.Drawing.Bitmap icon, System.Drawing.Color color);
    }
}
