// Stand-in for the CAD host's DentalData.MeshWay: a way of vertex indices over a part's mesh.
namespace DentalData
{
    public class MeshWay : List<int>
    {
        // The longest boundary of the part's mesh; the stand-in keeps no mesh connectivity, so the way is empty.
        public static MeshWay GetLongestBoundary(ToothPart part) => new MeshWay();
        // The points of the way in world coordinates.
        public List<DentalBaseDotNet.Vec3> Points { get; set; } = new List<DentalBaseDotNet.Vec3>();

        // The longest boundary whose labels match; the host's mesh analysis is absent, so an empty way.
        public static MeshWay GetLongestBoundary(ToothPart part, DentalBaseDotNet.FeatureLabel excluded, DentalBaseDotNet.FeatureLabel preferred) => new MeshWay();
    }
}
