// Stand-in for the CAD host's ProjectFileXML boundary curve of an image: a named outline (e.g. "MouthCutOut") on the image.
using DentalBaseDotNet;

namespace ProjectFileXML;

public class ImageBoundaryCurve
{
    public string BoundaryType { get; set; }
    public List<Vec3> BoundaryCurve { get; set; } = new List<Vec3>();

    // The outline in pixel coordinates of the image.
    public List<System.Windows.Point> BoundaryCurve2D { get; set; } = new List<System.Windows.Point>();

    // How far the cut-out piece is moved off the image.
    public Vec3? DisplacementVector { get; set; }
    public bool DisplacementVectorSpecified { get; set; }
}
