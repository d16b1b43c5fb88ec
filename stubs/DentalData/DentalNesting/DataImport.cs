// Stand-in for the CAD host's nesting data import (DentalNesting.DataImport): the reconstruction type that marks an additional drill hole.
using DentalData;

namespace DentalNesting
{
    public static class DataImport
    {
        public static ReconstructionType AdditionalDrillHoleReconstructionType => ReconstructionType.AdditionalDrillHole;
    }
}
