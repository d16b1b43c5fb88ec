// Stand-in for the CAD host's DentalProcessors.OrthoBracketProcessor (host processor).
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class OrthoBracketProcessor
    {
        // Moves the tooth's brackets along with the tooth: host geometry, nothing is moved here.
        public static void MoveBracketWithTooth(IProcessor processor, Tooth tooth) { }
    }
}
