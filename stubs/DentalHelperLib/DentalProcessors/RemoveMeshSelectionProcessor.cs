// Stand-in for the CAD host's DentalProcessors.RemoveMeshSelectionProcessor: offers the parts of its teeth for removal.
using DentalHelperLib;

namespace DentalProcessors
{
    public class RemoveMeshSelectionProcessor : IProcessor
    {
    }
}
