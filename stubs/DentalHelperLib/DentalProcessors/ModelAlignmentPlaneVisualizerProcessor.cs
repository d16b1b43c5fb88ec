// Stand-in for the CAD host's DentalProcessors.ModelAlignmentPlaneVisualizerProcessor, the model builder step that shows the alignment plane (drawn by the host).
using DentalHelperLib;

namespace DentalProcessors
{
    public class ModelAlignmentPlaneVisualizerProcessor : IProcessor
    {
    }
}
