// Stand-in for the CAD host's DentalServices.SceneElementProvider: the restorative parts of a jaw's teeth in the order
// the host prefers them.
using DentalData;

namespace DentalServices
{
    public class SceneElementProvider
    {
        // Each tooth's restoration part, where it has one.
        public List<ToothPart> GetPrioritizedToothParts(IJaw jaw)
            => jaw.Teeth.Select(t => t[ToothPartType.Restoration]).Where(p => p != null).ToList();
    }
}
