// Stand-in for the CAD host's DentalData.ImplantPlanning.AnchorPin (a planned anchor pin of the scene).
using DentalBaseDotNet;

namespace DentalData.ImplantPlanning
{
    public class AnchorPin : ViewerObject
    {
        // The pin's number as shown to the user.
        public string PinIndex { get; set; }

        // The scene parts that belong to the pin, one per part type.
        public List<ToothPart> AssociatedParts { get; } = new List<ToothPart>();

        public ToothPart GetAssociatedPartOfType(ToothPartType type)
        {
            return AssociatedParts.FirstOrDefault(p => p.PartType == type);
        }
    }
}
