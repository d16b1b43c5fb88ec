// Stand-in for the CAD host's DentalProcessors.ProcessorSettings: the settings a processor runs its parts with.
namespace DentalProcessors
{
    public class ProcessorSettings
    {
    }
}
