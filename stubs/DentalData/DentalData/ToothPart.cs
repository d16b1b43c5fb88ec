// Stand-in for the CAD host's DentalData.ToothPart (one part of a tooth, e.g. its crown or its preparation).
using DentalBaseDotNet;

namespace DentalData
{
    public class ToothPart : ViewerObject
    {
        private readonly Dictionary<string, object> _meshData = new Dictionary<string, object>();

        public ToothPartType PartType { get; set; }

        public Tooth Tooth { get; set; }

        public bool UseVertexColoring { get; set; }

        public string GetMeshData_String(string key) => _meshData.GetValueOrDefault(key) as string;

        public double? GetMeshData_Double(string key) => _meshData.GetValueOrDefault(key) as double?;

        public int? GetMeshData_Int(string key) => _meshData.GetValueOrDefault(key) as int?;

        public Matrix4? GetMeshData_Matrix4(string key) => _meshData.GetValueOrDefault(key) as Matrix4?;

        public void SetMeshData_String(string key, string value) => _meshData[key] = value;

        public void SetMeshData_Double(string key, double value) => _meshData[key] = value;

        public void SetMeshData_Int(string key, int value) => _meshData[key] = value;

        public void SetMeshData_Matrix4(string key, Matrix4? value) => _meshData[key] = value;

        public void ClearMeshData(string key) => _meshData.Remove(key);

        // A part may belong to several teeth (e.g. a bridge).
        public List<Tooth> Teeth { get; } = new List<Tooth>();

        public Vec3 AxisOcclusal { get; set; }

        public bool FreeformingAllowed { get; set; }

        public event Action<ViewerObject> OnRenderEffectChanged;

        public event ViewerMouseEventHandler OnMouseDownObject;

        public event MeshChangedHandler OnMeshChanged;

        // The mesh and its freeform state belong to the host's geometry kernel.
        public void ApplyTransformationToMeshUsingJawMatrix()
        {
        }

        public void FreeformDestroyPassiveDeformationInformation(bool keepUndo)
        {
        }
    }
}
