// Stand-in for the CAD host's DentalNesting.ReconstructionPart: one part of a reconstruction with its tooth and save file.
using DentalBaseDotNet;

namespace DentalNesting
{
    public class ReconstructionPart
    {
        public Vec3 centerOfGravity;

        public Vec3 centerOfBottom;

        public int ToothNumber;

        public string saveFileName;
    }
}
