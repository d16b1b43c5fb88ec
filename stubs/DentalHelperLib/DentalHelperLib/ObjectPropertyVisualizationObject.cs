// Stand-in for the CAD host's DentalHelperLib.ObjectPropertyVisualizationObject: shows measured directions (e.g. a height) of a part in the viewer.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public class ObjectPropertyVisualizationObject : ViewerObject
    {
        public ObjectPropertyVisualizationObject(Viewer viewer, ToothPart part)
        {
            ObjectToVisualizeProperties = part;
        }

        public ToothPart ObjectToVisualizeProperties { get; }

        public System.Drawing.Color TextColor { get; set; }

        public bool ChangeObjectColorUnderMouseRay { get; set; }

        public List<(Vec3 Direction, System.Drawing.Color Color)> TestDirections { get; } = new List<(Vec3, System.Drawing.Color)>();

        public void AddTestDirection(Vec3 direction, System.Drawing.Color color) => TestDirections.Add((direction, color));

        public void ClearTestDirections() => TestDirections.Clear();

        public override void Dispose()
        {
            IsAddedToViewer = false;
            base.Dispose();
        }
    }
}
