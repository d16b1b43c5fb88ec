// Stand-in for the CAD host's DentalConfig.ImageHelper: image conversions for WPF.
using System.Windows.Media.Imaging;

namespace DentalConfig;

public static class ImageHelper
{
    // Converts a GDI+ bitmap into a WPF bitmap (through PNG).
    public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
    {
        var stream = new System.IO.MemoryStream();
        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        return ConvertToWpfImage(stream.ToArray());
    }

    // Decodes encoded image bytes (PNG, JPEG, ...); a width scales the image to it.
    public static BitmapImage ConvertToWpfImage(byte[] data, int? width = null)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new System.IO.MemoryStream(data);
        if (width.HasValue)
            image.DecodePixelWidth = width.Value;
        image.EndInit();
        image.Freeze();
        return image;
    }
}
