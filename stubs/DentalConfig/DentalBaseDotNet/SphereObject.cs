// Stand-in for the CAD host's DentalBaseDotNet.SphereObject, a marker object of a viewer: a sphere at a location (no mesh).
namespace DentalBaseDotNet
{
    public class SphereObject : ViewerObject
    {
        public SphereObject(object viewerOrScene) : base(viewerOrScene) { }

        public SphereObject(Viewer viewer, Vec3 location, double radius, bool lighting = true) : base(viewer)
        {
            Location = location;
            Radius = radius;
            Lighting = lighting;
        }

        public double Radius { get; set; }

        // The radius the sphere was last drawn with (0: not drawn).
        public double LastDrawRadius { get; set; }

        // The label shown beside the sphere and its size.
        public string Text { get; set; }
        public double FontSize { get; set; }

        public new Vec3 Location
        {
            get => base.Location;
            set => MatrixToWorld = Matrix4.Translation(value);
        }
    }
}
