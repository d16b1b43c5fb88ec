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

        public System.Drawing.Bitmap AddFrameToIcon(System.Drawing.Bitmap icon, double width, System.Drawing.Color color, bool fill)
        {
            int frameWidth = (int)Math.Round(width);
            var framed = new System.Drawing.Bitmap(icon.Width + 2 * frameWidth, icon.Height + 2 * frameWidth);
            using (var g = System.Drawing.Graphics.FromImage(framed))
            {
                if (fill)
                    g.Clear(color);
                else
                    using (var pen = new System.Drawing.Pen(color, frameWidth))
                        g.DrawRectangle(pen, frameWidth / 2f, frameWidth / 2f, framed.Width - frameWidth, framed.Height - frameWidth);
                g.DrawImage(icon, frameWidth, frameWidth, icon.Width, icon.Height);
            }
            return framed;
        }

        public System.Drawing.Bitmap ColorizeIcon(System.Drawing.Bitmap icon, System.Drawing.Color color)
        {
            var tinted = new System.Drawing.Bitmap(icon.Width, icon.Height);
            for (int y = 0; y < icon.Height; y++)
                for (int x = 0; x < icon.Width; x++)
                    tinted.SetPixel(x, y, System.Drawing.Color.FromArgb(icon.GetPixel(x, y).A, color));
            return tinted;
        }

        // Converts a WPF bitmap into a GDI+ bitmap (through PNG).
        public static System.Drawing.Bitmap BitmapWPFToBitmap(BitmapSource source)
        {
            var stream = new System.IO.MemoryStream();
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            encoder.Save(stream);
            stream.Position = 0;
            return new System.Drawing.Bitmap(stream);
        }
    }
}
