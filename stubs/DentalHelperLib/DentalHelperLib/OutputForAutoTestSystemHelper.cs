// Stand-in for the CAD host's DentalHelperLib.OutputForAutoTestSystemHelper: output of the automatic test system.
namespace DentalHelperLib
{
    public static class OutputForAutoTestSystemHelper
    {
        /// <summary>The bridge constraints found while measuring bridges, kept for the test system's output.</summary>
        public class BridgeConstraintsData
        {
        }
    }
}
