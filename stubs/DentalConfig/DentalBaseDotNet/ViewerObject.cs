// Stand-in for the CAD host's DentalBaseDotNet.ViewerObject (an object shown in the 3D viewer).
namespace DentalBaseDotNet
{
    public class ViewerObject : IDisposable
    {
        public string Name { get; set; }

        public bool Visible { get; set; } = true;

        public double Opacity { get; set; } = 1.0;

        public MouseColliderState IsMouseCollider { get; set; }

        public bool SerializationDisabled { get; set; }

        public bool IsDisposedViewerObject { get; private set; }

        // The object's bounding box in world coordinates (no mesh is modelled, so it is set by whoever builds the object).
        public OBox3 BoundingBox { get; set; } = OBox3.EmptyBox;

        public OBox3 GetBoundingBoxO_XY(Vec3 axisZ) => BoundingBox;

        public virtual void Dispose() => IsDisposedViewerObject = true;
    }
}
