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
    }
}
