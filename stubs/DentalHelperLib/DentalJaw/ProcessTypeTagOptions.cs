// Stand-in for the CAD host's DentalJaw.ProcessTypeTagOptions: the process a construction container is tagged with.
namespace DentalJaw
{
    public enum ProcessTypeTagOptions
    {
        FixProcessType_Unset,
        ProcessType_ERSTVORSCHLAG_Bytes
    }
}
