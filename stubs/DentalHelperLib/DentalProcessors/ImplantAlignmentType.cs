// Stand-in for the CAD host's DentalProcessors.ImplantAlignmentType (how an implant is aligned to a reference).
namespace DentalProcessors
{
    public enum ImplantAlignmentType
    {
        ImplantAxis,
        AngulatedImplantAxis,
        Prosthetic,
        GenericImplantAxis,
        GenericAngulatedImplantAxis,
        GenericProsthetic,
        ImplantAxisMirrorSync,
        TopAlignmentToPlane,
        TargetTypeImplantAxis,
        TargetTypeAngulatedImplantAxis,
        TargetTypeAngulatedAxis,
        TargetTypeProsthetic,
        TargetTypeAngulatedProsthetic,
        TargetTypeAngulatedFromProsthetic,
        AlignToSecondaryView,
        PointOverAngulatedAxis,
        PointOverAngulatedAxisRotation,
        PointOverAngulatedAxisRotationAngulated,
        PointOverAngulatedAxisRotationProsthetic,
        PointOverAngulatedAxisRotationToAxis,
        PointOverAngulatedAxisToPoint,
        PointOverProstheticAxis,
        PointOverProstheticAxisToAxis,
        PointOverProstheticAxisToPoint,
        PointOverZAxis,
        PointOverZAxisToAxis,
        PointOverZAxisToPoint,
        PositionMirrorPointOffsetFromNormal,
    }
}
