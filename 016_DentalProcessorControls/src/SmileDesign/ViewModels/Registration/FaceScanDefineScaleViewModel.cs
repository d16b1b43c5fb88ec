using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that sets the scale of the face scan; the images step names it in its subwizard.
    /// </summary>
    public class FaceScanDefineScaleViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public FaceScanDefineScaleViewModel()
        {
            _name = "FaceScanDefineScaleViewModel";
        }
    }
}
