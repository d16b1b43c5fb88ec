// Stand-in for the CAD host's DentalNesting.Stabilizer: a stabilizer bar placed in a nesting.
using DentalBaseDotNet;

namespace DentalNesting
{
    public class Stabilizer : Reconstruction
    {
        public Stabilizer()
        {
        }

        public Stabilizer(Nesting nesting)
        {
            Nesting = nesting;
        }

        // A stabilizer computed from the supports of the reconstruction; there is no geometry kernel here, so the
        // directions it used stay unknown (NaN).
        public Stabilizer(Reconstruction reconstruction, Nesting nesting, bool toggleBuccalSide, Vec3 nextDirectionIfKnown)
        {
            Nesting = nesting;
        }

        public Vec3 StabilizerDirectionUsedForCalculation { get; set; } = Vec3.NaN;

        public Vec3 StabilizerDirectionUsedForCalculationPedestalDir { get; set; } = Vec3.NaN;

        public Vec3 StabilizerDirectionUsedForCalculationPedestalCenter { get; set; } = Vec3.NaN;

        // The host sets the stabilizer's nesting parameters to their defaults; there are none to set here.
        public void InitializeDefaults()
        {
        }

        public class DidNotFindUsableSupportsException : System.Exception
        {
        }
    }
}
