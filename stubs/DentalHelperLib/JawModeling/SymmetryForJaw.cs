// Stand-in for the CAD host's JawModeling.SymmetryForJaw: the jaw a symmetry applies to.
namespace JawModeling
{
    public enum SymmetryForJaw
    {
        Upper,
        Lower,
        UpperJaw = Upper,
        LowerJaw = Lower
    }
}
