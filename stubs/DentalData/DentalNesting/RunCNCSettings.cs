// Stand-in for the CAD host's DentalNesting.RunCNCSettings: a machine's CNC run settings.
namespace DentalNesting
{
    public class RunCNCSettings
    {
        public bool DisconnectAfterMillingPercentageSupported { get; set; }
    }
}
