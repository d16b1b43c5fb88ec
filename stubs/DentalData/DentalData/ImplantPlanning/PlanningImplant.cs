// Stand-in for the CAD host's DentalData.ImplantPlanning.PlanningImplant (a planned implant part of the scene).
namespace DentalData.ImplantPlanning
{
    public class PlanningImplant : ToothPart, IImplantInformation
    {
        // The number of the implant's tooth as shown to the user.
        public string ToothNumberForDisplay => Tooth?.ToothNumberForDisplay;

        // Highlight flags: the implant is the reference, or a target, of a pending alignment.
        public bool IsToBeAlignedReference { get; set; }

        public bool IsToBeAlignedTarget { get; set; }
    }
}
