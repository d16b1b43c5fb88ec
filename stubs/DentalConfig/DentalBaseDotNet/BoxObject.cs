// Stand-in for the CAD host's DentalBaseDotNet.BoxObject (a box shown in the viewer).
namespace DentalBaseDotNet
{
    public class BoxObject : ViewerObject
    {
        public BoxObject()
        {
        }

        public BoxObject(Viewer viewer) : base(viewer)
        {
        }

        // The box shown.
        public OBox3 Box { get; set; }

        public double LineThickness { get; set; }

        public double RenderDepthOffset { get; set; }
    }
}
