// Stand-in for the CAD host's DentalProcessors.NestingQueueProcessor, the processor of the nesting queue (not here, so no queue is used).
namespace DentalProcessors
{
    public class NestingQueueProcessor
    {
        public static bool UseNestingQueue() => false;
    }
}
