// Stand-in for the CAD host's DentalServices.FiposResult: the tooth alignment the FIPOS service returned for a jaw.
using DentalBaseDotNet;
using DentalHelperLib.Ortho;

namespace DentalServices
{
    public class FiposResult
    {
        public string RequestId { get; set; }

        public string DaliVersion { get; set; }

        public int MinStageCount { get; set; }

        // The transform of each moved tooth by its FDI number.
        public IReadOnlyDictionary<int, Matrix4> ToothTransforms { get; set; } = new Dictionary<int, Matrix4>();

        public List<InterdentalDistance> InterdentalDistances { get; set; }

        public List<ConstraintInfo> Constraints { get; set; }
    }
}
