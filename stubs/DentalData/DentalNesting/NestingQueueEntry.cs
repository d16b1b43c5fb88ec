// Stand-in for the CAD host's DentalNesting.NestingQueueEntry: one reconstruction waiting in the nesting queue.
namespace DentalNesting
{
    public class NestingQueueEntry
    {
        public string FileName { get; set; }

        public NestingQueueEntryStatus Status { get; set; }

        public bool IsCurrentlyUsed { get; set; }

        public bool IsCurrentlyUsedButNeedsRefresh { get; set; }

        public bool IsMarkedAsPossible { get; set; }

        public bool HasExternalNestingInformation { get; set; }

        public bool IsAutoNestingPossibleUsingExternalNestingInformation { get; set; }

        public string MaterialBlockID { get; set; }

        public string FullPath { get; set; }

        public string ProjectName { get; set; }
    }
}
