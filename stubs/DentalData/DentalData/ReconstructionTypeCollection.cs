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
        // The host's list of reconstructions on prepared teeth; its members are not known here.
        public static ReconstructionTypeCollection PreparedTeeth => new();
        public static ReconstructionTypeCollection TeethWithReconstructions => new(ReconstructionType.Final, ReconstructionType.Temporary);
        public static ReconstructionTypeCollection Crowns => new(ReconstructionType.AnatomicCrown, ReconstructionType.Coping, ReconstructionType.OverpressCrown);
        public static ReconstructionTypeCollection Inlays => new(ReconstructionType.AnatomicInlay);
        public static ReconstructionTypeCollection TeethWithoutReconstruction => new(ReconstructionType.None, ReconstructionType.Tooth, ReconstructionType.RemainingDentition);
        // The reconstructions whose preparation is kept as a die: crowns and inlays.
        public static ReconstructionTypeCollection SaveCeramicPrep => new(ReconstructionType.AnatomicCrown, ReconstructionType.Coping, ReconstructionType.OverpressCrown, ReconstructionType.AnatomicInlay);
        // Premanufactured teeth: no reconstruction type of the stand-in's enum is one.
        public static ReconstructionTypeCollection PreManufactured => new();
        public static ReconstructionTypeCollection BiteSplints => new(ReconstructionType.BiteSplintGap);

        // The collection without the type.
        public ReconstructionTypeCollection Minus(ReconstructionType type) => new(this.Where(t => t != type).ToArray());

        public static ReconstructionTypeCollection PonticsOrWaxupPontic => new ReconstructionTypeCollection(ReconstructionType.Pontic_Waxup);
    }
}
