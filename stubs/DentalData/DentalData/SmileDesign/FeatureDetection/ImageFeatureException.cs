// Stand-in for the CAD host's DentalData.SmileDesign.FeatureDetection.ImageFeatureException: a face feature was not found on an image.
namespace DentalData.SmileDesign.FeatureDetection;

public class ImageFeatureException : Exception
{
    public ImageFeatureException(string message) : base(message) { }
}
