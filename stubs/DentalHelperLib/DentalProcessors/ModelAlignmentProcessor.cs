// Stand-in for the CAD host's DentalProcessors.ModelAlignmentProcessor (host processor).
using DentalHelperLib;

namespace DentalProcessors
{
    public class ModelAlignmentProcessor : IProcessor
    {
    }
}
