// Stand-in for the CAD host's DentalData.ReconstructionTypeCollection: named groups of reconstruction types.
namespace DentalData
{
    public class ReconstructionTypeCollection : List<ReconstructionType>
    {
        public ReconstructionTypeCollection(params ReconstructionType[] types) : base(types)
        {
        }

        public static ReconstructionTypeCollection PonticsOrWaxupPontic => new ReconstructionTypeCollection(ReconstructionType.Pontic_Waxup);
    }
}
