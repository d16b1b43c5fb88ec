// Stand-in for the CAD host's DentalData.ImageDerivativeExtensions: the file extensions of an image's derivatives.
namespace DentalData;

public static class ImageDerivativeExtensions
{
    // The extension of the image's TSI derivative.
    public const string TSIExt = ".tsi";
}
