// Stand-in for the CAD host's DentalProcessors.ModelToggleDieTypesProcessor, the model builder step that chooses the teeth with dies.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ModelToggleDieTypesProcessor : IProcessor
    {
    }
}
