// Stand-in for the CAD host's DentalBaseDotNet.ObjectPartInfo: where the mouse hit a viewer object.
namespace DentalBaseDotNet
{
    public class ObjectPartInfo
    {
        public Vec3 LocationGlobal { get; set; }
        public Vec3 NormalGlobal { get; set; }

        // The object that was hit.
        public ViewerObject ViewerObject { get; set; }
        public int VertexID { get; set; } = -1;
    }
}
