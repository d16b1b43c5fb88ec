using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls.Ortho
{
    /// <summary>
    /// The virtual setup view model's members that no other file holds.
    /// </summary>
    internal partial class OrthoVirtualSetupViewModel : ProcessorViewModelBase<OrthoVirtualSetupProcessor>
    {
        public OrthoVirtualSetupViewModel(OrthoVirtualSetupProcessor processor)
            : base(processor)
        {
        }

        /// <summary>
        /// The kinds of ALF file the setup can be downloaded as.
        /// </summary>
        public enum AlfFileType
        {
            Segmented,
            WithRestoratives,
            FiPos,
        }
    }
}
