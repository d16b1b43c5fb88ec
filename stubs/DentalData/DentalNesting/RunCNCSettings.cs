// Stand-in for the CAD host's DentalNesting.RunCNCSettings: a machine's CNC run settings.
namespace DentalNesting
{
    public class RunCNCSettings
    {
        public bool DisconnectAfterMillingPercentageSupported { get; set; }

        // The reconstructions a nesting file offers for the CAM run: the host reads them from the file; none here.
        public static List<RunCNCConstruction> GetRunCNCConstructions(string nestingFileName) => new List<RunCNCConstruction>();

        public static List<RunCNCConstruction> GetRunCNCConstructions(Nesting nesting) => new List<RunCNCConstruction>();
    }
}
