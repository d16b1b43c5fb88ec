// Stand-in for the CAD host's DentalData.ToothPart (one part of a tooth, e.g. its crown or its preparation).
using DentalBaseDotNet;

namespace DentalData
{
    public class ToothPart : ViewerObject
    {
        public ToothPartType PartType { get; set; }

        public Tooth Tooth { get; set; }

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
