// Stand-in for the CAD host's DentalProcessors.ArticulatorProcessor; its plane colouring is rendering and draws nothing here.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ArticulatorProcessor : IProcessor
    {
        public static void ColorArticulationPlane(ViewerObject plane, Vec3 p1, Vec3 p2, Vec3 p3)
        {
        }

        public static void ApplyArticulatorPlaneVisualizationSettingsFromScene(Scene scene, ViewerObject plane)
        {
        }

        // The imprint is swept by the host's geometry kernel; without it there is no result (null).
        public static List<ArticulatorResult> GenerateJawMovementImprint(Jaw jaw, IJawMovementControl control, List<JawMovementPath> pathes, bool includeReconstructions, List<Tooth> ignoreReconstructionTeeth, AsyncOperationWatchDog watchDog = null)
        {
            return null;
        }

        // Keeps the results on the jaw, one per jaw motion movement type, in order.
        public static void SetJawMovementImprintResultsToJaw(Jaw jaw, List<ArticulatorResult> results)
        {
            var types = ArticulatorMovementTypeCollection.JawMovementPathData;
            for (int i = 0; i < results.Count && i < types.Count; i++)
            {
                jaw.ArticulatorResults[types[i]] = results[i];
            }
        }

        // The meshes are deformed by the host's geometry kernel; without it there is no result (null).
        public static DentalProcessors.RemoveIntersectionsBetweenJawScanData_Result RemoveIntersectionsBetweenJawScanData(Jaw jaw, bool simulationOnly, bool createMarkers, bool ignoreProblems, AsyncOperationWatchDog watchDog)
        {
            return null;
        }
}
}
