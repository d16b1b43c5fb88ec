/*
 * Checks a marker collection holding one sphere marker. Lookup by viewer object must match only
 * that marker's own object. Beginning an image adjustment must push the given depth offset onto
 * the marker's mouse collider.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.SmileDesign;
using DentalProcessorControls.SmileDesign.ViewerObjects;

namespace DentalProcessorControls.Tests
{
    public class RegistrationMarkerTests
    {
        [Fact]
        public void IsMarkerExists_IsTrueOnlyForTheObjectOfAMarker()
        {
            var scene = new Scene();
            var markers = new RegistrationMarker();
            var marker = new SphereMarker(scene, new Vec3(0, 0, 0), System.Drawing.Color.Red);
            markers.AddMarker(marker);

            Assert.True(markers.IsMarkerExists(marker.MarkerObject));
            // A fresh object that was never added through AddMarker must not match.
            Assert.False(markers.IsMarkerExists(new ViewerObject()));
        }

        [Fact]
        public void BeginAdjustImage_SetsTheGivenDepthOffsetOnTheMarkerObjects()
        {
            var markers = new RegistrationMarker();
            var marker = new SphereMarker(new Scene(), new Vec3(0, 0, 0), System.Drawing.Color.Red);
            markers.AddMarker(marker);

            markers.BeginAdjustImage(null, null, 25);

            Assert.Equal(25, marker.MarkerObject.MouseColliderDepthOffset);
        }
    }
}
