// Stand-in for the CAD host's DentalData.ArticulatorMovementTypeCollection: named groups of articulator movement types.
namespace DentalData
{
    public static class ArticulatorMovementTypeCollection
    {
        // The movements recorded from jaw motion data.
        public static List<ArticulatorMovementType> JawMovementPathData { get; } = new() { ArticulatorMovementType.JawMovementPath };
    }
}
