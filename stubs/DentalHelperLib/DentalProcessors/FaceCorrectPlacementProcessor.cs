// Stand-in for the CAD host's DentalProcessors.FaceCorrectPlacementProcessor, which places the face scan against the jaw.
using DentalHelperLib;

namespace DentalProcessors
{
    public class FaceCorrectPlacementProcessor : IProcessor
    {
    }
}
