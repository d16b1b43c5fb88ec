// Stand-in for the CAD host's DentalBaseDotNet.CylinderObject, a marker object of a viewer.
namespace DentalBaseDotNet
{
    public class CylinderObject : ViewerObject
    {
        public CylinderObject(object viewerOrScene) : base(viewerOrScene) { }

        // A cylinder of the radius around the axis through center, reaching halfLength to each side.
        public CylinderObject(Viewer viewer, Vec3 center, double radius, Vec3 axis, double halfLength, bool lighting) : base(viewer)
        {
            MatrixToWorld = Matrix4.Translation(center);
            Radius = radius;
            Axis = axis;
            HalfLength = halfLength;
            Lighting = lighting;
        }

        public double Radius { get; set; }
        public Vec3 Axis { get; set; }
        public Vec3 AxisDirection { get => Axis; set => Axis = value; }
        public double HalfLength { get; set; }
    }
}
