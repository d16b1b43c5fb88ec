// Stand-in for the CAD host's DentalProcessors.ProcessorState: the state a wizard step's processor is put in.
namespace DentalProcessors
{
    public enum ProcessorState
    {
        Enabled,
        Disabled,
    }
}
