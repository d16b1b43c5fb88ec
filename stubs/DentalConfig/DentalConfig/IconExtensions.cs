// Stand-in for the CAD host's icon helper (DentalConfig): a GDI icon as a WPF image.
using System.Drawing;
using System.Windows.Media;
using DentalConfig.Extensions;

namespace DentalConfig
{
    public static class IconExtensions
    {
        public static ImageSource ToImageSource(this Icon icon)
        {
            using var bitmap = icon.ToBitmap();
            return bitmap.ToBitmapSource();
        }
    }
}
