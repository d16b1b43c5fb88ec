// Stand-in for the CAD host's DentalData.SmileDesign.SphereMarker: a marker drawn as a sphere.
using DentalBaseDotNet;

namespace DentalData.SmileDesign
{
    public class SphereMarker : Marker
    {
        public SphereMarker(Scene scene, Vec3 location, System.Drawing.Color color) : base(scene, location, color)
        {
        }
    }
}
