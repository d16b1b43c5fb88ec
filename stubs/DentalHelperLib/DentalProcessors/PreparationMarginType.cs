// Stand-in for the CAD host's DentalProcessors.PreparationMarginType: the shape of a preparation margin the detector finds.
namespace DentalProcessors
{
    public enum PreparationMarginType
    {
        BevelBoth,
        BevelOne,
        CurvedBoth,
        CurvedOne,
        Collar,
        SquareChamfer,
    }
}
