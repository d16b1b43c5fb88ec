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
    }
}
