// Stand-in for the CAD host's DentalData.SmileDesign.Marker: a draggable marker object in a smile design scene.
using DentalBaseDotNet;

namespace DentalData.SmileDesign
{
    public class Marker : IDisposable
    {
        public delegate void MarkerMoved(Marker marker, Matrix4 movement);

        public delegate void MarkerHover(Marker marker, bool onOff);

        private MarkerMoved _markerMoved;
        private MarkerHover _markerHover;

        // A marker in no scene (as the XML serializer makes it).
        public Marker()
        {
            MarkerObject = new ViewerObject();
        }

        public Marker(Scene scene, Vec3 location, System.Drawing.Color color)
        {
            Scene = scene;
            Location = location;
            Color = color;
            MarkerObject = new ViewerObject();
            scene?.AddObject(MarkerObject);
        }

        public Scene Scene { get; }

        public System.Drawing.Color Color { get; }

        public ViewerObject MarkerObject { get; }

        public Vec3 Location { get; set; }

        public Matrix4 MatrixToWorld { get; set; } = Matrix4.Identity;

        public double MouseColliderDepthOffset { get; set; }

        public bool Highlight { get; set; }

        public bool Visible
        {
            get => MarkerObject.Visible;
            set => MarkerObject.Visible = value;
        }

        public void SetMarkerMoved(MarkerMoved markerMoved) => _markerMoved = markerMoved;

        public void SetMarkerHover(MarkerHover markerHover) => _markerHover = markerHover;

        public void Dispose()
        {
            Scene?.RemoveObject(MarkerObject, true);
        }
    }
}
