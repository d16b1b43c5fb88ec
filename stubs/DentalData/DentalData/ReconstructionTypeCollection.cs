// Stand-in for the CAD host's DentalData.ReconstructionTypeCollection: named groups of reconstruction types.
namespace DentalData
{
    public class ReconstructionTypeCollection : List<ReconstructionType>
    {
        public ReconstructionTypeCollection(params ReconstructionType[] types) : base(types)
        {
        }

        public static ReconstructionTypeCollection None => new(ReconstructionType.None);
        public static ReconstructionTypeCollection Pontics => new(ReconstructionType.Ovate);
        public static ReconstructionTypeCollection Waxups => new(ReconstructionType.Final, ReconstructionType.Temporary);
        public static ReconstructionTypeCollection TeethWithReconstructions => new(ReconstructionType.Final, ReconstructionType.Temporary);
        public static ReconstructionTypeCollection PonticsOrWaxupPontic => new ReconstructionTypeCollection(ReconstructionType.Pontic_Waxup);
    }
}
