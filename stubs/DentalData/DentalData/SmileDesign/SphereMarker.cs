// Stand-in for the CAD host's DentalData.SmileDesign.SphereMarker: a marker drawn as a sphere.
using DentalBaseDotNet;

namespace DentalData.SmileDesign
{
    public class SphereMarker : Marker
    {
        public SphereMarker(Scene scene, Vec3 location, System.Drawing.Color color) : base(scene, location, color)
        {
        }

        // With the handlers called while the marker is dragged and hovered, and when a drag starts and ends.
        public SphereMarker(Scene scene, Vec3 location, System.Drawing.Color color, MarkerMoved moved, MarkerHover hover, MarkerMoved moveStarted, MarkerMoved moveEnded) : base(scene, location, color)
        {
            SetMarkerMoved(moved);
            SetMarkerHover(hover);
        }
    }
}
