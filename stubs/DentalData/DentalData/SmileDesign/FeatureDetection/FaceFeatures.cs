// Stand-in for the CAD host's DentalData.SmileDesign.FeatureDetection.FaceFeatures: the face features found on a photo, in its pixels.
using DentalBaseDotNet;

namespace DentalData.SmileDesign.FeatureDetection;

public class FaceFeatures
{
    public Vec3 LeftEye { get; set; }
    public Vec3 RightEye { get; set; }
    public Vec3 LeftMouthCorner { get; set; }
    public Vec3 RightMouthCorner { get; set; }
    // The outline of the lips, left to right.
    public List<Vec3> MouthVertices { get; set; } = new List<Vec3>();
}
