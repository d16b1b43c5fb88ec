// Stand-in for the CAD host's DentalProcessors.MergePartsProcessorStoppedEvent: raised with the processor and its run id when a merge run stops.
namespace DentalProcessors
{
    public delegate void MergePartsProcessorStoppedEvent(MergePartsProcessor processor, int oldRunId);
}
