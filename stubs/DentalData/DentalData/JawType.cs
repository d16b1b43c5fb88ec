// Stand-in for the CAD host's DentalData.JawType: which jaw a part belongs to.
namespace DentalData
{
    public enum JawType
    {
        UPPER,
        LOWER,
        UPPER_JAW,
        LOWER_JAW,
        Upper,
        Lower,
        Both,
        UpperJawOnly,
        LowerJawOnly,
        Invalid,
        // The names the bone reduction control gives the same jaw choices.
        UpperAndLower = Both,
        OnlyUpper = Upper,
        OnlyLower = Lower,
        Unknown,
        UpperJaw,
        LowerJaw,
        BOTH,
        // The names the on-the-fly freeforming of the placement control gives the jaws.
        upper = Upper,
        lower = Lower,
        // No jaw (the ortho virtual setup before a jaw is chosen).
        None,
        NONE = None,
    }
}
