// Stand-in for the CAD host's DentalProcessors.CorrectWaxupProcessor, which corrects the placement of a wax-up.

namespace DentalProcessors
{
    public class CorrectWaxupProcessor : AddRemoveMeshProcessor
    {
    }
}
