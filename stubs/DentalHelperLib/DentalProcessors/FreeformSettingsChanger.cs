// Stand-in for the CAD host's freeform settings changer of a processor (DentalProcessors): its freeform restrictions and end event.
namespace DentalProcessors;

public class FreeformSettingsChanger
{
    // Raised when a freeform edit ends; the host's freeforming raises it.
    public event Action OnFreeformingEnd;

    public bool UseGlobalRestrictions { get; set; }
}
