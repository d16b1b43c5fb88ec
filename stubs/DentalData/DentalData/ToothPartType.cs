// Stand-in for the CAD host's DentalData.ToothPartType: the kind of a tooth part (members are added as callers come into the build).
namespace DentalData
{
    [Flags]
    public enum ToothPartType : long
    {
        None,
        WorkPrep = 1L << 1,
        GapTissue = 1L << 2,
        Modification = 1L << 3
    }
}
