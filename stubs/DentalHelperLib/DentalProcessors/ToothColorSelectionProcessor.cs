// Stand-in for the CAD host's DentalProcessors.ToothColorSelectionProcessor: the processor whose control sets the colour of the chosen teeth.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ToothColorSelectionProcessor : IProcessor
    {
    }
}
