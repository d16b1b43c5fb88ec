using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that aligns the face scan with the jaw scan; the images step names it in its subwizard.
    /// </summary>
    public class FaceScanAlignWithJawScanViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public FaceScanAlignWithJawScanViewModel()
        {
            _name = "FaceScanAlignWithJawScanViewModel";
        }
    }
}
