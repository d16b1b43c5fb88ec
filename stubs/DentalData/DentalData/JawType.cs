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
        Unknown
    }
}
