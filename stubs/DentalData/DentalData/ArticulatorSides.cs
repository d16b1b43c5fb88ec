// Stand-in for the CAD host's DentalData.ArticulatorSides, the side of an articulator part (lower-case names in one host version, capitalised in another).
namespace DentalData
{
    public enum ArticulatorSides
    {
        left,
        right,
        Left,
        Right,
    }
}
