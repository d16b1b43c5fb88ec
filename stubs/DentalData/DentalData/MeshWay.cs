// Stand-in for the CAD host's DentalData.MeshWay: a way of vertex indices over a part's mesh.
namespace DentalData
{
    public class MeshWay : List<int>
    {
        // The longest boundary of the part's mesh; the stand-in keeps no mesh connectivity, so the way is empty.
        public static MeshWay GetLongestBoundary(ToothPart part) => new MeshWay();
    }
}
