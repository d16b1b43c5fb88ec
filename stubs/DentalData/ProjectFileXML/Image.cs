// Stand-in for the CAD host's ProjectFileXML.Image, an image entry of a treatment image set file.
using DentalBaseDotNet;

namespace ProjectFileXML;

public class Image
{
    public string Filename { get; set; }
    public string DisplayName { get; set; }
    public string ImageType { get; set; }
    public bool? IsRegisteredToJawScanData { get; set; }
    public bool AutodetectDepth { get; set; }
    public Vec3 TopLeft;
    public Vec3 TopRight;
    public Vec3 BottomLeft;
    public Vec3 BottomRight { get; set; }
    public Vec3 ViewAxisX { get; set; }
    public Vec3 ViewAxisY { get; set; }
    public Vec3 ViewDirection { get; set; }
    public Vec3? EyeLeftLocation { get; set; }
    public Vec3? EyeRightLocation { get; set; }
    public Vec3? FovFocalPoint { get; set; }
    public double? DistanceToCamera { get; set; }
    public string RealisticPreviewImageHash { get; set; }
    public bool? ApplyImage2DToArticulatorCoordinateSystem { get; set; }
    public List<ImageBoundaryCurve> BoundaryCurves { get; set; } = new List<ImageBoundaryCurve>();
}
