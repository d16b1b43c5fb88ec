// Stand-in for the CAD host's mesh factory (DentalBaseDotNet.MeshFactoryDotNet): makes the objects with their bounds, no mesh.
using DentalData;

namespace DentalBaseDotNet
{
    public static class MeshFactoryDotNet
    {
        // Joins or cuts the second mesh into the first: the kernel is absent, so nothing is changed and no result is given.
        public static RetVal BooleanOperationOnMesh(BooleanOperationType operation, ViewerObject target, ViewerObject other, object options) => RetVal.NOT_INITIALIZED;

        public static ViewerObject CreateSphere(Viewer viewer, double radius, int subdivisions)
            => CreateSphere(viewer, radius);

        // A disk in the XY plane around the origin (no mesh).
        public static ViewerObject CreateDisk(Viewer viewer, double radius, int segments, double thickness)
            => new ViewerObject(viewer) { BoundingBox = new OBox3(Vec3.Zero, Vec3.AxisX * radius, Vec3.AxisY * radius, Vec3.AxisZ * thickness / 2) };

        // A mesh sharing the part's mesh data: the given target, or a new object in the part's viewer; only the mesh counts and bounds are copied.
        public static ViewerObject CreateSharedMesh(ViewerObject vObjToMirrorShared, ViewerObject meshToHarden)
        {
            var source = vObjToMirrorShared;
            var target = meshToHarden ?? new ViewerObject(source.Viewer);
            target.CopyMeshFrom(source);
            target.IsMeshObject = true;
            target.SharedMeshSource = source;
            return target;
        }
        public static ViewerObject CreateSphere(Viewer viewer, double radius)
            => new ViewerObject(viewer) { BoundingBox = new OBox3(Vec3.Zero, Vec3.AxisX * radius, Vec3.AxisY * radius, Vec3.AxisZ * radius) };

        // Cuts away the mesh in front of the plane; with no mesh only the bounding box is trimmed.
        public static void CutMeshByPlane(ViewerObject mesh, CPlane plane, bool keepBack) => mesh.BoundingBox.TrimByPlane(plane);

        // A square patch from -1 to 1 in the XY plane.
        public static ViewerObject CreatePlanePatch(Viewer scene, bool withTexCoords)
        {
            return new ViewerObject { BoundingBoxO = new OBox3(Vec3.AxisX, Vec3.AxisY, Vec3.Zero) };
        }

        // The same patch, subdivided into the given grid (no mesh), with flat normals if asked.
        public static ViewerObject CreatePlanePatch(Viewer scene, int subdivisionsX, int subdivisionsY, bool withTexCoords = false, bool pFlatNormal = false)
            => CreatePlanePatch(scene, withTexCoords);

        // The center of a sphere of the given radius touching the object at the point: the kernel is absent, so the sphere is
        // centred at the point itself.
        public static Vec3 FindBestCenterForContactSphere(ViewerObject obj, ViewerObject sphere, float radius, Vec3 point) => point;

        public static ViewerObject CreateTriangleSubdivision(Scene scene, Vec3 p1, Vec3 p2, Vec3 p3, int subdivisions, Vec3 tex1, Vec3 tex2, Vec3 tex3)
        {
            return new ViewerObject { BoundingBoxO = new OBox3((p2 - p1) * 0.5, (p3 - p1) * 0.5, Vec3.Zero) };
        }
    }
}
