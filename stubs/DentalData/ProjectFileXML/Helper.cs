// Stand-in for the CAD host's ProjectFileXML.Helper, a smile design helper (lip curve, planes, proportion guide, curve) of a
// treatment image set.
using DentalBaseDotNet;

namespace ProjectFileXML;

public class Helper
{
    public string HelperType { get; set; }
    public string ImageFilename { get; set; }
    public List<Vec3> ControlPoints { get; set; } = new List<Vec3>();
    public Vec3 Center { get; set; }
    public Vec3 Orientation { get; set; }
    public Matrix4 ViewOrientation { get; set; }
    public Vec3 RotationControl { get; set; }
    public Vec3 RotationControlDirection { get; set; }
    public Vec3 RotationControl2Direction { get; set; }
    public double Width { get; set; }
    public double? WidthMax { get; set; }
    public double Height { get; set; }
    public double Scale { get; set; }
    public double SplineScaling { get; set; }
    public string ProportionGuide { get; set; }
    public bool? isUpperHelperCurve { get; set; }
    public bool? isLowerHelperCurve { get; set; }
}
