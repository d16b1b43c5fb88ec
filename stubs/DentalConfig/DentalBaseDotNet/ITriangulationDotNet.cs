// Stand-in for the CAD host's DentalBaseDotNet.ITriangulationDotNet, the geometry kernel's point cloud triangulation.
namespace DentalBaseDotNet;

public interface ITriangulationDotNet
{
    ViewerObject TriangulatePointCloud(ViewerObject pointCloud, Vec4 viewPlane, double maxEdgeLength, bool closeHoles);
}
