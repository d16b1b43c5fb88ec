using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.Registration
{
    /// <summary>
    /// The registration subwizard's step that sets the default view on the face scan; the images step names it in its subwizard.
    /// </summary>
    public class FaceScanDefineDefaultViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.RegistrationWizard;

        public FaceScanDefineDefaultViewModel()
        {
            _name = "FaceScanDefineDefaultViewModel";
        }
    }
}
