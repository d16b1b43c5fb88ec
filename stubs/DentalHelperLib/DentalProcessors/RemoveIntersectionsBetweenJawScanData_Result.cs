// Stand-in for the CAD host's DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result, the outcome of removing the intersections of upper and lower scan data.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class RemoveIntersectionsBetweenJawScanData_Result : IDisposable
    {
        public bool SimulationOnly { get; set; }
        public bool? IntersectionRemovalSuccess { get; set; }
        public double? IntersectionMaxDeformation { get; set; }
        public double? IntersectionRemovalFailedRemainingDistance { get; set; }
        // How deep the jaws reach into the articulator during the simulation or after the fix (negative: intrusion).
        public double? IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix { get; set; }
        public ViewerObject[] IntersectionMarkersCreated { get; private set; } = Array.Empty<ViewerObject>();
        public bool DeformationsUndone { get; private set; }

        // No mesh kernel: there are no intersection regions to mark, so no marker is made.
        public void CreateIntersectionMarker(Scene scene, bool isHelperMarker) { }

        public void UndoDeformationsOnMeshes() => DeformationsUndone = true;

        public void Dispose()
        {
            foreach (var marker in IntersectionMarkersCreated) marker.Dispose();
            IntersectionMarkersCreated = Array.Empty<ViewerObject>();
        }
    }
}
