// Stand-in for the CAD host's DentalData.SmileDesign.FeatureDetection.FaceFeatureDetector: finds eyes and mouth on a photo.
namespace DentalData.SmileDesign.FeatureDetection;

public class FaceFeatureDetector
{
    // The host's detector model finds the features; no model is shipped here, so no face is found.
    public virtual FaceFeatures Detect(Image2DPart image) => throw new ImageFeatureException("No face feature detector available.");
}
