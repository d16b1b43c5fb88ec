// Stand-in for the CAD host's DentalHelperLib.OutputForAutoTestSystemHelper: output of the automatic test system.
using DentalBaseDotNet;
using DentalData;

namespace DentalHelperLib
{
    public static class OutputForAutoTestSystemHelper
    {
        /// <summary>The bridge constraints found while measuring bridges, kept for the test system's output.</summary>
        public class BridgeConstraintsData
        {
        }

        // The host's auto test system writes the meshes for comparison; the mesh writer is absent, nothing is written here.
        public static void SaveMeshOfToothPartTypeToFile(List<Tooth> teeth, ToothPartType partType, MeshFileFormat format, string directory, string name, string extension)
        {
        }
        public static void SaveMeshOfToothPartoFile(ToothPart part, MeshFileFormat format, string directory, string name, string extension)
        {
        }
    }
}
