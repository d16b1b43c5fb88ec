// Stand-in for the CAD host's DentalProcessors.ImplantAlignmentParameterSet (one implant alignment request: the reference, the
// targets with their alignment types, and the axis, plane and offsets to align with).
using DentalBaseDotNet;
using DentalData.ImplantPlanning;

namespace DentalProcessors
{
    public class ImplantAlignmentParameterSet
    {
        public ImplantAlignmentTypeParameter AlignmentTypeParameter { get; }

        public PlanningImplant ReferenceImplant { get; }

        public Dictionary<PlanningImplant, ImplantAlignmentType> TargetImplants { get; }

        public Dictionary<PlanningImplant, double> ImplantOffsets { get; set; }

        public Vec3 AlignmentAxis { get; set; }

        public CPlane AlignmentPlane { get; set; }

        public bool alignToReferenceObject;

        public ImplantAlignmentParameterSet(ImplantAlignmentTypeParameter alignmentTypeParameter, PlanningImplant referenceImplant, Dictionary<PlanningImplant, ImplantAlignmentType> targetImplants)
        {
            AlignmentTypeParameter = alignmentTypeParameter;
            ReferenceImplant = referenceImplant;
            TargetImplants = targetImplants;
        }
    }
}
