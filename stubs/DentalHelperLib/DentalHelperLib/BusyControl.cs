// Stand-in for the CAD host's DentalHelperLib busy control (host view framework): the text it shows while a run is active.
namespace DentalHelperLib
{
    public class BusyControl
    {
        public string Description { get; set; } = string.Empty;

        // Whether the busy control offers its cancel button.
        public bool CanBeCanceled { get; set; }
    }
}
