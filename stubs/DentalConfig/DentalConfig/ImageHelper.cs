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

    // Renders the element at the given pixel size (it is measured and arranged to it first) into a bitmap of 96 dpi.
    public static BitmapSource RenderFrameworkElement(System.Windows.FrameworkElement element, double width, double height, bool freeze)
    {
        var size = new System.Windows.Size(width, height);
        element.Measure(size);
        element.Arrange(new System.Windows.Rect(size));
        element.UpdateLayout();
        var bitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        bitmap.Render(element);
        if (freeze)
            bitmap.Freeze();
        return bitmap;
    }

    // The image encoded as PNG.
    public static byte[] ToByteArray(BitmapSource image)
    {
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = new System.IO.MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    // Converts a WPF bitmap into a GDI+ bitmap (through PNG); null stays null.
    public static System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource source)
    {
        if (source == null)
            return null;
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(source));
        var stream = new System.IO.MemoryStream();
        encoder.Save(stream);
        stream.Position = 0;
        return new System.Drawing.Bitmap(stream);
    }
}
