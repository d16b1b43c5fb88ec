// Stand-in for the CAD host's DentalHelperLib.ReductionMaskCube: a bone reduction mask shown in the scene (its mesh is the host's).
using DentalBaseDotNet;

namespace DentalHelperLib
{
    public class ReductionMaskCube : ViewerObject
    {
        public bool IsInvalid { get; set; }

        public bool IsProfileVisible { get; set; } = true;
    }
}
