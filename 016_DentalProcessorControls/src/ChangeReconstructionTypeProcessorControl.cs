using DentalConfig;
using DentalData;
using DentalHelperLib;

namespace DentalProcessorControls
{
    /// <summary>
    /// The control that changes a tooth's reconstruction type; here only its display name of a
    /// type, in the form the implant type names use ("ImplantType.Value." + value).
    /// </summary>
    public partial class ChangeReconstructionTypeProcessorControl : IProcessorControl
    {
        public static string GetRecoDisplayName(ReconstructionType reconstructionType)
        {
            return ConfigBase.Translation["ReconstructionType.Value." + reconstructionType];
        }
    }
}
