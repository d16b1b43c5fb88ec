// Stand-in for the CAD host's DentalProcessors.WaitForImplantPositionProcessor: a wizard step that waits until its teeth have implant positions.
using DentalHelperLib;

namespace DentalProcessors
{
    public class WaitForImplantPositionProcessor : IProcessor
    {
    }
}
