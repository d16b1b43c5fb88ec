// Stand-in for the CAD host's DentalBaseDotNet.ViewerObject (an object shown in the 3D viewer).
using Color = System.Drawing.Color;

namespace DentalBaseDotNet
{
    public class ViewerObject : IDisposable
    {
        private readonly Dictionary<string, object> meshData = new();

        private T? Get<T>(string key) where T : struct => meshData.TryGetValue(key, out var v) && v is T t ? t : null;

        public int? GetMeshData_Int(string key) => Get<int>(key);

        public void SetMeshData_Int(string key, int? value) { if (value is int v) meshData[key] = v; else meshData.Remove(key); }

        public string GetMeshData_String(string key) => meshData.TryGetValue(key, out var v) ? v as string : null;

        public void SetMeshData_String(string key, string value) => meshData[key] = value;

        public string Name { get; set; }

        public int ViewerObjectID { get; set; }

        public int TriangleCount { get; set; }

        // No renderer: there is no camera to move.
        public void ZoomToObject() { }

        public bool Visible { get; set; } = true;

        public string NameShort { get; set; }

        public double Opacity { get; set; } = 1.0;

        public RenderMaterial RenderMaterial { get; set; }

        public Color VisibilityGroupColor { get; set; }

        public string VisibilityGroupName { get; set; }

        public bool SerializationDisabled { get; set; }

        public bool IsAddedToViewer { get; set; }

        public bool IsDisposedViewerObject { get; set; }

        public Matrix4 MatrixToWorld { get; set; } = Matrix4.Identity;

        public OBox3 BoundingBoxO { get; set; }

        public Viewer Viewer { get; set; }

        public MouseColliderState IsMouseCollider { get; set; }

        // The object's bounding box in world coordinates (no mesh is modelled, so it is set by whoever builds the object).
        public OBox3 BoundingBox { get; set; } = OBox3.EmptyBox;

        public OBox3 GetBoundingBoxO_XY(Vec3 axisZ) => BoundingBox;

        public virtual void Dispose() => IsDisposedViewerObject = true;

        public System.Drawing.Color ColorDiffuse { get; set; }

        public event ViewerMouseEventHandler OnMouseUpObject;

        private readonly Dictionary<Type, int> _processorsUsedCount = new Dictionary<Type, int>();

        public void SetProcessorsUsedCount(Type processorType, int count)
        {
            _processorsUsedCount[processorType] = count;
        }
    }
}
