// Stand-in for the CAD host's DentalBaseDotNet.MeshPointInfo, a point found on a mesh.
namespace DentalBaseDotNet;

public class MeshPointInfo
{
    public int VertexID { get; set; }
    public Vec3 LocationGlobal { get; set; }
}
