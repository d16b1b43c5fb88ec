// Stand-in for the CAD host's DentalProcessors.ToothViewManager: the parts a processor shows and edits.
using DentalData;

namespace DentalProcessors
{
    public class ToothViewManager
    {
        public List<ToothPart> AllToothParts { get; } = new List<ToothPart>();
    }
}
