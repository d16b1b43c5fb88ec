// Stand-in for the CAD host's part type of an exported construction (SylaNex.DentalObjects.InterOp.SolverenFormats.PartType).
namespace SylaNex.DentalObjects.InterOp.SolverenFormats
{
    public enum PartType
    {
        Crown,
        Partial,
        Special
    }
}
