// Stand-in for the CAD host's DentalData.SmileDesign.PhotoIntegrationData: how the jaw is placed in a photo (the lower jaw's
// move, the lip line, the camera's far clip), as the smile photo service returns it.
using DentalBaseDotNet;

namespace DentalData.SmileDesign;

public class PhotoIntegrationData
{
    public PhotoIntegrationData()
    {
    }

    // A copy of the data.
    public PhotoIntegrationData(PhotoIntegrationData other)
    {
        LowerJawTransform = other.LowerJawTransform;
        LipSplinePoints = other.LipSplinePoints?.ToList();
        FarClip = other.FarClip;
    }

    public Matrix4 LowerJawTransform { get; set; } = Matrix4.Identity;

    public List<Vec3> LipSplinePoints { get; set; }

    public double FarClip { get; set; }
}
