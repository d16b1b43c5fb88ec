// Stand-in for the CAD host's DentalBaseDotNet.ObjectPartInfo: where the mouse hit a viewer object.
namespace DentalBaseDotNet
{
    public class ObjectPartInfo
    {
        public ObjectPartInfo()
        {
        }

        // The object as a whole.
        public ObjectPartInfo(ViewerObject obj)
        {
            ViewerObject = obj;
        }

        // The given point of the object.
        public ObjectPartInfo(ViewerObject obj, MeshPointInfo point)
        {
            ViewerObject = obj;
            VertexID = point.VertexID;
            LocationGlobal = point.LocationGlobal;
        }

        // The given global location on the object.
        public ObjectPartInfo(ViewerObject obj, bool locationIsGlobal, Vec3 location)
        {
            ViewerObject = obj;
            LocationGlobal = location;
        }

        // The hit of other carried over onto obj; with sameMesh, obj is a copy of the hit mesh and the vertex is kept.
        public ObjectPartInfo(ObjectPartInfo other, ViewerObject obj, bool sameMesh)
        {
            ViewerObject = obj;
            LocationGlobal = other.LocationGlobal;
            VertexID = sameMesh ? other.VertexID : -1;
        }

        public Vec3 LocationGlobal { get; set; }

        // The (mouse) ray that hit the object.
        public Ray RayGlobal { get; set; }
        public Vec3 NormalGlobal { get; set; }

        // The object that was hit.
        public ViewerObject ViewerObject { get; set; }

        public ViewerObject obj { get => ViewerObject; set => ViewerObject = value; }

        public int VertexID { get; set; } = -1;

        // The hit's distance from the origin of the ray that found it.
        public double DistanceToRayOrigin { get; set; }
        public double DistanceToRayOriginIfApplicable => DistanceToRayOrigin;

        public static int CompareObjectPartInfoByDistanceToRayOrigin(ObjectPartInfo a, ObjectPartInfo b) => a.DistanceToRayOrigin.CompareTo(b.DistanceToRayOrigin);

        // The viewer the object was hit in.
        public Viewer Viewer { get; set; }

        public object Tag { get; set; }
        // The mesh vertex that was hit.
        public Vertex Vertex { get; set; }
}
}
