// Stand-in for the CAD host's DentalProcessors.NestingQueueProcessor, the processor of the nesting queue (not here, so no queue is used).
using DentalData;

namespace DentalProcessors
{
    public class NestingQueueProcessor
    {
        public static bool UseNestingQueue() => false;

        // Queues the parts whose material matches the pattern; without a queue nothing is queued.
        public static void Enqueue(List<ToothPart> parts, string materialRegex)
        {
        }
    }
}
