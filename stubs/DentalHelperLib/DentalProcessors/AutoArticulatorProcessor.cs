// Stand-in for the CAD host's DentalProcessors.AutoArticulatorProcessor, the articulator run without the user; placing the
// jaws from library teeth is the host's kernel.
using DentalBaseDotNet;
using DentalData;
using DentalProcessors.Models.Interface;

namespace DentalProcessors
{
    public class AutoArticulatorProcessor : ArticulatorProcessor, IAutoArticulatorProcessor
    {
        // No library teeth placement here.
        public static bool SetJawFromLibraryTeethPosible(Jaw jaw) => false;

        // Identity: no placement was found.
        public static Matrix4 SetJawPositionFromLibraryTeeth(Jaw jaw, Matrix4 articulatorPlaneTransformation, bool apply) => Matrix4.Identity;
    }
}
