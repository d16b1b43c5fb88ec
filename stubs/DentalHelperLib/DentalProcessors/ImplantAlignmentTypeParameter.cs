// Stand-in for the CAD host's DentalProcessors.ImplantAlignmentTypeParameter (what an implant alignment request refers to).
namespace DentalProcessors
{
    public enum ImplantAlignmentTypeParameter
    {
        ImplantAxis,
        AlignToolOfExistingImplant,
    }
}
