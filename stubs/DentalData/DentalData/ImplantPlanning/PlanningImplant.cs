// Stand-in for the CAD host's DentalData.ImplantPlanning.PlanningImplant (a planned implant part of the scene).
using DentalBaseDotNet;

namespace DentalData.ImplantPlanning
{
    public class PlanningImplant : ToothPart, IImplantInformation
    {
        // The number of the implant's tooth as shown to the user.
        public string ToothNumberForDisplay => Tooth?.ToothNumberForDisplay;

        // Highlight flags: the implant is the reference, or a target, of a pending alignment.
        public bool IsToBeAlignedReference { get; set; }

        public bool IsToBeAlignedTarget { get; set; }

        // The number of the implant's tooth (0 without a tooth).
        public int ToothNumber => Tooth?.ToothNumber ?? 0;

        // The implant's axis towards its top (the Z axis of its transformation).
        public Vec3 AxisUp => (MatrixToWorld * Vec3.AxisZ - MatrixToWorld * Vec3.Zero).GetNormalized();

        // The parts attached to the implant (sleeve, drill protocol, ...), moved with it.
        public List<ViewerObject> AttachedObjects { get; } = new List<ViewerObject>();

        // Set while the implant stands where it was placed first and the user has not moved it yet.
        public bool IsOnlyInitiallyPlaced { get; set; }

        // The configurations the part was loaded with.
        public ImplantConfigSet ImplantConfigSetForThisPart { get; set; } = new ImplantConfigSet();
    }
}
