// Stand-in for the CAD host's DentalNesting.NestingQueueEntryStatus: where a queued reconstruction stands.
namespace DentalNesting
{
    public enum NestingQueueEntryStatus
    {
        None,
        Scanned,
        Nested,
        InCncFile,
        Produced,
        Removed,
    }
}
