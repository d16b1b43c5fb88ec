// Stand-in for the CAD host's DentalBaseDotNet.RectangleObject: a rectangle in the viewer given by a corner and two sides.
namespace DentalBaseDotNet;

public class RectangleObject : ViewerObject
{
    public RectangleObject(Viewer viewer, Vec3 corner, Vec3 side1, Vec3 side2) : base(viewer)
    {
        Corner = corner;
        Side1 = side1;
        Side2 = side2;
    }

    public Vec3 Corner { get; }
    public Vec3 Side1 { get; }
    public Vec3 Side2 { get; }
}
