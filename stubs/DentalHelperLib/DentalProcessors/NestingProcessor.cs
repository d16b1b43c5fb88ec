// Stand-in for the CAD host's DentalProcessors.NestingProcessor, the processor of the nesting step.
using DentalHelperLib;

namespace DentalProcessors
{
    public class NestingProcessor : IProcessor
    {
        // Gives back the CAD meshes the nesting page swapped out to save memory; nothing is swapped out here.
        public void UndoNestingPageCADMeshesToIncreaseRAM()
        {
        }

        // The queue the application may load before the nesting GUI starts (null until then).
        public static DentalNesting.NestingQueue g_NestingQueue { get; set; }
    }
}
