using DentalProcessorControls.SmileDesign.Messaging;
using DentalProcessorControls.SmileDesign.ViewModels.Shared;

namespace DentalProcessorControls.SmileDesign.ViewModels.InternalSteps
{
    /// <summary>
    /// The helpers step of the main wizard; the images step continues with it after the registration subwizard.
    /// </summary>
    public class HelperPageViewModel : WizardStepBase
    {
        public override object MessageToken => MessageTokens.MainWizard;

        public HelperPageViewModel()
        {
            _name = "HelperPageModel";
        }
    }
}
