// Stand-in for the CAD host's DentalBaseDotNet.MeshFactoryDotNet (no geometry kernel: objects carry no mesh).
namespace DentalBaseDotNet;

public static class MeshFactoryDotNet
{
    public static ViewerObject CreateSphere(Viewer viewer, double radius) => new(viewer) { BoundingBox = new OBox3(Vec3.Zero, Vec3.AxisX * radius, Vec3.AxisY * radius, Vec3.AxisZ * radius) };

    /// <summary>Cuts away the mesh in front of the plane; with no mesh only the bounding box is trimmed.</summary>
    public static void CutMeshByPlane(ViewerObject mesh, CPlane plane, bool keepBack) => mesh.BoundingBox.TrimByPlane(plane);
}
