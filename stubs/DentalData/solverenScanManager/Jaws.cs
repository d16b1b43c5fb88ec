// Stand-in for the host's jaw enum (solverenScanManager.Jaws); callers use both spellings.
namespace solverenScanManager
{
    public enum Jaws
    {
        Upper,
        Lower,
        UPPER = Upper,
        LOWER = Lower
    }
}
