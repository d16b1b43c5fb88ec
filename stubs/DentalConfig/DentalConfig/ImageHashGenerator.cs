// Stand-in for the CAD host's DentalConfig.ImageHashGenerator: a fingerprint of an image's pixels.
using System.Security.Cryptography;
using System.Windows.Media.Imaging;

namespace DentalConfig;

public class ImageHashGenerator
{
    private readonly HashAlgorithm _hashAlgorithm;

    public ImageHashGenerator(HashAlgorithm hashAlgorithm)
    {
        _hashAlgorithm = hashAlgorithm;
    }

    public string CalculateHash(BitmapSource image)
    {
        var converted = new FormatConvertedBitmap(image, System.Windows.Media.PixelFormats.Bgra32, null, 0);
        int stride = converted.PixelWidth * 4;
        var pixels = new byte[stride * converted.PixelHeight];
        converted.CopyPixels(pixels, stride, 0);
        return Convert.ToHexString(_hashAlgorithm.ComputeHash(pixels));
    }
}
